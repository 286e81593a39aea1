/*
 * Turns a ClipboardDataType into the localized header text shown above a clipboard item in XAML
 * binding; only Text and Html have their own resource strings.
 */
using Microsoft.UI.Xaml.Data;
using was.android.connect.common.clipboard;
using static was.droidtransfer.features.clipboard.Properties.Strings;

namespace was.droidtransfer.features.clipboard.converters;

internal class ClipboardDataTypeTextConverter : IValueConverter
{
    public object Convert(object value,
        Type targetType,
        object parameter,
        string language)
    {
        // Null or any other object gives an empty header instead of an exception, and Url or other
        // unmatched types do the same.
        if (value is not ClipboardDataType type) return string.Empty;
        return type switch
        {
            ClipboardDataType.Text => Common_History_ItemHeader_Text,
            ClipboardDataType.Html => Common_History_ItemHeader_Html,
            _ => string.Empty
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotImplementedException();
    }
}
