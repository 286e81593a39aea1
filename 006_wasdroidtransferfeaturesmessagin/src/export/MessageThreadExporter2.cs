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
using DateFilterOptions = was.droidtransfer.features.data.DateFilterOptions;

/// <summary>
/// Writes one conversation as a single HTML file. The sections go in this order: thread details and
/// styles, messages, optional generator info, and finally the WriteHtmlHeadAsync section.
/// </summary>
internal class MessageThreadExporter2 : IMessageExporter
{
    private static readonly Regex MatchPattern = new Regex(global::StringResources.LookupString(17829));

    private static readonly Regex LinkPattern = new Regex(global::StringResources.LookupString(19010));

    /// <summary>
    /// Returns the written path, or null when the conversation has no name, no directory is given,
    /// the save path can't be resolved, the export is cancelled, or writing fails. Failures past
    /// the argument checks return null instead of throwing.
    /// </summary>
    public virtual async Task<string?> ExportAsync(MessageThread thread, MessagingExportOptions options, CancellationToken token = default(CancellationToken))
    {
        if (((thread != null) ? global::ConversationLookup.edn(thread) : null) == null || string.IsNullOrWhiteSpace(global::ConversationNames.dga(global::ConversationLookup.edn(thread))))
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
            if (options.FileName != null)
            {
                // A name with the first extension is switched to the one used for the derived
                // name, so an explicit name ends up with the same extension as a derived one.
                if (options.FileName.EndsWith(global::StringResources.LookupString(28627), StringComparison.OrdinalIgnoreCase))
                {
                    options.FileName = Path.ChangeExtension(options.FileName, global::StringResources.LookupString(28630));
                }
                // An explicit file name is always opened with overwrite allowed. A derived name
                // follows AllowsOverwrite.
                savePath = FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, options.FileName, true);
            }
            else
            {
                savePath = FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, global::ConversationNames.dga(global::ConversationLookup.edn(thread)) + global::StringResources.LookupString(28630), options.AllowsOverwrite);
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
            // GetDirectoryName returns null for a root path, so the option's directory is used
            // then.
            DirectoryInfo directoryInfo = new DirectoryInfo(Path.GetDirectoryName(savePath) ?? options.DirectoryPath);
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }
            if (global::ExportOptionsChecks.epl(options))
            {
                global::zo.epn(options, directoryInfo.FullName);
            }
            else if (global::zp.epp(thread))
            {
                string value = Path.GetFileNameWithoutExtension(savePath);
                string text = value + global::StringResources.LookupString(20545) + global::zq.epr();
                // If the combined path would pass 247 characters, the folder name is cut to the
                // first three characters of the file name. For example, "Family chat" becomes
                // "Fam". Names of three or fewer characters are only trimmed.
                if (Path.Combine(directoryInfo.FullName + Path.DirectorySeparatorChar, text).Length > 247)
                {
                    if (value.Length <= 3)
                    {
                        text = (value + global::StringResources.LookupString(20545) + global::zq.epr()).Trim();
                    }
                    else if (value.Length > 3)
                    {
                        text = (Path.GetFileNameWithoutExtension(savePath).Substring(0, 3).Trim() + global::StringResources.LookupString(20545) + global::zq.epr()).Trim();
                    }
                }
                // This is checked before CreateSubdirectory, because afterwards the folder always
                // exists and a new folder could not be told apart from one that already existed.
                if (!Directory.Exists(Path.Combine(directoryInfo.FullName, text)))
                {
                    directoryIsNew = true;
                }
                DirectoryInfo directoryInfo2 = directoryInfo.CreateSubdirectory(text);
                if (!directoryInfo2.Exists)
                {
                    directoryInfo2.Create();
                }
                global::zo.epn(options, directoryInfo2.FullName);
            }
            using StreamWriter streamWriter = new StreamWriter(savePath, false, Encoding.UTF8)
            {
                AutoFlush = false
            };
            await WriteThreadDetailsAsync(streamWriter, thread, options, token);
            await WriteMessagesAsync(streamWriter, global::ThreadDetails.dko(thread), options, token);
            if (global::OptionsFlags.ejx(options))
            {
                await WriteGeneratorInfoAsync(streamWriter, global::AttachmentOptions.ejz(options), token);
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
            // ExportOptionsChecks.epl(options) holds.
            if (directoryIsNew && global::ExportOptionsPath.eqb(options) != null)
            {
                try
                {
                    Directory.Delete(global::ExportOptionsPath.eqb(options), recursive: true);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                // Deleting here also covers a file that was overwritten, since it was already
                // truncated when it was opened.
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

    private static async Task WriteThreadDetailsAsync(StreamWriter writer, MessageThread thread, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        IMessageConversation conversation = global::ConversationLookup.edn(thread);
        double val;
        // Font scale by size: Smallest 0.8, Small 0.9, Medium 1.0, Large 1.2, Largest 1.5. Unknown
        // values fall back to 1.0.
        switch (global::zz.eqj(options))
        {
            case MessageFontSizeStyle.Smallest:
                val = 0.8;
                break;
            case MessageFontSizeStyle.Small:
                val = 0.9;
                break;
            case MessageFontSizeStyle.Medium:
                val = 1.0;
                break;
            case MessageFontSizeStyle.Large:
                val = 1.2;
                break;
            case MessageFontSizeStyle.Largest:
                val = 1.5;
                break;
            default:
                val = 1.0;
                break;
        }
        await writer.WriteLineAsync(global::StringResources.LookupString(21516));
        await writer.WriteLineAsync(global::StringResources.LookupString(21660));
        await writer.WriteLineAsync(global::StringResources.LookupString(21954));
        await writer.WriteLineAsync(global::StringResources.LookupString(21963));
        await writer.WriteLineAsync(global::StringResources.LookupString(21889));
        await writer.WriteLineAsync(global::StringResources.LookupString(23113) + string.Format(global::DateFormatStrings.eql(), global::ThreadSummaryProvider.edz(thread)) + global::StringResources.LookupString(23205));
        await writer.WriteLineAsync(global::StringResources.LookupString(23212));
        // Invariant formatting keeps the decimal point as "." under every culture. The scale 0.8
        // is written as 0.8, not 0,8.
        await writer.WriteLineAsync(FormattableString.Invariant(FormattableStringFactory.Create(global::StringResources.LookupString(23370), val)));
        await writer.WriteLineAsync(global::StringResources.LookupString(23307));
        await writer.WriteLineAsync(global::StringResources.LookupString(23539));
        await writer.WriteLineAsync(global::StringResources.LookupString(22634));
        await writer.WriteLineAsync(global::StringResources.LookupString(22740));
        if (global::aab.eqn(options) == MessageExportLayout.Compact)
        {
            await writer.WriteLineAsync(global::StringResources.LookupString(22777));
            await writer.WriteLineAsync(global::StringResources.LookupString(22885));
            await writer.WriteLineAsync(global::StringResources.LookupString(23031));
            if (global::aac.eqp(options))
            {
                await writer.WriteLineAsync(global::StringResources.LookupString(24153));
            }
            await writer.WriteLineAsync(global::StringResources.LookupString(24087));
            await writer.WriteLineAsync(global::StringResources.LookupString(24278));
            await writer.WriteLineAsync(global::StringResources.LookupString(24202));
            await writer.WriteLineAsync(global::StringResources.LookupString(24550) + (global::aac.eqp(options) ? global::StringResources.LookupString(17337) : global::StringResources.LookupString(17376)) + global::StringResources.LookupString(17341));
            await writer.WriteLineAsync(global::StringResources.LookupString(16458));
            await writer.WriteLineAsync(global::StringResources.LookupString(16394));
            await writer.WriteLineAsync(global::StringResources.LookupString(16522));
            await writer.WriteLineAsync(global::StringResources.LookupString(16758));
            await writer.WriteLineAsync(global::StringResources.LookupString(16696));
            await writer.WriteLineAsync(global::StringResources.LookupString(16855));
            if (global::aac.eqp(options))
            {
                await writer.WriteLineAsync(global::StringResources.LookupString(16864));
            }
        }
        else
        {
            await writer.WriteLineAsync(global::StringResources.LookupString(18149));
            await writer.WriteLineAsync(global::StringResources.LookupString(22885));
            await writer.WriteLineAsync(global::StringResources.LookupString(23031));
            await writer.WriteLineAsync(global::StringResources.LookupString(18297));
            await writer.WriteLineAsync(global::StringResources.LookupString(24278));
            await writer.WriteLineAsync(global::StringResources.LookupString(18239) + (global::aac.eqp(options) ? global::StringResources.LookupString(18380) : global::StringResources.LookupString(18374)) + global::StringResources.LookupString(18405));
            await writer.WriteLineAsync(global::StringResources.LookupString(18332));
            await writer.WriteLineAsync(global::StringResources.LookupString(24550) + (global::aac.eqp(options) ? global::StringResources.LookupString(12513) : global::StringResources.LookupString(12509)) + global::StringResources.LookupString(12419));
            await writer.WriteLineAsync(global::StringResources.LookupString(12680));
            await writer.WriteLineAsync(global::StringResources.LookupString(13951));
            await writer.WriteLineAsync(global::StringResources.LookupString(14046));
            await writer.WriteLineAsync(global::StringResources.LookupString(14149));
            await writer.WriteLineAsync(global::StringResources.LookupString(14278));
            await writer.WriteLineAsync(global::StringResources.LookupString(16522));
            await writer.WriteLineAsync(global::StringResources.LookupString(16758));
            await writer.WriteLineAsync(global::StringResources.LookupString(13384));
            await writer.WriteLineAsync(global::StringResources.LookupString(13321));
            if (global::aac.eqp(options))
            {
                await writer.WriteLineAsync(global::StringResources.LookupString(13557));
            }
        }
        await writer.WriteLineAsync(global::StringResources.LookupString(13816));
        if (global::aac.eqp(options))
        {
            // This loop may fetch avatars for participants before their bytes are read below.
            foreach (IMessageParticipant participant in global::ConversationParticipants.dgc(conversation))
            {
                // A missing avatar is requested once through aaf.eqv. The participant is skipped
                // if it is still null. An empty array is skipped too.
                if (global::aad.eqr(participant) == null)
                {
                    await global::aaf.eqv(participant, global::aae.eqt(options));
                    if (global::aad.eqr(participant) == null)
                    {
                        continue;
                    }
                }
                if (global::aad.eqr(participant).Length == 0)
                {
                    continue;
                }
                string encoded = Convert.ToBase64String(global::aad.eqr(participant));
                if (global::aab.eqn(options) == MessageExportLayout.Compact)
                {
                    // The avatar is keyed by its byte length, and the received-message header
                    // refers to it by the same length. Both places must use the same byte array. A
                    // 2048-byte image is written under 2048 as 2732 Base64 characters.
                    await writer.WriteLineAsync(global::StringResources.LookupString(15067) + global::aad.eqr(participant).Length + global::StringResources.LookupString(15053) + encoded + global::StringResources.LookupString(15008));
                }
                else
                {
                    await writer.WriteLineAsync(global::StringResources.LookupString(15067) + global::aad.eqr(participant).Length + global::StringResources.LookupString(15053) + encoded + global::StringResources.LookupString(15749));
                }
            }
        }
        await writer.WriteLineAsync(global::StringResources.LookupString(8860));
        await writer.WriteLineAsync(global::StringResources.LookupString(9370));
        await writer.WriteLineAsync(global::StringResources.LookupString(9386));
        cancellationToken.ThrowIfCancellationRequested();
        await writer.WriteLineAsync(global::StringResources.LookupString(9536));
        if (!string.IsNullOrEmpty(global::ConversationNames.dga(conversation)))
        {
            await writer.WriteLineFormatAsync(global::DateFormatStrings.eql(), global::ThreadSummaryProvider.edz(thread));
        }
        if (global::ConversationParticipants.dgc(conversation).Any())
        {
            string text = string.Join(global::StringResources.LookupString(9527), global::ConversationParticipants.dgc(conversation).Select((IMessageParticipant p) => global::ParticipantDisplayName.dge(p)));
            // Participant names are left out when they only repeat the conversation name, ignoring
            // case. For example, a lone participant "book club" in a conversation "Book Club" adds
            // no line.
            if (text.Length > 0 && !text.Equals(global::ConversationNames.dga(conversation), StringComparison.OrdinalIgnoreCase))
            {
                await writer.WriteLineAsync(global::StringResources.LookupString(9516) + WebUtility.HtmlEncode(text) + global::StringResources.LookupString(9678));
            }
        }
        await writer.WriteLineAsync(global::StringResources.LookupString(9678));
        DateFilterOptions dateFilterOptions = global::ThreadNames.eej(thread);
        if (dateFilterOptions != null && dateFilterOptions.StartDate.HasValue)
        {
            // Equal start and end dates print a single date. If only StartDate is set, the span
            // form is used with an empty end.
            if (dateFilterOptions.StartDate == dateFilterOptions.EndDate)
            {
                string text = string.Format(global::DateRangeFormat.eqx(), dateFilterOptions.EndDate?.ToShortDateString());
                await writer.WriteLineAsync(global::StringResources.LookupString(9610) + text + global::StringResources.LookupString(9678));
            }
            else
            {
                string text = string.Format(global::DateSpanFormat.eqz(), dateFilterOptions.StartDate?.ToShortDateString(), dateFilterOptions.EndDate?.ToShortDateString());
                await writer.WriteLineAsync(global::StringResources.LookupString(9610) + text + global::StringResources.LookupString(9678));
            }
        }
        cancellationToken.ThrowIfCancellationRequested();
        await writer.FlushAsync(cancellationToken);
    }

    private static async Task WriteMessagesAsync(StreamWriter writer, List<IMessageDetail> date, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Details for which DetailDateCheck.duf holds are dropped before anything is counted or
        // sorted.
        date = date.Where((IMessageDetail c) => !global::DetailDateCheck.duf(c)).ToList();
        // An empty list writes a placeholder block and no date headings.
        if (date.Count == 0)
        {
            await writer.WriteLineAsync(global::StringResources.LookupString(11279));
            await writer.WriteLineAsync(global::StringResources.LookupString(11463) + global::SeparatorLine.erb() + global::StringResources.LookupString(11506));
            await writer.WriteLineAsync(global::StringResources.LookupString(11495));
            return;
        }
        // The sort direction follows the data. The first message whose timestamp differs from the
        // first one decides it: a later one means ascending, an earlier one means descending. For
        // example, dates 3, 3, 1, 2 find 1 first, so they become 3, 3, 2, 1. When all timestamps
        // are equal, nothing is sorted. List.Sort is not stable, so messages that share a
        // timestamp may swap places.
        for (int i = 1; i < date.Count; i++)
        {
            if (global::DetailDates.dup(date[0]) != global::DetailDates.dup(date[i]))
            {
                if (global::DetailDates.dup(date[0]) < global::DetailDates.dup(date[i]))
                {
                    date.Sort(Comparer<IMessageDetail>.Create((IMessageDetail e, IMessageDetail u) => global::DetailDates.dup(e).CompareTo(global::DetailDates.dup(u))));
                }
                else
                {
                    date.Sort(Comparer<IMessageDetail>.Create((IMessageDetail e, IMessageDetail u) => global::DetailDates.dup(u).CompareTo(global::DetailDates.dup(e))));
                }
                break;
            }
        }
        if (global::ExportOptionChecks.erd(options))
        {
            global::OptionsApply.erf(options);
        }
        // default(DateTime) is 1 January of year 1, so the first message always opens a date
        // heading. After that, a heading is written each time the calendar day changes, in either
        // sort order.
        DateTime time = default(DateTime);
        foreach (IMessageDetail item in date)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (time.Year != global::DetailDates.dup(item).Year || time.Month != global::DetailDates.dup(item).Month || time.Day != global::DetailDates.dup(item).Day)
            {
                await writer.WriteLineAsync(global::StringResources.LookupString(11419) + global::DetailDates.dup(item).ToString(global::StringResources.LookupString(11453)) + global::StringResources.LookupString(11607));
                time = global::DetailDates.dup(item);
                if (global::DetailDateCheck.duf(item))
                {
                    continue;
                }
            }
            // Group events are written as a time and an encoded body, without a sender header. An
            // event with no body is skipped.
            if (global::GroupEventMessageFilter.duh(item) && !global::DetailDateCheck.duf(item))
            {
                if (global::DetailBody.dun(item) == null)
                {
                    continue;
                }
                await writer.WriteLineAsync(global::StringResources.LookupString(11591) + global::DetailDates.dup(item).ToString(global::StringResources.LookupString(11624)) + global::StringResources.LookupString(11626));
                await writer.WriteLineAsync(global::StringResources.LookupString(11549) + WebUtility.HtmlEncode(global::DetailBody.dun(item)) + global::StringResources.LookupString(11607));
                continue;
            }
            await WriteMessageHeaderAsync(writer, item, options, cancellationToken);
            await writer.WriteLineAsync(global::StringResources.LookupString(11626));
            // Flushing after each message keeps buffered output bounded, since AutoFlush is off.
            await writer.FlushAsync(cancellationToken);
        }
    }

    private static async Task WriteMessageHeaderAsync(StreamWriter writer, IMessageDetail message, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string text = WebUtility.HtmlEncode(global::DetailText.erj(message));
        // Directions other than Transmit, Receive and Status write no header line, but the body is
        // still written.
        switch (global::DetailDirections.dud(message))
        {
            case MessageDirection.Transmit:
                await writer.WriteLineAsync(global::StringResources.LookupString(21811) + (global::ExportOptionChecks.erd(options) ? global::OptionsPrefix.erl(options) : string.Empty) + text + global::StringResources.LookupString(23155));
                await writer.WriteLineAsync(global::StringResources.LookupString(23160));
                break;
            case MessageDirection.Receive:
                {
                    await writer.WriteLineAsync(global::StringResources.LookupString(23067) + (global::ExportOptionChecks.erd(options) ? global::OptionsPrefix.erl(options) : string.Empty) + text + global::StringResources.LookupString(23155));
                    if (global::aac.eqp(options))
                    {
                        IMessageParticipant messageParticipant = global::DetailParticipant.dub(message);
                        if (messageParticipant != null)
                        {
                            byte[] array = global::aad.eqr(messageParticipant);
                            // A participant with avatar bytes refers to the avatar written in the
                            // page head by its length. Without bytes, its initials are shown
                            // instead.
                            if (array != null && array.Length != 0)
                            {
                                string text2 = global::StringResources.LookupString(23103) + array.Length;
                                await writer.WriteLineAsync(global::StringResources.LookupString(23082) + text2 + global::StringResources.LookupString(23288));
                            }
                            else
                            {
                                await writer.WriteLineAsync(global::StringResources.LookupString(23267) + WebUtility.HtmlEncode(GetInitials(messageParticipant)) + global::StringResources.LookupString(23155));
                            }
                        }
                    }
                    await writer.WriteLineAsync(global::StringResources.LookupString(23173));
                    break;
                }
            case MessageDirection.Status:
                await writer.WriteLineAsync(global::StringResources.LookupString(22848) + global::DetailDates.dup(message).ToString(global::StringResources.LookupString(23029)) + global::StringResources.LookupString(23155));
                break;
        }
        // An attachment that fails to render is replaced by a placeholder line and tracked, and
        // the export goes on. Cancellation is rethrown, so the caller's cleanup still runs.
        if (global::DetailAttachmentCheck.dul(message))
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
                writer.WriteLine(global::StringResources.LookupString(24295));
                ApplicationInsights.TrackException(e);
            }
        }
        else if (!string.IsNullOrWhiteSpace(global::DetailBody.dun(message)))
        {
            // The body is HTML-encoded before the replacements and before ReplaceLinks, so the
            // markup they insert is not escaped.
            string text3 = WrapText(WebUtility.HtmlEncode(global::DetailBody.dun(message)).Replace(global::StringResources.LookupString(24548), global::StringResources.LookupString(24511)).Replace(global::StringResources.LookupString(23554), global::StringResources.LookupString(23556))
                .Trim('\n')
                .Replace(global::StringResources.LookupString(23566), global::StringResources.LookupString(23607)));
            if (global::TextPredicates.ert(text3, 3))
            {
                text3 = global::StringResources.LookupString(23610) + text3 + global::StringResources.LookupString(23767);
            }
            await writer.WriteLineAsync(global::StringResources.LookupString(23923) + ReplaceLinks(text3, false));
        }
        if (global::aac.eqp(options) && global::DetailParticipant.dub(message) != null)
        {
            await writer.WriteLineAsync(global::StringResources.LookupString(23155));
        }
    }

    /// <summary>
    /// The display name is used, then the address, then a fixed fallback when both are blank. The
    /// first letters of the first and last words are taken, split on spaces only. "north east team"
    /// gives "NT" and "north" gives "N".
    /// </summary>
    private static string GetInitials(IMessageParticipant source)
    {
        string text = (!string.IsNullOrWhiteSpace(global::ParticipantDisplayName.dge(source))) ? global::ParticipantDisplayName.dge(source) : (string.IsNullOrWhiteSpace(global::ParticipantAddress.dgg(source)) ? string.Empty : global::ParticipantAddress.dgg(source));
        if (text.Length == 0)
        {
            return global::StringResources.LookupString(24482);
        }
        string[] array = text.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (array.Length == 1)
        {
            return array[0].Substring(0, 1).ToUpperInvariant();
        }
        return array[0].Substring(0, 1).ToUpperInvariant() + array[^1].Substring(0, 1).ToUpperInvariant();
    }

    private static async Task WriteMessageBodyAsync(StreamWriter writer, IMessageDetail message, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A message with no content list writes nothing. This is not the same as an empty list.
        if (global::ThreadContents.duj(message) == null)
        {
            return;
        }
        global::aau.erz(global::ExportBaseNames.erx(options), message);
        foreach (IMessageContent current in global::ThreadContents.duj(message))
        {
            cancellationToken.ThrowIfCancellationRequested();
            switch (global::MessageContentTypeResolver.dli(current))
            {
                case MessageContentType.Text:
                    {
                        // Content that doesn't come back as a string writes the separator label,
                        // so each text part still takes a line.
                        if (await global::ContactReader.dls(current, 2, cancellationToken) is string text)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            text = ReplaceLinks(WebUtility.HtmlEncode(text), false);
                            if (global::TextPredicates.ert(text, 3))
                            {
                                text = global::StringResources.LookupString(16968) + text + global::StringResources.LookupString(17007);
                            }
                            await writer.WriteLineAsync(global::StringResources.LookupString(16919) + WrapText(text));
                        }
                        else
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            await writer.WriteLineAsync(global::StringResources.LookupString(16919) + WrapText(global::SeparatorLabel.esb()));
                        }
                        break;
                    }
                case MessageContentType.Image:
                    await global::aaw.esd(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Video:
                    await global::aax.esf(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Audio:
                    await global::aay.esh(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Contact:
                    await global::aaz.esj(current, writer, options, cancellationToken);
                    break;
                case MessageContentType.Document:
                    await global::aba.esl(current, writer, cancellationToken);
                    break;
                default:
                    await writer.WriteLineAsync(global::StringResources.LookupString(16919) + WrapText(global::UnknownContentLabel.esn()));
                    break;
            }
        }
    }

    private static string WrapText(string text)
    {
        if (!global::zl.eph(text))
        {
            return text;
        }
        return global::StringResources.LookupString(24484) + text + global::StringResources.LookupString(23654);
    }

    private static bool MatchesPattern(string text)
    {
        return MatchPattern.IsMatch(text);
    }

    /// <summary>
    /// Each match is replaced with markup, and the scan then resumes after the inserted text, so
    /// the new markup is not matched again. A match at 10 of length 20 with a 60-character
    /// replacement resumes at 70. The first match that does not start with one of the two prefixes
    /// ends the scan. Any later text is left as it is.
    /// </summary>
    private static string ReplaceLinks(string text, bool stripWebpageParameters = false)
    {
        int i = 0;
        // A text of one character or less is returned unchanged.
        while (i < text.Length - 1)
        {
            Match match = LinkPattern.Match(text, i);
            if (match == null || !match.Success || (!match.Value.StartsWith(global::StringResources.LookupString(23563), StringComparison.InvariantCultureIgnoreCase) && !match.Value.StartsWith(global::StringResources.LookupString(23600), StringComparison.InvariantCultureIgnoreCase)))
            {
                break;
            }
            string text2 = (stripWebpageParameters ? (global::StringResources.LookupString(17809) + match.Value + global::StringResources.LookupString(17851)) : (global::StringResources.LookupString(16997) + match.Value + global::StringResources.LookupString(17897) + match.Value + global::StringResources.LookupString(17898)));
            int num = match.Index + match.Value.Length;
            text = ((num < text.Length) ? (text.Substring(0, match.Index) + text2 + text.Substring(num)) : (text.Substring(0, match.Index) + text2));
            i = match.Index + text2.Length;
        }
        return text;
    }

    private static async Task WriteGeneratorInfoAsync(StreamWriter writer, string? messageThreadTitle, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The product name is read from the entry assembly's attribute. It is null when there is
        // no entry assembly or no attribute, and a fallback string is passed along with it.
        string simpleSysName = global::xg.ekx(Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product, global::StringResources.LookupString(21743));
        await writer.WriteLineAsync(global::StringResources.LookupString(21637));
        await writer.WriteLineAsync(global::StringResources.LookupString(21870) + string.Format(global::zw.eqd(), simpleSysName) + global::StringResources.LookupString(21970));
        await writer.WriteLineAsync(string.Format(global::HeaderFormat.ekz(), 6) + global::StringResources.LookupString(17910));
        await writer.WriteLineAsync(string.Format(global::AppNameFormat.elb(), simpleSysName) + global::StringResources.LookupString(20413));
        // A null title falls back to DefaultTitle.eld(). The title is encoded before it is
        // written.
        await writer.WriteLineAsync(global::StringResources.LookupString(12912) + WebUtility.HtmlEncode(messageThreadTitle ?? global::DefaultTitle.eld()) + global::StringResources.LookupString(13027) + string.Format(global::zx.eqf(), simpleSysName) + global::StringResources.LookupString(13028));
        await writer.WriteLineAsync(global::StringResources.LookupString(12956));
        await writer.FlushAsync(cancellationToken);
    }

    private static async Task WriteHtmlHeadAsync(StreamWriter writer, MessagingExportOptions options, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        string text = global::ExportHeaderText.eqh(options);
        // This block is written only when the header text is not blank. The two lines after it are
        // always written.
        if (!string.IsNullOrWhiteSpace(text))
        {
            await writer.WriteLineAsync(global::StringResources.LookupString(13121));
            await writer.WriteAsync(global::StringResources.LookupString(13160));
            await writer.WriteAsync(text);
            await writer.WriteAsync(global::StringResources.LookupString(13111));
        }
        await writer.WriteLineAsync(global::StringResources.LookupString(13116));
        await writer.WriteLineAsync(global::StringResources.LookupString(13092));
        await writer.FlushAsync(cancellationToken);
    }
}
