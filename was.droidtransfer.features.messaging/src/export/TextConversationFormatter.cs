/*
 * Writes one message thread to a UTF-8 text file in the requested directory and returns that
 * file's path. It returns null when the thread has no usable conversation address, no directory is
 * given or it cannot be created, a path cannot be chosen, the export is cancelled, or any other
 * exception escapes. ExportAsync opens the writer and calls the section writers in a fixed order:
 * the thread name and optional date range, then the messages, then either a trial footnote or the
 * options' footer. Messages are grouped under a date banner whenever the calendar day changes.
 * Each message is written as an optional numbering prefix, a name line, and its text or one
 * placeholder line per content item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.messaging.converters;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.export.exporting;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.export;

class TextConversationFormatter : IMessageExporter
{
    public virtual async Task<string?> ExportAsync(MessageThread thread, MessagingExportOptions options, CancellationToken cancellationToken = default)
    {
        // The default conversation's Address must be non-blank because it becomes the file name
        // when options.FileName is null.
        var defaultConversation = MessagingHelper.GetDefaultConversation(thread);
        if (String.IsNullOrWhiteSpace(defaultConversation?.Address))
        {
            return null;
        }

        try
        {
            if (options.DirectoryPath is null ||
                !Directory.CreateDirectory(options.DirectoryPath).Exists)
            {
                return null;
            }

            string fileName;

            try
            {
                // An explicit FileName is passed with true as the third argument, while the
                // address-derived name passes options.AllowsOverwrite.
                if (options.FileName is not null)
                {
                    fileName = FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, options.FileName, true);
                }
                else
                {
                    fileName = FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, defaultConversation.Address + ".txt", options.AllowsOverwrite);
                }
            }
            catch (Exception x)
            {
                // Only path-selection failures are reported to Application Insights; later
                // failures reach the outer catch, which returns null without reporting.
                ApplicationInsights.TrackException(x, null);
                return null;
            }

            try
            {
                // Passing append false truncates any existing file. With AutoFlush off, output
                // stays buffered until the per-message flushes and the final flush.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8) { AutoFlush = false })
                {
                    await ExportThreadDateRangeAsync(sw, thread, thread.DateFilter, cancellationToken);
                    await ExportThreadMessagesAsync(sw, thread.Messages, options, cancellationToken);

                    // The trial footnote and the regular footer are mutually exclusive, so a trial
                    // export never gets the footer.
                    if (options.Trial)
                    {
                        await ExportHeaderSectionExportProgramGeneratorAsync(sw, options.PurchaseUrl, cancellationToken);
                    }
                    else
                    {
                        await ExportThreadInfoAsync(sw, options, cancellationToken);
                    }

                    await sw.FlushAsync(cancellationToken);
                }

                return fileName;
            }
            catch (OperationCanceledException)
            {
                // Clean up partially written file on cancellation
                if (File.Exists(fileName))
                {
                    // This catch runs after the using block has disposed the writer, so the file
                    // is closed before it is deleted. Cancellation then yields null, just like any
                    // other failure.
                    File.Delete(fileName);
                }
                return null;
            }
        }
        catch (Exception)
        {
            // Suppress Export Message Thread failure.
            return null;
        }
    }

    private static async Task ExportHeaderSectionExportProgramGeneratorAsync(StreamWriter sw, string? title, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // When there is no entry assembly or it lacks a product attribute, the product name
        // becomes an empty string.
        var assembly = Assembly.GetEntryAssembly();
        string assemblyProductName = assembly?.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "";

        // WriteLineAsync(NewLine) writes two line breaks, which puts a blank line between the
        // messages and the footnote.
        await sw.WriteLineAsync(sw.NewLine ?? "");
        await sw.WriteLineAsync(string.Format(Messages.MessageThreadReportGenerator_HeaderSectionSeparatorLine, 6) + sw.NewLine);
        await sw.WriteLineAsync(string.Format(Messages.MessageThreadReportGenerator_ExportProgramFootnote, assemblyProductName) ?? "");
        // The caller passes the purchase URL here as title. When it is null, the default title is
        // used instead.
        await sw.WriteLineAsync(title ?? Messages.MessagingExport_DefaultTitle ?? "");
    }

    private static async Task ExportThreadDateRangeAsync(StreamWriter sw, MessageThread thread, DateFilterOptions? dateFilter, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var threadName = ThreadDisplayNameConverter.GetThreadDisplayName(thread);
        await sw.WriteLineFormatAsync(Messages.MessagingExport_ThreadNameFormat, threadName);

        // A date line is written only when both bounds are set. With start and end both equal to 3
        // March, the single-date format prints that one day; otherwise both dates are printed.
        if (dateFilter is not null &&
            dateFilter.StartDate is DateTime startDate &&
            dateFilter.EndDate is DateTime endDate)
        {
            var dateRange = startDate == endDate ?
                string.Format(Messages.MessagingExport_DateFormat, endDate.ToShortDateString()) :
                string.Format(Messages.MessagingExport_DateRangeFormat, startDate.ToShortDateString(), endDate.ToShortDateString());

            await sw.WriteLineAsync(dateRange);
        }

        await sw.WriteLineAsync();
    }

    private static async Task ExportThreadMessagesAsync(StreamWriter sw, List<IMessageDetail> messages, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (messages.Count == 0)
        {
            await sw.WriteLineAsync(Messages.MessagingExport_NoCommunicationsFoundInThread);
            await sw.WriteLineAsync();
            return;
        }

        if (options.IncludeMessageNumbering)
        {
            options.ResetMessageNumberingPrefix();
        }

        // Because the default value is 1 January of year 1, the first real message always differs
        // and gets a banner.
        DateTime cachedLastDate = default;
        foreach (var message in messages)
        {
            // Each message has its own try, so an IOException or other failure on one message
            // skips only that message. The finally still writes the closing blank line, and
            // cancellation is rethrown.
            try
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Only year, month and day are compared, so messages at 09:00 and 23:30 on the
                    // same day share one banner.
                    if (cachedLastDate.Year != message.Date.Year || cachedLastDate.Month != message.Date.Month || cachedLastDate.Day != message.Date.Day)
                    {
                        await sw.WriteLineAsync(Messages.MessageThreadReportGeneratorHelper_MessageSectionDateFormat1 + sw.NewLine + message.Date.ToShortDateString() + sw.NewLine + Messages.MessageThreadReportGeneratorHelper_MessageSectionDateFormat1);
                        cachedLastDate = message.Date;

                        // A date-separator message produces only the banner. The continue still
                        // runs the finally, so the blank line follows it.
                        if (message.IsDateSeparator)
                        {
                            continue;
                        }
                    }

                    await ExportThreadMessageContentAsync(sw, message, options, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Propagate cancellation to caller
                    throw;
                }
                catch (IOException)
                {
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                // conversation message lines ending
                await sw.WriteLineAsync();
                // Flushing after each message pushes the buffer to disk. The token passed here can
                // also raise cancellation from inside the finally.
                await sw.FlushAsync(cancellationToken);
            }
        }
    }

    private static async Task ExportThreadMessageContentAsync(StreamWriter sw, IMessageDetail c, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var messageName = MessagingHelper.GetNameOrDefault(c);

        // Status messages never get a numbering prefix. The numbering state is reset once before
        // the loop in ExportThreadMessagesAsync.
        if (c.Direction != MessageDirection.Status && options.IncludeMessageNumbering)
        {
            await sw.WriteAsync(options.GetMessageNumberingPrefix());
        }

        await sw.WriteLineAsync(messageName);

        // When ContainsContent is true, the Contents list is written and MessageText is ignored,
        // even when it holds text.
        if (c.ContainsContent)
        {
            await ExportMessageDetailContentsAsync(sw, c, cancellationToken);
        }
        else
        {
            if (!string.IsNullOrWhiteSpace(c.MessageText))
            {
                await sw.WriteLineAsync(c.MessageText);
            }
            else
            {
                await sw.WriteLineAsync(Messages.MessagingExport_NoContent);
            }
        }
    }

    private static async Task ExportMessageDetailContentsAsync(StreamWriter sw, IMessageDetail messageDetail, CancellationToken cancellationToken)
    {
        // A null Contents is treated as empty, so the message then shows only its name line.
        foreach (var content in messageDetail.Contents ?? Enumerable.Empty<IMessageContent>())
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (content.ContentType)
            {
                case MessageContentType.Text:
                    // If the text content comes back as anything other than a string, including
                    // null, the no-content placeholder is written instead.
                    if (await content.GetContentAsync(2, cancellationToken) is string messageText)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await sw.WriteLineAsync(messageText);
                    }
                    else
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await sw.WriteLineAsync(Messages.MessagingExport_NoContent);
                    }
                    break;
                case MessageContentType.Image:
                    await sw.WriteLineAsync(Messages.MessagingExport_ImageContent);
                    break;
                case MessageContentType.Video:
                    await sw.WriteLineAsync(Messages.MessagingExport_VideoContent);
                    break;
                case MessageContentType.Audio:
                    await sw.WriteLineAsync(Messages.MessagingExport_AudioContent);
                    break;
                case MessageContentType.Contact:
                    // Contact and document items delegate their output to helpers. Media types get
                    // only a placeholder line.
                    await ContactContentWriter.ExportToWriterAsync(content, sw, cancellationToken);
                    break;
                case MessageContentType.Document:
                    await content.WriteDocumentNameAsync(sw, cancellationToken);
                    break;
                // Any content type without its own case gets the generic other-content
                // placeholder.
                default:
                    await sw.WriteLineAsync(Messages.MessagingExport_OtherContent);
                    break;
            }
        }
    }

    private static async Task ExportThreadInfoAsync(StreamWriter sw, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // If the footer is blank, nothing is appended after the messages.
        var infoText = MessageFooterBuilder.BuildFooter(options);
        if (string.IsNullOrWhiteSpace(infoText))
        {
            return;
        }

        await sw.WriteLineAsync(sw.NewLine ?? "");
        await sw.WriteLineAsync(sw.NewLine ?? "");
        // The footer follows four line breaks from the two calls above and is written without a
        // trailing newline, so it ends the file.
        await sw.WriteAsync(infoText);
    }
}
