namespace was.droidtransfer.features.music.sync.iTunes.itlreader;

/// <summary>
/// Represents an iTunes track from the ITL database.
/// </summary>
public class ITLTrack
{
    /// <summary>
    /// The database ID of the track.
    /// </summary>
    public int SongId { get; set; }

    /// <summary>
    /// The persistent ID of the track.
    /// </summary>
    public string PersistentId { get; set; }

    /// <summary>
    /// The track title.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// The track artist.
    /// </summary>
    public string Artist { get; set; }

    /// <summary>
    /// The track album.
    /// </summary>
    public string Album { get; set; }

    /// <summary>
    /// The track album artist.
    /// </summary>
    public string AlbumArtist { get; set; }

    /// <summary>
    /// The track genre.
    /// </summary>
    public string Genre { get; set; }

    /// <summary>
    /// The track kind.
    /// </summary>
    public string Kind { get; set; }

    /// <summary>
    /// The track file location.
    /// </summary>
    public string Location { get; set; }

    /// <summary>
    /// The track year.
    /// </summary>
    public ushort Year { get; set; }

    /// <summary>
    /// Track number within its album.
    /// </summary>
    public int TrackNumber { get; set; }

    /// <summary>
    /// Total number of tracks in the album.
    /// </summary>
    public int TrackCount { get; set; }

    /// <summary>
    /// Whether the track is hearted/loved.
    /// </summary>
    public bool IsLoved { get; set; }

    /// <summary>
    /// Whether the track is sourced from iCloud.
    /// </summary>
    public bool IsSourcedFromICloud { get; set; }

    /// <summary>
    /// Whether the track is from Apple Music.
    /// </summary>
    public bool IsAppleMusic { get; set; }

    /// <summary>
    /// Whether the track has been removed from Apple Music.
    /// </summary>
    public bool IsAppleMusicRemoved { get; set; }

    /// <summary>
    /// The track play count.
    /// </summary>
    public int PlayCount { get; set; }

    /// <summary>
    /// The track rating.
    /// </summary>
    public byte Rating { get; set; }

    /// <summary>
    /// The track file size.
    /// </summary>
    public int Size { get; set; }
}
