namespace was.droidtransfer.features.converters
{
    using System;
    using System.Collections.Generic;
    using Microsoft.UI.Xaml.Data;

    /// <summary>
    /// Joins a list of strings (a contact's Org parts) into one line; null gives an empty string.
    /// </summary>
    public class ListToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return value is IEnumerable<string> items ? string.Join(", ", items) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotSupportedException();
        }
    }
}
