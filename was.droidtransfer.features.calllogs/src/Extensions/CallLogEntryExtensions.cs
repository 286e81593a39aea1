using System;
using System.Net;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.converters;
using was.droidtransfer.features.calllogs.data;

namespace was.droidtransfer.features.calllogs.Extensions;

public static class CallLogEntryExtensions
{
    public static CallState GetCallState(this CallLogEntry entry)
    {
        // A zero-duration answered or externally answered call counts as missed, as does any type
        // not listed. Outgoing calls with zero duration count as not answered.
        return entry.CallLogEntryType switch
        {
            CallLogType.Answered => entry.Duration > 0 ? CallState.IncomingAnswered : CallState.IncomingMissed,
            CallLogType.Outgoing => entry.Duration > 0 ? CallState.OutgoingAnswered : CallState.OutgoingMissed,
            CallLogType.Missed => CallState.IncomingMissed,
            CallLogType.VoiceMail => CallState.VoiceMail,
            CallLogType.Rejected => CallState.Rejected,
            CallLogType.Blocked => CallState.Blocked,
            CallLogType.AnsweredExternally => entry.Duration > 0 ? CallState.IncomingAnswered : CallState.IncomingMissed,
            _ => CallState.IncomingMissed,
        };
    }

    public static DateTime DateAsDateTime(this CallLogEntry entry)
    {
        // Date holds milliseconds since the Unix epoch in UTC; 0 falls back to the current time.
        // Example: 86400000 is 1970-01-02 00:00 UTC, then shown in local time.
        return (entry.Date == 0 ? DateTime.Now : DateTime.UnixEpoch.AddMilliseconds(entry.Date)).ToLocalTime();
    }

    /// <summary>
    /// The caller's name for an HTML page, as the CSV export chooses it: the entry's name, else its
    /// number.
    /// </summary>
    public static string GetNameHTMLEncoded(this CallLogEntry entry)
    {
        return WebUtility.HtmlEncode(entry.DisplayName ?? entry.Number ?? string.Empty);
    }

    /// <summary>
    /// The call's state text for an HTML page: the same text the details pane shows under a call.
    /// </summary>
    public static string GetCallStateHTMLEncoded(this CallLogEntry entry)
    {
        return WebUtility.HtmlEncode(CallLogSubtitleConverter.GetSubtitle(entry));
    }
}
