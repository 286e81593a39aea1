/*
 * Chooses the brush for a call-log row from the entry's call state. Answered calls get a brush
 * taken from the application's resource dictionary under a name read from the string table.
 * Missed, blocked, rejected and voicemail calls get a red brush, and anything else falls back to
 * the same resource as answered calls.
 */
using System;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;

namespace was.droidtransfer.features.calllogs.converters;

internal class CallLogBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var entry = value as CallLogEntry;
        
        // A value that is not a CallLogEntry, including null, skips the switch and gets the
        // answered-call resource.
        if (entry != null)
        {
            switch (entry.GetCallState())
            {
                case CallState.IncomingAnswered:
                case CallState.OutgoingAnswered:
                    return Application.Current.Resources[StringTable.Lookup(31231)];
                case CallState.IncomingMissed:
                case CallState.OutgoingMissed:
                case CallState.Blocked:
                case CallState.Rejected:
                case CallState.VoiceMail:
                    // A new SolidColorBrush is created on every conversion in these states.
                    return new SolidColorBrush(Colors.Red);
            }
        }

        return Application.Current.Resources[StringTable.Lookup(31231)];
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
