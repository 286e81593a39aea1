using System.Text.Json;
using Ical.Net.DataTypes;
using was.droidtransfer.features.calendars.data;
using was.droidtransfer.features.calendars.export;
using Xunit;
using PhoneEvent = was.android.connect.common.calendars.CalendarEvent;

namespace Tests.Calendars;

/// <summary>
/// Calendars read from the stand-in phone (CalendarFetcher), grouped by day (CalendarHelper) and
/// chosen for export (CalendarExporter). The .ics writer (CalendarIcsExporter) reads the copy-to-PC
/// overwrite setting from WinRT's ApplicationData, so it doesn't run here: each calendar it is handed
/// counts as a success or a failure, and a calendar skipped before it as neither.
/// </summary>
[Collection("StandInPhone")]
public class CalendarsTests
{
    private static long Ms(int month, int day, int hour = 0) =>
        new DateTimeOffset(2030, month, day, hour, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds();

    private static object[] PhoneCalendars() =>
    [
        new
        {
            Id = 7, DisplayName = "Work", Color = unchecked((int)0xFF3366CC),
            Events = new[]
            {
                new PhoneEvent { Title = "Standup", Timezone = "UTC", DateStart = Ms(1, 7, 9), DateEnd = Ms(1, 7, 10), ReccuringRule = "FREQ=DAILY;COUNT=3", HasAlarm = true },
                new PhoneEvent { Title = "Offsite", Timezone = "UTC", DateStart = Ms(1, 9), DateEnd = Ms(1, 10), IsAllDay = true },
                // No end: the end comes from the duration, thirty minutes and 1800 seconds.
                new PhoneEvent { Title = "Review", Timezone = "UTC", DateStart = Ms(1, 10, 14), Duration = "PT30M1800S", Location = "Room 2" },
                // No start: left out.
                new PhoneEvent { Title = "Broken", Timezone = "UTC" },
            }
        },
        new
        {
            Id = 3, DisplayName = "Family", Color = 0,
            Events = new[]
            {
                new PhoneEvent { Title = "Dinner", Timezone = "UTC", DateStart = Ms(2, 1, 19), DateEnd = Ms(2, 1, 21), Description = "At home" },
                new PhoneEvent { Title = "Trip", Timezone = "UTC", DateStart = Ms(3, 1), DateEnd = Ms(3, 3), IsAllDay = true },
            }
        },
        // A calendar without events is left out.
        new { Id = 9, DisplayName = "Empty", Color = 0, Events = Array.Empty<PhoneEvent>() },
    ];

    private static async Task<List<Ical.Net.Calendar>> FetchAsync(string folder)
    {
        File.WriteAllText(Path.Combine(folder, "calendars.json"), JsonSerializer.Serialize(PhoneCalendars()));
        return await CalendarFetcher.GetCalendarsAsync(await StandInPhone.ConnectAsync(folder));
    }

    [Fact]
    public async Task CalendarsWithTheirEventsAreFetchedFromThePhone()
    {
        var calendars = await FetchAsync(Directory.CreateTempSubdirectory("phone013-").FullName);

        // Sorted by name, each named (NAME) and keyed (CALID) as the page and the exporters read them.
        Assert.Equal(["Family", "Work"], calendars.Select(c => c.Properties["NAME"].Value));
        Assert.Equal([3L, 7L], calendars.Select(c => c.Properties["CALID"].Value));
        var work = calendars[1];
        Assert.Equal(["Standup", "Offsite", "Review"], work.Events.Select(e => e.Summary));
        var standup = work.Events[0];
        Assert.Equal(Duration.FromMinutes(-15), Assert.Single(standup.Alarms).Trigger.Duration);
        Assert.Equal("3366CC", work.Events[2].Properties["COLOR"].Value.ToString()!.ToUpperInvariant());
        Assert.Equal(new DateTime(2030, 1, 10, 15, 0, 0), work.Events[2].End.AsUtc);
    }

    [Fact]
    public async Task EventsAreGroupedByDayWithRecurrencesExpanded()
    {
        var calendars = await FetchAsync(Directory.CreateTempSubdirectory("phone013-").FullName);

        // A week from 8 January: the standup began on the 7th and recurs on the 8th and 9th; the
        // family's events in February and March lie beyond it.
        var groups = CalendarHelper.GroupEventsByDate(calendars, new DateTime(2030, 1, 8), CalendarEventViewMode.Week, true);

        Assert.Equal([new DateOnly(2030, 1, 8), new DateOnly(2030, 1, 9), new DateOnly(2030, 1, 10)],
            groups.Select(g => (DateOnly)g.Key));
        // All-day events come first in a day.
        Assert.Equal([["Standup"], ["Offsite", "Standup"], ["Review"]], groups.Select(g => g.Select(e => e.Summary).ToArray()));
        // Each occurrence stands alone, as "export selected" writes it: no repeat rule, its start as its RECURRENCE-ID.
        var standups = groups.SelectMany(g => g).Where(e => e.Summary == "Standup").ToList();
        Assert.All(standups, standup => Assert.Empty(standup.RecurrenceRules));
        Assert.Equal(standups.Select(standup => standup.Start), standups.Select(standup => standup.RecurrenceId));
    }

    [Fact]
    public async Task AnEmptyExportAsksThePageAndFollowsItsAnswer()
    {
        var folder = Directory.CreateTempSubdirectory("phone013-").FullName;
        var calendars = await FetchAsync(folder);
        var asked = 0;
        async Task<int> ExportAsync((DateTime, CalendarEventViewMode)? answer)
        {
            var exporter = new CalendarExporter { DestinationPath = folder };
            // Neither calendar has an event on 20 January.
            await exporter.ExportAsync(calendars, ExportFormat.Partial, new DateTime(2030, 1, 20), CalendarEventViewMode.Day,
                () => { asked++; return Task.FromResult(answer); });
            return exporter.SuccessCount + exporter.FailureCount;
        }

        // No answer skips each calendar; a range exports it.
        Assert.Equal(0, await ExportAsync(null));
        Assert.Equal(2, await ExportAsync((new DateTime(2030, 1, 1), CalendarEventViewMode.Year)));
        Assert.Equal(4, asked);
    }

    [Fact]
    public async Task ExportAllKeepsASeriesBegunBeforeTheDate()
    {
        var folder = Directory.CreateTempSubdirectory("phone013-").FullName;
        var work = (await FetchAsync(folder))[1];
        var exporter = new CalendarExporter { DestinationPath = folder };
        var asked = false;

        // From 11 January the work calendar holds only the standup series begun on the 7th: kept, so
        // the calendar is not empty and the page is not asked.
        await exporter.ExportAsync([work], ExportFormat.Full, new DateTime(2030, 1, 11), CalendarEventViewMode.Day,
            () => { asked = true; return Task.FromResult<(DateTime, CalendarEventViewMode)?>(null); });

        Assert.False(asked);
    }
}
