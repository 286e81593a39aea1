/*
 * Positive ints become true, zero and negatives false; back, true gives 1 and false 0. Values of
 * other boxed types, or null, throw.
 */
namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml.Data;
    using System;

    public class IntToBool : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language) => ((int)value) > 0;
        public object ConvertBack(object value, Type targetType, object parameter, string language) => (((bool)value) == true) ? 1 : 0;
    }
}
