/*
 * Holds the details of one music track, with its origin fixed when the track is created and read
 * back through IsFromAndroidDevice, IsFromITunes and IsLocal. Every other value is a plain
 * settable property that whoever builds the track fills in.
 */
namespace was.droidtransfer.features.music.sync;

internal sealed class MusicTrack
{
	/// <summary>
	/// Readonly, so a track keeps the origin its constructor received for its whole life.
	/// </summary>
	private readonly TrackSource source;

	private long size;

	private string title;

	private string artist;

	private string album;

	private string genre;

	private string filePath;

	private int trackNumber;

	private string comment;

	private object tag;

	public long Size
	{
		get
		{
			return size;
		}
		set
		{
			size = value;
		}
	}

	public string Title
	{
		get
		{
			return title;
		}
		set
		{
			title = value;
		}
	}

	public string Artist
	{
		get
		{
			return artist;
		}
		set
		{
			artist = value;
		}
	}

	public string Album
	{
		get
		{
			return album;
		}
		set
		{
			album = value;
		}
	}

	public string Genre
	{
		get
		{
			return genre;
		}
		set
		{
			genre = value;
		}
	}

	public string FilePath
	{
		get
		{
			return filePath;
		}
		set
		{
			filePath = value;
		}
	}

	public int TrackNumber
	{
		get
		{
			return trackNumber;
		}
		set
		{
			trackNumber = value;
		}
	}

	public string Comment
	{
		get
		{
			return comment;
		}
		set
		{
			comment = value;
		}
	}

	/// <summary>
	/// Each of these three flags compares against the stored source, so a source other than these
	/// three values makes all of them false.
	/// </summary>
	public bool IsFromAndroidDevice => source == TrackSource.AndroidDevice;

	public bool IsFromITunes => source == TrackSource.ITunes;

	public bool IsLocal => source == TrackSource.Local;

	public object Tag
	{
		get
		{
			return tag;
		}
		set
		{
			tag = value;
		}
	}

	public string AlbumArtist { get; set; }
	public string Year { get; set; }
	public int TrackId { get; set; }
	public string SourceId { get; set; }
	public string Bitrate { get; set; }
	public string Extension { get; set; }
	/// <summary>
	/// Set for a phone track whose copy failed before, so the sync reports it instead of copying
	/// it again.
	/// </summary>
	public bool? IsProblematicTrack { get; set; }
	public bool IsIncluded
	{
		get
		{
			return isIncluded;
		}
		set
		{
			isIncluded = value;
		}
	}

	/// <summary>
	/// Starts true, so a new track counts as included until a caller clears it.
	/// </summary>
	private bool isIncluded = true;

	public MusicTrack(TrackSource source)
	{
		this.source = source;
	}
}
