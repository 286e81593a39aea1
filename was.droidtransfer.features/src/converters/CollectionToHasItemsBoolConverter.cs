namespace was.droidtransfer.features.converters
{
    using System;
    using System.Collections;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml;

    public class CollectionToHasItemsBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // Collections are non-empty only when Count is above zero. Any other non-null object
            // counts as true and null counts as false.
            bool isObjectInstantiatedAndNotEmpty = value is ICollection collection ? collection.Count > 0 :
                                                 value is ItemCollection itemCollection ?  itemCollection.Count > 0 : value != null ? true : false;

            // If passed a string in the `parameter` coordinate, and it's equal to "Invert", then flip the boolean
            if (parameter is string parameterString && parameterString.Equals("Invert", StringComparison.OrdinalIgnoreCase))
            {
                isObjectInstantiatedAndNotEmpty = !isObjectInstantiatedAndNotEmpty;
            }

            // If the target type is specifically Visibility, return Visibility enum instead
            if (targetType == typeof(Visibility))
            {
                return isObjectInstantiatedAndNotEmpty ? Visibility.Visible : Visibility.Collapsed;
            }

            return isObjectInstantiatedAndNotEmpty;
        }
        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
