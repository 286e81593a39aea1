using was.android.connect.common.media;
using System;
using System.Linq;

namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Converts between track formats
    /// </summary>
    internal static class TrackFactory
    {
        /// <summary>
        /// Convert Android audio entry to sync track
        /// </summary>
        /// <param name="track">The device track</param>
        /// <returns>The sync track</returns>
        public static MusicTrack FromAndroidEntry(AudioMediaEntry track)
        {
            // Title is copied as given, but a null artist or album becomes an empty string.
            MusicTrack syncTrack = new MusicTrack(TrackSource.AndroidDevice);
            syncTrack.Tag = track;
            syncTrack.Size = track.Size;
            syncTrack.Title = track.Title;
            syncTrack.Artist = track.Artist ?? "";
            syncTrack.Album = track.Album ?? "";
            syncTrack.TrackNumber = track.TrackNumber;
            // With no data path, Extension is left unset.
            if (!string.IsNullOrWhiteSpace(track.DataPath))
            {
                // Replace invalid file name characters before taking the extension
                string fixedName = string.Join("_", track.DataPath.Split(System.IO.Path.GetInvalidFileNameChars()));
                syncTrack.Extension = System.IO.Path.GetExtension(fixedName);
            }
            return syncTrack;
        }

        /// <summary>
        /// Builds the string used to match a sync track
        /// </summary>
        /// <param name="extensionlessFilename">Extensionless filename</param>
        /// <param name="albumId_Album">Album</param>
        /// <param name="id">Track id</param>
        /// <returns>The lookup string</returns>
        public static string BuildKey(string extensionlessFilename, string albumId_Album, string id)
        {
            // Lower-cased, so keys match whatever the case of the parts.
            return $"{id}_{albumId_Album}_{extensionlessFilename}".ToLowerInvariant();
        }
    }
}
