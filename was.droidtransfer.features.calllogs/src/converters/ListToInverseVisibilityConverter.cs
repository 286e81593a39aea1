/*
 * Returns a boolean telling whether a collection has any items. The result is flipped when the
 * binding parameter equals one particular string-table value.
 */
using System;
using System.Collections;
using Microsoft.UI.Xaml.Data;

namespace was.droidtransfer.features.calllogs.converters;

internal class ListToInverseVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        bool invert;
        string option = parameter as string;

        invert = option != null && option == StringTable.Lookup(31012);

        var enumerable = value as IEnumerable;

        if (enumerable != null)
        {
            // Only MoveNext on a fresh enumerator is used, so a lazy or large sequence is never
            // walked past its first item.
            var enumerator = enumerable.GetEnumerator();

            if (enumerator.MoveNext())
            {
                return !invert;
            }
        }

        var list = value as IList;

        if (list != null && list.Count > 0)
        {
            return !invert;
        }

        // Null, non-collection values and empty collections all return invert: false normally,
        // true when inverted.
        return invert;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
