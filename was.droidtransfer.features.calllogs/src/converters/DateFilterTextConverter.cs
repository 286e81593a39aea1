/*
 * Turns a DateFilterOptions into a date-range text through a string-table format, or an empty
 * string when no range is set.
 */
using System;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.calllogs.converters;

internal class DateFilterTextConverter : IValueConverter
{
    public static string FormatDateRange(DateFilterOptions options)
    {
        // Without a range the text is empty, whatever the start and end dates hold.
        if (!options.HasRange)
        {
            return string.Empty;
        }

        // If StartDate or EndDate is null, the ?. yields null and string.Format inserts an empty
        // string in that slot.
        return string.Format(StringTable.Lookup(23197), options.StartDate?.ToShortDateString(), options.EndDate?.ToShortDateString());
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var options = value as DateFilterOptions;

        if (options == null)
        {
            return string.Empty;
        }

        return FormatDateRange(options);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
