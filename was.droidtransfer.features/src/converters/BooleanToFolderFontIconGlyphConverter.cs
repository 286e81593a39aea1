/*
 * Picks an icon glyph string for a boolean binding: true gives one glyph, while false, null or any
 * non-bool value gives the other. Converting back throws.
 */
namespace was.droidtransfer.features.converters
{
    using System;
    using Microsoft.UI.Xaml.Data;

    public class BooleanToFolderFontIconGlyphConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is bool b)
            {
                if (b)
                {
                    return "\ue838";
                }
            }

            return "\ue8b7";
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
