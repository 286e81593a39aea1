/*
 * Exports a set of message conversations to a destination folder as text, standard CSV, forensic
 * CSV, HTML or PDF. ExportAsync checks its inputs, picks a formatter and runs one of two loops:
 * one file per conversation, or all conversations gathered and written as one combined file. Both
 * loops dequeue from the inherited ItemQueue, cut threads short in trial mode and raise start and
 * complete progress events for each step. For PDF, the formatter writes HTML into a temporary
 * folder and the WebView converter renders it into the destination, after which the temporary
 * folders are deleted. CancelOperation sets the inherited cancel flag and also cancels the token
 * source that the running export stores in a property.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.controls;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.export;

/// <summary>
/// This class wraps the methods and properties required to export the
/// items in a message queue, utilizing the provided destination path.
/// </summary>
public class MessagingExportWorker : CollectionOperationWorker<IMessageConversation>
{
    #region Properties

    /// <summary>
    /// Must be set before a PDF export starts, or ExportAsync returns without doing anything; if it
    /// is null once the export is running, each PDF counts as a failure.
    /// </summary>
    public WebViewPDFConverterUserControl? WebViewPdfConverter { get; set; }
    /// <summary>
    /// Holds the token source of the export in progress so CancelOperation can reach it; it is null
    /// before the first export and after each one ends.
    /// </summary>
    private CancellationTokenSource? ExportCancellationTokenSource { get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the MessagingExportWorker class with the specified conversations to export.
    /// </summary>
    /// <param name="conversations">The collection of message conversations to be exported.</param>
    public MessagingExportWorker(IEnumerable<IMessageConversation>? conversations)
    {
        // The queue is filled once here; every export loop drains it, so a second ExportAsync call
        // on the same worker finds it empty and returns early.
        ItemQueue = new(conversations!);
        // TotalItemCount keeps the starting size, so progress can show "n of total" while the
        // queue shrinks.
        TotalItemCount = ItemQueue.Count;
        // Incremented once per dequeued conversation in the per-conversation loop and used as that
        // loop's progress index.
        NumberOfItemsCopied = 0;
    }

    #endregion

    #region Export Methods

    /// <summary>
    /// This method begins the export process for the MessageQueue.
    /// </summary>
    public async Task ExportAsync(string destination, IMessagesRetriever messagesRetriever,
        MessagingExportOptions options)
    {
        // Ensure that we have a valid queue of messages, and a valid WebView when saving as PDF
        if ((options.Format == MessagingExportFormat.PDF && WebViewPdfConverter == null) || ItemQueue == null || ItemQueue.Count == 0 ||
            string.IsNullOrWhiteSpace(destination))
        {
            // Returns without raising the completion event, so listeners get no signal for an
            // export that never started.
            return;
        }

        // Reset for each export; the combined-file path later sets them to TotalItemCount, not to
        // a per-conversation tally.
        SuccessCount = 0;
        FailureCount = 0;

        // Only created for PDF; a null value tells both export loops to write formatter output
        // straight to the destination.
        StorageFolder? pdfTempDirectory = null;
        // Only ever ends up as OK or Cancelled; per-item failures are reported on the progress
        // events instead.
        ECopyStatus copyStatus = ECopyStatus.OK;
        // A new source for each run, kept in a local so it can be disposed below even after the
        // property has been cleared.
        CancellationTokenSource exportCancellationTokenSource = new();
        // Published before any await so a CancelOperation call made during the export can cancel
        // this token.
        ExportCancellationTokenSource = exportCancellationTokenSource;

        // Using a try-catch block to ensure proper finalization after exporting.
        Exception? exportException = null;
        // Errors are held rather than let through so the temporary folder and token source are
        // always cleaned up before the error reaches the caller.
        try
        {
            // Create a temporary directory for PDF export.
            if (options.Format == MessagingExportFormat.PDF)
            {
                // GenerateUniqueName gives each run its own folder, such as "PDF-Export (2)", when
                // an earlier folder was not deleted.
                pdfTempDirectory = await ApplicationData.Current.TemporaryFolder
                    .CreateFolderAsync("PDF-Export", CreationCollisionOption.GenerateUniqueName);
            }

            // Prepare for exporting.
            DestinationPath = destination;
            // The guard above already returned on a blank destination, so this always assigns
            // false, clearing any earlier cancel request before the loop begins.
            RequestCancelOperation = string.IsNullOrWhiteSpace(destination);

            // Any format not listed, PDF included, uses the HTML formatter: a PDF is rendered from
            // the HTML it writes.
            IMessageExporter conversationFormatter = options.Format switch
            {
                MessagingExportFormat.Text => new TextConversationFormatter(),
                MessagingExportFormat.StandardCSV => new StandardCsvConversationFormatter(),
                MessagingExportFormat.ForensicCSV => new ForensicCsvConversationFormatter(),
                _ => new PrettyHtmlConversationFormatter()
            };
            // A single-file export goes through the combined path, which gathers every thread
            // first and formats them together.
            if (options.IsSingleFileExport)
            {
                // Both loops get the same token, so CancelOperation stops retrieval, formatting
                // and PDF rendering alike.
                await ExportByDayAsync(this, destination, messagesRetriever, conversationFormatter, options,
                    pdfTempDirectory, exportCancellationTokenSource.Token);
            }
            else
            {
                await ExportAllConversationsAsync(this, destination, messagesRetriever, conversationFormatter, options,
                    pdfTempDirectory, exportCancellationTokenSource.Token);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including one from the formatter or the PDF converter, ends the whole
            // export; conversations still in the queue are left unexported.
            exportException = ex;
        }

        // Cleanup temporary directory
        if (options.Format == MessagingExportFormat.PDF && pdfTempDirectory != null)
        {
            // A failed delete is ignored so it cannot hide the export's own result or exception.
            try
            {
                await pdfTempDirectory.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
            catch (Exception)
            {
                // Deletion of temp directory failed.
            }
        }

        // Set the status to cancelled if necessary.
        copyStatus = RequestCancelOperation ? ECopyStatus.Cancelled : copyStatus;

        // End operation and cleanup.
        ExportCancellationTokenSource = null;
        // Cleared from the property before disposal so CancelOperation no longer picks up this
        // source.
        exportCancellationTokenSource.Dispose();

        // Rethrow exception if one occurred during the export.
        if (exportException != null)
        {
            // Rethrows with the original stack trace; in that case the completion event below is
            // not raised.
            ExceptionDispatchInfo.Capture(exportException).Throw();
        }

        // Raised only when the export ran to its end or was cancelled, carrying the destination
        // and the final status.
        OnAllCopyingComplete(this, new(destination)
        {
            CopyStatus = copyStatus,
            DestinationPath = destination
        });
    }

    /// <summary>
    /// Dequeues and exports each conversation in turn, writing one output file per conversation and
    /// one pair of start and complete events for each.
    /// </summary>
    private async Task ExportAllConversationsAsync(MessagingExportWorker worker, string destination,
        IMessagesRetriever messagesRetriever, IMessageExporter conversationFormatter,
        MessagingExportOptions options, StorageFolder? pdfTempFolder, CancellationToken cancellationToken)
    {
        // Stops when the cancel flag is set, when the queue is empty, or when the queue is null,
        // since the comparison with true fails on null.
        while (!worker.RequestCancelOperation && worker.ItemQueue?.TryDequeue(out var conversation) == true)
        {
            // The counter rises before the work is done, so ItemIndex runs 1..TotalItemCount: with
            // 3 conversations the events show 1, 2 and 3 of 3.
            worker.NumberOfItemsCopied++;
            var progressEvent = new CopyEventArgs(destination)
            {
                ItemIndex = worker.NumberOfItemsCopied,
                MaximumItemIndex = worker.TotalItemCount
            };
            // Paired with the complete event in the finally block, so listeners always get both,
            // even when the body breaks or throws.
            worker.OnCopyItemStart(this, progressEvent);
            try
            {
                // The query carries the date filter, the search term and the token to the
                // retriever.
                MessageConversationQuery query = new(conversation, options.DateFilterOptions, options.SearchTerm, cancellationToken);

                // Use optimized method to retrieve all messages if possible.
                MessageThread? messages = Equals(options.CachedMessageThread?.Conversation.Id, conversation.Id)
                    ? options.CachedMessageThread
                    : await messagesRetriever.GetMessageThreadAsync(query, cancellationToken);

                // A thread that cannot be retrieved ends the whole loop, not just this
                // conversation; it is not counted as a failure.
                if (messages == null || cancellationToken.IsCancellationRequested)
                    break;

                // A cached thread is the same object as options.CachedMessageThread, so sorting
                // and trial cutting below change it in place.
                messages.SortMessages(); // Ensure complete thread is in order, with its day dividers
                // In trial mode the thread is cut right after the sixth message that is neither a
                // standard message nor a date separator. With [separator, m1..m7], counting stops
                // at m6 with lastIndex 7, and m7 at index 7 is removed.
                if (options.Trial)
                {
                    var totalSmsCount = 0;
                    var lastIndex = 0;
                    foreach (var detail in messages.Messages)
                    {
                        if (!detail.IsStandardMessage && !detail.IsDateSeparator)
                            totalSmsCount += 1;

                        lastIndex += 1;
                        // lastIndex counts every item walked, separators included, so it is the
                        // position just past the sixth counted message.
                        if (totalSmsCount == 6)
                            break;
                    }
                    
                    // When fewer than six such messages exist, the thread is kept whole; if
                    // lastIndex equals the count, RemoveRange removes nothing.
                    if (totalSmsCount == 6 && messages.Messages.Count > 6)
                        messages.Messages.RemoveRange(lastIndex, messages.Messages.Count - lastIndex);
                }

                if (cancellationToken.IsCancellationRequested)
                    break;

                // originalPdfFilename is saved because the PDF branch overwrites options.FileName
                // with a temporary name for the formatter.
                StorageFolder? outputFolder = null;
                var originalPdfFilename = options.FileName;
                if (pdfTempFolder != null)
                {
                    // Create a temporary output folder
                    outputFolder = await pdfTempFolder.CreateFolderAsync($"{worker.ItemQueue.Count}",
                        CreationCollisionOption.GenerateUniqueName);
                    // The formatter writes into whatever options.DirectoryPath and FileName hold,
                    // so for PDF its HTML lands in the new temporary folder.
                    options.DirectoryPath = outputFolder.Path;
                    // The folder and file are named after the number of conversations left in the
                    // queue; GenerateUniqueName and the unique-name helper handle any clash.
                    options.FileName = FileSystemUtilities.GetUniqueSafeFileName($"{worker.ItemQueue.Count}.md",
                        options.DirectoryPath);
                }

                // A null path means the formatter produced nothing; the failure is counted and the
                // loop ends, leaving any remaining conversations unexported.
                var exportPath = await conversationFormatter.ExportAsync(messages, options, cancellationToken);
                if (exportPath == null)
                {
                    worker.FailureCount++;
                    // A null result after cancellation is reported as Cancelled, not Fail.
                    progressEvent.CopyStatus =
                        cancellationToken.IsCancellationRequested ? ECopyStatus.Cancelled : ECopyStatus.Fail;
                    break;
                }

                switch (options.Format)
                {
                    // The formatter's output is an intermediate file here; the real output is a
                    // PDF rendered from it.
                    case MessagingExportFormat.PDF:
                    {
                        // Save our PDF...
                        var pdfFilePath = Path.Combine(options.DirectoryPath!, options.FileName!);
                        // Restores the caller's file name so the next conversation starts from it;
                        // DirectoryPath still points at the temporary folder until the next
                        // iteration reassigns it.
                        options.FileName = originalPdfFilename;
                        // A caller-given name is forced to a .pdf extension, and the save-path
                        // helper is called with true rather than options.AllowsOverwrite.
                        if (options.FileName != null)
                        {
                            // Disambiguate the filename...
                            if (!options.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                                options.FileName = Path.ChangeExtension(options.FileName, ".pdf");
                            // Because the restored name now ends in .pdf, later conversations
                            // reuse that same name when resolving their save paths.
                            pdfFilePath = FileSystemUtilities.GetSafeSavePath(destination, options.FileName, true);
                        }
                        else
                        {
                            // Without a caller-given name, the PDF is named after the conversation
                            // title, made safe for the file system.
                            pdfFilePath = FileSystemUtilities.GetSafeSavePath(destination,
                                FileSystemUtilities.GetSafeFileName(messages.Conversation.Title) +
                                ".pdf", options.AllowsOverwrite);
                        }

                        Exception? exportException = null;
                        try
                        {
                            // A missing converter resolves to false, so that case counts as a
                            // failed PDF.
                            var result = await (WebViewPdfConverter?.SaveAsPdfAsync(exportPath, new WebViewPDFConverterOptions()
                            {
                                DestinationPath = pdfFilePath,
                                UseBatesNumbering = options.IncludeBatesNumbering,
                                BatesNumberingPrefix = options.BatesNumberingPrefix,
                                IncludePageNumbers = options.IncludePageNumbers
                            }, cancellationToken) ?? Task.FromResult(false));
                            // A false result after cancellation is not counted as a failure.
                            if (!result && !cancellationToken.IsCancellationRequested)
                            {
                                FailureCount += 1;
                                progressEvent.CopyStatus = ECopyStatus.Fail;
                                ApplicationInsights.TrackTrace("Message thread PDF export failure.",
                                    SeverityLevel.Error);
                            }
                            else if (!cancellationToken.IsCancellationRequested &&
                                     ValidateCopySuccess(pdfFilePath) == ECopyStatus.Fail)
                            {
                                // Here the converter returned true but the file check failed; the
                                // event is marked but FailureCount is not raised.
                                progressEvent.CopyStatus = ECopyStatus.Fail;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Kept until the temporary folder is deleted, then rethrown.
                            exportException = ex;
                        }

                        // Cleanup temp folder
                        if (outputFolder != null)
                        {
                            try
                            {
                                await outputFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                            }
                            catch (Exception)
                            {
                                /* no-op */
                            }
                        }

                        if (exportException != null)
                            ExceptionDispatchInfo.Capture(exportException).Throw();
                        break;
                    }
                    // For formats other than PDF, the formatter's output path is the final file
                    // and is only checked.
                    default:
                        if (!cancellationToken.IsCancellationRequested &&
                            ValidateCopySuccess(exportPath) == ECopyStatus.Fail)
                        {
                            progressEvent.CopyStatus = ECopyStatus.Fail;
                        }

                        break;
                }
            }
            finally
            {
                // Always raised, so every start event has a matching complete event even when the
                // body breaks or throws.
                worker.OnCopyItemComplete(this, progressEvent);
            }
        }
    }

    /// <summary>
    /// Gathers the threads of all queued conversations, then hands the whole list to the formatter
    /// once to produce a single combined file.
    /// </summary>
    private async Task ExportByDayAsync(MessagingExportWorker worker, string destination,
        IMessagesRetriever messagesRetriever, IMessageExporter conversationFormatter,
        MessagingExportOptions options, StorageFolder? pdfTempFolder, CancellationToken cancellationToken)
    {
        var copyingTaskCount = 0;
        // One extra step is reserved for the combined write: with 3 conversations, preparing shows
        // steps 1 to 3 of 4 and the export itself is step 4.
        var totalTaskCount = worker.TotalItemCount + 1;
        var messageThreads = new List<MessageThread>();
        // Each pass only retrieves and trims a thread; nothing is written until the loop ends.
        while (!worker.RequestCancelOperation && worker.ItemQueue?.TryDequeue(out var conversation) == true)
        {
            var currentProgressItemIndex = ++copyingTaskCount;
            var progressEvent = new CopyEventArgs(destination)
            {
                Title = $"Preparing conversation {copyingTaskCount} of {worker.TotalItemCount}",
                ItemIndex = currentProgressItemIndex,
                MaximumItemIndex = totalTaskCount
            };
            worker.OnCopyItemStart(this, progressEvent);
            try
            {
                MessageConversationQuery query = new(conversation, options.DateFilterOptions, options.SearchTerm, cancellationToken);

                // Use optimized method to retrieve all messages if possible.
                MessageThread? messages = Equals(options.CachedMessageThread?.Conversation.Id, conversation.Id)
                    ? options.CachedMessageThread
                    : await messagesRetriever.GetMessageThreadAsync(query, cancellationToken);

                // Break out of our loop if we were unable to retrieve the thread
                if (messages == null || cancellationToken.IsCancellationRequested)
                    break;

                messages.SortMessages(); // Ensure complete thread is in order, with its day dividers
                // Same trial cut as the per-conversation loop: everything after the sixth message
                // that is neither a standard message nor a date separator is removed.
                if (options.Trial)
                {
                    int totalSmsCount = 0;
                    int lastIndex = 0;
                    foreach (var detail in messages.Messages)
                    {
                        if (!detail.IsStandardMessage && !detail.IsDateSeparator)
                            totalSmsCount += 1;

                        lastIndex += 1;
                        if (totalSmsCount == 6)
                            break;
                    }
                        
                    if (totalSmsCount == 6 && messages.Messages.Count > 6)
                        messages.Messages.RemoveRange(lastIndex, messages.Messages.Count - lastIndex);
                }

                // The list keeps queue order, and the formatter receives the threads in that
                // order.
                messageThreads.Add(messages);
            }
            finally
            {
                // Raised even on break or exception, so each preparing step gets a complete event.
                worker.OnCopyItemComplete(this, progressEvent);
            }
        }

        // Stop if the export was cancelled or no thread could be retrieved
        if (worker.RequestCancelOperation || cancellationToken.IsCancellationRequested ||
            messageThreads.Count == 0)
        {
            // Nothing is written on cancellation or when no thread was gathered; no event for the
            // combined step is raised.
            return;
        }

        // Prepare and run our combined export...
        var combinedExportEventArgs = new CopyEventArgs(destination)
        {
            Title = "Exporting messages...",
            ItemIndex = ++copyingTaskCount,
            MaximumItemIndex = totalTaskCount
        };
        // The finally block ensures the combined step's complete event is raised even if
        // formatting or conversion throws.
        try
        {
            // Begin combined thread export...
            worker.OnCopyItemStart(this, combinedExportEventArgs);

            StorageFolder? outputFolder = null;
            var originalPdfFilename = options.FileName;
            if (pdfTempFolder != null)
            {
                // Create a temporary output folder
                outputFolder = await pdfTempFolder.CreateFolderAsync("ExportThreadsByDay",
                    CreationCollisionOption.GenerateUniqueName);
                options.DirectoryPath = outputFolder.Path;
                // The combined intermediate file gets a fixed base name, made unique within the
                // new temporary folder.
                options.FileName =
                    FileSystemUtilities.GetUniqueSafeFileName("export.combined.md", options.DirectoryPath);
            }

            // This overload takes the whole list, so one call yields one output for every gathered
            // thread.
            var exportPath = await conversationFormatter.ExportAsync(messageThreads, options, cancellationToken);
            if (exportPath == null)
            {
                // Success and failure apply to all conversations at once, since they share one
                // output file.
                worker.FailureCount = worker.TotalItemCount;
                combinedExportEventArgs.CopyStatus =
                    cancellationToken.IsCancellationRequested ? ECopyStatus.Cancelled : ECopyStatus.Fail;
                // Returning here still runs the finally block, so the combined complete event
                // carries the Fail or Cancelled status.
                return;
            }

            switch (options.Format)
            {
                case MessagingExportFormat.PDF:
                {
                    // Save our PDF...
                    var pdfFilePath = Path.Combine(options.DirectoryPath!, options.FileName!);
                    options.FileName = originalPdfFilename;
                    if (options.FileName != null)
                    {
                        // Disambiguate the filename...
                        if (!options.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                            options.FileName = Path.ChangeExtension(options.FileName, ".pdf");
                        // As in the per-conversation loop, a caller-given name is forced to .pdf
                        // and resolved with true rather than options.AllowsOverwrite.
                        pdfFilePath = FileSystemUtilities.GetSafeSavePath(destination, options.FileName, true);
                    }
                    else
                    {
                        // Without a caller-given name, the combined PDF is named after the first
                        // gathered conversation's title.
                        pdfFilePath = FileSystemUtilities.GetSafeSavePath(destination,
                            FileSystemUtilities.GetSafeFileName(messageThreads[0].Conversation.Title) +
                            ".pdf", options.AllowsOverwrite);
                    }

                    Exception? exportException = null;
                    try
                    {
                        var result = await (WebViewPdfConverter?.SaveAsPdfAsync(exportPath, new WebViewPDFConverterOptions()
                        {
                            DestinationPath = pdfFilePath,
                            UseBatesNumbering = options.IncludeBatesNumbering,
                            BatesNumberingPrefix = options.BatesNumberingPrefix,
                            IncludePageNumbers = options.IncludePageNumbers
                        }, cancellationToken) ?? Task.FromResult(false));
                        // A false result after cancellation is neither a failure nor a success, so
                        // both counts stay at zero.
                        if (!result && !cancellationToken.IsCancellationRequested)
                        {
                            worker.FailureCount = worker.TotalItemCount;
                            combinedExportEventArgs.CopyStatus = ECopyStatus.Fail;
                            ApplicationInsights.TrackTrace("Message thread PDF export failure.",
                                SeverityLevel.Error);
                        }
                        else if (!cancellationToken.IsCancellationRequested &&
                                 ValidateCopySuccess(pdfFilePath) == ECopyStatus.Fail)
                        {
                            // The converter reported success but the file check failed, so every
                            // conversation counts as failed.
                            worker.FailureCount = worker.TotalItemCount;
                            combinedExportEventArgs.CopyStatus = ECopyStatus.Fail;
                        }
                        else
                        {
                            // Every conversation counts as a success because they all share the
                            // one file.
                            worker.SuccessCount = worker.TotalItemCount;
                        }
                    }
                    catch (Exception ex)
                    {
                        exportException = ex;
                    }

                    // Cleanup temp folder
                    if (outputFolder != null)
                    {
                        try
                        {
                            // Deletion errors are ignored so they cannot replace the export's own
                            // exception or result.
                            await outputFolder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                        }
                        catch (Exception)
                        {
                            /* no-op */
                        }
                    }

                    if (exportException != null)
                        ExceptionDispatchInfo.Capture(exportException).Throw();
                    break;
                }
                default:
                    // For non-PDF formats, the formatter's output is the final file; under
                    // cancellation neither count is changed.
                    if (!cancellationToken.IsCancellationRequested &&
                        ValidateCopySuccess(exportPath) == ECopyStatus.Fail)
                    {
                        worker.FailureCount = worker.TotalItemCount;
                        combinedExportEventArgs.CopyStatus = ECopyStatus.Fail;
                    }
                    else
                    {
                        worker.SuccessCount = worker.TotalItemCount;
                    }

                    break;
            }
        }
        finally
        {
            // Also reached after the early return on a null export path, so this step's start and
            // complete events stay paired.
            worker.OnCopyItemComplete(this, combinedExportEventArgs);
        }
    }

    /// <summary>
    /// Sets the inherited cancel flag, which both loops check before each dequeue, and also cancels
    /// the running export's token so in-flight retrieval, formatting and conversion can stop.
    /// </summary>
    public override void CancelOperation()
    {
        base.CancelOperation();
        // Read into a local once so the check and the Cancel call act on the same instance while
        // ExportAsync may be clearing the property.
        var exportCancellationTokenSource = ExportCancellationTokenSource;
        // Cancels only when an export is running and has not already been cancelled.
        if (exportCancellationTokenSource is { IsCancellationRequested: false })
        {
            exportCancellationTokenSource.Cancel();
        }
    }

    #endregion
}
