/*
 * Fills a text template from an Artist in the same way as the album converter: the binding
 * parameter or a resource default is scanned for placeholders, and each one is replaced with
 * artist data or a fallback. A non-Artist value gives an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using was.droidtransfer.features.converters;
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.converters;
public class ArtistToPlaybackInfoConverter : Microsoft.UI.Xaml.Data.IValueConverter
{
	/// <summary>
	/// SKIPCOUNT, TOTALDURATION and AVERAGEDURATION match here but have no case below, so they
	/// become the UnknownVariable text.
	/// </summary>
	private static readonly Regex _variableRegex = new Regex(@"\{(?<variables>ALBUMCOUNT|SKIPCOUNT|YEAR|TOTALDURATION|ENTRYCOUNT|AVERAGEDURATION|ARTISTNAME)\}");

	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is not Artist artist)
			return String.Empty;

		StringBuilder sb = new StringBuilder(parameter as string ?? DroidTransfer_Resources.ArtistPlaybackInfoSlot);
		foreach (string name in _variableRegex.Matches(sb.ToString()).Select(e => e.Value).Distinct())
		{
			switch (name.ToLower())
			{
				case "{artistname}":
					sb.Replace(name, artist.Name ?? DroidTransfer_Resources.UnknownArtist);
					break;
				case "{albumcount}":
					// The counts are nullable: null is not equal to 1, so it takes the plural
					// format and GetValueOrDefault prints it as 0.
					sb.Replace(name, artist.NumberOfAlbums == 1 ? DroidTransfer_Resources.AlbumCountSingular : String.Format(DroidTransfer_Resources.AlbumCountX, artist.NumberOfAlbums.GetValueOrDefault()));
					break;
				case "{entrycount}":
					// Same singular and plural rule as the album count, applied to the track
					// count.
					sb.Replace(name, artist.NumberOfTracks == 1 ? DroidTransfer_Resources.EntryCountSingular : String.Format(DroidTransfer_Resources.EntryCountX, artist.NumberOfTracks.GetValueOrDefault()));
					break;
				case "{year}":
					// Artists carry no year here, so the placeholder always shows DefaultYear.
					sb.Replace(name, DroidTransfer_Resources.DefaultYear);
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
