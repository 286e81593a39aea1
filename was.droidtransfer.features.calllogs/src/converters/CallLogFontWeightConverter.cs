/*
 * Picks the font weight for a call-log row: semi-bold for calls that never connected, normal
 * otherwise.
 */
using System;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml.Data;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;

namespace was.droidtransfer.features.calllogs.converters;

internal class CallLogFontWeightConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        var entry = value as CallLogEntry;

        if (entry == null)
        {
            return FontWeights.Normal;
        }

        // Zero duration is checked before the call state, so an answered incoming call lasting 0
        // seconds is still shown semi-bold.
        if (entry.Duration == 0)
        {
            return FontWeights.SemiBold;
        }

        var callState = entry.GetCallState();

        // Only outgoing-missed and blocked add weight here; an incoming-missed entry with a
        // non-zero duration falls through to Normal.
        switch (callState)
        {
            case CallState.OutgoingMissed:
            case CallState.Blocked:
                return FontWeights.SemiBold;
        }

        return FontWeights.Normal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
