/*
 * Formats int, long and uint values with NumberFormatter.Format for display; there is no reverse
 * conversion.
 */
namespace was.droidtransfer.features.converters
{
    using System;
    using Microsoft.UI.Xaml.Data;

    internal class NumberToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is int intValue)
            {
                return NumberFormatter.Format(intValue);
            }

            if (value is long longValue)
            {
                return NumberFormatter.Format(longValue);
            }

            if (value is uint uintValue)
            {
                return NumberFormatter.Format(uintValue);
            }

            // Any other value, e.g. null, a double or a boxed short, matches no pattern above and
            // shows the parameter string, or empty text when there is none.
            return parameter as string ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
