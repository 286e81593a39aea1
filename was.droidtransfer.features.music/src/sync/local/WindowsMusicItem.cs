/*
 * Immutable record of one local music file's path, title, album, artists, track number and size;
 * equal fields compare equal.
 */
namespace was.droidtransfer.features.music.sync.local;

public record WindowsMusicItem(string Path, string Title, string Album, string Artist, string AlbumArtist, int TrackNumber, long Size);
