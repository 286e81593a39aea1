/*
 * Value converters for one-way XAML bindings that turn dates, Ical.Net events and calendar
 * property lists into display text or a colour brush. Each converter works on its own and has no
 * shared state. Input of the wrong type is handled without throwing: it is passed through, or
 * null, an empty string or "Transparent" is returned. Converting back is not supported; it returns
 * null, except for the date-range converter, which throws.
 */
using Ical.Net.CalendarComponents;
using Microsoft.UI.Xaml.Data;
using System;

namespace was.droidtransfer.features.calendars.converters;

internal class DateToLongStringConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not a DateTime is returned unchanged, so a string or null in the binding is
    /// shown as it is.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        DateTime dateTime;
        if (value is DateTime dt)
        {
            dateTime = dt;
        }
        else
        {
            return value;
        }

        return dateTime.ToLongDateString();
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }
}
internal class EventTimeRangeConverter : IValueConverter
{
    /// <summary>
    /// Returns the short start and end times of an event. For an all-day event, it returns the
    /// binding parameter's text in place of times, and null when there is no parameter.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not CalendarEvent ev) return null;
        if (ev.IsAllDay)
        {
            return parameter?.ToString();
        }
        // A missing Start or End gives an empty side, such as "10:00 - ".
        return $"{ev.Start?.Value.ToShortTimeString()} - {ev.End?.Value.ToShortTimeString()}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }
}
internal class EventDateRangeConverter : IValueConverter
{
    /// <summary>
    /// Builds the date text for an event. An event without both ends, or a value that is not an
    /// event, gives an empty string. An all-day end date is treated as exclusive. Example: start on
    /// day 1 and end at midnight of day 3 is 48 hours, so the end is kept; it then becomes day 2 at
    /// 23:59:59, and the text shows day 1 – day 2.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not CalendarEvent ev) return string.Empty;
        if (ev.Start == null || ev.End == null) return string.Empty;

        if (ev.IsAllDay)
        {
            DateTime start = ev.Start.Value.Date;
            DateTime end = ev.End.Value.Date;

            if (start != end)
            {
                TimeSpan diff = (end - start);
                if (diff.TotalHours <= 24)
                {
                    // An all-day span of at most one day is shown as its start day alone.
                    end = start;
                }
            }
            if (end.TimeOfDay == TimeSpan.Zero)
            {
                // Because end is always a date here, this always runs. When end equals start it
                // moves one second before start; the negative difference then passes the check
                // below, which yields the single-day text.
                end = end.AddSeconds(-1);
            }
            if (start != end)
            {
                TimeSpan diff = (end - start);
                if (diff.TotalHours <= 24)
                {
                    return $"{start:dd MMMM yyyy} {parameter}";
                }
            }
            return $"{start:dd MMMM yyyy} – {end:dd MMMM yyyy} {parameter}";
        }
        // A timed event that ends on its start day shows its date once, followed by both times.
        if (ev.Start.Value.Date == ev.End.Value.Date)
            return $"{ev.Start.Value.ToShortDateString()} {ev.Start.Value.ToShortTimeString()} – {ev.End.Value.ToShortTimeString()}";
        return $"{ev.Start.Value.ToShortDateString()} {ev.Start.Value.ToShortTimeString()} – {ev.End.Value.ToShortDateString()} {ev.End.Value.ToShortTimeString()}";
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        throw new NotSupportedException();
    }
}
internal class CalendarPropertyValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        if (value is not Ical.Net.CalendarPropertyList props) return null;
        // Reads the calendar's name, stored under the key "NAME"; any other value type gives null.
        if (!props.ContainsKey("NAME")) return null;
        return props["NAME"]?.Value as string;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }
}
internal class ColorBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // Returns the string "Transparent" rather than a brush when there is no colour. Only a
        // parsed colour becomes a SolidColorBrush.
        if (value is not Ical.Net.CalendarPropertyList props) return "Transparent";
        if (!props.ContainsKey("COLOR")) return "Transparent";
        string? colorStr = props["COLOR"]?.Value as string;
        if (colorStr == null) return "Transparent";
        return ParseColor(colorStr);
    }
    private static Microsoft.UI.Xaml.Media.SolidColorBrush ParseColor(string inputStr)
    {
        // Strips every '#', so "#FF8800" and "FF8800" both parse to red 255, green 136, blue 0.
        // Eight-digit values and non-hex text fall through to white.
        inputStr = inputStr.Replace("#", "");

        if (inputStr.Length == 6// RGB
            && byte.TryParse(inputStr[0..2], System.Globalization.NumberStyles.HexNumber, null, out var red)
            && byte.TryParse(inputStr[2..4], System.Globalization.NumberStyles.HexNumber, null, out var green)
            && byte.TryParse(inputStr[4..6], System.Globalization.NumberStyles.HexNumber, null, out var blue))
        {
            return new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, red, green, blue));
        }
        // error - return white
        return new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.ColorHelper.FromArgb(255, 255, 255, 255));
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        return null;
    }
}
