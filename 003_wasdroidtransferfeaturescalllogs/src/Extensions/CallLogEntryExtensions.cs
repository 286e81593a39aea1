using System;
using was.android.connect.common.calllog;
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
            CallLogType.Answered => entry.Duration > 0 ? CallState.Incoming : CallState.IncomingMissed,
            CallLogType.Outgoing => entry.Duration > 0 ? CallState.Outgoing : CallState.OutgoingNotAnswered,
            CallLogType.Missed => CallState.IncomingMissed,
            CallLogType.VoiceMail => CallState.VoiceMail,
            CallLogType.Rejected => CallState.Rejected,
            CallLogType.Blocked => CallState.Blocked,
            CallLogType.AnsweredExternally => entry.Duration > 0 ? CallState.Incoming : CallState.IncomingMissed,
            _ => CallState.IncomingMissed,
        };
    }

    public static DateTime DateAsDateTime(this CallLogEntry entry)
    {
        // Date holds milliseconds since the Unix epoch in UTC; 0 falls back to the current time.
        // Example: 86400000 is 1970-01-02 00:00 UTC, then shown in local time.
        return (entry.Date == 0 ? DateTime.Now : DateTime.UnixEpoch.AddMilliseconds(entry.Date)).ToLocalTime();
    }
}
