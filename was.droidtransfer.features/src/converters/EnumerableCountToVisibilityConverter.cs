namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Data;
    using System;
    using System.Collections;

    /// <summary>
    /// Converts an IEnumerable to Visibility based on whether it contains items
    /// Returns Visible if the enumerable has items, Collapsed if it's empty
    /// </summary>
    public class EnumerableCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Unlike CollectionToHasItemsBoolConverter, this match is case-sensitive, so only
            // lowercase invert flips the result.
            bool invert = parameter is string param && param == "invert";

            // Handle IEnumerable
            if (value is IEnumerable enumerable)
            {
                // Check if any items exist
                var enumerator = enumerable.GetEnumerator();
                bool hasItems = enumerator.MoveNext();

                return hasItems
                    ? (invert ? Visibility.Collapsed : Visibility.Visible)
                    : (invert ? Visibility.Visible : Visibility.Collapsed);
            }

            // Handle IList (which might be implementing IEnumerable)
            if (value is IList list && list.Count > 0)
            {
                return invert ? Visibility.Collapsed : Visibility.Visible;
            }

            // Default to collapsed if no items found
            return invert ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
