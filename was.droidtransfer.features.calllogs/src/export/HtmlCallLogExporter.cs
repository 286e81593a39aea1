/*
 * Renders a call log as a self-contained HTML page and writes it to disk as UTF-8. ExportAsync
 * runs BuildHtml on a worker thread. BuildHtml assembles the page head, a title carrying the
 * device serial number, an optional date-range caption, then one table row per entry. Each row
 * holds an icon from GetCallImageHTML, the encoded name and the encoded call state. Icons are
 * embedded as base64 PNG data URIs, so the page needs no outside files, and each icon's markup is
 * cached in the static ImageMap after first use. PdfCallLogExporter uses this page as its input.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using was.android.connect.common.calllog;
using System.Collections.Generic;
using was.droidtransfer.features.data;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;
using CallState = was.droidtransfer.features.calllogs.data.CallState;

namespace was.droidtransfer.features.calllogs.export
{
    class HtmlCallLogExporter : ICallLogExporter
    {
        public string FileExtension
        {
            get
            {
                return ".html";
            }
        }

        /// <summary>
        /// Returns false without building anything when fileName is null, empty or whitespace. Any
        /// other failure, whether building or writing, is reported to Application Insights and also
        /// returns false.
        /// </summary>
        public async Task<bool> ExportAsync(was.droidtransfer.features.calllogs.data.CallLog fullData, string fileName, CallLogExportOptions fileOption)
        {
            return await Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return false;
                }

                try
                {
                    string content = BuildHtml(fullData, fileOption);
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

        /// <summary>
        /// Shared by every instance and kept for the life of the process. It maps an icon key to
        /// its finished img tag, so each PNG resource is base64-encoded once and later lookups
        /// reuse the string.
        /// </summary>
        static readonly Dictionary<string, string> ImageMap = new Dictionary<string, string>();

        public static string BuildHtml(was.droidtransfer.features.calllogs.data.CallLog fullData, CallLogExportOptions fileOption)
        {
            {
                // A missing serial number becomes an empty string, so the title format still
                // receives its argument.
                string serialNumber = fullData.GetSerialNumber() ?? "";
                StringBuilder strBuilder = new StringBuilder(5 * 1024);
                // Export_CallLog_Title is formatted into the markup twice, both times with the
                // same serial number.
                strBuilder.Append(StringTable.Lookup(28957))
                    .Append(StringTable.Lookup(28869))
                    .Append(StringTable.Lookup(28683))
                    .Append(StringTable.Lookup(28786))
                    .Append(StringTable.Lookup(29625))
                    .AppendFormat(Properties.Resources.Export_CallLog_Title, serialNumber)
                    .Append(StringTable.Lookup(29682))
                    .Append(StringTable.Lookup(29695))
                    .Append(StringTable.Lookup(29661))
                    .Append(StringTable.Lookup(29469))
                    .Append(StringTable.Lookup(29320))
                    .Append(StringTable.Lookup(29196))
                    .Append(StringTable.Lookup(32239))
                    .Append(StringTable.Lookup(32044))
                    .Append(StringTable.Lookup(32070))
                    .AppendFormat(StringTable.Lookup(31945))
                    .AppendFormat(Properties.Resources.Export_CallLog_Title, serialNumber)
                    .Append(StringTable.Lookup(31780));
                {
                    // The caption appears only when a date range exists and it has a start date. A
                    // missing end date leaves its slot empty, because ?. yields null and
                    // string.Format writes null as an empty string.
                    DateFilterOptions dateOption = fileOption.GetDateRangeOption();
                    if(dateOption != null)
                    {
                        if(dateOption.StartDate != null)
                        {
                                strBuilder.AppendFormat("<center>({0})</center>", string.Format(Properties.Resources.Export_DataLabel_Calendar_DateRange, dateOption.StartDate?.ToShortDateString(), dateOption.EndDate?.ToShortDateString()));
                        }
                    }
                }

                // An empty log produces a single row carrying the unavailable notice in place of
                // entries.
                if (fullData.Entries.Count == 0)
                {
                    strBuilder.Append(StringTable.Lookup(31863));
                    strBuilder.AppendFormat("<br /><hr>{0}<hr><br /></td>", Properties.Resources.Export_DataLabel_Unavailable);
                    strBuilder.Append("</tr>");
                }
                else
                {
                    IEnumerable<CallLogEntry> items;
                    // In sample mode only the first two entries are rendered. Unlike the CSV
                    // output, blocked calls are kept here and get their own icon.
                    if (fileOption.IsSampleOnly && fullData.Entries.Count > 2)
                    {
                        items = fullData.Entries.Take(2);
                    }
                    else
                    {
                        items = fullData.Entries;
                    }

                    foreach (var data in items)
                    {
                        var call = data.GetCallState();
                        strBuilder.Append(
                            StringTable.Lookup(32701)
                            +  GetCallImageHTML(call)
                            + StringTable.Lookup(32664)
                            );
                        strBuilder.Append(data.GetNameHTMLEncoded());
                        strBuilder.Append(StringTable.Lookup(32641));
                        // A call with a positive duration, or a blocked call, shows its encoded
                        // state unchanged. Any other call shows the Export_CallType_Unknown text,
                        // then the encoded state and a closing parenthesis. For example, a missed
                        // call lasting 0 seconds takes the second branch.
                        strBuilder.Append(data.Duration > 0 || data.GetCallState() ==  CallState.Blocked? 
                            data.GetCallStateHTMLEncoded() : 
                            Properties.Resources.Export_CallType_Unknown+ data.GetCallStateHTMLEncoded() + ")"
                            );
                        strBuilder.Append(StringTable.Lookup(17968));
                    }
                }
                // The sample notices are filled with the upgrade text and with 2, the number of
                // entries kept above. The block is then closed before the table ends.
                if (fileOption.IsSampleOnly)
                {
                    var demoText = Properties.Resources.SampleData_UpgradeTo_Nunbers;
                    strBuilder.Append("<br/>");
                    strBuilder.Append(StringTable.Lookup(16772) + String.Format(Properties.Resources.Sample_Start, demoText) + StringTable.Lookup(16873));
                    strBuilder.Append(String.Format(Properties.Resources.Sample_End_1, 2) + StringTable.Lookup(16857));
                    strBuilder.Append(String.Format(Properties.Resources.Sample_End_2, demoText) + StringTable.Lookup(16860));
                    strBuilder.Append(StringTable.Lookup(16843) + Properties.Resources.Sample_End_3 + StringTable.Lookup(16689) + String.Format(Properties.Resources.Sample_End_4, demoText) + StringTable.Lookup(16694));
                    strBuilder.Append(StringTable.Lookup(32664));
                }
                // Closes the table, body and document opened by the header part above.
                strBuilder.Append("</table></body></html>");

                return strBuilder.ToString();
            }
        }

        /// <summary>
        /// Returns the img tag for a call state. States without an icon get an empty string, and
        /// that result is not cached. Each case first looks up its key in ImageMap and returns at
        /// once on a hit. On a miss it picks the PNG bytes and breaks out of the switch, reaching
        /// the encoding step below with imageType and imageData both set.
        /// </summary>
        static string GetCallImageHTML(CallState callLogState)
        {
            byte[] imageData;
            string imageType;

            switch (callLogState)
            {
                case CallState.IncomingAnswered:
                {
                    imageType = "incoming";
                    if (ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_Incoming;
                    break;
                }
                case CallState.IncomingMissed:
                {
                    imageType = "missed";
                    if (ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_Missed;
                    break;
                }
                case CallState.OutgoingAnswered:
                {
                    imageType = StringTable.Lookup(16746);
                    if (ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_Outgoing;
                    break;
                }
                case CallState.OutgoingMissed:
                {
                    imageType = "outgoing_missed";
                    if (ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_Outgoing_Missed;
                    break;
                }
                case CallState.Blocked:
                {
                    imageType = "blocked";
                    if (ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_Blocked;
                    break;
                }
                case CallState.Rejected:
                {
                    imageType = "rejected";
                    if (ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_Rejected;
                    break;
                }
                case CallState.VoiceMail:
                {
                    imageType = "voicemail";
                    if(ImageMap.TryGetValue(imageType, out var imageHTML))
                    {
                        return imageHTML;
                    }

                    imageData = Properties.Resources.Calllog_VoiceMail;
                    break;
                }
                // Only this branch returns before imageData is assigned, which is why the encoding
                // below can rely on it.
                default:
                    {
                        return String.Empty;
                    }

            }
            // The tag fixes the icon at 16x16 pixels and follows it with a full-width space as a
            // gap before the name. Storing the tag under imageType makes the next call for the
            // same state return at its TryGetValue check.
            using (var ms = new MemoryStream(imageData))
            {
                var output = $"<img style=\"width:16px; height:16px;\" align=\"absmiddle\" src=\"data: image/png; base64,{Convert.ToBase64String(ms.ToArray())}\"/>　";
                ImageMap[imageType] = output;

                return output;
            }
        }
    }
}
