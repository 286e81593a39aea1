using System.IO;

namespace was.droidtransfer.features.music.sync.local;

internal sealed class LocalTrackBuilder : TrackPair<WindowsMusicItem, was.android.connect.common.media.AudioMediaEntry>
{
	public bool HasSourceItem => Holder179.icq(firstSource, null);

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
		// Missing tags become empty strings, so later comparisons never see null for artist,
		// album, genre or comment.
		MusicTrack track = Holder166.ibq(TrackSource.Local);
		Holder181.icu(track, Holder180.ics(item));
		Holder168.ibu(track, Holder182.icw(item));
		Holder169.ibw(track, Holder183.icy(item) ?? "");
		Holder170.iby(track, Holder184.ida(item) ?? "");
		Holder171.ica(track, Holder185.idc(item) ?? "");
		Holder187.idg(track, Holder186.ide(item) ?? "");
		Holder172.icc(track, Holder188.idi(item));
		MusicTrack result = track;
		// Blank paths skip this step and the track gets no extension set.
		if (!string.IsNullOrWhiteSpace(Holder180.ics(item)))
		{
			// Invalid file-name characters are joined out before taking the extension, so
			// Path.GetExtension works on a cleaned name.
			string arg = string.Join(StringTable.flb(26705), Holder180.ics(item).Split(Path.GetInvalidFileNameChars()));
			Holder173.ice(result, Path.GetExtension(arg));
		}
		return result;
	}

	protected override MusicTrack CreateTrack(was.android.connect.common.media.AudioMediaEntry entry)
	{
		return Holder189.idk(entry);
	}
}
