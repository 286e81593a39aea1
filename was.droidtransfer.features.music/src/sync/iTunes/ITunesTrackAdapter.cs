/*
 * Pairs an iTunes library track with an Android audio entry, and either one can be the starting
 * side. Each constructor passes its source to the base class. The two CreateTrack overloads turn a
 * source into a MusicTrack: iTunes fields are copied one by one, and Android entries go through
 * TrackFactory.
 */
using was.droidtransfer.features.music.sync.iTunes.itlreader;
using was.android.connect.common.media;
using was.droidtransfer.features.music.sync.iTunes.itlreader.Helpers;

namespace was.droidtransfer.features.music.sync.iTunes;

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
        track.Title = t.Title;
        track.Artist = t.Artist;
        track.AlbumArtist = t.AlbumArtist;
        track.Genre = t.Genre;
        track.TrackNumber = t.TrackNumber;
        track.Size = t.Size;
        track.TrackId = t.SongId;
        // A year of zero or less becomes an empty string rather than "0".
        track.Year = t.Year > 0 ? t.Year.ToString() : "";
        // The persistent id identifies the track in the library; null becomes an empty string.
        track.SourceId = t.PersistentId ?? "";
        track.Bitrate = "";
        track.FilePath = ITLTrackHelper.getLocation(t);
        track.Album = t.Album;
        if (!string.IsNullOrWhiteSpace(track.FilePath))
        {
            // Invalid file-name characters, path separators included, become underscores before
            // Path.GetExtension runs, so the extension is whatever follows the last dot of the
            // flattened path: C:\Music\a.mp3 becomes C__Music_a.mp3 and gives .mp3.
            var name = string.Join("_", track.FilePath.Split(Path.GetInvalidFileNameChars()));
            track.Extension = Path.GetExtension(name);
        }

        return track;
    }

    protected override MusicTrack CreateTrack(AudioMediaEntry t)
    {
        return TrackFactory.FromAndroidEntry(t);
    }
}
