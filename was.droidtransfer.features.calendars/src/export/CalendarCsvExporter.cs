using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using System.Text;
using was.azure.applicationinsights;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.calendars.export
{
    /// <summary>
    /// Writes one CSV file per calendar, named after its NAME property, with one header row and one
    /// row per event ordered by start time.
    /// </summary>
    internal class CalendarCsvExporter : ICalendarExporter
    {
        /// <summary>
        /// Exports the provided calendar to a CSV file in the specified directory.
        /// </summary>
        /// <param name="calendar">The calendar to export</param>
        /// <param name="directoryPath">The destination directory path</param>
        /// <returns>True if successful, false if an error occurred</returns>
        public bool Export(Calendar calendar, string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return false;
            }

            try
            {
                // Content always holds at least the header row, so this check does not catch a
                // calendar with no events.
                string content = ConvertCalendarToCSV(calendar);

                if (string.IsNullOrWhiteSpace(content))
                {
                    return false;
                }

                // Verify content
                if (calendar.Properties["NAME"] == null || string.IsNullOrWhiteSpace(calendar.Properties["NAME"]?.Value as string))
                {
                    return false;
                }

                // The name is cleaned before use so characters invalid in file names do not make
                // the write fail.
                string saveFileName = $"{FileSystemUtilities.GetSafeFileName(calendar.Properties["NAME"]?.Value as string)}.csv";

                // The overwrite setting decides whether an existing file is replaced or a
                // different free name is returned.
                string savePath = FileSystemUtilities.GetSafeSavePath(directoryPath, saveFileName, was.droidtransfer.features.settings.SettingsCopyToPCPage.OverwriteExistingFiles);

                // Delete existing file if needed
                if (System.IO.File.Exists(savePath))
                {
                    // Any file still present at the returned path is removed before writing.
                    System.IO.File.Delete(savePath);
                }

                // Ensure target directory exists
                string savePathDir = System.IO.Path.GetDirectoryName(savePath);
                // A path with no directory part gives null, and then nothing is created.
                if (savePathDir != null && !System.IO.Directory.Exists(savePathDir))
                {
                    System.IO.Directory.CreateDirectory(savePathDir);
                }

                // Write file
                System.IO.File.WriteAllText(savePath, content, Encoding.UTF8);
                return true;
            }
            catch (Exception ex)
            {
                // Every failure is logged and turned into false, so callers only see success or
                // failure.
                ApplicationInsights.TrackException(ex);
                return false;
            }
        }

        /// <summary>
        /// Converts calendar to CSV format
        /// </summary>
        /// <param name="calendar">calendar to convert</param>
        /// <returns>string</returns>
        private static string ConvertCalendarToCSV(Calendar calendar)
        {
            StringBuilder sb = new StringBuilder();
            ExportColumns columns = GetAppropriateColumns(calendar);
            AppendCSVHeaderRow(sb, columns);
            // Events with no start sort as DateTime.MinValue, so they come first; comparing UTC
            // ticks orders events from different time zones by actual instant.
            CalendarEvent[] calEvents = calendar.Events.OrderBy(e => e.DtStart?.AsUtc.Ticks ?? DateTime.MinValue.Ticks).ToArray();
            foreach (CalendarEvent calEvent in calEvents)
            {
                AppendCSVRow(sb, calEvent, columns);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns a simple class containing the flags of the columns to be output.
        /// </summary>
        /// <param name="calendar">The calendar to consider</param>
        /// <returns>A class with the properties to export</returns>
        private static ExportColumns GetAppropriateColumns(Calendar calendar)
        {
            ExportColumns columnsToBeProcessed = new ExportColumns();
            // An empty calendar yields all flags false, so only the six fixed columns appear.
            if (calendar.Events.Count == 0)
            {
                return columnsToBeProcessed;
            }
            // Each check sets its column flag and returns true once any event has that field, so
            // it is dropped and later events skip it.
            List<Func<CalendarEvent, bool>> funcs = new List<Func<CalendarEvent, bool>>{
                calEvent =>
                {
                    if (calEvent.Organizer == null) return false;
                    columnsToBeProcessed.IncludeOrganizer = true;
                    return true;
                },
                calEvent =>
                {
                    if (string.IsNullOrWhiteSpace(calEvent.Description)) return false;
                    columnsToBeProcessed.IncludeDescription = true;
                    return true;
                },
                calEvent =>
                {
                    if (string.IsNullOrWhiteSpace(calEvent.Location)) return false;
                    columnsToBeProcessed.IncludeLocation = true;
                    return true;
                }
            };
            foreach (CalendarEvent evt in calendar.Events)
            {
                // Stop scanning once all three optional columns are known to be needed.
                if (funcs.Count == 0)
                    break; // All found!
                                        // Call and prune array as needed
                for (int i = 0; i < funcs.Count; i++)
                {
                    Func<CalendarEvent, bool> func = funcs[i];
                    if (func(evt))
                    {
                        // Step back after removing so the next check is not skipped, since removal
                        // shifts later entries down by one index.
                        i--;
                        funcs.Remove(func);
                    }
                }

            }
            return columnsToBeProcessed;
        }

        /// <summary>
        /// Supporting class for GetAppropriateColumns method.
        /// </summary>
        internal class ExportColumns
        {

            /// <summary>
            /// Defines if the column "organizer" should be output to the CSV file.
            /// </summary>
            public bool IncludeOrganizer { get; set; }

            /// <summary>
            /// Defines if the column "description" should be output to the CSV file.
            /// </summary>
            public bool IncludeDescription { get; set; }

            /// <summary>
            /// Defines if the column "location" should be output to the CSV file.
            /// </summary>
            public bool IncludeLocation { get; set; }
        }

        /// <summary>
        /// Appends the header row of the CSV file.
        /// </summary>
        /// <param name="sb">StringBuilder instance to append the appended stuff to</param>
        /// <param name="columns">The set of columns to output</param>
        private static void AppendCSVHeaderRow(StringBuilder sb, ExportColumns columns)
        {
            // Subject
            sb.Append(CSVUtilities.FormatValue("Subject"));
            // Start
            sb.Append(',').Append(CSVUtilities.FormatValue("Start Date"));
            sb.Append(',').Append(CSVUtilities.FormatValue("Start Time"));
            // End
            sb.Append(',').Append(CSVUtilities.FormatValue("End Date"));
            sb.Append(',').Append(CSVUtilities.FormatValue("End Time"));
            // All day?
            sb.Append(',').Append(CSVUtilities.FormatValue("All day event"));
            // Organizer?
            if (columns.IncludeOrganizer)
            {
                sb.Append(',').Append(CSVUtilities.FormatValue("Organizer"));
            }
            // Description?
            if (columns.IncludeDescription)
            {
                sb.Append(',').Append(CSVUtilities.FormatValue("Description"));
            }
            // Location?
            if (columns.IncludeLocation)
            {
                sb.Append(',').Append(CSVUtilities.FormatValue("Location"));
            }
            // End
            sb.Append(Environment.NewLine);
        }

        /// <summary>
        /// Append a specific event's row to the output CSV stream
        /// </summary>
        /// <param name="sb">StringBuilder instance to append the appended stuff to</param>
        /// <param name="selectedEvent">The event to append as a row</param>
        /// <param name="columns">The set of columns to output</param>
        private static void AppendCSVRow(StringBuilder sb, CalendarEvent selectedEvent, ExportColumns columns)
        {
            // Subject
            sb.Append(CSVUtilities.FormatValue(selectedEvent.Summary));

            // Start
            AppendCSVEventDateTime(sb, selectedEvent.DtStart);
            // End
            AppendCSVEventDateTime(sb, selectedEvent.DtEnd);

            // All day?
            sb.Append(',').Append(selectedEvent.IsAllDay ? "True" : "False");

            // Organizer?
            if (columns.IncludeOrganizer)
            {
                AppendCSVEventOrganizer(sb, selectedEvent.Organizer);
            }
            // Description?
            if (columns.IncludeDescription)
            {
                sb.Append(',').Append(CSVUtilities.FormatValue(selectedEvent.Description));
            }
            // Location?
            if (columns.IncludeLocation)
            {
                sb.Append(',').Append(CSVUtilities.FormatValue(selectedEvent.Location));
            }
            // End
            sb.Append(Environment.NewLine);
        }

        /// <summary>
        /// Append a specific event's row to the output CSV stream - start and end properties
        /// </summary>
        /// <param name="sb">StringBuilder instance to append the appended stuff to</param>
        /// <param name="dt">The data to append</param>
        private static void AppendCSVEventDateTime(StringBuilder sb, CalDateTime? dt)
        {
            // Every call writes exactly two fields (date and time) so rows keep the same column
            // count as the header, even when the value is missing.
            sb.Append(',');
            if (dt == null)
            {
                // A missing date or time leaves both fields empty: the leading comma plus this one
                // make two empty cells.
                sb.Append(',');
                return;
            }
            // Quoted literal separators keep the date as 2024-03-07 under any culture.
            sb.Append(CSVUtilities.FormatValue(dt.Date.ToString("yyyy'-'MM'-'dd")));
            sb.Append(',');
            if (dt.HasTime)
            {
                // Zero-padded 24-hour time, for example 9:05:03 becomes 09:05:03.
                sb.Append(CSVUtilities.FormatValue($"{dt.Hour:00}:{dt.Minute:00}:{dt.Second:00}"));
            }
            else
            {
                // A date-only value, as used by all-day events, still gets a time so the column is
                // never blank.
                sb.Append(CSVUtilities.FormatValue("00:00:00"));
            }
        }

        /// <summary>
        /// Append a specific event's row to the output CSV stream - organizer property
        /// </summary>
        /// <param name="sb">StringBuilder instance to append the appended stuff to</param>
        /// <param name="organizer">The data to append</param>
        private static void AppendCSVEventOrganizer(StringBuilder sb, Organizer? organizer)
        {
            // The comma is written even when there is no organizer, keeping the column aligned.
            sb.Append(',');
            if (organizer != null)
            {
                string? result = ConcatNonEmptyFields(organizer.CommonName, organizer.Value?.ToString());
                if (result != null)
                {
                    sb.Append(CSVUtilities.FormatValue(result));
                }
            }
        }

        /// <summary>
        /// Concatenates two strings if both of them are not null or empty, omits them otherwise
        /// </summary>
        /// <param name="a">first string</param>
        /// <param name="b">second string</param>
        /// <returns></returns>
        private static string? ConcatNonEmptyFields(string? a, string? b)
        {
            if (!string.IsNullOrEmpty(a))
            {
                if (!string.IsNullOrEmpty(b))
                {
                    return a + " (" + b + ")";
                }
                return a;
            }
            else
            {
                if (!string.IsNullOrEmpty(b))
                {
                    return b;
                }
                // Null means neither part has text, and the caller then leaves the cell empty.
                return null;
            }
        }
    }
}
