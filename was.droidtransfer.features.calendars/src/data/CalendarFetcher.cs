/*
 * Fetches the device's calendars through the Android client and converts each into an Ical.Net
 * calendar. One request lists the calendars, then one request per calendar, in name order, fetches
 * its events, which are converted using that calendar's colour. A calendar is left out when its
 * event reply is not an event list or none of its events convert; an unusable calendar list yields
 * null instead of an empty list, so callers must check for null.
 */
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net;
using was.android.communication.client;
using was.android.connect.common.calendars;
using was.android.connect.common;
using was.azure.applicationinsights;
using Calendar = Ical.Net.Calendar;

namespace was.droidtransfer.features.calendars.data
{
    internal static class CalendarFetcher
    {
        public static async Task<List<Calendar>> GetCalendarsAsync(AndroidClient client)
        {
            var getCalendarsRequestName = "GetCalendars";

            // The same request name is used for the list and, with an id, for each calendar's
            // events; a null reply or any other reply type leaves calendarList null.
            var calendarList = (await client.SendAsync(new AndroidRequest(getCalendarsRequestName))		
                )?.responseObject as List<was.android.connect.common.calendars.Calendar>;

            if (calendarList is null)
            {
                ApplicationInsights.TrackTrace(
                    "GetCalendarsCommand did not return List<was.android.connect.common.calendars.Calendar>.",
                    SeverityLevel.Error,
                    new Dictionary<string, string>
                    {
                        ["activity"] = nameof(GetCalendarsAsync)
                    });

                return null;
            }

            var icalendarCalendars = new List<Calendar>(calendarList.Count);
            // Lowercasing makes the order case-insensitive; a calendar with no display name has a
            // null key and so sorts first.
            foreach (var calendar in calendarList.OrderBy(x => x.DisplayName?.ToLower()))
            {
                var askCalendarEventsResponse = await client.SendAsync(
                    new AndroidRequest(getCalendarsRequestName, calendar.Id),
                    RequestMode.User);     

                if (askCalendarEventsResponse?.responseObject is List<was.android.connect.common.calendars.CalendarEvent> events)
                {
                    var icalendarCalendar = new Calendar();
                    // Keeps only the low 24 RGB bits as six lowercase hex digits, e.g. 0xFF3366CC
                    // gives "3366cc"; a colour of 0 falls back to 7A7A7A.
                    string calendarColor = calendar.Color != 0 ? (calendar.Color & 0xffffff).ToString("x6") : "7A7A7A";
                    
                    foreach (var evt in events)
                    {
                        var calendarEvt = CalendarHelper.ToCalendarEvent(evt, calendarColor);

                        if (calendarEvt is not null)
                        {
                            icalendarCalendar.Events.Add(calendarEvt);
                        }
                    }

                    // Calendars left empty are dropped; kept ones get NAME, CALID and Color
                    // properties, which the exporter copies into each exported calendar.
                    if (icalendarCalendar.Events.Count > 0)
                    {
                        icalendarCalendar.AddProperty(new CalendarProperty("NAME", calendar.DisplayName ?? ""));
                        icalendarCalendar.AddProperty(new CalendarProperty("CALID", calendar.Id));
                        icalendarCalendar.AddProperty(new CalendarProperty(nameof(was.android.connect.common.calendars.Calendar.Color), calendarColor));
                        icalendarCalendars.Add(icalendarCalendar);
                    }
                }
            }
            return icalendarCalendars;
        }
    }
}
