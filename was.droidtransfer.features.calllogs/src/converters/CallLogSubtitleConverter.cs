/*
 * Builds the second line of a call-log row. Missed, blocked and rejected calls get a localized
 * label from Resources. Other calls get a duration label joined by a string-table separator to the
 * call length from FormatDuration. GetSubtitle holds the rules and is static, so it can be used
 * without a binding. Convert only adds the null guard.
 */
using System;
using Microsoft.UI.Xaml.Data;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;
using was.droidtransfer.features.calllogs.Properties;

namespace was.droidtransfer.features.calllogs.converters;

internal class CallLogSubtitleConverter : IValueConverter
{
    public static string GetSubtitle(CallLogEntry entry)
    {
        switch (entry.GetCallState())
        {
            case CallState.IncomingAnswered:

                // An answered incoming call with zero duration is reported as missed, matching the
                // semi-bold weight CallLogFontWeightConverter gives such rows.
                if (entry.Duration == 0)
                {
                    return Resources.TextLabelMissedCall;
                }

                return Resources.TextLabelDuration + StringTable.Lookup(32257) + FormatDuration(entry.Duration);

            case CallState.IncomingMissed:
                return Resources.TextLabelMissedCall;

            case CallState.OutgoingAnswered:

                // The same zero-duration rule for outgoing calls, which then read as outgoing
                // missed calls.
                if (entry.Duration == 0)
                {
                    return Resources.TextLabelOutgoingMissedCall;
                }

                return Resources.TextLabelDuration + StringTable.Lookup(32257) +
                       FormatDuration(entry.Duration);

            case CallState.OutgoingMissed:
                return Resources.TextLabelOutgoingMissedCall;
            case CallState.Blocked:
                return Resources.TextLabelBlocked;
            case CallState.Rejected:
                return Resources.TextLabelRejected;
            case CallState.VoiceMail:

                // A voicemail with no length gets an empty subtitle rather than a missed-call
                // label.
                if (entry.Duration == 0)
                {
                    return string.Empty;
                }

                return Resources.TextLabelDuration + StringTable.Lookup(32257) +
                       FormatDuration(entry.Duration);

            default:
                return string.Empty;
        }
    }

    /// <summary>
    /// Treats duration as seconds, given the 60 and 3600 divisors. Below one hour it prints minutes
    /// and seconds; otherwise hours, minutes and seconds. Each number uses the same string-table
    /// format, and the parts are joined by the same string-table separator. Example: 3725 gives
    /// hours 1, remainder 125, minutes 2, seconds 5.
    /// </summary>
    public static string FormatDuration(long duration)
    {
        // Exactly 3600 takes the hour branch. Integer division truncates, so for non-negative
        // input each remainder stays between 0 and 59.
        if (duration < 60 * 60)
        {
            var total = duration;
            var minutes = total / 60;
            var seconds = total - minutes * 60;

            return $"{minutes.ToString(StringTable.Lookup(31220))}{StringTable.Lookup(31225)}{seconds.ToString(StringTable.Lookup(31220))}";
        }
        else
        {
            var total = duration;
            var hours = total / 3600;
            var remainder = total - (hours * 3600);
            var minutes = remainder / 60;
            var seconds = remainder - (minutes * 60);

            return $"{hours.ToString(StringTable.Lookup(31220))}{StringTable.Lookup(31225)}{minutes.ToString(StringTable.Lookup(31220))}{StringTable.Lookup(31225)}{seconds.ToString(StringTable.Lookup(31220))}";
        }
    }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var entry = value as CallLogEntry;

        if (entry == null)
        {
            return string.Empty;
        }

        return GetSubtitle(entry);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
