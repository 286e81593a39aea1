/*
 * Applies the same emptiness test as ListToInverseVisibilityConverter but returns a Visibility. A
 * non-empty collection is Visible and anything else is Collapsed. The two are swapped when the
 * parameter matches this converter's own string-table value, which is read under a different key
 * from the boolean converter's.
 */
using System;
using System.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;

namespace was.droidtransfer.features.calllogs.converters;

internal class ListToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        bool invert;
        string option = parameter as string;

        // Any other parameter, including null or a non-string, keeps the normal mapping.
        invert = option != null && option == StringTable.Lookup(31174);

        var enumerable = value as IEnumerable;

        if (enumerable != null)
        {
            var enumerator = enumerable.GetEnumerator();

            if (enumerator.MoveNext())
            {
                return invert ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        var list = value as IList;

        if (list != null && list.Count > 0)
        {
            return invert ? Visibility.Collapsed : Visibility.Visible;
        }

        // Null, non-collection and empty values end here.
        return invert ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
