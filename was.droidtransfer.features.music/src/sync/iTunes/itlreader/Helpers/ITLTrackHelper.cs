using System;

namespace was.droidtransfer.features.music.sync.iTunes.itlreader.Helpers;

/// <summary>
/// Track questions the iTunes sync asks of a library track: its kind and its file on this PC.
/// </summary>
internal static class ITLTrackHelper
{
    public static bool isVideoTrack(ITLTrack track) =>
        track.Kind?.Contains("video", StringComparison.OrdinalIgnoreCase) == true;

    public static bool isPodcastTrack(ITLTrack track) =>
        track.Kind?.Contains("podcast", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// The location as a local path: a file URL ("file://localhost/C:/...") is turned into the
    /// path it names.
    /// </summary>
    public static string getLocation(ITLTrack track)
    {
        var location = track.Location;
        if (string.IsNullOrWhiteSpace(location))
        {
            return location;
        }

        if (Uri.TryCreate(location, UriKind.Absolute, out var uri) && uri.IsFile)
        {
            return uri.LocalPath;
        }

        return location;
    }
}
