/*
 * Turns events received as common calendar records into Ical.Net events, and gathers the events of
 * several calendars into per-day groups inside a time window set by a view mode. ToCalendarEvent
 * resolves the time zone through TimezoneToIana, converts epoch milliseconds with
 * DateFromMilliSec, and uses DateFromDuration to get the end when none is given. GroupEventsByDate
 * filters events to the window and expands recurring ones into single-occurrence copies through
 * GetCalendarEvent. It then sorts them into CalendarItemGroup lists keyed by start date. The only
 * shared state is the static time-zone cache, which keeps its entries across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using was.android.connect.common.calendars;
using Calendar = Ical.Net.Calendar;
using CalendarEvent = Ical.Net.CalendarComponents.CalendarEvent;

namespace was.droidtransfer.features.calendars.data;

internal static class CalendarHelper
{
    /// <summary>
    /// Maps each incoming zone string to the system zone Id found for it. Only successful lookups
    /// are stored, so a string that fails is searched again on every call.
    /// </summary>
    private static readonly Dictionary<string, string> IanaTimeZoneCache = new();

    /// <summary>
    /// Returns null when the start is missing or non-positive, or when an epoch end time cannot be
    /// converted. A missing zone falls back to the local zone's Id.
    /// </summary>
    public static CalendarEvent? ToCalendarEvent(global::was.android.connect.common.calendars.CalendarEvent calendarEvent, string fallbackColor = "FFFFFF")
    {
        string timezone = TimezoneToIana(calendarEvent.Timezone) ?? TimeZoneInfo.Local.Id;
        DateTime dateStart = DateFromMilliSec(calendarEvent.DateStart, timezone);
        if (dateStart == DateTime.MinValue)
            return null;
        // An end of 0 means the record has an ISO 8601 duration instead. The end is then derived
        // from the start, for example "PT1H" gives start plus one hour.
        DateTime dateEnd = calendarEvent.DateEnd == 0 ? DateFromDuration(calendarEvent.Duration, dateStart) : DateFromMilliSec(calendarEvent.DateEnd, timezone);
        if (dateEnd == DateTime.MaxValue)
            return null;

        // A reversed pair is swapped so that Start never comes after End.
        if (dateEnd < dateStart)
            (dateStart, dateEnd) = (dateEnd, dateStart);

        CalendarEvent newEvent = new()
        {
            Start = new CalDateTime(dateStart, timezone, !calendarEvent.IsAllDay),
            End = new CalDateTime(dateEnd, timezone, !calendarEvent.IsAllDay),
            Summary = calendarEvent.Title,
            Description = calendarEvent.Description,
            Location = calendarEvent.Location,
            Properties = { new CalendarProperty("COLOR", calendarEvent.Color != 0 ? (16777215 & calendarEvent.Color).ToString("X6") : fallbackColor) }
        };
        if (!string.IsNullOrWhiteSpace(calendarEvent.Organizer))
        {
            newEvent.Organizer = new Organizer()
            {
                CommonName = calendarEvent.Organizer,
            };
        }

        if (calendarEvent.ReccuringRule != null)
            newEvent.RecurrenceRules.Add(new RecurrencePattern(FilterParameter(calendarEvent.ReccuringRule)));
        // Any alarm flag becomes a single display alarm 15 minutes before the start.
        if (calendarEvent.HasAlarm)
        {
            newEvent.Alarms.Add(new Alarm()
            {
                Action = "DISPLAY",
                Trigger = new Trigger(new Duration(minutes: -15))
            });
        }

        return newEvent;
    }
    private static string FilterParameter(string parameter)
    {
        // Drops every ';'-separated field that starts with TZID, case-insensitively. For example,
        // "FREQ=WEEKLY;TZID=X;COUNT=3" becomes "FREQ=WEEKLY;COUNT=3" before it is parsed as a
        // recurrence pattern.
        return
                string.Join(';',
                parameter.Split(';').Where(field => !field.StartsWith("TZID", StringComparison.OrdinalIgnoreCase)));
    }
    /// <summary>
    /// The window runs from midnight of fromDateTimeStart up to, but not including, the mode's
    /// limit. If includeAllOccurrences is false, each recurring event gives only its first
    /// occurrence in the window. Any failure returns the groups built so far, which may be an empty
    /// list.
    /// </summary>
    public static IReadOnlyList<CalendarItemGroup> GroupEventsByDate(IEnumerable<Calendar> calendars, DateTime fromDateTimeStart, CalendarEventViewMode mode, bool includeAllOccurrences)
    {
        List<CalendarItemGroup> events = [];
        try
        {
            fromDateTimeStart = fromDateTimeStart.Date;
            DateTime calMaxDateTime = GetMaximumDateTime(fromDateTimeStart, mode);
            List<CalendarEvent> calendarEvents = [];

            foreach (var newCalendar in calendars)
            {
                // Single events before the window are left out; recurring ones stay, as later
                // occurrences may fall inside it.
                var relevant = newCalendar.Events
                    .Where(evt => evt.RecurrenceRules.Count > 0 || evt.Start?.Value >= fromDateTimeStart);

                foreach (CalendarEvent evt in relevant)
                {
                    if (evt.RecurrenceRules.Count > 0)
                    {
                        try
                        {
                            var options = new Ical.Net.Evaluation.EvaluationOptions();
                            options.MaxUnmatchedIncrementsLimit = 1000;
                            // Expansion starts at the window start converted to UTC. The
                            // unmatched-increment limit caps how long a rule that never matches is
                            // stepped through.
                            var occurrences = evt.GetOccurrences(new CalDateTime(fromDateTimeStart.ToUniversalTime(), false), options);
                            // Occurrences are taken lazily in start order and stop at the first
                            // one past the window end.
                            occurrences = occurrences.TakeWhile(o => o.Period.StartTime.Value < calMaxDateTime);
                            var items = includeAllOccurrences ? occurrences : occurrences.Take(1);
                            foreach (var item in items)
                            {
                                var newEvent = GetCalendarEvent(item, evt);
                                calendarEvents.Add(newEvent);
                            }
                        }
                        catch (ArithmeticException)
                        {
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (evt.Start.Value < calMaxDateTime)
                    {
                        calendarEvents.Add(evt);
                    }
                }
            }

            foreach (CalendarItemGroup group in calendarEvents
                .GroupBy(e => e.Start?.Date)
                .OrderBy(g => g.Key)
                .Select(g => new CalendarItemGroup(g)
                {
                    Key = g.Key,
                }))
            {
                // Within a day, all-day events come first, then timed ones by start.
                CalendarItemGroup sortedGroup = new(group.OrderBy(o => !o.IsAllDay).ThenBy(o => o.DtStart))
                {
                    Key = group.Key,
                };
                events.Add(sortedGroup);
            }

            return events;
        }
        catch (Exception)
        {
            return events;
        }
    }
    /// <summary>
    /// An unknown mode returns the start itself, an empty window that lets no event through.
    /// DistantFuture counts ten years from today when the start lies in the past.
    /// </summary>
    private static DateTime GetMaximumDateTime(DateTime startDate, CalendarEventViewMode mode)
    {
        return mode switch
        {
            CalendarEventViewMode.Day => startDate.AddDays(1),
            CalendarEventViewMode.Week => startDate.AddDays(7),
            CalendarEventViewMode.Month => startDate.AddMonths(1),
            CalendarEventViewMode.Year => startDate.AddYears(1),
            CalendarEventViewMode.Future => startDate.AddYears(5),
            CalendarEventViewMode.DistantFuture => (startDate < DateTime.Today.Date ? DateTime.Today.Date : startDate).AddYears(10),
            _ => startDate,
        };
    }

    private static CalendarEvent GetCalendarEvent(Occurrence occurrence, CalendarEvent original)
    {
        CalendarEvent newEvent = original.Copy<CalendarEvent>();
        newEvent.Start = occurrence.Period.StartTime;
        // An occurrence without an explicit end takes the end computed from the event's duration.
        newEvent.End = occurrence.Period.EndTime != null ? occurrence.Period.EndTime : occurrence.Period.EffectiveEndTime;

        // Marks the copy as one expanded occurrence of a recurring event. It repeats no more, and
        // its start (RECURRENCE-ID) tells it from the series' other occurrences.
        newEvent.RecurrenceRules.Clear();
        newEvent.RecurrenceId = occurrence.Period.StartTime;
        newEvent.Properties.Add(new CalendarProperty("X-RECURRING", 1));

        return newEvent;
    }

    private static DateTime DateFromDuration(string stringDateTime, DateTime startDateTime)
    {
        DateTime result = startDateTime;
        // Null, text shorter than three characters, or text that does not start with "P" leaves
        // the start unchanged.
        if (stringDateTime == null || stringDateTime.Length < 3 || !stringDateTime.StartsWith("P"))
            return result;

        string numStr = "";
        int timePart = stringDateTime.IndexOf('T');

        for (int i = 1; i < stringDateTime.Length; i++)
        {
            char chr = stringDateTime[i];
            if (char.IsDigit(chr))
            {
                numStr += chr;
            }
            else
            {
                // A letter with no number before it, such as the 'T', is skipped. Any other
                // unlisted letter discards the number that comes before it.
                if (numStr.Length > 0 && int.TryParse(numStr, out var num))
                {
                    // Each number applies to the letter that follows it; "P1DT2H" adds one day
                    // then two hours. 'M' means months before the 'T' and minutes after it,
                    // and 'W' means weeks.
                    switch (chr)
                    {
                        case 'Y':
                            result = result.AddYears(num);
                            break;

                        case 'M':
                            result = timePart >= 0 && i > timePart ? result.AddMinutes(num) : result.AddMonths(num);
                            break;

                        case 'W':
                            result = result.AddDays(7 * num);
                            break;

                        case 'D':
                            result = result.AddDays(num);
                            break;

                        case 'H':
                            result = result.AddHours(num);
                            break;

                        case 'S':
                            result = result.AddSeconds(num);
                            break;
                    }
                    numStr = "";
                }
            }
        }
        return result;
    }
    private static DateTime DateFromMilliSec(long milliseconds, string timezone)
    {
        try
        {
            // A zero or negative value means no time was given. ToCalendarEvent rejects the event
            // when it gets MinValue.
            if (milliseconds <= 0) return DateTime.MinValue;

            // Start from Unix epoch (1970-01-01T00:00:00Z)
            DateTime utcDateTime = DateTime.UnixEpoch.AddMilliseconds(milliseconds);

            try
            {
                TimeZoneInfo timeZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
                if (timeZone != null)
                    return TimeZoneInfo.ConvertTime(utcDateTime, timeZone);
            }
            catch (Exception) { }
            // A zone Id that cannot be found or converted falls back to local time instead of
            // failing.
            return TimeZoneInfo.ConvertTime(utcDateTime, TimeZoneInfo.Local);
        }
        catch (Exception)
        {
            // MaxValue marks an epoch value that cannot be converted, for example one too large to
            // add to the epoch.
            return DateTime.MaxValue;
        }
    }
    /// <summary>
    /// The first pass accepts any Id the system recognises. The second pass takes the text after
    /// the last '/', lower-cased, and returns the first system zone whose display name contains it;
    /// for example, "Europe/Paris" searches for "paris".
    /// </summary>
    private static string? TimezoneToIana(string? timezone)
    {
        if (string.IsNullOrWhiteSpace(timezone))
            return null;
        try
        {
            if (IanaTimeZoneCache.TryGetValue(timezone, out string? fromCache))
                return fromCache;
            var ianaZone = TimeZoneInfo.FindSystemTimeZoneById(timezone);
            if (ianaZone != null)
            {
                IanaTimeZoneCache[timezone] = ianaZone.Id;
                return ianaZone.Id;
            }
        }
        catch (OutOfMemoryException) { return null; }
        catch (System.Security.SecurityException) { return null; }
        catch (Exception) { }

        try
        {
            string locationSearch = (timezone.Trim('/').Contains('/') ? timezone.Split('/').Last() : timezone).ToLower();

            foreach (TimeZoneInfo timeZone in TimeZoneInfo.GetSystemTimeZones())
            {
                if (timeZone.DisplayName.ToLower().Contains(locationSearch))
                {
                    IanaTimeZoneCache[timezone] = timeZone.Id;
                    return timeZone.Id;
                }
            }
        }
        catch (Exception) { }

        return null;
    }
}

/// <summary>
/// A list of calendars with a Key that can be bound as one group in a grouped view.
/// </summary>
public class CalendarGroup : List<Ical.Net.Calendar>
{
    public object Key { get; set; }

    public CalendarGroup(IEnumerable<Ical.Net.Calendar> items) : base(items)
    {
    }
}
/// <summary>
/// One day's events; GroupEventsByDate sets Key to the start date shared by all of them.
/// </summary>
internal class CalendarItemGroup : List<CalendarEvent>
{
    public object Key { get; set; }

    public CalendarItemGroup(IEnumerable<CalendarEvent> items) : base(items)
    {
    }
}
