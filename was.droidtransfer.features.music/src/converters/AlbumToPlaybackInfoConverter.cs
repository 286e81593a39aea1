/*
 * Turns an Album into a display line by filling a text template with the album's values. The
 * template is the binding parameter when it is a string, otherwise a resource default. Each
 * distinct placeholder the regex finds is replaced in a StringBuilder by a value or a fallback
 * resource. Anything that is not an Album gives an empty string, and converting back throws.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using was.droidtransfer.features.converters;
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.converters;
public class AlbumToPlaybackInfoConverter : Microsoft.UI.Xaml.Data.IValueConverter
{
	/// <summary>
	/// The pattern is case-sensitive, so only upper-case placeholders such as {YEAR} match; the
	/// switch then compares them lower-cased. SKIPCOUNT matches but has no case, so it gets the
	/// UnknownVariable text.
	/// </summary>
	private static readonly Regex _variableRegex = new Regex(@"\{(?<variables>SKIPCOUNT|INDEX|YEAR|TOTALDURATION|ARTISTNAME|ENTRYCOUNT|GENRE|ALBUMNAME)\}");

	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is not Album album)
			return String.Empty;

		StringBuilder sb = new StringBuilder(parameter as string ?? DroidTransfer_Resources.AlbumPlaybackInfoSlot);
		// Matches scan a snapshot of the template, so inserted values are never rescanned.
		// Distinct handles each placeholder once, because Replace already swaps every occurrence.
		foreach (string name in _variableRegex.Matches(sb.ToString()).Select(e => e.Value).Distinct())
		{
			switch (name.ToLower())
			{
				case "{artistname}":
					sb.Replace(name, album.AlbumArtist ?? DroidTransfer_Resources.UnknownArtist);
					break;
				case "{albumname}":
					sb.Replace(name, album.Name ?? Properties.Resources.UnknownAlbum);
					break;
				case "{genre}":
					sb.Replace(name, album.Genre ?? DroidTransfer_Resources.UnknownGenre);
					break;
				case "{index}":
					sb.Replace(name, DroidTransfer_Resources.DefaultIndex);
					break;
				case "{year}":
					// A year of 0 or below uses DefaultYear; 1999 gives "1999".
					sb.Replace(name, album.Year > 0 ? album.Year.ToString() : DroidTransfer_Resources.DefaultYear);
					break;
				case "{totalduration}":
					// RunTime is divided by 1000.0 (185000 gives 185.0) and formatted by
					// DurationToStringConverter with parameter 0 before being wrapped in
					// DurationX.
					sb.Replace(name, string.Format(DroidTransfer_Resources.DurationX, new DurationToStringConverter().Convert(album.RunTime / 1000.0, typeof(string), 0, language)));
					break;
				case "{entrycount}":
					// Only a count of exactly 1 uses the singular text; 0 or 12 go through
					// EntryCountX.
					sb.Replace(name, album.TrackCount == 1 ? DroidTransfer_Resources.EntryCountSingular : String.Format(DroidTransfer_Resources.EntryCountX, album.TrackCount));
					break;
				default:
					sb.Replace(name, DroidTransfer_Resources.UnknownVariable);
					break;
			}
		}

		return sb.ToString();
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}
