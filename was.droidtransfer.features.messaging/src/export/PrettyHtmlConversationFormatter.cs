/*
 * Writes one message thread to a single HTML file and returns the saved path, or null when nothing
 * was kept. ExportAsync checks the thread, resolves the save path and prepares where media goes:
 * the export folder when media is embedded, otherwise a sibling folder. It then calls the writers
 * in a fixed order: thread details with optional avatars, the sorted messages grouped by day, a
 * generator notice on trial runs, and the footer with the closing lines. Every step shares one
 * buffered StreamWriter and one MessagingExportOptions, which this code changes before the content
 * writers receive it. Cancellation removes the partial output; other failures are logged and give
 * null.
 */
namespace was.droidtransfer.features.messaging.export;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using azure.applicationinsights;
using data;
using extensions;
using utilities;
using converters;
using exporting;
using DateFilterOptions = was.droidtransfer.features.data.DateFilterOptions;

/// <summary>
/// Implements IMessageExporter by composing resource-string fragments into markup. It keeps no
/// per-instance state, and every helper is static.
/// </summary>
internal class PrettyHtmlConversationFormatter : IMessageExporter
{
    /// <summary>
    /// Compiled once and shared by all exports. WrapText uses it to decide whether a piece of text
    /// gets the extra wrapping fragments.
    /// </summary>
    private static readonly Regex MatchPattern = new Regex(global::StringResources.GetString(17829));

    /// <summary>
    /// Compiled once and shared by all exports. ReplaceLinks uses it, searching forward from a
    /// moving start index rather than matching the whole text at once.
    /// </summary>
    private static readonly Regex LinkPattern = new Regex(global::StringResources.GetString(19010));

    /// <summary>
    /// Ends the name of the folder that holds the media of an export that doesn't embed it
    /// ("Chat_files" beside "Chat").
    /// </summary>
    private const string MediaFolderSuffix = "files";

