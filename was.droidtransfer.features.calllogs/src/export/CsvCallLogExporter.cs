/*
 * Turns a call log into comma-separated text and writes it to disk as UTF-8. ExportAsync runs
 * BuildExportText on a worker thread. BuildExportText writes the header row with
 * AppendCsvHeaderLabels, then hands each entry to WriteCallHistoryEntryCsvFormat, which appends
 * one row to the same StringBuilder. Cell separators, labels and the timestamp pattern all come
 * from localized resources, so the column order in the header must match the order in which each
 * row's cells are appended. In sample mode at most two entries are considered, and a trailer of
 * sample notices follows the rows.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using was.android.connect.common.calllog;
using was.droidtransfer.features.utilities;
using was.droidtransfer.features.data;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;
using CallState = was.droidtransfer.features.calllogs.data.CallState;

namespace was.droidtransfer.features.calllogs.export
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of exports.
    /// </summary>
    class CsvCallLogExporter : ICallLogExporter
    {
        public string FileExtension
        {
            get
            {
                return ".csv";
            }
        }
        /// <summary>
        /// Returns true only when non-blank text was written. Blank text, or any exception thrown
        /// while building or while calling File.WriteAllText, yields false. Exceptions are reported
        /// to Application Insights instead of reaching the caller.
        /// </summary>
        public async Task<bool> ExportAsync(was.droidtransfer.features.calllogs.data.CallLog fullData, string fileName, CallLogExportOptions fileOption)
        {
            return await Task.Run(() =>
            {
                try
                {
                    var content = BuildExportText(fullData, fileOption);
                    // Returning here means no file is created when the builder produced only
                    // whitespace.
                    if (string.IsNullOrWhiteSpace(content))
                    {
                        return false;
                    }

                    File.WriteAllText(fileName, content, Encoding.UTF8);
                    return true;
                }
                catch (Exception ex)
                {
                    was.azure.applicationinsights.ApplicationInsights.TrackException(ex, null);
                    return false;
                }
            });
        }
        public static string BuildExportText(was.droidtransfer.features.calllogs.data.CallLog fullData, CallLogExportOptions fileOption)
        {
            // The 5 KB capacity is only a starting size; the builder grows as rows are added.
            StringBuilder strBuilder = new StringBuilder(5 * 1024);
            AppendCsvHeaderLabels(strBuilder);

            // A null or empty Entries list still produces the header row, and in sample mode the
            // trailer as well.
            if (fullData.Entries != null && fullData.Entries.Count > 0)
            {
                if (!fileOption.IsSampleOnly)
                {
                    foreach (CallLogEntry data in fullData.Entries)
                    {
                        // The name cell falls back to the number, then to an empty string, so an
                        // entry without a display name shows its number in both of the first two
                        // cells.
                        WriteCallHistoryEntryCsvFormat((data.DisplayName ?? data.Number ?? ""), (data.Number ?? ""), data, strBuilder);
                    }
                }
                else
                {
                    // The counter tracks entries handed to the writer, not rows written. With
                    // entries [blocked, A, B] the loop stops after the blocked entry and A, so the
                    // sample holds only one row.
                    int index = 0;
                    foreach (CallLogEntry data in fullData.Entries)
                    {
                        WriteCallHistoryEntryCsvFormat((data.DisplayName ?? data.Number ?? ""), (data.Number ?? ""), data, strBuilder);
                        if (++index >= 2)
                        {
                            break;
                        }
                    }
                }
            }

            // The sample trailer is a blank line, then Sample_End_1 filled with the limit 2, then
            // Sample_End_2 filled with the upgrade text, then Sample_End_3, each on its own line.
            if (fileOption.IsSampleOnly)
            {
                strBuilder.Append(System.Environment.NewLine);
                strBuilder.Append(String.Format(Properties.Resources.Sample_End_1, 2) + Environment.NewLine);
                strBuilder.Append(String.Format(Properties.Resources.Sample_End_2, Properties.Resources.SampleData_UpgradeTo_Nunbers) + Environment.NewLine);
                strBuilder.Append(Properties.Resources.Sample_End_3 + Environment.NewLine);
            }

            return strBuilder.ToString();
        }       
        /// <summary>
        /// Writes the six labels in the same order as the row cells: name, number, type, status,
        /// duration, date. Every label, including the last, is followed by the delimiter before the
        /// line break, just as each row also ends with a delimiter.
        /// </summary>
        static void AppendCsvHeaderLabels(StringBuilder strBuilder)
        {
            strBuilder.Append(
                Properties.Resources.Export_DataLabel_CallLog_Name
                    + Properties.Resources.Export_CSV_LabelDelimeter +
                Properties.Resources.Export_DataLabel_CallLog_Number
                    + Properties.Resources.Export_CSV_LabelDelimeter +
                Properties.Resources.Export_DataLabel_CallLog_Type
                    + Properties.Resources.Export_CSV_LabelDelimeter +
                Properties.Resources.Export_DataLabel_CallLog_Status
                    + Properties.Resources.Export_CSV_LabelDelimeter +
                Properties.Resources.Export_DataLabel_CallLog_Duration
                    + Properties.Resources.Export_CSV_LabelDelimeter +
                Properties.Resources.Export_DataLabel_CallLog_Date
                    + Properties.Resources.Export_CSV_LabelDelimeter+Environment.NewLine);
        }
        /// <summary>
        /// Appends one row, or nothing when the call is blocked. The name passes through
        /// CSVUtilities.FormatValue and the number through CSVUtilities.EscapeValue. Each known
        /// call state becomes two cells, direction and outcome. Rejected and voicemail calls are
        /// written with the incoming direction.
        /// </summary>
        static void WriteCallHistoryEntryCsvFormat(string callLogName, string phoneNumer, CallLogEntry callLogEntry, StringBuilder strBuilder)
        {
            var callState=callLogEntry.GetCallState();
            if(callState == CallState.Blocked)
            {
                return;
            }

            strBuilder.Append(CSVUtilities.FormatValue(callLogName) + Properties.Resources.Export_CSV_LabelDelimeter);
            strBuilder.Append(CSVUtilities.EscapeValue(phoneNumer) + Properties.Resources.Export_CSV_LabelDelimeter);

            switch (callState)
            {
                case CallState.IncomingAnswered:
                    strBuilder.Append(Properties.Resources.Export_CallType_Incoming + Properties.Resources.Export_CSV_LabelDelimeter);
                    strBuilder.Append(Properties.Resources.Export_CallType_Answered + Properties.Resources.Export_CSV_LabelDelimeter);
                    break;
                case CallState.IncomingMissed:
                    strBuilder.Append(Properties.Resources.Export_CallType_Incoming + Properties.Resources.Export_CSV_LabelDelimeter);
                    strBuilder.Append(Properties.Resources.Export_CallType_Missed + Properties.Resources.Export_CSV_LabelDelimeter);
                    break;
                case CallState.OutgoingAnswered:
                    strBuilder.Append(Properties.Resources.Export_CallType_Outgoing + Properties.Resources.Export_CSV_LabelDelimeter);
                    strBuilder.Append(Properties.Resources.Export_CallType_Answered + Properties.Resources.Export_CSV_LabelDelimeter);
                    break;
                // An outgoing call that was not picked up gets the Unanswered label, while an
                // incoming one uses Missed.
                case CallState.OutgoingMissed:
                    strBuilder.Append(Properties.Resources.Export_CallType_Outgoing + Properties.Resources.Export_CSV_LabelDelimeter);
                    strBuilder.Append(Properties.Resources.Export_CallType_Unanswered + Properties.Resources.Export_CSV_LabelDelimeter);
                    break;
                case CallState.Rejected:
                    strBuilder.Append(Properties.Resources.Export_CallType_Incoming + Properties.Resources.Export_CSV_LabelDelimeter);
                    strBuilder.Append(Properties.Resources.Export_CallType_Rejected + Properties.Resources.Export_CSV_LabelDelimeter);
                    break;
                case CallState.VoiceMail:
                    strBuilder.Append(Properties.Resources.Export_CallType_Incoming + Properties.Resources.Export_CSV_LabelDelimeter);
                    strBuilder.Append(Properties.Resources.Export_CallType_VoiceMail + Properties.Resources.Export_CSV_LabelDelimeter);
                    break;
                default:
                    strBuilder.Append(Properties.Resources.Export_CallType_Unknown);
                    break;
            }
            // Duration is written as its raw value, with no unit or formatting.
            strBuilder.Append(callLogEntry.Duration + Properties.Resources.Export_CSV_LabelDelimeter);
            // The timestamp uses the resource pattern with the current culture's
            // DateTimeFormatInfo, so month and day names follow the user's locale.
            strBuilder.Append(callLogEntry.DateAsDateTime().ToString(Properties.Resources.Export_DataLabel_TimestampStringFormat, System.Globalization.DateTimeFormatInfo.CurrentInfo)+ Properties.Resources.Export_CSV_LabelDelimeter + Environment.NewLine);
        }
    }
}
