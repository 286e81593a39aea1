/*
 * Builds a CSV of message threads in which each message is one row and each correspondent has a
 * separate body column. ExportAsync first resolves a save path. ComputesContactsAndColumns then
 * turns the threads into MessageRow objects sorted by timestamp, filling a contacts dictionary
 * shared by all threads that ReordersContacts maps to column positions. The header, the message
 * rows and a summary block are written in that order through one StreamWriter, each padded to the
 * same column layout. A failure or cancellation yields null instead of a path, and if it happens
 * while writing, the partly written file is deleted.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Text;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using was.azure.applicationinsights;
using was.std.android.contacts.services;
namespace was.droidtransfer.features.messaging.export;

internal class ForensicCsvConversationFormatter : IMessageExporter {
	/// <summary>
	/// Wraps the single thread in a one-item list, so its rows get thread index 1.
	/// </summary>
	public Task<String?> ExportAsync(MessageThread thread, MessagingExportOptions options, CancellationToken ct = default) => ExportAsync([thread], options, ct);
    public async Task<String?> ExportAsync(List<MessageThread> threads, MessagingExportOptions options, CancellationToken ct = default) {
        try {
            String? saveFilePath = ComputesSaveFilePath(options);
            if (saveFilePath == null) {
                return null;
            }
            // The own label is "sender (number)", the sender or number alone, or the localized
            // "me" text when both are blank; it heads the own-message column and labels messages
            // that have no participant.
            String myNumber = contactOrOther(options.CustomSenderDetails.sender, options.CustomSenderDetails.number, Resources.messaging_exporter_me);
            ComputesContactsAndColumns(threads, myNumber, out List<MessageRow> convertedCorrespondences, out Dictionary<Int32, (Int32 headerIndex, String headerValue)> correspondences);
			using StreamWriter w = new StreamWriter(saveFilePath,false,Encoding.UTF8);
			// Nothing reaches disk before the explicit FlushAsync below unless the buffer fills,
			// so that flush must stay last in the try block.
			w.AutoFlush = false;
		    try {
				// Order matters: the header fixes the column layout that the message rows and the
				// summary pad themselves to match.
				await PrintsCorrespondencesArray(w, myNumber, correspondences.Values, ct);
				await PrintsMessageTable(w, convertedCorrespondences, correspondences, ct);
				await PrintsSummary(w, convertedCorrespondences, correspondences.Count, threads.Count, options, ct);
				await w.FlushAsync(ct);
			} catch (Exception) {
				// The writer still holds the file open at this point, so it is disposed before the
				// delete to release the handle; the using declaration disposing it again later is
				// harmless for StreamWriter.
				w.Dispose();
				if (File.Exists(saveFilePath)) {
					File.Delete(saveFilePath);
				}
				return null;
			}
			return saveFilePath;
        } catch (OperationCanceledException) {
            return null;
        } catch (Exception) {
            return null;
        }
    }
    
    private static String? ComputesSaveFilePath(MessagingExportOptions options) {
        // CreateDirectory creates any missing directories and returns the existing one otherwise;
        // a null DirectoryPath yields no path at all.
        if(options.DirectoryPath == null || !Directory.CreateDirectory(options.DirectoryPath).Exists) {
            return null;
        }
        try {
            // The generated name is precise to the minute and ends in an underscore;
            // AllowsOverwrite applies only to it, because an explicit FileName always passes true.
            String? saveFilePath = options.FileName == null 
	            ? FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, $"threads_{DateTime.Now:yyyy_MM_dd_HH_mm_}.csv", options.AllowsOverwrite) 
	            : FileSystemUtilities.GetSafeSavePath(options.DirectoryPath, options.FileName, true);
            return saveFilePath;
        } catch (Exception e) {
            // Errors here are reported and turned into null, which makes ExportAsync return null
            // without creating a file.
            ApplicationInsights.TrackException(e);
            return null;
        }
    }

    /// <summary>
    /// Sets the order of the attachment counts in the content column. Text is absent because text
    /// parts are merged into the body, and counted types not listed here produce no entry.
    /// </summary>
    private static readonly MessageContentType[] MESSAGECONTENT_FORMAT_ORDER = [ 
        MessageContentType.Image, 
        MessageContentType.Video,
        MessageContentType.Audio,
        MessageContentType.Contact,
        MessageContentType.Document ];
    
    private static void ComputesContactsAndColumns(List<MessageThread> threads, String myNumber, 
        out List<MessageRow> listOfMessagesWithContacts, 
        out Dictionary<Int32, (Int32, String)> columnAssignmentByContacts ) {
        Int32 messageIndex = 0;
        Dictionary<String, (Int32, String)> contactsUsed = new();
        listOfMessagesWithContacts = new();
        foreach (MessageThread thread in threads) {
            // The pre-increment numbers threads from 1. Because contactsUsed is shared, an address
            // seen in several threads keeps the index it got first.
            listOfMessagesWithContacts.AddRange(ExportableMessages(thread, ++messageIndex, contactsUsed, myNumber));
        }
        // List.Sort is not stable, so messages with equal timestamps have no guaranteed relative
        // order across threads.
        listOfMessagesWithContacts.Sort((e, f) => e.Timestamp.CompareTo(f.Timestamp));
        // Turns creation order (1, 2, 3…) into display column positions; the rows keep creation
        // indexes and are translated at print time.
        columnAssignmentByContacts = ReordersContacts(contactsUsed.Values);
    }

    private static List<MessageRow> ExportableMessages(MessageThread thread, Int32 threadIndex, Dictionary<String, (Int32, String)> contactsUsed, String myNumber) {
        List<MessageRow> lines = [];
        // Holds the label of each participant who sent a real message: the normalized address,
        // with the raw address in parentheses when they differ.
        HashSet<String> myNumbersSeenSoFar = [];
        foreach (IMessageDetail m in thread.Messages) {
            if(m.Participant == null) continue;
            if(m.IsStatusMessage || m.IsDateSeparator) continue;
            myNumbersSeenSoFar.Add(NameAndNumberMarkedAsMe(m.Participant!));
        }
        // Adds participants who never sent a message, treating one as already seen when a label
        // equals its normalized address or starts with that address plus a resource suffix.
        foreach (IMessageParticipant person in thread.Conversation.Participants) {
            if (!myNumbersSeenSoFar.Any(seen => seen.Equals(ContactsService.NormalizeNumberString(person.Address), StringComparison.OrdinalIgnoreCase)
                                                || seen.StartsWith(ContactsService.NormalizeNumberString(person.Address) + StringResources.GetString(27067), StringComparison.OrdinalIgnoreCase))) {
                myNumbersSeenSoFar.Add(NameAndNumberMarkedAsMe(person));
                // Registering here gives silent participants a contact column even though no row
                // will use it.
                getContactByIMessageParticipantAndCreateIfNeeded(person, contactsUsed);
            }
        }
        String MyContactIdx = myNumber;
        // Caches the escaped participant list per sender label, so it is built once per distinct
        // sender in this thread.
        Dictionary<String, String> correspondents = new();
        foreach(IMessageDetail message in thread.Messages) {
            if(message.IsStatusMessage || message.IsDateSeparator) continue;
            Int32 whichContactIdx;
            String directionOfTheThread;
            if(message.Participant != null) {
                whichContactIdx = getContactByIMessageParticipantAndCreateIfNeeded(message.Participant!, contactsUsed);
                directionOfTheThread = NameAndNumberMarkedAsMe(message.Participant!);
                if (!correspondents.TryGetValue(directionOfTheThread, out String? lineCorCompare)) {
                    lineCorCompare = EscapeActiveParticipantsForTheMessage(directionOfTheThread, myNumbersSeenSoFar, myNumber);
                    correspondents[directionOfTheThread] = lineCorCompare;
                }
                lines.Add(new MessageRow(threadIndex, whichContactIdx, message, lineCorCompare, directionOfTheThread));
            } else {
                // A message with no participant counts as the user's own: contact 0 selects the
                // own column, and myNumber is its label.
                whichContactIdx = 0;
                directionOfTheThread = MyContactIdx;
                if (!correspondents.TryGetValue(MyContactIdx, out String? lineCorMe)) {
	                lineCorMe = EscapeActiveParticipantsForTheMessage(MyContactIdx, myNumbersSeenSoFar, myNumber);
	                correspondents[directionOfTheThread] = lineCorMe;
                }
                lines.Add(new MessageRow(threadIndex, whichContactIdx, message, lineCorMe, directionOfTheThread));
            }
        }
        return lines;
    }

    #region Content
    /// <summary>
    /// Returns an already CSV-escaped body and content-type text. Messages with no contents use
    /// MessageText and an empty content type.
    /// </summary>
    private static async Task<(string? bodyText, string? contentType)> ComputesMessageContent(IMessageDetail message, CancellationToken ct) {
	    IEnumerable<IMessageContent>? multiMediaList = message.Contents;
	    if(multiMediaList == null) {
		    return (CSVUtilities.EscapeValue(message.MessageText), "");
	    }
	    List<IMessageContent> contentList = multiMediaList.ToList();
	    if (contentList.Count == 0) {
		    return (CSVUtilities.EscapeValue(message.MessageText), "");
	    }
	    List<IMessageContent> texts = contentList.Where(c => c.ContentType == MessageContentType.Text).ToList();
	    String? bodyText;
	    if(texts.Count == 0) {
		    bodyText = message.MessageText ?? "";
	    } else {
		    StringBuilder? bodyFull = new();
		    foreach(IMessageContent textContent in texts) {
			    ct.ThrowIfCancellationRequested();
			    // Removing text parts leaves only attachments in contentList for the counting
			    // below.
			    contentList.Remove(textContent);
			    // Only string results are used; other results of GetContentAsync are ignored.
			    Object? bodyTextObject = await textContent.GetContentAsync(2, ct);
			    if(bodyTextObject is String bodyTextPart) {
				    if(bodyFull.Length == 0) {
					    bodyFull.Append(bodyTextPart.Trim());
				    } else {
					    bodyFull.Append($"\n{bodyTextPart.Trim()}");
				    }
			    }
		    }
		    // Text-only messages return the joined text as is, without falling back to MessageText
		    // even if it is empty.
		    if(contentList.Count == 0) {
			    return (CSVUtilities.EscapeValue(bodyFull.ToString()), "");
		    }
		    bodyText = bodyFull.ToString();
		    bodyFull = null; //for the GC
	    }
	    Dictionary<MessageContentType, Int32> counters = [];
	    foreach(IMessageContent content in contentList) {
		    ct.ThrowIfCancellationRequested();
		    counters[content.ContentType] = counters.GetValueOrDefault(content.ContentType, 0) + 1;
	    }
	    List<String> contentTypesAndCounts = [];
	    // Example: two images and one audio give the plural image text and the singular audio
	    // text, joined by ", +" in array order.
	    foreach (MessageContentType contentType in MESSAGECONTENT_FORMAT_ORDER) {
		    if(counters.TryGetValue(contentType, out Int32 count)) {
			    contentTypesAndCounts.Add(contentType switch {
					    MessageContentType.Image => string.Format(count == 1 ? Resources.messaging_exporter_count_image : Resources.messaging_exporter_count_images, count),
					    MessageContentType.Video => string.Format(count == 1 ? Resources.messaging_exporter_count_video : Resources.messaging_exporter_count_videos, count),
					    MessageContentType.Audio => string.Format(count == 1 ? Resources.messaging_exporter_count_audio : Resources.messaging_exporter_count_audios, count),
					    MessageContentType.Contact => string.Format(count == 1 ? Resources.messaging_exporter_count_contact : Resources.messaging_exporter_count_contacts, count),
					    MessageContentType.Document => string.Format(count == 1 ? Resources.messaging_exporter_count_document : Resources.messaging_exporter_count_documents, count),
					    _ => ""
				    });
		    }
	    }
	    // A blank joined body falls back to MessageText.
	    return (String.IsNullOrWhiteSpace(bodyText) ? CSVUtilities.EscapeValue(message.MessageText) : CSVUtilities.EscapeValue(bodyText), CSVUtilities.EscapeValue(string.Join(", +", contentTypesAndCounts)));
    }
    #endregion
    #region Contacts
    
    /// <summary>
    /// The second argument is the contact's creation index from contactsUsed (0 for own messages),
    /// exposed as MessageIndex; SortName is the escaped participant list and DisplayName the sender
    /// label.
    /// </summary>
    internal class MessageRow(Int32 threadIndex, Int32 messageIndex, IMessageDetail message, String sortName, String displayName) {
        public Int32 ThreadIndex => threadIndex;
        public Int32 MessageIndex => messageIndex;
        public IMessageDetail Detail => message;
        public DateTime Timestamp => message.Date;
        public String SortName => sortName;
        public String DisplayName => displayName;
    }
    
    /// <summary>
    /// Example: seen {"+222", "+111"}, self "+111", me "Me" gives "Me,+222". When self is the own
    /// label, all seen labels are listed in sorted order.
    /// </summary>
    private static String EscapeActiveParticipantsForTheMessage(String selfValue, HashSet<String> myNumbersSeenSoFar, String myContactId) {
	    if (String.Equals(selfValue, myContactId, StringComparison.OrdinalIgnoreCase)) {
            return CSVUtilities.EscapeValue(string.Join(",", myNumbersSeenSoFar.Order()));
        }
        return CSVUtilities.EscapeValue(string.Join(",", 
            myNumbersSeenSoFar.Where((f) => !String.Equals(selfValue, f, StringComparison.OrdinalIgnoreCase))
            .Order()
            .Prepend(myContactId)));
    }
    /// <summary>
    /// Returns the contact index for an address, creating entries as needed. An address that
    /// normalization leaves unchanged is one key. Otherwise it is split on ':', and each part gets
    /// the key "N+normalized part" with description "N (part)", where N is the normalized whole
    /// address.
    /// </summary>
    private static Int32 getContactByIMessageParticipantAndCreateIfNeeded(IMessageParticipant person, Dictionary<String, (Int32, String)> contactsUsed) {
	    String[] numbersToDo = String.Equals(ContactsService.NormalizeNumberString(person.Address), person.Address, StringComparison.OrdinalIgnoreCase) 
		    ? [person.Address] 
		    : person.Address.Split(':', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
	    // If splitting leaves nothing, the normalized address alone is used.
	    if(numbersToDo.Length == 0) {
		    numbersToDo = [ContactsService.NormalizeNumberString(person.Address)];
	    }
	    Int32 personIdx = -1;
	    foreach (String numberToDo in numbersToDo) {
		    String key = MergeContactsForFileName(ContactsService.NormalizeNumberString(person.Address), numberToDo);
		    // An existing key ends the loop at once and returns its index, even if earlier parts
		    // were just added.
		    if (contactsUsed.TryGetValue(key, out (Int32 Idx, String Desc) contacts)) {
			    return contacts.Idx;
		    }
		    // Indexes start at 1 so that 0 stays free for the own column. With several new parts,
		    // the index of the last one is returned.
		    contacts = (contactsUsed.Count+1, String.Equals(ContactsService.NormalizeNumberString(person.Address), numberToDo, StringComparison.OrdinalIgnoreCase) ? ContactsService.NormalizeNumberString(person.Address) : $"{ContactsService.NormalizeNumberString(person.Address)} ({numberToDo})");
		    contactsUsed[key] = contacts;
		    personIdx = contacts.Idx;
	    }
	    return personIdx;
    }
    /// <summary>
    /// Example: ("N", "N") gives "N", while ("N", "x") gives "N+" followed by the normalized "x".
    /// </summary>
    private static String MergeContactsForFileName(String numberNormalized, String number) {
	    if(String.Equals(numberNormalized, number, StringComparison.OrdinalIgnoreCase)) return numberNormalized;
	    var numberAfterConversion = ContactsService.NormalizeNumberString(number);
	    return $"{numberNormalized}+{numberAfterConversion}";
    }
    private static String NameAndNumberMarkedAsMe(IMessageParticipant person) => contactOrOther(ContactsService.NormalizeNumberString(person.Address), person.Address, "");

    /// <summary>
    /// Examples: ("Ann", "+1") gives "Ann (+1)", ("Ann", "ann") gives "Ann", ("", "+1") gives "+1",
    /// and (null, null, "me") gives "me".
    /// </summary>
    private static String contactOrOther(String? contactName, String? contactNumber, String other="") {
	    if (String.IsNullOrWhiteSpace(contactName)) {
		    return String.IsNullOrWhiteSpace(contactNumber)
			    ? other
			    : contactNumber;
	    }
	    return String.IsNullOrWhiteSpace(contactNumber) || String.Equals(contactName, contactNumber, StringComparison.OrdinalIgnoreCase)
		    ? contactName
		    : $"{contactName} ({contactNumber})";
    }

    /// <summary>
    /// Maps each creation index to a 1-based column position and its description, ordered by a key
    /// built from the description.
    /// </summary>
    private static Dictionary<Int32, (Int32, String)> ReordersContacts(Dictionary<String, (Int32, String)>.ValueCollection unordered) {
        Dictionary<Int32, (Int32 headerIndex, String headerValue)> correspondences = [];
        foreach ((Int32 idx, String phone) in unordered.OrderBy(e => {
                     // This check must come before the [0] access below, which would throw on an
                     // empty description.
                     if (e.Item2.Length == 0) {
                         return new String('\uffff', 16);
                     } 
                     // Descriptions starting with '+' or a digit are prefixed with eight U+FFFF
                     // characters and lowercased; empty ones are replaced by sixteen, and all
                     // others are simply lowercased.
                     if (e.Item2.StartsWith('+') || Char.IsDigit(e.Item2[0])) { 
                         return new String('\uffff', 8) + e.Item2.ToLowerInvariant();
                     } else {
                         return e.Item2.ToLowerInvariant();
                     }
                 })) {
            // Example: creation order "+15" (1), "bob" (2) gives column 1 for "bob" when its key
            // sorts first, so entry 1 becomes (2, "+15").
            correspondences[idx] = (correspondences.Count + 1, phone);
        }
        return correspondences;
    }
    #endregion
    #region Printing
    /// <summary>
    /// Writes six fixed headers, the own label, one header per contact in column order, and the
    /// content header.
    /// </summary>
    private static async Task PrintsCorrespondencesArray(StreamWriter w, String myNumber, Dictionary<Int32, (Int32 headerIndex, String headerValue)>.ValueCollection correspondences, CancellationToken ct) {
        ct.ThrowIfCancellationRequested();
        await w.WriteAsync(
            $"{CSVUtilities.EscapeValue(Resources.messaging_exporter_message_number)}," +
            $"{CSVUtilities.EscapeValue(Resources.messaging_exporter_message_type)}," +
            $"{CSVUtilities.EscapeValue(Resources.messaging_exporter_thread)}," +
            $"{CSVUtilities.EscapeValue(Resources.messaging_exporter_timestamp)}," +
            $"{CSVUtilities.EscapeValue(Resources.messaging_exporter_correspondences)}," +
            $"{CSVUtilities.EscapeValue(Resources.messaging_exporter_contact)},");
        await w.WriteAsync(CSVUtilities.EscapeValue(myNumber) + ",");
        foreach ((Int32 idx, String headerValue) in correspondences.OrderBy(o => o.headerIndex)) {
	        // The position and label are escaped together into a single field such as "1,bob".
	        await w.WriteAsync(CSVUtilities.EscapeValue($"{idx},{headerValue}") + ",");
        }
        await w.WriteLineAsync(CSVUtilities.EscapeValue(Resources.messaging_exporter_content));
    }
    private static async Task PrintsMessageTable(StreamWriter w, List<MessageRow> convertedCorrespondences, Dictionary<Int32, (Int32, String)> correspondences, CancellationToken ct) {
        // Numbers written rows from 1 in timestamp order; this differs from
        // MessageRow.MessageIndex, which is a contact index.
        Int32 rowNumber = 0;
        foreach (MessageRow convertedCorrespondence in convertedCorrespondences) {
            IMessageDetail message = convertedCorrespondence.Detail;
            ct.ThrowIfCancellationRequested();
            if (message.IsStatusMessage) continue;
            (String? bodyText, String? contentType) = await ComputesMessageContent(message, ct);
            // Contact index 0 maps to column 0, the own column; any other index is translated to
            // its display position.
            await PrintsMessageRow(w,
                ++rowNumber,
                message.Direction == MessageDirection.Transmit ? StringResources.GetString(24272) : StringResources.GetString(27924),
                convertedCorrespondence.ThreadIndex,
                message.Date.ToString("yyyy-MM-dd HH:mm:ss"),
                convertedCorrespondence.SortName,
                convertedCorrespondence.DisplayName,
                convertedCorrespondence.MessageIndex == 0 ? 0 : correspondences[convertedCorrespondence.MessageIndex].Item1,
                correspondences.Count,
                bodyText,
                contentType);
        }
    }
    /// <summary>
    /// Writes one message row with the body in its sender's column. Example: contactColumns 3 and
    /// contactColumn 2 write ",,body,," and then the content type, giving fields own, c1, body, c3,
    /// content.
    /// </summary>
    private static async Task PrintsMessageRow(StreamWriter w, Int64 rowNumber, String messageType, Int32 threadIndex, String timestamp,
        String correspondences, String contact, Int32 contactColumn, Int32 contactColumns, String? body, String? contentType) {
        // The correspondences text and the body arrive already escaped; only the contact label is
        // escaped here. The remaining fixed fields are written as is.
        await w.WriteAsync($"{rowNumber},{messageType},{threadIndex},{timestamp},{correspondences},{CSVUtilities.EscapeValue(contact)},");
        Int32 column = 0;
        // Column 0 puts the body in the own column and then leaves all contactColumns contact
        // fields empty.
        if (contactColumn == 0) {
            await w.WriteAsync(body + ",");
            for (; column < contactColumns; column++) {
                await w.WriteAsync(",");
            }
        } else {
            for (; column != contactColumn; column++) {
                await w.WriteAsync(",");
            }
            await w.WriteAsync(body + ",");
            // Pads the columns after the body so every row ends with exactly contactColumns + 1
            // body fields before the content type.
            for (column++; column <= contactColumns; column++) {
                await w.WriteAsync(",");
            }
        }
        await w.WriteLineAsync(contentType);
    }
    /// <summary>
    /// Appends summary rows whose first field is "Export". Each carries one value and is padded to
    /// the same width as the header.
    /// </summary>
    private static async Task PrintsSummary(StreamWriter w, List<MessageRow> curContent, Int32 correspondents, Int32 threads, MessagingExportOptions options, CancellationToken ct) {
        ct.ThrowIfCancellationRequested();
        // "Export", the value and these 6 + correspondents commas give 8 + correspondents fields,
        // matching the header's six fixed fields, own column, contact columns and content column.
        String trailingCommas = new String(',', 6 + correspondents);
        await w.WriteLineAsync("Export," + trailingCommas);
        await w.WriteLineAsync("Export," + CSVUtilities.EscapeValue(string.Format(Resources.messaging_exporter_computed_correspondence, correspondents, threads, curContent.Count)) + trailingCommas);
        if (curContent.Count != 0) {
            // The first and last rows are the earliest and latest only because
            // ComputesContactsAndColumns sorted the rows by timestamp; the line is skipped when
            // there are no rows.
            DateTime myFirstMessageOfConversation = curContent.First().Timestamp;
            DateTime myLastMessageOfConversation = curContent.Last().Timestamp;
            await w.WriteLineAsync("Export," + CSVUtilities.EscapeValue(string.Format(Resources.messaging_exporter_computed_date_of_communications, myFirstMessageOfConversation.ToString("yyyy-MM-dd HH:mm:ss"), myLastMessageOfConversation.ToString("yyyy-MM-dd HH:mm:ss"))) + trailingCommas);
        }
        // Unlike myNumber, a blank sender and number give an empty text here instead of the "me"
        // fallback.
        await w.WriteLineAsync("Export," + CSVUtilities.EscapeValue(string.Format(Resources.messaging_exporter_computed_user_info, contactOrOther(options.CustomSenderDetails.sender, options.CustomSenderDetails.number, ""), options.DeviceModel)) + trailingCommas);
        await w.WriteLineAsync("Export," + CSVUtilities.EscapeValue(string.Format(Resources.messaging_exporter_computed_date, options.ExportDateUtc.ToString("yyyy-MM-dd HH:mm:ss"))) + trailingCommas);
        await w.WriteLineAsync("Export," + CSVUtilities.EscapeValue(string.Format(Resources.messaging_exporter_computed_application, MessagingExportOptions.FormatProductName(AppDomain.CurrentDomain.FriendlyName, Resources.Strings.UnknownApp), options.ApplicationVersionString)) + trailingCommas);
    }
    #endregion
}
