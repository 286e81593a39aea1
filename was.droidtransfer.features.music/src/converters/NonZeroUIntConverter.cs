/*
 * Shows a nonzero uint followed by a period, so 3 becomes "3."; zero or any value that is not a
 * uint becomes an empty string.
 */
using System;
using Microsoft.UI.Xaml.Data;

namespace was.droidtransfer.features.music.converters;

class NonZeroUIntConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is uint i)
        {
            if (i != 0)
            {
                return $"{i}.";
            }
        }
        return string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
