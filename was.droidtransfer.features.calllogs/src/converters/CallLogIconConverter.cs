/*
 * Maps a call-log entry's call state to an icon string from the string table. Incoming calls share
 * one icon whether answered or missed, and outgoing calls share another. Blocked, rejected and
 * voicemail calls each have their own icon.
 */
using System;
using Microsoft.UI.Xaml.Data;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;

namespace was.droidtransfer.features.calllogs.converters;

internal class CallLogIconConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var entry = value as CallLogEntry;
        
        // Null, a non-entry value and any state not listed in the switch all end at the fallback
        // string below the switch.
        if (entry != null)
        {
            switch (entry.GetCallState())
            {
                case CallState.IncomingAnswered:
                case CallState.IncomingMissed:
                    return StringTable.Lookup(31195);
                case CallState.OutgoingAnswered:
                case CallState.OutgoingMissed:
                    return StringTable.Lookup(31183);
                case CallState.Blocked:
                    return StringTable.Lookup(18124);
                case CallState.Rejected:
                    return StringTable.Lookup(17960);
                case CallState.VoiceMail:
                    return StringTable.Lookup(18039);
            }
        }

        return StringTable.Lookup(18043);
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
