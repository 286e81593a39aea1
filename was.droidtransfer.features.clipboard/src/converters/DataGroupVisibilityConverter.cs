/*
 * Decides whether a group-level element is shown: it is visible only for the History group, so
 * anything bound through this converter stays hidden for the Current group.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.clipboard.data;

namespace was.droidtransfer.features.clipboard.converters;

internal class DataGroupVisibilityConverter : IValueConverter
{
    public object Convert(object value,
        Type targetType,
        object parameter,
        string language)
    {
        // Anything that is not a ClipboardDataGroup, and any key other than History, collapses the
        // element.
        if (value is not ClipboardDataGroup group) return Visibility.Collapsed;
        return group.Key switch
        {
            ClipboardDataGroupType.Current => Visibility.Collapsed,
            ClipboardDataGroupType.History => Visibility.Visible,
            _ => Visibility.Collapsed
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
