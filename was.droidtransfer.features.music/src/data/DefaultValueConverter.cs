using System;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.music.converters;

namespace was.droidtransfer.features.music.data;

/// <summary>
/// The album header texts of MusicContentAlbumDetailPage (key DefaultArtistValue): the parameter, else
/// Default, names the text. DefaultAlbumName gives the album's name, DefaultAlbumArtist its album
/// artist, each with the unknown text from the resources when empty; any other name (AlbumDetails)
/// gives the album's playback info.
/// </summary>
public class DefaultValueConverter : IValueConverter
{
	/// <summary>
	/// Set by the markup; the unknown texts always come from the run-time resources.
	/// </summary>
	public bool UseRunTimeResources { get; set; }

	public string Default { get; set; }

	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is not Album album)
			return string.Empty;

		switch (parameter as string ?? Default)
		{
			case "DefaultAlbumName":
				return string.IsNullOrEmpty(album.Name) ? Properties.Resources.UnknownAlbum : album.Name;
			case "DefaultAlbumArtist":
				return string.IsNullOrEmpty(album.AlbumArtist) ? Properties.Resources.UnknownArtist : album.AlbumArtist;
			default:
				return new AlbumToPlaybackInfoConverter().Convert(album, targetType, null, language);
		}
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}
