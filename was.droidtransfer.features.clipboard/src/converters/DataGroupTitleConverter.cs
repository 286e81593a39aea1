/*
 * Picks the localized header for a clipboard group from its key, so the Current and History groups
 * built by ClipboardDataCollection get different titles.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.clipboard.data;
using static was.droidtransfer.features.clipboard.Properties.Strings;

namespace was.droidtransfer.features.clipboard.converters;

internal class DataGroupTitleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Input that is not a ClipboardDataGroup, such as null during binding, gives an empty
        // title, and so does any unmatched key.
        if (value is not ClipboardDataGroup group) return string.Empty;
        return group.Key switch
        {
            ClipboardDataGroupType.Current => Common_History_CurrentGroupHeader,
            ClipboardDataGroupType.History => Common_History_HistoryGroupHeader,
            _ => string.Empty
        };
    }

    public object ConvertBack(object value,
        Type targetType,
        object parameter,
        string language)
    {
        throw new NotImplementedException();
    }
}
