/*
 * Exports a queue of call logs to HTML, PDF or CSV files, either one file per log or one merged
 * file, and reports progress through the base worker's events. ExportAsync checks or creates the
 * output folder, picks an exporter by format, then hands off to ExportSeparatelyAsync or
 * ExportMergedAsync. Both drain the shared ItemQueue and update NumberOfItemsCopied,
 * TotalItemCount and the failure counter. The queue is filled only in the constructor, so once it
 * is drained a later export finds it empty and returns Fail. The all-complete event is raised from
 * a finally block on every run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using was.android.connect.common.calllog;
using was.azure.applicationinsights;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;
using was.droidtransfer.features.controls;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.calllogs.export;

internal class CallLogExportWorker : CollectionOperationWorker<CallLog>
{
    private WebViewPDFConverterUserControl pdfConverterControl;
    /// <summary>
    /// The value set here is passed to the PDF exporter when a PDF export starts.
    /// </summary>
    public WebViewPDFConverterUserControl PdfConverterControl { get => pdfConverterControl; set => pdfConverterControl = value; }

    public CallLogExportWorker(IEnumerable<CallLog> callLogs)
    {
        // TotalItemCount is taken from this queue's size, although the merged path later resets it
        // to 1.
        ItemQueue = new Queue<CallLog>(callLogs);
        TotalItemCount = ItemQueue.Count;
        NumberOfItemsCopied = 0;
    }

    /// <summary>
    /// Any cancellation request seen at the end wins. For example, a run whose exporter succeeded
    /// still reports Cancelled if RequestCancelOperation was set meanwhile.
    /// </summary>
    public async Task ExportAsync(CallLogExportFormat format, CallLogExportOptions options)
    {
        SuccessCount = 0;
        FailureCount = 0;
        DestinationPath = options.OutputPath;
        ECopyStatus status = ECopyStatus.Ongoing;
        try
        {
            RequestCancelOperation = false;
            // Fails when the path is blank or the folder is missing and cannot be created. An
            // exception from CreateDirectory is caught below and also gives Fail.
            if (string.IsNullOrWhiteSpace(options.OutputPath) || (!Directory.Exists(options.OutputPath) && Directory.CreateDirectory(options.OutputPath)?.Exists != true))
            {
                status = ECopyStatus.Fail;
            }
            else
            {
                // An unknown format throws here, and the catch turns that into Fail.
                ICallLogExporter exporter = format switch
                {
                    CallLogExportFormat.HTML => new HtmlCallLogExporter(),
                    CallLogExportFormat.PDF => new PdfCallLogExporter
                    {
                        PdfConverter = PdfConverterControl
                    },
                    CallLogExportFormat.CSV => new CsvCallLogExporter(),
                    _ => throw new ArgumentOutOfRangeException(nameof(format)),
                };
                status = ((!options.MergeIntoSingleFile) ? (await ExportSeparatelyAsync(exporter, options)) : (await ExportMergedAsync(exporter, options)));
            }
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex);
            status = ECopyStatus.Fail;
        }
        finally
        {
            // Progress is forced to complete on success, failure and cancellation alike.
            NumberOfItemsCopied = TotalItemCount;
            OnAllCopyingComplete(this, new CopyEventArgs(DestinationPath)
            {
                CopyStatus = (RequestCancelOperation ? ECopyStatus.Cancelled : status)
            });
        }
    }

    private async Task<ECopyStatus> ExportMergedAsync(ICallLogExporter exporter, CallLogExportOptions options)
    {
        if (ItemQueue == null || ItemQueue.Count == 0)
        {
            return ECopyStatus.Fail;
        }
        string fileName = options.FileNameTemplate;
        if (fileName == null)
        {
            return ECopyStatus.Fail;
        }
        // The merged export counts as a single item, so progress reads 1 of 1.
        NumberOfItemsCopied++;
        TotalItemCount = 1;
        List<CallLog> list = ItemQueue.ToList();
        // Sorting by display name first decides the order in which participants are added.
        list.Sort(CallLog.CompareByDisplayName);
        CallLog mergedCallLog = new CallLog();
        foreach (CallLog item in list)
        {
            mergedCallLog.Participants.AddRange(item.Participants);
            if (!options.ExportAllDates && options.DateFilter != null && options.DateFilter.HasRange)
            {
                mergedCallLog.Entries.AddRange(item.Entries.Where((CallLogEntry entry) => options.DateFilter.IsInRange(entry.DateAsDateTime())));
            }
            else
            {
                mergedCallLog.Entries.AddRange(item.Entries);
            }
            // After the loop, the merged entries from all logs are in ascending Date order.
            mergedCallLog.Entries.Sort((CallLogEntry first, CallLogEntry second) => first.Date.CompareTo(second.Date));
        }
        // The queue is emptied because every log has now been folded into the merged one.
        ItemQueue.Clear();
        var args = new CopyEventArgs(options.OutputPath)
        {
            Title = Path.GetFileNameWithoutExtension(fileName),
            ItemIndex = NumberOfItemsCopied,
            MaximumItemIndex = TotalItemCount
        };
        OnCopyItemStart(this, args);
        if (args.ShouldCancel)
        {
            return ECopyStatus.Cancelled;
        }
        // Unlike the separate path, the template name is used as given, without GetSafeSavePath or
        // the exporter's extension.
        string filePath = Path.Combine(options.OutputPath, fileName);
        if (!await exporter.ExportAsync(mergedCallLog, filePath, options))
        {
            FailureCount++;
            return ECopyStatus.Fail;
        }
        // The exporter reported success, so ValidateCopySuccess decides the final status.
        return ValidateCopySuccess(filePath);
    }

    private async Task<ECopyStatus> ExportSeparatelyAsync(ICallLogExporter exporter, CallLogExportOptions options)
    {
        if (ItemQueue == null || ItemQueue.Count == 0)
        {
            return ECopyStatus.Fail;
        }
        // Stays OK when every item succeeds. Failure is sticky once set.
        ECopyStatus status = ECopyStatus.OK;
        // An external cancel request stops the loop between items and leaves the remaining logs
        // queued.
        while (ItemQueue.Count > 0 && !RequestCancelOperation)
        {
            string filePath = null;
            try
            {
                // Counting before the dequeue lets a null item still advance the progress index.
                NumberOfItemsCopied++;
                CallLog callLog = ItemQueue.Dequeue();
                if (callLog == null)
                {
                    // A null entry marks the run as failed, but the remaining logs are still
                    // exported.
                    status = ECopyStatus.Fail;
                    continue;
                }
                var args = new CopyEventArgs(options.OutputPath)
                {
                    Title = callLog.DisplayName.Trim(),
                    ItemIndex = NumberOfItemsCopied,
                    MaximumItemIndex = TotalItemCount
                };
                OnCopyItemStart(this, args);
                if (args.ShouldCancel)
                {
                    // A handler can stop the run before this item is written. The Cancelled result
                    // then replaces any earlier Fail.
                    status = ECopyStatus.Cancelled;
                    break;
                }
                if (!options.ExportAllDates && options.DateFilter != null && options.DateFilter.HasRange)
                {
                    // The filtered copy is what gets exported and named. The queued log itself is
                    // not changed here.
                    callLog = callLog.FilteringEntries((CallLogEntry entry) => options.DateFilter.IsInRange(entry.DateAsDateTime()));
                }
                // The file name is DisplayName, "_", the shared text, then the exporter's
                // FileExtension. GetSafeSavePath then resolves the final path in the folder.
                string fileName = string.Concat(callLog.DisplayName.Trim(), "_", SingletonHolder123.GetText(), exporter.FileExtension);
                filePath = FileSystemUtilities.GetSafeSavePath(options.OutputPath, fileName, options.OverwriteFileIfExists);
                if (!await exporter.ExportAsync(callLog, filePath, options))
                {
                    FailureCount++;
                    status = ECopyStatus.Fail;
                }
                else
                {
                    ECopyStatus copyStatus = ValidateCopySuccess(filePath);
                    if (copyStatus == ECopyStatus.Fail)
                    {
                        status = ECopyStatus.Fail;
                    }
                }
                filePath = null;
            }
            catch (Exception ex)
            {
                // An error on one log is recorded and sets Fail, and the loop goes on to the next
                // log.
                ApplicationInsights.TrackException(ex);
                status = ECopyStatus.Fail;
            }
        }
        return status;
    }
}
