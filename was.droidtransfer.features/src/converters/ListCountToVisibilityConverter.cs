using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections;

namespace was.droidtransfer.features.converters
{
    // NB: A helper - e.g. the top 3 contacts can be easily painted by binding a Visiblity from this converter...
    public sealed class ListCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is not IList list)
            {
                return Visibility.Collapsed; // Return collapsed for null or non-lists
            }

            int minCount = 1; // Default to 1 if no parameter is provided
            // The parameter sets the minimum count needed to show the element. For example, 3
            // shows it only when the list holds at least 3 items.
            if (parameter is string paramString && paramString.Length > 0)
            {
                try
                {
                    // A non-numeric parameter falls back to a minimum of 1. A value of 0 or less
                    // makes every list visible, including an empty one.
                    minCount = int.Parse(paramString);
                }
                catch (Exception)
                {
                    // Fall back to default value if parameter parsing fails
                }
            }

            return list.Count >= minCount ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