    /// <summary>
    /// Returns the written file path on success. Returns null if the thread, its conversation or
    /// its title is missing or blank, if DirectoryPath is empty, if the path cannot be resolved, on
    /// cancellation, or on any other exception. Only cancellation deletes partial output, and no
    /// exception escapes this method.
    /// </summary>
    public virtual async Task<string?> ExportAsync(MessageThread thread, MessagingExportOptions options, CancellationToken token = default(CancellationToken))
    {
        // A title that is only whitespace counts as missing, because the title may be used to
        // build the file name.
        if (((thread != null) ? thread.Conversation : null) == null || string.IsNullOrWhiteSpace(thread.Conversation.Title))
        {
            return null;
        }
        if (string.IsNullOrEmpty(options.DirectoryPath))
        {
            return null;
        }
        string savePath;
        try
        {
            // A caller-supplied file name is always resolved with overwrite set to true, while a
            // title-based name follows options.AllowsOverwrite.
            if (options.FileName != null)
            {
                // A name ending in the first resource extension is switched to the extension that
                // title-based names get. This changes options.FileName itself, so later reads of
                // the options see the new name.
                if (options.FileName.EndsWith(global::StringResources.GetString(28627), StringComparison.OrdinalIgnoreCase))
                {
                    options.FileName = Path.ChangeExtension(options.FileName, global::StringResources.GetString(28630));
                }
                savePath = FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, options.FileName, true);
            }
            else
            {
                savePath = FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, thread.Conversation.Title + global::StringResources.GetString(28630), options.AllowsOverwrite);
            }
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);
            return null;
        }
        bool directoryIsNew = false;
        List<string> list = new List<string>();
        try
        {
            // Path.GetDirectoryName can return null, for example for a root path, so the
            // configured directory is used as the fallback. The folder is created when it is
            // missing, because the StreamWriter below cannot create folders.
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(savePath) ?? options.DirectoryPath);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            // MediaExportPath has to be set before any writer runs, because the content writers
            // receive the same options object. With embedded media it is the export folder itself.
            // Without attachments and without embedding it keeps whatever value the caller set.
            if (options.EmbedMedia)
            {
                options.MediaExportPath = directoryInfo.FullName;
            }
            else if (thread.HasAttachments)
            {
                string baseName = Path.GetFileNameWithoutExtension(savePath);
                string mediaFolderName = baseName + global::StringResources.GetString(20545) + MediaFolderSuffix;
                // Long folder paths are avoided. If the export folder, a separator and the media
                // folder name together exceed 247 characters, only the first three characters of
                // the base name are kept. A base name such as "Family Group Chat" becomes "Fam",
                // followed by the joining string and MediaFolderSuffix.
                if (Path.Combine(directoryInfo.FullName + Path.DirectorySeparatorChar, mediaFolderName).Length > 247)
                {
                    if (baseName.Length <= 3)
                    {
                        mediaFolderName = (baseName + global::StringResources.GetString(20545) + MediaFolderSuffix).Trim();
                    }
                    else if (baseName.Length > 3)
                    {
                        mediaFolderName = (Path.GetFileNameWithoutExtension(savePath).Substring(0, 3).Trim() + global::StringResources.GetString(20545) + MediaFolderSuffix).Trim();
                    }
                }
                // The check runs before CreateSubdirectory, so directoryIsNew is true only when
                // this run creates the folder. Cancellation cleanup relies on that flag.
                if (!Directory.Exists(Path.Combine(directoryInfo.FullName, mediaFolderName)))
                {
                    directoryIsNew = true;
                }
                DirectoryInfo mediaDirectory = directoryInfo.CreateSubdirectory(mediaFolderName);
                if (!mediaDirectory.Exists)
                {
                    mediaDirectory.Create();
                }
                options.MediaExportPath = mediaDirectory.FullName;
            }
            using StreamWriter streamWriter = new StreamWriter(savePath, false, Encoding.UTF8)
            {
                AutoFlush = false
            };
            // The order of these calls is the order of the document. Thread details come first,
            // then the messages, then the optional trial notice, and the footer with the closing
            // lines comes last.
            await WriteThreadDetailsAsync(streamWriter, thread, options, token);
            await WriteMessagesAsync(streamWriter, thread.Messages, options, token);
            if (options.Trial)
            {
                await WriteGeneratorInfoAsync(streamWriter, options.PurchaseUrl, token);
            }
            await WriteHtmlHeadAsync(streamWriter, options, token);
            await streamWriter.FlushAsync(token);
            return savePath;
        }
        catch (OperationCanceledException)
        {
            using (List<string>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string current = enumerator.Current;
                    try
                    {
                        if (File.Exists(current))
                        {
                            File.Delete(current);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // A folder that existed before this export is never deleted, so earlier contents there
            // survive a cancelled run. directoryIsNew stays false when
            // media is embedded.
            if (directoryIsNew && options.MediaExportPath != null)
            {
                try
                {
                    Directory.Delete(options.MediaExportPath, recursive: true);
                }
                catch (Exception)
                {
                }
            }
            // The partial HTML file is deleted, so a cancelled export leaves no half-written page
            // behind.
            try
            {
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }
        catch (Exception e2)
        {
            ApplicationInsights.TrackException(e2);
            return null;
        }
    }

    /// <summary>
    /// Writes everything that comes before the messages: fixed lines, a font scale value,
    /// layout-specific lines, optional avatar entries, the thread name, the participant list and
    /// the date filter range. It ends with a flush, so the heading reaches the file even if a later
    /// step fails.
    /// </summary>
    private static async Task WriteThreadDetailsAsync(StreamWriter writer, MessageThread thread, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        IMessageConversation conversation = thread.Conversation;
        double fontScale;
        // Maps the size style to a multiplier. For example, Large gives 1.2 and Smallest gives
        // 0.8, and any value not listed falls back to 1.0.
        switch (options.FontSizeStyle)
        {
            case MessageFontSizeStyle.Smallest:
                fontScale = 0.8;
                break;
            case MessageFontSizeStyle.Small:
                fontScale = 0.9;
                break;
            case MessageFontSizeStyle.Medium:
                fontScale = 1.0;
                break;
            case MessageFontSizeStyle.Large:
                fontScale = 1.2;
                break;
            case MessageFontSizeStyle.Largest:
                fontScale = 1.5;
                break;
            default:
                fontScale = 1.0;
                break;
        }
        await writer.WriteLineAsync(global::StringResources.GetString(21516));
        await writer.WriteLineAsync(global::StringResources.GetString(21660));
        await writer.WriteLineAsync(global::StringResources.GetString(21954));
        await writer.WriteLineAsync(global::StringResources.GetString(21963));
        await writer.WriteLineAsync(global::StringResources.GetString(21889));
        await writer.WriteLineAsync(global::StringResources.GetString(23113) + string.Format(Messages.MessagingExport_ThreadNameFormat, ThreadDisplayNameConverter.GetThreadDisplayName(thread)) + global::StringResources.GetString(23205));
        await writer.WriteLineAsync(global::StringResources.GetString(23212));
        // The value is formatted with the invariant culture, so 1.2 is written as "1.2" even where
        // the current culture uses a decimal comma.
        await writer.WriteLineAsync(FormattableString.Invariant(FormattableStringFactory.Create(global::StringResources.GetString(23370), fontScale)));
        await writer.WriteLineAsync(global::StringResources.GetString(23307));
        await writer.WriteLineAsync(global::StringResources.GetString(23539));
        await writer.WriteLineAsync(global::StringResources.GetString(22634));
        await writer.WriteLineAsync(global::StringResources.GetString(22740));
        // Compact and the other layout emit different fragment sequences. In both,
        // DisplayContactImages adds lines or picks the alternative fragments, and these must match
        // the avatar and initials markup that WriteMessageHeaderAsync writes later.
        if (options.ExportLayout == MessageExportLayout.Compact)
        {
            await writer.WriteLineAsync(global::StringResources.GetString(22777));
            await writer.WriteLineAsync(global::StringResources.GetString(22885));
            await writer.WriteLineAsync(global::StringResources.GetString(23031));
            if (options.DisplayContactImages)
            {
                await writer.WriteLineAsync(global::StringResources.GetString(24153));
            }
            await writer.WriteLineAsync(global::StringResources.GetString(24087));
            await writer.WriteLineAsync(global::StringResources.GetString(24278));
            await writer.WriteLineAsync(global::StringResources.GetString(24202));
            await writer.WriteLineAsync(global::StringResources.GetString(24550) + (options.DisplayContactImages ? global::StringResources.GetString(17337) : global::StringResources.GetString(17376)) + global::StringResources.GetString(17341));
            await writer.WriteLineAsync(global::StringResources.GetString(16458));
            await writer.WriteLineAsync(global::StringResources.GetString(16394));
            await writer.WriteLineAsync(global::StringResources.GetString(16522));
            await writer.WriteLineAsync(global::StringResources.GetString(16758));
            await writer.WriteLineAsync(global::StringResources.GetString(16696));
            await writer.WriteLineAsync(global::StringResources.GetString(16855));
            if (options.DisplayContactImages)
            {
                await writer.WriteLineAsync(global::StringResources.GetString(16864));
            }
        }
        else
        {
            await writer.WriteLineAsync(global::StringResources.GetString(18149));
            await writer.WriteLineAsync(global::StringResources.GetString(22885));
            await writer.WriteLineAsync(global::StringResources.GetString(23031));
            await writer.WriteLineAsync(global::StringResources.GetString(18297));
            await writer.WriteLineAsync(global::StringResources.GetString(24278));
            await writer.WriteLineAsync(global::StringResources.GetString(18239) + (options.DisplayContactImages ? global::StringResources.GetString(18380) : global::StringResources.GetString(18374)) + global::StringResources.GetString(18405));
            await writer.WriteLineAsync(global::StringResources.GetString(18332));
            await writer.WriteLineAsync(global::StringResources.GetString(24550) + (options.DisplayContactImages ? global::StringResources.GetString(12513) : global::StringResources.GetString(12509)) + global::StringResources.GetString(12419));
            await writer.WriteLineAsync(global::StringResources.GetString(12680));
            await writer.WriteLineAsync(global::StringResources.GetString(13951));
            await writer.WriteLineAsync(global::StringResources.GetString(14046));
            await writer.WriteLineAsync(global::StringResources.GetString(14149));
            await writer.WriteLineAsync(global::StringResources.GetString(14278));
            await writer.WriteLineAsync(global::StringResources.GetString(16522));
            await writer.WriteLineAsync(global::StringResources.GetString(16758));
            await writer.WriteLineAsync(global::StringResources.GetString(13384));
            await writer.WriteLineAsync(global::StringResources.GetString(13321));
            if (options.DisplayContactImages)
            {
                await writer.WriteLineAsync(global::StringResources.GetString(13557));
            }
        }
        await writer.WriteLineAsync(global::StringResources.GetString(13816));
        if (options.DisplayContactImages)
        {
            // Each participant with a non-empty picture gets one entry holding the picture's byte
            // length and its Base64 text. A 300-byte picture, for example, gives 400 Base64
            // characters. WriteMessageHeaderAsync refers back to an avatar by that same byte
            // length.
            foreach (IMessageParticipant participant in conversation.Participants)
            {
                // A missing avatar is requested once from the device. The participant is skipped
                // if it is still null. An empty array is skipped too.
                if (participant.PictureData == null)
                {
                    await participant.RequestPictureData(options.AndroidClient);
                    if (participant.PictureData == null)
                    {
                        continue;
                    }
                }
                if (participant.PictureData.Length == 0)
                {
                    continue;
                }
                string encoded = Convert.ToBase64String(participant.PictureData);
                if (options.ExportLayout == MessageExportLayout.Compact)
                {
                    // The only difference between the two layouts is the closing fragment of the
                    // avatar entry.
                    await writer.WriteLineAsync(global::StringResources.GetString(15067) + participant.PictureData.Length + global::StringResources.GetString(15053) + encoded + global::StringResources.GetString(15008));
                }
                else
                {
                    await writer.WriteLineAsync(global::StringResources.GetString(15067) + participant.PictureData.Length + global::StringResources.GetString(15053) + encoded + global::StringResources.GetString(15749));
                }
            }
        }
        await writer.WriteLineAsync(global::StringResources.GetString(8860));
        await writer.WriteLineAsync(global::StringResources.GetString(9370));
        await writer.WriteLineAsync(global::StringResources.GetString(9386));
        cancellationToken.ThrowIfCancellationRequested();
        await writer.WriteLineAsync(global::StringResources.GetString(9536));
        if (!string.IsNullOrEmpty(conversation.Title))
        {
            // This writes the same display name that was formatted into the earlier heading line,
            // and only when the conversation has a title.
            await writer.WriteLineFormatAsync(Messages.MessagingExport_ThreadNameFormat, ThreadDisplayNameConverter.GetThreadDisplayName(thread));
        }
        if (conversation.Participants.Any())
        {
            // Participant names are joined with a resource separator and encoded only when
            // written. The list is skipped when it is empty or equals the title ignoring case, so
            // a one-to-one thread titled "Ann" does not repeat "Ann".
            string text = string.Join(global::StringResources.GetString(9527), conversation.Participants.Select((IMessageParticipant p) => p.Name));
            if (text.Length > 0 && !text.Equals(conversation.Title, StringComparison.OrdinalIgnoreCase))
            {
                await writer.WriteLineAsync(global::StringResources.GetString(9516) + WebUtility.HtmlEncode(text) + global::StringResources.GetString(9678));
            }
        }
        await writer.WriteLineAsync(global::StringResources.GetString(9678));
        DateFilterOptions dateFilterOptions = thread.DateFilter;
        // No date line is written unless a filter with a StartDate is present. Equal start and end
        // dates give a single date. Otherwise a range is written, and a null EndDate makes its
        // half of the range empty.
        if (dateFilterOptions != null && dateFilterOptions.StartDate.HasValue)
        {
            if (dateFilterOptions.StartDate == dateFilterOptions.EndDate)
            {
                string text = string.Format(Messages.MessagingExport_DateFormat, dateFilterOptions.EndDate?.ToShortDateString());
                await writer.WriteLineAsync(global::StringResources.GetString(9610) + text + global::StringResources.GetString(9678));
            }
            else
            {
                string text = string.Format(Messages.MessagingExport_DateRangeFormat, dateFilterOptions.StartDate?.ToShortDateString(), dateFilterOptions.EndDate?.ToShortDateString());
                await writer.WriteLineAsync(global::StringResources.GetString(9610) + text + global::StringResources.GetString(9678));
            }
        }
        cancellationToken.ThrowIfCancellationRequested();
        await writer.FlushAsync(cancellationToken);
    }

    /// <summary>
    /// Writes the message list. It first removes date separators, writes a notice if nothing is
    /// left, and otherwise orders the list and writes a day heading whenever the calendar day
    /// changes. Status messages get a short time-and-text block, and all other messages go through
    /// WriteMessageHeaderAsync.
    /// </summary>
    private static async Task WriteMessagesAsync(StreamWriter writer, List<IMessageDetail> messages, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Date separators are dropped before anything is counted or
        // sorted.
        messages = messages.Where((IMessageDetail c) => !c.IsDateSeparator).ToList();
        // With no real messages, a fixed block containing the no-communications text is written
        // instead of a list, and numbering and day headings are skipped.
        if (messages.Count == 0)
        {
            await writer.WriteLineAsync(global::StringResources.GetString(11279));
            await writer.WriteLineAsync(global::StringResources.GetString(11463) + Messages.MessagingExport_NoCommunicationsFoundInThread + global::StringResources.GetString(11506));
            await writer.WriteLineAsync(global::StringResources.GetString(11495));
            return;
        }
        // The list keeps the direction it already has. The first message is compared with the next
        // one whose date differs: if the first is earlier, the sort is ascending, otherwise
        // descending. For dates Jan 3, Jan 3, Jan 1, index 2 is the first differing date and Jan 3
        // > Jan 1, so the list is sorted descending. If all dates are equal, nothing is sorted.
        // List.Sort is not stable, so messages with equal dates may change their relative order.
        for (int i = 1; i < messages.Count; i++)
        {
            if (messages[0].Date != messages[i].Date)
            {
                if (messages[0].Date < messages[i].Date)
                {
                    messages.Sort(Comparer<IMessageDetail>.Create((IMessageDetail e, IMessageDetail u) => e.Date.CompareTo(u.Date)));
                }
                else
                {
                    messages.Sort(Comparer<IMessageDetail>.Create((IMessageDetail e, IMessageDetail u) => u.Date.CompareTo(e.Date)));
                }
                break;
            }
        }
        // Numbering starts over for each exported thread, before the first prefix is requested in
        // WriteMessageHeaderAsync.
        if (options.IncludeMessageNumbering)
        {
            options.ResetMessageNumberingPrefix();
        }
        // The default DateTime is 1 January of year 1, so the first message nearly always gets a
        // day heading. After that, a heading is written only when the year, month or day changes,
        // not when only the time changes.
        DateTime time = default(DateTime);
        foreach (IMessageDetail item in messages)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (time.Year != item.Date.Year || time.Month != item.Date.Month || time.Day != item.Date.Day)
            {
                await writer.WriteLineAsync(global::StringResources.GetString(11419) + item.Date.ToString(global::StringResources.GetString(11453)) + global::StringResources.GetString(11607));
                time = item.Date;
                if (item.IsDateSeparator)
                {
                    continue;
                }
            }
            // A status message with null text produces no output at all. Otherwise its time and
            // encoded text are written, and the message is not passed to WriteMessageHeaderAsync.
            if (item.IsStatusMessage && !item.IsDateSeparator)
            {
                if (item.MessageText == null)
                {
                    continue;
                }
                await writer.WriteLineAsync(global::StringResources.GetString(11591) + item.Date.ToString(global::StringResources.GetString(11624)) + global::StringResources.GetString(11626));
                await writer.WriteLineAsync(global::StringResources.GetString(11549) + WebUtility.HtmlEncode(item.MessageText) + global::StringResources.GetString(11607));
                continue;
            }
            await WriteMessageHeaderAsync(writer, item, options, cancellationToken);
            await writer.WriteLineAsync(global::StringResources.GetString(11626));
            // Flushing after each message keeps the buffer small and writes completed messages to
            // disk as the export goes on.
            await writer.FlushAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Writes one message: a header chosen by direction, which includes the optional numbering
    /// prefix and encoded date label, then the body. The body comes from content parts when
    /// ContainsContent is true, otherwise from MessageText. A direction value not listed writes no
    /// header, but the body is still written.
    /// </summary>
    private static async Task WriteMessageHeaderAsync(StreamWriter writer, IMessageDetail message, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string dateLabel = WebUtility.HtmlEncode(MessageDateLabelConverter.BuildDateLabel(message));
        switch (message.Direction)
        {
            case MessageDirection.Transmit:
                // The prefix is requested only when numbering is on, so
                // options.GetMessageNumberingPrefix is called once for each message that has a
                // Transmit or Receive header.
                await writer.WriteLineAsync(global::StringResources.GetString(21811) + (options.IncludeMessageNumbering ? options.GetMessageNumberingPrefix() : string.Empty) + dateLabel + global::StringResources.GetString(23155));
                await writer.WriteLineAsync(global::StringResources.GetString(23160));
                break;
            case MessageDirection.Receive:
                {
                    await writer.WriteLineAsync(global::StringResources.GetString(23067) + (options.IncludeMessageNumbering ? options.GetMessageNumberingPrefix() : string.Empty) + dateLabel + global::StringResources.GetString(23155));
                    // On received messages with images on, a participant with picture data is
                    // linked to its avatar entry by byte length. A participant without picture
                    // data shows initials instead. No participant means neither is written.
                    if (options.DisplayContactImages)
                    {
                        IMessageParticipant messageParticipant = message.Participant;
                        if (messageParticipant != null)
                        {
                            byte[] pictureData = messageParticipant.PictureData;
                            if (pictureData != null && pictureData.Length != 0)
                            {
                                string avatarReference = global::StringResources.GetString(23103) + pictureData.Length;
                                await writer.WriteLineAsync(global::StringResources.GetString(23082) + avatarReference + global::StringResources.GetString(23288));
                            }
                            else
                            {
                                await writer.WriteLineAsync(global::StringResources.GetString(23267) + WebUtility.HtmlEncode(GetInitials(messageParticipant)) + global::StringResources.GetString(23155));
                            }
                        }
                    }
                    await writer.WriteLineAsync(global::StringResources.GetString(23173));
                    break;
                }
            case MessageDirection.Status:
                await writer.WriteLineAsync(global::StringResources.GetString(22848) + message.Date.ToString(global::StringResources.GetString(23029)) + global::StringResources.GetString(23155));
                break;
        }
        // A failing body, for example when a content writer throws, writes a fallback line and is
        // logged, and the export goes on with the next message. Cancellation is rethrown so that
        // ExportAsync can run its cleanup.
        if (message.ContainsContent)
        {
            try
            {
                await WriteMessageBodyAsync(writer, message, options, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                writer.WriteLine(global::StringResources.GetString(24295));
                ApplicationInsights.TrackException(e);
            }
        }
        else if (!string.IsNullOrWhiteSpace(message.MessageText))
        {
            // The text is encoded first so that the later replacements and link markup are not
            // escaped. Leading and trailing newlines are trimmed before the last replacement. Here
            // WrapText runs before ReplaceLinks, the reverse of the order used for text content
            // parts.
            string messageText = WrapText(WebUtility.HtmlEncode(message.MessageText).Replace(global::StringResources.GetString(24548), global::StringResources.GetString(24511)).Replace(global::StringResources.GetString(23554), global::StringResources.GetString(23556))
                .Trim('\n')
                .Replace(global::StringResources.GetString(23566), global::StringResources.GetString(23607)));
            // Text judged emoji-only with the limit 3 gets an extra pair of fragments around it.
            if (EmojiValidation.IsEmojiOnly(messageText, 3))
            {
                messageText = global::StringResources.GetString(23610) + messageText + global::StringResources.GetString(23767);
            }
            await writer.WriteLineAsync(global::StringResources.GetString(23923) + ReplaceLinks(messageText, false));
        }
        // This closing line is written for every message that has a participant while images are
        // on, in any direction.
        if (options.DisplayContactImages && message.Participant != null)
        {
            await writer.WriteLineAsync(global::StringResources.GetString(23155));
        }
    }

    /// <summary>
    /// Returns up to two uppercase letters. It uses the Name, or the Address when the Name is
    /// blank, or a resource fallback when both are blank. "ann marie lee" gives "AL", and "Ann"
    /// gives "A". The name is split only on spaces.
    /// </summary>
    private static string GetInitials(IMessageParticipant source)
    {
        string name = (!string.IsNullOrWhiteSpace(source.Name)) ? source.Name : (string.IsNullOrWhiteSpace(source.Address) ? string.Empty : source.Address);
        if (name.Length == 0)
        {
            return global::StringResources.GetString(24482);
        }
        string[] words = name.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (words.Length == 1)
        {
            return words[0].Substring(0, 1).ToUpperInvariant();
        }
        return words[0].Substring(0, 1).ToUpperInvariant() + words[^1].Substring(0, 1).ToUpperInvariant();
    }

    /// <summary>
    /// Writes each content part of a message in its stored order, choosing the writer by content
    /// type. A null Contents list writes nothing.
    /// </summary>
    private static async Task WriteMessageBodyAsync(StreamWriter writer, IMessageDetail message, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (message.Contents == null)
        {
            return;
        }
        // The shared AttachmentNameGenerator is pointed at this message before any content writer
        // runs. The content writers receive the same options, so this must happen first.
        options.AttachmentNameGenerator.MessageDetail = message;
        foreach (IMessageContent current in message.Contents)
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (current.ContentType)
            {
                case MessageContentType.Text:
                    {
                        // A text part whose content is not a string gets the no-content text
                        // instead. A string is encoded, then links are replaced, then it gets the
                        // emoji and WrapText wrapping.
                        if (await current.GetContentAsync(2, cancellationToken) is string text)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            text = ReplaceLinks(WebUtility.HtmlEncode(text), false);
                            if (EmojiValidation.IsEmojiOnly(text, 3))
                            {
                                text = global::StringResources.GetString(16968) + text + global::StringResources.GetString(17007);
                            }
                            await writer.WriteLineAsync(global::StringResources.GetString(16919) + WrapText(text));
                        }
                        else
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            await writer.WriteLineAsync(global::StringResources.GetString(16919) + WrapText(Messages.MessagingExport_NoContent));
                        }
                        break;
                    }
                case MessageContentType.Image:
                    await ImageHtmlContentWriter.ExportMessageAsync(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Video:
                    await VideoHtmlContentWriter.ExportContentAsync(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Audio:
                    await AudioHtmlContentWriter.ExportMessageAsync(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Contact:
                    await ContactContentWriter.ExportAsync(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Document:
                    // The document writer is the only one called without the options object.
                    await DocumentLineWriter.WriteDocumentLineAsync(current, writer, cancellationToken);
                    break;
                default:
                    await writer.WriteLineAsync(global::StringResources.GetString(16919) + WrapText(Messages.MessagingExport_OtherContent));
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the text unchanged unless MatchPattern finds a match anywhere in it. Otherwise the
    /// text is enclosed in two resource fragments.
    /// </summary>
    private static string WrapText(string text)
    {
        if (!MatchesPattern(text))
        {
            return text;
        }
        return global::StringResources.GetString(24484) + text + global::StringResources.GetString(23654);
    }

    private static bool MatchesPattern(string text)
    {
        return MatchPattern.IsMatch(text);
    }

    /// <summary>
    /// Replaces links from left to right. Each search starts after the last inserted replacement,
    /// so the inserted markup is never searched again. The loop stops at the first match that does
    /// not begin with one of the two accepted prefixes, compared ignoring case, even if later text
    /// has valid links.
    /// </summary>
    private static string ReplaceLinks(string text, bool stripWebpageParameters = false)
    {
        int i = 0;
        // Text shorter than two characters is returned unchanged.
        while (i < text.Length - 1)
        {
            Match match = LinkPattern.Match(text, i);
            if (match == null || !match.Success || (!match.Value.StartsWith(global::StringResources.GetString(23563), StringComparison.InvariantCultureIgnoreCase) && !match.Value.StartsWith(global::StringResources.GetString(23600), StringComparison.InvariantCultureIgnoreCase)))
            {
                break;
            }
            // With the flag set, the match appears once between two fragments. Otherwise it
            // appears twice, between three fragments. Every caller here passes false.
            string replacement = (stripWebpageParameters ? (global::StringResources.GetString(17809) + match.Value + global::StringResources.GetString(17851)) : (global::StringResources.GetString(16997) + match.Value + global::StringResources.GetString(17897) + match.Value + global::StringResources.GetString(17898)));
            // For a match at index 4 with length 10, matchEnd is 14. If a 35-character replacement
            // is inserted, the next search starts at 4 + 35 = 39. When the match ends the text,
            // there is no tail to append.
            int matchEnd = match.Index + match.Value.Length;
            text = ((matchEnd < text.Length) ? (text.Substring(0, match.Index) + replacement + text.Substring(matchEnd)) : (text.Substring(0, match.Index) + replacement));
            i = match.Index + replacement.Length;
        }
        return text;
    }

    /// <summary>
    /// Writes the trial notice, used only when options.Trial is set. The footnote's product name
    /// comes from the entry assembly's AssemblyProductAttribute, formatted with a resource
    /// fallback. The notice is flushed before it returns.
    /// </summary>
    private static async Task WriteGeneratorInfoAsync(StreamWriter writer, string? messageThreadTitle, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string simpleSysName = MessagingExportOptions.FormatProductName(Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product, global::StringResources.GetString(21743));
        await writer.WriteLineAsync(global::StringResources.GetString(21637));
        await writer.WriteLineAsync(global::StringResources.GetString(21870) + string.Format(Messages.MessageThreadReportGenerator_ExportProgramFootnote, simpleSysName) + global::StringResources.GetString(21970));
        // The section separator line is formatted with the count 6.
        await writer.WriteLineAsync(string.Format(Messages.MessageThreadReportGenerator_HeaderSectionSeparatorLine, 6) + global::StringResources.GetString(17910));
        await writer.WriteLineAsync(string.Format(Messages.MessageThreadReportGenerator_ExportProgramFootnote, simpleSysName) + global::StringResources.GetString(20413));
        // A null title falls back to the default title. The title is encoded before it is
        // written.
        await writer.WriteLineAsync(global::StringResources.GetString(12912) + WebUtility.HtmlEncode(messageThreadTitle ?? Messages.MessagingExport_DefaultTitle) + global::StringResources.GetString(13027) + string.Format(Messages.MessageThreadReportGenerator_ExportProgramFootnote, simpleSysName) + global::StringResources.GetString(13028));
        await writer.WriteLineAsync(global::StringResources.GetString(12956));
        await writer.FlushAsync(cancellationToken);
    }

    /// <summary>
    /// Runs last: it writes the footer from MessageFooterBuilder when that is not blank, then the
    /// final closing lines, and flushes. The footer text is written as returned, without
    /// HtmlEncode, between its resource fragments.
    /// </summary>
    private static async Task WriteHtmlHeadAsync(StreamWriter writer, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string text = MessageFooterBuilder.BuildFooter(options);
        if (!string.IsNullOrWhiteSpace(text))
        {
            await writer.WriteLineAsync(global::StringResources.GetString(13121));
            await writer.WriteAsync(global::StringResources.GetString(13160));
            await writer.WriteAsync(text);
            await writer.WriteAsync(global::StringResources.GetString(13111));
        }
        await writer.WriteLineAsync(global::StringResources.GetString(13116));
        await writer.WriteLineAsync(global::StringResources.GetString(13092));
        await writer.FlushAsync(cancellationToken);
    }
}
