/*
 * Builds a one-line title for a call-log entry. It first forms a caller text from the trimmed
 * display name and number, then applies a string-table format chosen by call state. Most formats
 * combine the caller with the entry's date and time.
 */
using System;
using Microsoft.UI.Xaml.Data;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;

namespace was.droidtransfer.features.calllogs.converters;

internal class CallLogTitleConverter : IValueConverter
{
    public static string BuildTitle(CallLogEntry entry)
    {
        // Both values are trimmed before they are compared, so a name that matches the number
        // apart from surrounding spaces is shown only once.
        var displayName = entry.DisplayName?.Trim();

        string caller;

        // A whitespace-only display name trims to an empty string, not null. It still takes this
        // branch and yields an empty name, followed by the number when one exists.
        if (displayName != null)
        {
            var number = entry.Number?.Trim();

            if (number != null && number != displayName)
            {
                // The name comes first, then the number placed between two string-table pieces.
                caller = displayName + StringTable.Lookup(32461) + number + StringTable.Lookup(32262);
            }
            else
            {
                caller = displayName;
            }
        }
        else
        {
            var number = entry.Number?.Trim();

            if (number != null)
            {
                caller = number;
            }
            else
            {
                // With neither a name nor a number, a fixed string-table text stands in for the
                // caller.
                caller = StringTable.Lookup(17222);
            }
        }

        // The entry's LastUpdatedTime supplies both the date and the time parts of the title.
        var time = entry.LastUpdatedTime;
        var title = string.Empty;

        // Incoming, missed and rejected calls share one format, and outgoing answered and missed
        // calls share another. Both pass an extra string-table value as the first argument.
        // Blocked titles carry only the caller, with no date or time.
        switch (entry.GetCallState())
        {
            case CallState.IncomingAnswered:
            case CallState.IncomingMissed:
            case CallState.Rejected:
                title = string.Format(StringTable.Lookup(17838), StringTable.Lookup(9123), caller, time.ToShortDateString(), time.ToShortTimeString());
                break;
            case CallState.OutgoingAnswered:
            case CallState.OutgoingMissed:
                title = string.Format(StringTable.Lookup(17902), StringTable.Lookup(9123), caller, time.ToShortDateString(), time.ToShortTimeString());
                break;
            case CallState.Blocked:
                title = string.Format(StringTable.Lookup(17934), caller);
                break;
            case CallState.VoiceMail:
                title = string.Format(StringTable.Lookup(17648), caller, time.ToShortDateString(), time.ToShortTimeString());
                break;
            default:
                title = StringTable.Lookup(18043);
                break;
        }

        return title;
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var entry = value as CallLogEntry;

        if (entry == null)
        {
            // Same fallback text as an unrecognised call state in BuildTitle.
            return StringTable.Lookup(18043);
        }

        return BuildTitle(entry);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
