using was.droidtransfer.features.music.sync.iTunes.itlreader;
using was.android.connect.common.media;

namespace was.droidtransfer.features.music.sync.iTunes;

/// <summary>
/// Wraps either a library track or a device media entry so both yield comparable MusicTrack
/// records.
/// </summary>
internal sealed class ITunesTrackAdapter : TrackPair<ITLTrack, AudioMediaEntry>
{
    public bool HasTrack => firstSource != null;
    public bool HasMediaEntry => secondSource != null;

    public ITunesTrackAdapter(ITLTrack t) : base(t)
    {
    }

    public ITunesTrackAdapter(AudioMediaEntry t) : base(t)
    {
    }

    protected override MusicTrack CreateTrack(ITLTrack t)
    {
        var track = new MusicTrack(TrackSource.ITunes);
        t.CopyData(track);
        track.TrackId = t.GetTrackId();
        track.Year = t.GetYearString() ?? "";
        // The stored DatabaseId is preferred; the getter is the fallback, and null becomes an
        // empty string.
        track.SourceId = (!string.IsNullOrWhiteSpace(t.DatabaseId) ? t.DatabaseId : t.GetDatabaseId()) ?? "";
        track.Bitrate = t.GetBitRateString() ?? "";
        track.Location = t.GetLocation();
        track.Album = t.GetAlbum();
        if (!string.IsNullOrWhiteSpace(t.GetLocation()))
        {
            // Invalid file-name characters are replaced with underscores before taking the
            // extension, so Path.GetExtension is not given characters it rejects.
            var name = string.Join("_", t.GetLocation().Split(Path.GetInvalidFileNameChars()));
            track.Extension = Path.GetExtension(name);
        }

        return track;
    }

    protected override MusicTrack CreateTrack(AudioMediaEntry t)
    {
        return t.CreateTrack();
    }
}
