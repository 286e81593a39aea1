using System;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.converters;

/// <summary>
/// The artist header texts of MusicContentArtistDetailPage: the parameter Artist gives the artist's
/// name (the unknown-artist text when it has none); any other (SongInfo) its playback info.
/// </summary>
public class CombineArtistAndAlbumArtistConverter : IValueConverter
{
	public object Convert(object value, Type targetType, object parameter, string language)
	{
		if (value is not Artist artist)
			return string.Empty;

		return parameter as string == "Artist"
			? artist.Name ?? DroidTransfer_Resources.UnknownArtist
			: new ArtistToPlaybackInfoConverter().Convert(artist, targetType, null, language);
	}

	public object ConvertBack(object value, Type targetType, object parameter, string language)
	{
		throw new NotSupportedException();
	}
}
