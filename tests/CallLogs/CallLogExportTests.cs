/*
 * Exports one sample call log to CSV through CallLogExportWorker, the way the page does for one
 * selected contact, and checks the rows it writes. Each export test builds its options, runs the
 * worker in a fresh temporary folder, and captures the event raised when copying ends. It then
 * reads the file back before the folder is deleted. Separate tests cover the date filter, the
 * sample-only limit and the ordering of logs by their latest call.
 */
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.export;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using Xunit;

namespace Tests.CallLogs;

/// <summary>
/// Call-log export as the page runs it for one selected contact: the worker writes every call of the
/// log into the named file. Only CSV runs here: the HTML page, a log's display name (so text search,
/// name sort and one file per contact) read the hidden string table, which throws on this machine.
/// </summary>
public class CallLogExportTests
{
    /// <summary>
    /// Dates are local times in March 2024, turned into Unix milliseconds, the form
    /// CallLogEntry.Date holds.
    /// </summary>
    private static long At(int day, int hour) =>
        new DateTimeOffset(new DateTime(2024, 3, day, hour, 0, 0, DateTimeKind.Local)).ToUnixTimeMilliseconds();

    /// <summary>
    /// Four calls from one number on the 1st to the 4th of March: answered, missed with a blank
    /// name, outgoing, and blocked.
    /// </summary>
    private static CallLog Anna()
    {
        var log = new CallLog();
        log.Entries.AddRange(
        [
            new CallLogEntry { Number = "+49 30 1234", DisplayName = "Berg, Anna", Duration = 65, CallLogEntryType = CallLogType.Answered, Date = At(1, 9) },
            new CallLogEntry { Number = "+49 30 1234", DisplayName = "", Duration = 0, CallLogEntryType = CallLogType.Missed, Date = At(2, 10) },
            new CallLogEntry { Number = "+49 30 1234", DisplayName = "Berg, Anna", Duration = 0, CallLogEntryType = CallLogType.Outgoing, Date = At(3, 11) },
            new CallLogEntry { Number = "+49 30 1234", DisplayName = "Berg, Anna", Duration = 0, CallLogEntryType = CallLogType.Blocked, Date = At(4, 12) },
        ]);
        return log;
    }

    /// <summary>
    /// The configure callback runs on the options before the worker sees them, so a test can set
    /// flags such as ExportAllDates or IsSampleOnly.
    /// </summary>
    private static async Task<(string[] Lines, CopyEventArgs Done)> ExportCsvAsync(CallLog log, Action<CallLogExportOptions>? configure = null, DateFilterOptions? filter = null)
    {
        var folder = Directory.CreateTempSubdirectory("calllogs-").FullName;
        try
        {
            var options = new CallLogExportOptions(folder, "Anna.csv", filter);
            configure?.Invoke(options);
            var worker = new CallLogExportWorker([log]);
            CopyEventArgs? done = null;
            // The handler keeps the last CopyEventArgs raised, and the tests read its status once
            // ExportAsync has returned.
            worker.OnAllItemsCopied += (s, e) => done = e;
            await worker.ExportAsync(CallLogExportFormat.CSV, options);
            // The file is read inside the try because the finally deletes the whole folder.
            return (File.ReadAllLines(Path.Combine(folder, "Anna.csv")), done!);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public async Task CallsAreWrittenToCsvAndReadBack()
    {
        var (lines, done) = await ExportCsvAsync(Anna());

        Assert.Equal(ECopyStatus.OK, done.CopyStatus);
        Assert.StartsWith("Export data label call log name,Export data label call log number,", lines[0]);
        // One row per call, oldest first; the blocked call is left out.
        Assert.Equal(4, lines.Length);
        // Fields holding a comma or other text are quoted, while the type labels and the duration
        // are written bare.
        Assert.StartsWith("\"Berg, Anna\",\"+49 30 1234\",Export call type incoming,Export call type answered,65,", lines[1]);
        // The call without a name keeps its number.
        Assert.StartsWith(",\"+49 30 1234\",Export call type incoming,Export call type missed,0,", lines[2]);
        Assert.StartsWith("\"Berg, Anna\",\"+49 30 1234\",Export call type outgoing,Export call type unanswered,0,", lines[3]);
        // The trailing comma shows the row's last column is empty.
        Assert.EndsWith(",", lines[3]);
    }

    [Fact]
    public async Task OnlyCallsInTheDateFilterAreExported()
    {
        // From midnight on the 2nd to 23:59:59 on the 3rd, only the missed call (the 2nd) and the
        // outgoing call (the 3rd) fall inside.
        var filter = new DateFilterOptions(new DateTime(2024, 3, 2), new DateTime(2024, 3, 3, 23, 59, 59));

        var (lines, _) = await ExportCsvAsync(Anna(), filter: filter);

        // The header plus those two rows.
        Assert.Equal(3, lines.Length);
        Assert.Contains("missed", lines[1]);
        Assert.Contains("unanswered", lines[2]);

        // Exporting all dates ignores the filter.
        Assert.Equal(4, (await ExportCsvAsync(Anna(), o => o.ExportAllDates = true, filter)).Lines.Length);
    }

    [Fact]
    public async Task AnUnlicensedExportHoldsTwoCallsAndTheUpgradeNotice()
    {
        var (lines, _) = await ExportCsvAsync(Anna(), o => o.IsSampleOnly = true);

        // The sample holds two of the three exportable calls.
        Assert.Equal(2, lines.Count(l => l.Contains("+49 30 1234")));
        // The notice is the third line from the end.
        Assert.Equal("Sample end 1 2", lines[^3]);
    }

    [Fact]
    public void LogsSortByTheirLatestCallFirst()
    {
        CallLog Log(int day)
        {
            var log = new CallLog();
            // CompareByLastUpdated orders by LastUpdated, which here is taken from each log's
            // single entry.
            log.Entries.Add(new CallLogEntry { Date = At(day, 8), LastUpdatedTime = new DateTime(2024, 3, day) });
            return log;
        }
        var logs = new List<CallLog> { Log(1), Log(5), Log(3) };

        logs.Sort(CallLog.CompareByLastUpdated);

        // Days 1, 5 and 3 come out as 5, 3 and 1, with the newest first.
        Assert.Equal(new[] { 5, 3, 1 }, logs.Select(l => l.LastUpdated.Day));
    }
}
