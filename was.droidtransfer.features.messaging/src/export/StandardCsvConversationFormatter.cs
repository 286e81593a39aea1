/*
 * Exports one message thread to a tab-separated text file and returns the file's path, or null
 * when nothing is written. ExportAsync resolves the target path, then writes a header row, one row
 * per message and, for trial exports, a short footer through one buffered StreamWriter. GetMedia
 * splits each message's content parts into a text column and a media summary column. WriteRowAsync
 * only joins fields with tabs, so escaping happens before it is called. Cancellation during
 * writing deletes the partial file; other failures are swallowed and yield null.
 */
using System.Reflection;
using System.Text;
using was.azure.applicationinsights;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.export
{
    internal class StandardCsvConversationFormatter : IMessageExporter
    {
        /// <summary>
        /// Fixed order in which media kinds appear in the media column; a content type absent from
        /// this array is counted but never written.
        /// </summary>
        private static readonly MessageContentType[] s_mediaContentTypes =
        [
            MessageContentType.Image,
            MessageContentType.Video,
            MessageContentType.Audio,
            MessageContentType.Contact,
            MessageContentType.Document
        ];

        /// <summary>
        /// Returns the written path on success, and null for a blank title, an unresolvable path,
        /// cancellation while writing, or any exception.
        /// </summary>
        public async Task<string?> ExportAsync(MessageThread thread, MessagingExportOptions options, CancellationToken cancellationToken = default)
        {
            var conversation = thread.Conversation;
            // A conversation without a usable title is not exported, since that name forms
            // the default file name.
            if (string.IsNullOrWhiteSpace(conversation.Title))
                return null;

            try
            {
                var filePath = GetSafeSavePath(conversation, options);
                if (filePath == null)
                    return null;

                try
                {
                    // Append is false, so an existing file at the path is replaced. AutoFlush is
                    // off, so rows stay buffered until the explicit flush below.
                    var writer = new StreamWriter(filePath, false, Encoding.UTF8)
                    {
                        AutoFlush = false
                    };

                    using (writer)
                    {
                        await WriteHeaderAsync(writer, cancellationToken);
                        await WriteMessagesAsync(writer, thread.Messages.ToList(), options, cancellationToken);
                        // The footer comes only for trial exports, after all message rows.
                        if (options.Trial)
                        {
                            await WriteFooterAsync(writer, options.PurchaseUrl, cancellationToken);
                        }

                        await writer.FlushAsync(cancellationToken);
                    }

                    return filePath;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation can come after the file was created, so the file holding only
                    // some rows is removed.
                    if (File.Exists(filePath))
                        File.Delete(filePath);
                    return null;
                }
            }
            catch (Exception)
            {
                // Any other exception, including failures creating the directory or opening the
                // file, ends the export with null instead of propagating.
                return null;
            }
        }

        /// <summary>
        /// Returns null when no directory is set, or when the path helper throws, after reporting
        /// that exception to Application Insights.
        /// </summary>
        private static string? GetSafeSavePath(IMessageConversation conversation, MessagingExportOptions options)
        {
            var location = options.DirectoryPath;

            if (location == null)
            {
                return null;
            }

            // Creates the directory and any missing parents, or returns the existing one; an
            // exception here is not caught in this method and reaches the outer catch in
            // ExportAsync.
            var safeFolder = Directory.CreateDirectory(location);

            if (!safeFolder.Exists)
            {
                return null;
            }

            try
            {
                // An explicit file name always allows overwriting. The default name, built from
                // the title, respects AllowsOverwrite.
                return options.FileName != null
                    ? FileSystemUtilities.GetSafeSavePath(location, options.FileName, true)
                    : FileSystemUtilities.GetSafeSavePath(location, conversation.Title + Resources.Strings.ExportCSVFileName1, options.AllowsOverwrite);
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
            }

            return null;
        }

        /// <summary>
        /// Column titles follow the same order as the fields of WriteRowAsync.
        /// </summary>
        private static async Task WriteHeaderAsync(StreamWriter writer, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await writer.WriteLineAsync(
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnId)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnType)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnDate)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnDirection)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnName)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnAddress)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnText)}\t" +
                $"{CSVUtilities.EscapeValue(Resources.Strings.ExportCSVColumnMedia)}");
        }

        /// <summary>
        /// Writes four lines; the last is the value passed in, which ExportAsync takes from
        /// options.PurchaseUrl, or a fallback string when that is null.
        /// </summary>
        private static async Task WriteFooterAsync(StreamWriter writer, string threadDisplayName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Falls back to a generic name when there is no entry assembly or it has no
            // AssemblyProductAttribute.
            var versionInfo = System.Reflection.Assembly.GetEntryAssembly()?.GetCustomAttribute<System.Reflection.AssemblyProductAttribute>()?.Product ?? Resources.Strings.UnknownApp;

            await writer.WriteLineAsync(Resources.Strings.ExportCSVHeader1);
            await writer.WriteLineAsync(string.Format(Resources.Strings.ExportMessagesCSV01, 6) + Resources.Strings.ExportCSVHeader1);
            await writer.WriteLineAsync(string.Format(Resources.Strings.ExportCSVMetadataExported01, versionInfo) + Resources.Strings.ExportCSVHeader1);
            await writer.WriteLineAsync((threadDisplayName ?? Resources.Strings.ExportCSVMetadataDT) + Resources.Strings.ExportCSVHeader1);
        }

        /// <summary>
        /// Checks cancellation before each message, so a cancelled export stops between rows.
        /// </summary>
        private static async Task WriteMessagesAsync(StreamWriter writer, List<IMessageDetail> messages, MessagingExportOptions options, CancellationToken cancellationToken)
        {
            foreach (var message in messages)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Date separators produce no row.
                if (message.IsDateSeparator)
                    continue;

                // The first element is the escaped text column and the second the escaped media
                // summary, passed to WriteRowAsync in that order.
                var (media, emojis) = await GetMedia(message, cancellationToken);

                // Only Transmit counts as sent; every other direction gets the received label,
                // while the direction column keeps a separate unknown case.
                var thingType = message.Direction == MessageDirection.Transmit ? Resources.Strings.ExportMessagesExportSent : Resources.Strings.ExportMessagesExportReceived;
                // The invariant culture keeps the date format independent of the machine's locale;
                // the value is not escaped.
                var date = message.Date.ToString(System.Globalization.CultureInfo.InvariantCulture);
                var transportSignal = GetDirectionString(message.Direction);
                // Received messages use the participant's name and address, which may be null;
                // sent messages use the configured custom sender details; any other direction
                // leaves both columns empty.
                var sender = message.Direction == MessageDirection.Receive
                    ? CSVUtilities.EscapeValue(message.Participant?.Name)
                    : message.Direction == MessageDirection.Transmit ? CSVUtilities.EscapeValue(options.CustomSenderDetails.sender) : string.Empty;
                var fromNumber = message.Direction == MessageDirection.Receive
                    ? CSVUtilities.EscapeValue(message.Participant?.Address)
                    : message.Direction == MessageDirection.Transmit ? CSVUtilities.EscapeValue(options.CustomSenderDetails.number) : string.Empty;

                await WriteRowAsync(writer, message.Id, thingType, date, transportSignal, sender, fromNumber, media, emojis);
            }
        }

        /// <summary>
        /// Adds no escaping of its own.
        /// </summary>
        private static Task WriteRowAsync(StreamWriter writer, long id, string thingType, string date, string direction, string name, string address, string text, string media)
        {
            return writer.WriteLineAsync($"{id}\t{thingType}\t{date}\t{direction}\t{name}\t{address}\t{text}\t{media}");
        }

        private static string GetDirectionString(MessageDirection direction)
        {
            return direction switch
            {
                MessageDirection.Receive => Resources.Strings.ExportMessagesDirectionReceived,
                MessageDirection.Transmit => Resources.Strings.ExportMessagesDirectionSent,
                _ => Resources.Strings.ExportMessagesDirectionUnknown
            };
        }

        /// <summary>
        /// Example: one text part " hi ", two images and one audio part give the escaped text "hi"
        /// and the plural image string plus the single audio string, joined by the separator and
        /// escaped.
        /// </summary>
        private static async Task<(string, string)> GetMedia(IMessageDetail message, CancellationToken cancellationToken)
        {
            var contents = message.Contents;
            if (contents == null)
            {
                return (CSVUtilities.EscapeValue(message.MessageText), "");
            }

            // Starts as a separate list of all parts; text parts are removed below, leaving only
            // non-text parts to count.
            var mediaContent = contents.ToList();
            if (mediaContent.Count == 0)
            {
                return (CSVUtilities.EscapeValue(message.MessageText), "");
            }

            var textContent = contents.Where(content => content.ContentType == MessageContentType.Text).ToList();

            string text;
            if (textContent.Count == 0)
            {
                text = message.MessageText ?? "";
            }
            else
            {
                var textBuilder = new StringBuilder();

                foreach (var content in textContent)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Removed before reading, so a text part leaves the media list even if its
                    // content is not a string.
                    mediaContent.Remove(content);

                    // Only string results contribute. Pieces are trimmed and joined with single
                    // spaces, so " a " and "b" become "a b".
                    if (await content.GetContentAsync(2, cancellationToken) is string textValue)
                    {
                        if (textBuilder.Length == 0)
                        {
                            textBuilder.Append(textValue.Trim());
                        }
                        else
                        {
                            textBuilder.Append($" {textValue.Trim()}");
                        }
                    }
                }

                // When every part was text, the joined text is returned as is, even if empty,
                // without falling back to MessageText.
                if (mediaContent.Count == 0)
                {
                    return (CSVUtilities.EscapeValue(textBuilder.ToString()), "");
                }

                text = textBuilder.ToString();
            }

            // With media present, blank joined text falls back to MessageText.
            var textString = string.IsNullOrWhiteSpace(text) ? CSVUtilities.EscapeValue(message.MessageText) : CSVUtilities.EscapeValue(text);

            var mediaCounts = new Dictionary<MessageContentType, int>();
            foreach (var content in mediaContent)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var contentType = content.ContentType;
                // GetValueOrDefault yields 0 for a type seen first, so two images end as Image →
                // 2.
                mediaCounts[contentType] = mediaCounts.GetValueOrDefault(contentType) + 1;
            }

            var mediaStrings = new List<string>();
            // Iterating the fixed array rather than the dictionary gives a stable order: images,
            // then video, audio, contact, document.
            foreach (var contentType in s_mediaContentTypes)
            {
                if (mediaCounts.TryGetValue(contentType, out var count))
                {
                    // A count of one picks the singular format string, any other count the plural
                    // one.
                    mediaStrings.Add(contentType switch
                    {
                        MessageContentType.Image => string.Format(count == 1 ? Resources.Strings.ExportImageCountSingle0 : Resources.Strings.ExportImageCount0, count),
                        MessageContentType.Video => string.Format(count == 1 ? Resources.Strings.ExportVideoCountSingle0 : Resources.Strings.ExportVideoCount0, count),
                        MessageContentType.Audio => string.Format(count == 1 ? Resources.Strings.ExportAudioCountSingle0 : Resources.Strings.ExportAudioCount0, count),
                        MessageContentType.Contact => string.Format(count == 1 ? Resources.Strings.ExportContactCountSingle0 : Resources.Strings.ExportContactCount0, count),
                        MessageContentType.Document => string.Format(count == 1 ? Resources.Strings.ExportDiskCountSingle0 : Resources.Strings.ExportDiskCount0, count),
                        _ => ""
                    });
                }
            }

            // string.Join on an empty list gives an empty string before escaping, as for a message
            // whose only non-text parts are of types outside the array.
            return (textString, CSVUtilities.EscapeValue(string.Join(Resources.Strings.ExportMessageEmojiSeparator, mediaStrings)));
        }
    }
}
