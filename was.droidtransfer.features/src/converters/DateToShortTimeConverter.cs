/*
 * Formats a DateTime with ToShortTimeString, which follows the current culture's short time
 * pattern. A null or non-DateTime value returns the parameter if it is a string, so a binding can
 * supply its own placeholder text, and an empty string otherwise; there is no reverse conversion.
 */
using Microsoft.UI.Xaml.Data;
using System;

namespace was.droidtransfer.features.converters
{
    internal class DateToShortTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string result;

            if (value is DateTime @date)
            {
                result = @date.ToShortTimeString();
            }
            else
            {
                if (parameter is string)
                {
                    result = parameter as string;
                }
                else
                {
                    result = string.Empty;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
