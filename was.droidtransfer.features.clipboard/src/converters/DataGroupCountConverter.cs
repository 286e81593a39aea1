/*
 * Produces the localized count caption for a clipboard group in XAML binding, based on how many
 * items the group holds.
 */
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.clipboard.data;
using static was.droidtransfer.features.clipboard.Properties.Strings;

namespace was.droidtransfer.features.clipboard.converters;

internal class DataGroupCountConverter : IValueConverter
{
    public object Convert(object value,
        Type targetType,
        object parameter,
        string language)
    {
        if (value is not ClipboardDataGroup group) return string.Empty;

        // Zero items give an empty caption and one item uses the single-item string; larger counts
        // are passed to the multi string as its format argument, so 4 items are formatted with 4.
        return group.Items.Count switch
        {
            0 => string.Empty,
            1 => Common_History_HistoryGroupHeader_Single,
            _ => String.Format(Common_History_HistoryGroupHeader_Multi, group.Items.Count)
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
