/*
 * Returns one of two string-table texts for a CallLog, depending on whether it has more than one
 * participant.
 */
using System;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.calllogs.data;

namespace was.droidtransfer.features.calllogs.converters;

internal class CallLogGroupTextConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var callLog = value as CallLog;

        // Null, non-CallLog values and logs with zero or one participant all get the
        // single-participant text.
        if (callLog == null || callLog.Participants.Count <= 1)
        {
            return StringTable.Lookup(31138);
        }

        return StringTable.Lookup(17135);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
