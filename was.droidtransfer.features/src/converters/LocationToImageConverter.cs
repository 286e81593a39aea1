/*
 * Maps a contact Location to an icon image: Phone and Tablet load their icon bytes from Icons and
 * decode them through ByteArrayToBitmapImageConverter, while any other Location or a non-Location
 * value gives null.
 */
namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml.Data;
    using System;
    using System.Collections.Generic;
    using was.std.android.contacts.data;

    internal class LocationToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is Location location)
            {
                // default image
                object img = null;

                // converts raw data bytes to BitmapImage
                ByteArrayToBitmapImageConverter converter = new ByteArrayToBitmapImageConverter();

                switch (location)
                {
                    case Location.Phone:
                        // The bytes are wrapped in a List<byte>, which that converter accepts; it
                        // ignores the target type and language, and yields null on empty bytes or
                        // a conversion error.
                        img = converter.Convert(new List<byte>(Icons.GetLocationPhoneIcon()), typeof(Microsoft.UI.Xaml.Media.Imaging.BitmapImage), null, null);
                        break;
                    case Location.Tablet:
                        img = converter.Convert(new List<byte>(Icons.GetLocationTabletIcon()), typeof(Microsoft.UI.Xaml.Media.Imaging.BitmapImage), null, null);
                        break;
                    // Other Location values keep img null, so no icon is shown.
                    default:
                        break;
                }
                return img; 
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
