/*
 * Formats a DateTime as a short date string in the current culture; for any other value it returns
 * the parameter when it is a string, otherwise an empty string. Converting back throws.
 */
namespace was.droidtransfer.features.converters
{
    using System;
    using Microsoft.UI.Xaml.Data;

    internal class DateToShortDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            string result;

            if (value is DateTime @date)
            {
                result = @date.ToShortDateString();
            }
            else
            {
                // The parameter acts as fallback text, e.g. "Unknown" shown for a null date.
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
