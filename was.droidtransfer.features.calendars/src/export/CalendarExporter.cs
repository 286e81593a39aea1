/*
 * Writes each chosen calendar to the destination as its own export, reporting progress through the
 * worker's start, complete and all-done events. For each calendar it selects the events to save,
 * asks the page for another range when none qualify, builds a copy holding those events plus the
 * calendar's own properties, and hands it to the writer. A failure on one calendar is counted and
 * the loop moves on; a missing destination or unknown format fails the whole run before any
 * calendar is touched. DestinationPath must be set before the call.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.calendars.data;
using was.azure.applicationinsights;
using CalendarEvent = Ical.Net.CalendarComponents.CalendarEvent;

namespace was.droidtransfer.features.calendars.export
{
    internal class CalendarExporter : CollectionOperationWorker<CalendarEvent>
    {
        internal async Task ExportAsync(
            IList<Ical.Net.Calendar> calendarsTosave,
            ExportFormat exportFormat,
            DateTime fromDate,
            CalendarEventViewMode calendarEventViewMode,
            Func<Task<(DateTime, CalendarEventViewMode)?>> promptEmptyExport)
        {
            // Counters are reset on each call, so a reused worker reports only this run;
            // TotalItemCount counts calendars, not events.
            this.SuccessCount = 0;
            this.FailureCount = 0;
            this.NumberOfItemsCopied = 0;
            this.TotalItemCount = calendarsTosave.Count;
            bool exportFailed = false;

            try
            {
                var destinationPath = DestinationPath;
                if (string.IsNullOrWhiteSpace(destinationPath))
                {
                    throw new InvalidOperationException(nameof(DestinationPath) + " was not set.");
                }

                // Both formats use the same ICS writer; they differ only in which events
                // EventsToSave selects.
                ICalendarExporter calendarWriter = exportFormat switch
                {
                    ExportFormat.Full => new CalendarIcsExporter(),
                    ExportFormat.Partial => new CalendarIcsExporter(),
                    _ => throw new InvalidOperationException("Unknown value for " + nameof(ExportFormat) + ".")
                };

                foreach (var calendar in calendarsTosave)
                {
                    // Cancellation is checked only between calendars, so a calendar already being
                    // written finishes first.
                    if (RequestCancelOperation)
                    {
                        break;
                    }

                    var saveSuccessful = false;
                    try
                    {
                        // NumberOfItemsCopied is incremented before the write, so it is the
                        // 1-based position of this calendar, e.g. 2 of 3, whether or not the save
                        // succeeds.
                        this.OnCopyItemStart(sender: this, new CopyEventArgs(destinationPath)
                        {
                            ItemIndex = ++this.NumberOfItemsCopied,
                            MaximumItemIndex = TotalItemCount
                        });

                        // A local function, so the retry after an empty result can reselect with
                        // the prompted date and view mode under the same rules.
                        List<CalendarEvent> EventsToSave(DateTime sinceDate, CalendarEventViewMode viewMode)
                        {
                            if (exportFormat == ExportFormat.Partial)
                            {
                                // Only a partial export expands recurrences from the start date; a
                                // full export keeps each event as stored.
                                return CalendarHelper.GroupEventsByDate(
                                        new[] { calendar },
                                        sinceDate,
                                        viewMode,
                                        exportFormat == ExportFormat.Partial)
                                    .SelectMany(x => x)
                                    .ToList();
                            }
                            else
                            {
                                // As the page lists them: a series stays, as later occurrences may
                                // fall after the start date; a single event only from that date on.
                                return calendar.Events
                                    .Where(x => x.RecurrenceRules.Count > 0 || x.Start?.Value >= sinceDate)
                                    .ToList();
                            }
                        }

                        List<CalendarEvent> eventsToSave = EventsToSave(fromDate, calendarEventViewMode);
                        if (eventsToSave.Count == 0)
                        {
                            // Nothing to export: the page answers with the range to export instead,
                            // or null to skip this calendar.
                            if (await promptEmptyExport() is not (DateTime sinceDate, CalendarEventViewMode viewMode))
                            {
                                // Skipping still runs the finally below, which reports this
                                // calendar as Fail without adding to FailureCount, and it also
                                // skips the pause at the end of the loop.
                                continue;
                            }
                            eventsToSave = EventsToSave(sinceDate, viewMode);
                        }

                        // A new calendar holds just the chosen events; of the source's properties
                        // only CalendarProperty entries, such as NAME, CALID and Color set when
                        // fetching, are carried over.
                        var calendarCopy = new Ical.Net.Calendar();
                        calendarCopy.Events.AddRange(eventsToSave);
                        foreach (var property in calendar.Properties.OfType<CalendarProperty>())
                        {
                            calendarCopy.AddProperty(property);
                        }

                        // A false return counts as a failure just like an exception below, and
                        // marks the whole run as failed.
                        saveSuccessful = calendarWriter.Export(calendarCopy, destinationPath);
                        if (!saveSuccessful)
                        {
                            exportFailed = true;
                            FailureCount++;
                        }
                        else if (saveSuccessful)
                        {
                            SuccessCount++;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception from one calendar, including one from the prompt, is logged
                        // and counted, and the loop goes on with the next calendar.
                        exportFailed = true;
                        this.FailureCount++;
                        ApplicationInsights.TrackException(e);
                    }
                    finally
                    {
                        // Runs for every calendar whose start was reported, whether saved, failed
                        // or skipped, pairing each start event with a complete event carrying the
                        // same index.
                        this.OnCopyItemComplete(
                            sender: this,
                            e: new(destinationPath)
                            {
                                ItemIndex = this.NumberOfItemsCopied,
                                MaximumItemIndex = this.TotalItemCount,
                                CopyStatus = saveSuccessful ? ECopyStatus.OK : ECopyStatus.Fail
                            });
                    }

                    // This 200 ms pause follows each calendar that was not skipped.
                    await Task.Delay(200);
                }
            }
            catch (Exception e)
            {
                // Reached for a missing destination, an unknown format, or anything thrown outside
                // one calendar's own handling; the completion event below still fires.
                exportFailed = true;
                ApplicationInsights.TrackException(e);
            }
            finally
            {
                // Cancellation outranks failure, so a run that both fails and is cancelled reports
                // Cancelled.
                OnAllCopyingComplete(
                    sender: this,
                    e: new CopyEventArgs(DestinationPath)
                    {
                        CopyStatus = RequestCancelOperation
                            ? ECopyStatus.Cancelled
                            : exportFailed
                                ? ECopyStatus.Fail
                                : ECopyStatus.OK
                    });
            }
        }
    }
}
