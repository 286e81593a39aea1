/*
 * Wraps a Color value in a new SolidColorBrush; any other value, including null, yields null, as
 * does converting back.
 */
namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Media;
    using System;
    using Windows.UI;

    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // A non-Color value becomes a null Color?, so the next line returns null.
            var color = value is Color ? (Color)value : (Color?)null;
            return (color != null) ? new SolidColorBrush(color.Value) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            return null;
        }
    }
}
