/*
 * Three one-way XAML value converters for the photos views. One fades a selected item to 0.3
 * opacity, one turns a PhotosAlbum into a display label taken from the resource strings, and one
 * maps an album or album type to the text "Right" or "Left". Each ConvertBack throws
 * NotImplementedException.
 */
using Microsoft.UI.Xaml.Data;
using System;
using was.droidtransfer.features.photos;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.converters
{
    class BoolToOpacityConverter : IValueConverter
    {
        /// <summary>
        /// Only a bool input can dim the item: true gives 0.3 and false gives 1.0. Null or any
        /// other type leaves full opacity 1.0, because enabled stays false.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, string? language)
        {
            bool selected = false;
            bool enabled;
            if (value is bool)
            {
                selected = (bool)value;
                enabled = true;
            }
            else
            {
                enabled = false;
            }

            return enabled && selected ? 0.3 : 1.0;
        }

        public object? ConvertBack(object? value, Type targetType,
            object? parameter, string? language)
            => throw new NotImplementedException();
    }

    class AlbumTypeToTextConverter : IValueConverter
    {
        /// <summary>
        /// Input that is not an album yields an empty string rather than null, so a bound text
        /// shows nothing. Library albums get a label chosen by LibraryType, and both Undefined and
        /// any unlisted value fall back to the all-photos label. Every non-library album type reads
        /// as Album.
        /// </summary>
        public object Convert(object? value, Type? targetType, object? parameter, string? lang)
        {
            if (value is not PhotosAlbum album)
                return String.Empty;

            var type = album.AlbumType;
            switch (type)
            {
                case PhotosAlbumType.Library:
                {
                    switch(album.LibraryType)
                    {
                        case PhotosLibraryType.Undefined:
                            return Properties.Resources.LibraryAllPhotos;
                        case PhotosLibraryType.Main:
                            return Properties.Resources.LibraryUserCreatedPhotos;
                        case PhotosLibraryType.Images:
                            return Properties.Resources.LibraryImages;
                        case PhotosLibraryType.Video:
                            return Properties.Resources.LibraryVideos;
                        case PhotosLibraryType.RecentlyAdded:
                            return Properties.Resources.LibraryRecentlyAssignedPhotos;
                        case PhotosLibraryType.Raw:
                            return Properties.Resources.LibraryRaw;
                        default:
                            return Properties.Resources.LibraryAllPhotos;
                    }
                }
                case PhotosAlbumType.Album:
                    return Properties.Resources.Album;
                default:
                    return Properties.Resources.Album;
            }
        }

        public object ConvertBack(object? value, Type? targetType, object? parameter, string? lang)
            => throw new NotImplementedException();
    }
    class AlbumToIconConverter : IValueConverter
    {
        public object Convert(object? value, Type? targetType, object? parameter, string? lang)
        {
            // Accepts either a bare PhotosAlbumType or a PhotosAlbum, whose AlbumType is read.
            // Anything else, including null, is treated as Album and so gives "Left".
            var alignment = value is PhotosAlbumType ? (PhotosAlbumType)value :
                value is PhotosAlbum ? ((PhotosAlbum)value).AlbumType : PhotosAlbumType.Album;

            return alignment switch
            {
                PhotosAlbumType.Library => "Right",
                PhotosAlbumType.Album => "Left",
                _ => "Left",
            };
        }

        public object ConvertBack(object? value, Type? targetType, object? parameter, string? lang)
            => throw new NotImplementedException();
    }
}
