/*
 * Builds MusicTrack objects for either side of a pair that holds a Windows music file and an
 * Android audio entry. Local files become Local tracks with their tags copied, while Android
 * entries are converted by TrackFactory.FromAndroidEntry.
 */
using System.IO;

namespace was.droidtransfer.features.music.sync.local;

internal sealed class LocalTrackBuilder : TrackPair<WindowsMusicItem, was.android.connect.common.media.AudioMediaEntry>
{
	/// <summary>
	/// These report which side of the pair holds a value by checking the base fields for null.
	/// </summary>
	public bool HasSourceItem => firstSource != null;

	public bool HasMediaEntry => secondSource != null;

	public LocalTrackBuilder(WindowsMusicItem item)
		: base(item)
	{
	}

	public LocalTrackBuilder(was.android.connect.common.media.AudioMediaEntry entry)
		: base(entry)
	{
	}

	protected override MusicTrack CreateTrack(WindowsMusicItem item)
	{
		// Missing tags become empty strings, so later comparisons never see null for title,
		// artist, album or album artist.
		MusicTrack track = new MusicTrack(TrackSource.Local);
		track.FilePath = item.Path;
		track.Size = item.Size;
		track.Title = item.Title ?? "";
		track.Artist = item.Artist ?? "";
		track.Album = item.Album ?? "";
		track.AlbumArtist = item.AlbumArtist ?? "";
		track.TrackNumber = item.TrackNumber;
		// A blank or whitespace path leaves Extension null.
		if (!string.IsNullOrWhiteSpace(item.Path))
		{
			// Each invalid file-name character, directory separators included, is replaced by the
			// looked-up string, and the extension comes from the text after the last dot of the
			// rejoined string.
			string arg = string.Join(StringTable.Lookup(26705), item.Path.Split(Path.GetInvalidFileNameChars()));
			track.Extension = Path.GetExtension(arg);
		}
		return track;
	}

	protected override MusicTrack CreateTrack(was.android.connect.common.media.AudioMediaEntry entry)
	{
		// Android tracks get no empty-string defaults from this class, since only the factory
		// builds them.
		return TrackFactory.FromAndroidEntry(entry);
	}
}
