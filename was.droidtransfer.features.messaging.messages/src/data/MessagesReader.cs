/*
 * Loads text-message conversations and their messages from a connected Android device. It sends
 * named commands through an AndroidClient and casts each response object to the expected list or
 * value. GetConversationsAsync fetches conversation summaries, falling back to a lookup per
 * thread. It then removes duplicate colon-delimited addresses, resolves participants through
 * ContactsService and records each conversation's newest message date.
 * ConversationHasMessagesAsync and GetMessageThreadAsync apply an optional date range and search
 * term to one conversation. When the bulk request returns nothing and the helper is newer than
 * 3.15, both SMS and MMS are read in pages of 1000. _getUnixTimeRange supplies the range as Unix
 * milliseconds, and (0, 0) means no range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.messages;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.messages.Properties;
using was.std.android.contacts.services;
using DateTime = System.DateTime;

namespace was.droidtransfer.features.messaging.messages.data;

/// <summary>
/// Stateless apart from the client, so one instance can serve every conversation read from the same
/// device connection.
/// </summary>
internal class MessagesReader : IMessagesRetriever
{
  private readonly AndroidClient _androidClient;

  public MessagesReader(AndroidClient androidClient)
  {
    _androidClient = androidClient;
    // MessageContent.Client is static, so constructing a reader also sets the client for all
    // MessageContent code, not just for this instance.
    MessageContent.Client = androidClient;
  }

  /// <summary>
  /// Returns null, despite the non-nullable type, when neither device request produced a usable
  /// list, and an empty list when the device answered but had no conversations. Cleaning must run
  /// before population, because population splits Address on colons to build participants.
  /// </summary>
  public async Task<List<IMessageConversation>> GetConversationsAsync(ProgressNotifier? progressNotifier = null)
  {
    progressNotifier?.Update(Strings.MessagesLoadingRetrievingConversations);
    
    List<Conversation>? deviceConversations = await _getDeviceConversationsAsync(progressNotifier);
    if (deviceConversations == null)
      return null!;

    if (deviceConversations.Count == 0)
      return [];
    
    _cleanConversations(deviceConversations);
    
    return await _populateConversations(deviceConversations, _androidClient);
  }
  
  /// <summary>
  /// Asks for all conversations at once with a 15-minute timeout. If that yields nothing, it lists
  /// thread ids and requests each thread's summary separately. Null tells the caller the device
  /// gave no valid list at all.
  /// </summary>
  private async Task<List<Conversation>?> _getDeviceConversationsAsync(ProgressNotifier? progressNotifier)
  {
    // Captured by the timer lambda; the timer task is never cancelled. The flag only stops it at
    // its next check, so it can outlive this call by up to three minutes.
    var didSendFinish = false;
    // Posts reassurance text at 3, 6, 9 and 12 minutes while the 15-minute request is still
    // pending.
    _ = Task.Run(async () =>
    {
      await Task.Delay(TimeSpan.FromMinutes(3));
      if (didSendFinish) return;
      progressNotifier?.Update(Strings.MessagesLoadingRetrievingConversationsInProgressOne);
      
      await Task.Delay(TimeSpan.FromMinutes(3));
      if (didSendFinish) return;
      progressNotifier?.Update(Strings.MessagesLoadingRetrievingConversationsInProgressTwo);
      
      await Task.Delay(TimeSpan.FromMinutes(3));
      if (didSendFinish) return;
      progressNotifier?.Update(Strings.MessagesLoadingRetrievingConversationsInProgressThree);
      
      await Task.Delay(TimeSpan.FromMinutes(3));
      if (didSendFinish) return;
      progressNotifier?.Update(Strings.MessagesLoadingRetrievingConversationsInProgressFour);
    });

    AndroidRequest androidRequest = new("messages.get_conversations");
    AndroidResponse? androidResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(15)));
    didSendFinish = true;
    
    var conversations = androidResponse?.responseObject as List<Conversation>;
    // The as cast gives null both for a missing response and for a response of another type, so
    // either case, or an empty list, triggers the thread fallback.
    if (conversations is null or { Count: 0 })
    {
      // Distinguishes an answered-but-empty first request from a failed one. If the fallback also
      // finds nothing, the first case returns an empty list and the second returns null.
      var gotValidResponse = androidResponse?.responseObject is List<Conversation>;
      progressNotifier?.Update(Strings.MessagesLoadingIdentifyingThreads);
        
      ApplicationInsights.TrackTrace("messages.get_conversations returned no conversations. Trying messages.get_threads.");
      androidRequest = new("messages.get_threads");
      androidResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(5)));
        
      if (androidResponse?.responseObject is not List<long> { Count: > 0 } threadIds)
      {
        ApplicationInsights.TrackTrace("messages.get_threads returned no message threads.");
        return gotValidResponse ? [] : null;
      }

      var completed = 0;
      var total = threadIds.Count;
        
      conversations = [];
      foreach (var threadId in threadIds)
      {
        // Counted before invalid ids are skipped so progress still reaches the total. For example,
        // ids [5, 0, 9] report 1/3, 2/3 and 3/3 while thread 0 is never requested.
        completed++;
        var progressMessage = string.Format(Strings.MessagesLoadingProcessingFormat, completed, total);
        progressNotifier?.Update(progressMessage, false, completed, total);
        
        if (threadId <= 0) continue;

        // Get summary data for thread
        androidRequest = new("messages.get_conversation", threadId);
        androidResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(5)));
          
        if (androidResponse?.responseObject is Conversation conversation)
          conversations.Add(conversation);
      }

      if (conversations.Count == 0)
      {
        ApplicationInsights.TrackTrace("Failed to retrieve conversations from returned message threads.");
        return gotValidResponse ? [] : null;
      }
        
      progressNotifier?.Update(Strings.MessagesLoadingFinalizing);
    }
    return conversations;
  }
  
  /// <summary>
  /// Removes repeated entries from multi-participant addresses in place; addresses without a colon
  /// are left untouched. Each part is trimmed and compared in lowercase with spaces removed, but
  /// the trimmed original is what gets kept.
  /// </summary>
  private static void _cleanConversations(List<Conversation> conversations)
  {
    foreach (var conversation in conversations)
    {
      if (conversation.Address?.Contains(':') != true)
        continue;

      var addresses = conversation.Address.Split(':').Select(a => a.Trim()).ToList();

      List<string> cleanedAddresses = new(addresses.Count);
      List<string> matchAddresses = new(addresses.Count);

      foreach (var address in addresses)
      {
        if (address.Length == 0)
          continue;

        var cleanAddress = address.ToLower().Replace(" ", "");

        switch (cleanAddress.Length)
        {
          // Case labels are tried in order, so a number-like address that NumberStringsAreEqual
          // does not match still falls to the exact-match check. For example, in "+1 555 0100 :
          // +15550100", the second part is dropped if the comparer treats the two as equal.
          case 1 when matchAddresses.Any(a => a == cleanAddress):
          case >= 2 when (char.IsDigit(cleanAddress[0]) || cleanAddress[0] == '+') && 
                          char.IsDigit(cleanAddress[1]) && 
                          matchAddresses.Any(a => ContactsService.NumberStringsAreEqual(a, cleanAddress)):
          case >= 2 when matchAddresses.Any(a => a == cleanAddress):
            continue;
        }

        matchAddresses.Add(cleanAddress);
        cleanedAddresses.Add(address);
      }

      // A single survivor replaces the list, so "Bob: bob" becomes "Bob". When every part was
      // empty, as in ":", the original value is kept.
      conversation.Address = cleanedAddresses.Count > 1 
        ? string.Join(":", cleanedAddresses) 
        : cleanedAddresses.FirstOrDefault() ?? conversation.Address;
    }
  }
  
  /// <summary>
  /// Contacts are loaded once, up front, because every address lookup below relies on
  /// ContactsService. Each device conversation becomes exactly one MessageConversation.
  /// </summary>
  private static async Task<List<IMessageConversation>> _populateConversations(List<Conversation> deviceConversations, AndroidClient androidClient)
  {
    if (deviceConversations.Count == 0)
      return [];
    
    if (!ContactsService.HasContactsLoaded)
      await ContactsService.LoadContactsFromDeviceAsync(androidClient);

    List<MessageConversation> conversations = [];

    foreach (var deviceConversation in deviceConversations)
    {
      // A missing address is rebuilt from the thread's messages. If that also fails, the
      // conversation gets one nameless participant so it still appears.
      if (string.IsNullOrWhiteSpace(deviceConversation.Address))
      {
        deviceConversation.Address = await _getConversationsAddressAsync(androidClient, deviceConversation);
        if (deviceConversation.Address is null)
        {
          var messageParticipant = new MessageParticipant(deviceConversation.DisplayName ?? Strings.Unknown);
          var conversation = new MessageConversation(deviceConversation, messageParticipant, androidClient);
          conversations.Add(conversation);
          continue;
        }
      }

      // One of the conditions for this shortcut is that the address has no colon, so a
      // colon-joined list containing names still goes through the contact lookup below.
      if (deviceConversation.Address.Any(c => char.IsLetter(c)) && !deviceConversation.Address.Any(c => c == ':'))
      {
        //  a conversation address with a letter passes for a shortcode, 
        //  but shortcode will never involve multiple participants so shortcut to thread which would actually fail if we did try find contact
        var messageParticipant = new MessageParticipant(deviceConversation.DisplayName ?? deviceConversation.Address, deviceConversation.Address);
        var conversation = new MessageConversation(deviceConversation, messageParticipant, androidClient);
        conversations.Add(conversation);
        continue;
      }
        
      List<MessageParticipant> messageParticipants = [];
      List<string> displayNames = [];
      
      var addresses = deviceConversation.Address.Split(':').Select(a => a.Trim()).ToList(); // addresses are delimited by colons
      // Only addresses matched to a contact are recorded here. An address with no contact is added
      // as a participant every time it occurs.
      HashSet<string> processedAddresses = [];
      foreach (var address in addresses)
      {
        var normalizedAddress = ContactsService.NormalizeNumberString(address);
        var hasMatch = processedAddresses.Contains(normalizedAddress);
        if (hasMatch)
          continue;

        var contact = await ContactsService.GetContactWithAddressAsync(normalizedAddress);
        if (contact is not null)
        {
          displayNames.Add(contact.DisplayName ?? address);
          processedAddresses.Add(normalizedAddress);
          messageParticipants.Add(new(contact));
          continue;
        }
        
        // Unmatched addresses use the trimmed raw address as both name and address.
        messageParticipants.Add(new(address, address));
      }

      if (messageParticipants.Count == 0)
      {
        var messageParticipant = new MessageParticipant(deviceConversation.DisplayName ?? Strings.Unknown);
        var conversation = new MessageConversation(deviceConversation, messageParticipant, androidClient);
        conversations.Add(conversation);
      }
      else
      {
        // using contacts replace display name if unknown
        if (deviceConversation.DisplayName == Strings.Unknown)
          deviceConversation.DisplayName = messageParticipants.Count == 1 ? 
            messageParticipants[0].Name : 
            string.Join(", ", messageParticipants.Select(participant => participant.Name));
        
        // The multi-participant constructor is used even when only one participant resolved.
        conversations.Add(new(deviceConversation, messageParticipants, androidClient));
      }
    }
    // The phone sends a thread's messages newest first, so one of each kind gives the latest.
    foreach (var conversation in conversations)
    {
      // Asks for one SMS and one MMS at offset 0. Zero start and end are the same values
      // _getUnixTimeRange yields when no range is set.
      foreach (var command in (string[])["messages.get_conversations_sms", "messages.get_conversations_mms"])
      {
        var latestResponse = await androidClient.SendAsync(new AndroidRequest(command, conversation.ThreadId, 0d, 0d, 1, 0), new(RequestLevel.None, TimeSpan.FromSeconds(30)));
        if (latestResponse?.responseObject is List<Message> { Count: > 0 } latest)
          conversation.LastUpdatedToken = Math.Max(conversation.LastUpdatedToken, latest.Max(message => message.Date));
      }
      // HasContent follows whatever LastUpdatedToken holds after taking the maximum. A
      // conversation with no SMS or MMS returned is therefore empty unless its token was already
      // positive.
      conversation.HasContent = conversation.LastUpdatedToken > 0;
    }
    return conversations.ToList<IMessageConversation>();
  }

  /// <summary>
  /// Rebuilds an address from a thread's messages, joining distinct addresses with colons. For
  /// example, messages from A, B, A give "A:B". TrimEnd removes a trailing colon left by an empty
  /// last address. Without a thread id nothing is requested.
  /// </summary>
  private static async Task<string?> _getConversationsAddressAsync(AndroidClient androidClient, Conversation deviceConversation)
  {
    if (deviceConversation.ThreadId is not { } threadId)
      return null;

    AndroidRequest androidRequest = new("messages.get_conversations", threadId);
    AndroidResponse? androidResponse = await androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(5)));
    
    if (androidResponse?.responseObject is List<Message> { Count: > 0 } messages)
      return messages.Count == 1 ? 
        messages[0].Address : 
        string.Join(':', messages.DistinctBy(message => message.Address).Select(message => message.Address)).TrimEnd(':');

    // Helpers at 3.15 or below get no paged retry.
    if (AndroidClient.HelperVersion <= 3.15)
      return null;
    
    // helper 4.0+ has version for package: com.android.messaging which has limitation of retrieving nothing when too many records are filtered
    // this occurs due to the way the sort order is implemented 
    // removing the sort order in helper clears the problem, as the package always orders by descending timestamp by default
    messages = [];
    string[] commands = ["messages.get_conversations_sms", "messages.get_conversations_mms"];
    // Pages stop at the first short or empty batch. For example, 2500 SMS are read at offsets 0,
    // 1000 and 2000, the last returning 500. An exact multiple of 1000 costs one extra empty
    // request.
    const int batchLimit = 1000;
    foreach (var command in commands)
    {
      var offset = 0;
      while (true)
      {
        androidRequest = new(command, threadId, 0d, 0d, batchLimit, offset);
        androidResponse = await androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(5)));
        if (androidResponse?.responseObject is not List<Message> { Count: > 0 } batchMessages)
          break;

        var shouldContinue = batchMessages.Count == batchLimit;
        messages.AddRange(batchMessages);

        if (!shouldContinue)
          break;
        
        offset += batchLimit;
      }
    }
    return messages.Count == 0 ? null : 
      messages.Count == 1 ? 
        messages[0].Address : 
        string.Join(':', messages.DistinctBy(message => message.Address).Select(message => message.Address)).TrimEnd(':');
  }
  
  /// <summary>
  /// Answers without fetching the thread. A search term is checked on the device and ignores
  /// HasContent. A date range probes one SMS, then one MMS, and stores the answer in HasContent.
  /// With neither, false is returned without contacting the device and HasContent is left
  /// unchanged.
  /// </summary>
  public async Task<bool> ConversationHasMessagesAsync(MessageConversationQuery query)
  {
    if (query.Conversation is not MessageConversation conversation)
      return false;
      
    var (start, end) = _getUnixTimeRange(query.DateFilter);
    
    // With a search term our only concern is whether any message matches it
    var searchTerm = string.IsNullOrWhiteSpace(query.SearchTerm) ? null : query.SearchTerm;
    if (searchTerm is not null)
    {
      // The range is sent only when both bounds are after the epoch; otherwise the whole thread is
      // searched.
      AndroidRequest messagesMatchesTermFoundAndroidRequest = start > 0 && end > 0 ? 
        new("messages.matches_term", conversation.ThreadId, query.SearchTerm, start, end) : 
        new("messages.matches_term", conversation.ThreadId, query.SearchTerm);
      
      var hasMatchResponse = await _androidClient.SendAsync(messagesMatchesTermFoundAndroidRequest, new(RequestLevel.None, TimeSpan.FromSeconds(30)));
      // A missing response or a non-bool result counts as no match.
      return hasMatchResponse?.responseObject is bool hasMatch && hasMatch;
    }
    
    if (start > 0 && end > 0)
    {
      AndroidRequest androidRequest = new("messages.get_conversations_sms", conversation.ThreadId, start, end, 1, 0);
      var smsResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromSeconds(30)));
      
      // A single SMS is enough, so the MMS request is skipped.
      if (smsResponse?.responseObject is List<Message> smsMessages && smsMessages.Count > 0)
        return conversation.HasContent = true;
      
      androidRequest = new("messages.get_conversations_mms", conversation.ThreadId, start, end, 1, 0);
      var mmsResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromSeconds(30)));
      
      // The conversation keeps the finding for the range, so hiding empty conversations follows it.
      return conversation.HasContent = mmsResponse?.responseObject is List<Message> mmsMessages && mmsMessages.Count > 0;
    }
    return false;
  }

  /// <summary>
  /// Returns null only for a non-MessageConversation or on cancellation. Otherwise it returns a
  /// thread, possibly empty. The token is checked between requests and is not passed to SendAsync,
  /// so a pending request is waited out before cancellation takes effect.
  /// </summary>
  public async Task<MessageThread?> GetMessageThreadAsync(MessageConversationQuery query, CancellationToken cancellationToken)
  {
    if (query.Conversation is not MessageConversation conversation)
      return null;
    
    // Get date range based on filter settings
    var (start, end) = _getUnixTimeRange(query.DateFilter);

    AndroidRequest androidRequest = start > 0 && end > 0 ? 
      new("messages.get_conversations", conversation.ThreadId, start, end) : 
      new("messages.get_conversations", conversation.ThreadId);
    AndroidResponse? androidResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(30)));
    
    // A cancelled call discards even a successful 30-minute response.
    if (cancellationToken.IsCancellationRequested)
      return null;

    var searchTerm = string.IsNullOrWhiteSpace(query.SearchTerm) ? null : query.SearchTerm;
    if (androidResponse?.responseObject is List<Message> { Count: > 0 } messages)
    {
      if (searchTerm is not null)
        messages = await _filterMessagesBySearchTermAsync(messages, searchTerm, _androidClient, cancellationToken);
      
      return _createMessageThread(conversation, messages, query.DateFilter, query.SearchTerm);
    }

    // Older helpers end with an empty thread, not null, so callers still get the filters echoed
    // back.
    if (AndroidClient.HelperVersion <= 3.15)
      return _createMessageThread(conversation, [], query.DateFilter, query.SearchTerm);
    
    // helper 4.0+ has version for package: com.android.messaging which has limitation of retrieving nothing when too many records are filtered
    // this occurs due to the way the sort order is implemented 
    // removing the sort order in helper clears the problem, as the package always orders by descending timestamp by default
    
    // both commands return same data structure, so we can reuse and combine results
    messages = [];
    string[] commands = ["messages.get_conversations_sms", "messages.get_conversations_mms"];
    const int batchLimit = 1000;
    foreach (var command in commands)
    {
      if (cancellationToken.IsCancellationRequested)
        return null;
      
      var offset = 0;
      while (true)
      {
        // Unlike the address fallback, the date range is passed here; zeros mean the whole thread.
        androidRequest = new(command, conversation.ThreadId, start, end, batchLimit, offset);
        androidResponse = await _androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(5)));
        
        if (cancellationToken.IsCancellationRequested)
          return null;
        
        if (androidResponse?.responseObject is not List<Message> { Count: > 0 } batchMessages)
          break;

        // Taken before filtering, because a filtered batch is usually shorter and would otherwise
        // end paging after the first page.
        var receivedFullLimit = batchMessages.Count == batchLimit;
        
        if (searchTerm is not null)
          batchMessages = await _filterMessagesBySearchTermAsync(batchMessages, searchTerm, _androidClient, cancellationToken);
        
        messages.AddRange(batchMessages);

        if (!receivedFullLimit)
          break;
        
        offset += batchLimit;
      }
    }
    
    return _createMessageThread(conversation, messages, query.DateFilter, query.SearchTerm);
  }

  /// <summary>
  /// Keeps messages whose text contains the term, ignoring case. Otherwise it fetches each text
  /// part of an MMS from the device and checks that. Helpers below 4.09 use a different part
  /// command. On cancellation the matches found so far are returned.
  /// </summary>
  private static async Task<List<Message>> _filterMessagesBySearchTermAsync(IEnumerable<Message> messages, string searchTerm, AndroidClient androidClient, CancellationToken cancellationToken)
  {
    List<Message> filtered = [];
    var isPreVersion409 = AndroidClient.HelperVersion < 4.09;

    foreach (var message in messages)
    {
      // A message whose main text matches is added here and its MMS parts are not checked.
      if (message.Text is not null && message.Text.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
      {
        filtered.Add(message);
        continue;
      }

      if (message is { IsMMS: true, Parts.Count: > 0 })
      {
        // Only parts with a content type beginning "text/", such as "text/plain", are fetched;
        // null parts and other types are skipped.
        var textParts = message.Parts.Where(part => part?.ContentType is not null && part.ContentType.StartsWith("text/", StringComparison.OrdinalIgnoreCase));
        foreach (var part in textParts)
        {
          if (cancellationToken.IsCancellationRequested)
            return filtered;
          
          AndroidRequest androidRequest = isPreVersion409 ? 
            new("messages.get_part", part.PartId) : 
            new("messages.get_part_data", part.PartId);
          var textPartResponse = await androidClient.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(1)));
          if (textPartResponse?.responseObject is string content && content.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
          {
            filtered.Add(message);
            // Stops at the first matching part so a message is added once.
            break;
          }
        }
      }
    }
    
    return filtered;
  }
  
  /// <summary>
  /// Drops messages with neither text nor parts, then attaches a sender resolved from the
  /// participant cache built once for the thread.
  /// </summary>
  private static MessageThread _createMessageThread(MessageConversation conversation, List<Message> messages, DateFilterOptions dateFilter, string? searchTerm)
  {
    MessageThread thread = new(conversation) { DateFilter = dateFilter, SearchTerm = searchTerm };
    var participantCache = _createParticipantCache(conversation);
    
    thread.Messages.AddRange(messages
      .Where(m => !string.IsNullOrWhiteSpace(m.Text) || (m.Parts is { Count: > 0 }))
      .Select(m => new MessageDetail(m, _getMessageParticipant(m, participantCache))));

    return thread;
  }
  
  /// <summary>
  /// Keys each participant by trimmed address and also by the normalized address when that differs
  /// and is unused. In a group, the first participant to claim an address keeps it.
  /// </summary>
  private static Dictionary<string, MessageParticipant> _createParticipantCache(MessageConversation conversation)
  {
    Dictionary<string, MessageParticipant> participantCache = [];
    
    if (conversation.Participants.Count() == 1)
    {
      var participant = (MessageParticipant)conversation.Participants.First();
      // Both branches produce the conversation title, so the cached copies carry the title as
      // their name.
      var name = participant.Name == conversation.Title ? participant.Name : conversation.Title;

      foreach (var participantAddress in participant.Address.Split(':').Select(a => a.Trim()).ToArray())
      {
        if (!participantCache.ContainsKey(participantAddress))
        {
          participantCache[participantAddress] = MessageParticipant.From(participant, name, participantAddress);

          var normalizedAddress = ContactsService.NormalizeNumberString(participantAddress);
          if (!participantCache.ContainsKey(normalizedAddress) && normalizedAddress != participantAddress)
            participantCache[normalizedAddress] = participantCache[participantAddress];
        }
      }

      return participantCache;
    }
    
    foreach (var participant in conversation.Participants.OfType<MessageParticipant>())
    {
      foreach (var participantAddress in participant.Address.Split(':').Select(a => a.Trim()).ToArray())
      {
        if (!participantCache.ContainsKey(participantAddress))
        {
          participantCache[participantAddress] = participant;
          
          var normalizedAddress = ContactsService.NormalizeNumberString(participantAddress);
          if (!participantCache.ContainsKey(normalizedAddress) && normalizedAddress != participantAddress)
            participantCache[normalizedAddress] = participant;
        }
      }
    }

    return participantCache;
  }
  
  /// <summary>
  /// Sent messages and an empty cache get no participant. The cache counts keys, so one participant
  /// whose address normalizes differently has two entries and goes through the lookup instead of
  /// the shortcut.
  /// </summary>
  private static MessageParticipant? _getMessageParticipant(Message message, Dictionary<string, MessageParticipant> participantCache)
  {
    if (participantCache.Count == 0 || message.IsSentMessage)
      return null;
    
    if (participantCache.Count == 1)
      return MessageParticipant.From(participantCache.Values.First(), null, message.Address);

    if (string.IsNullOrWhiteSpace(message.Address))
      return new(Strings.Unknown);

    // Tries the exact address first, then the normalized form. An unknown sender becomes a
    // participant carrying only the address.
    if (!participantCache.TryGetValue(message.Address, out var participant))
    {
      var normalizedAddress = ContactsService.NormalizeNumberString(message.Address);
      if (!participantCache.TryGetValue(normalizedAddress, out participant))
        return new(message.Address);
    }
    return MessageParticipant.From(participant, null, message.Address);
  }
  
  /// <summary>
  /// Converts the filter to milliseconds since 1970-01-01; for example, 1970-01-02 00:00 gives
  /// 86,400,000. A missing start or end gives (0, 0), which every caller reads as no range.
  /// </summary>
  private static (double start, double end) _getUnixTimeRange(DateFilterOptions? dateFilter) =>
    dateFilter is { StartDate: { } startDate, EndDate: { } endDate } ? 
      ((startDate - DateTime.UnixEpoch).TotalMilliseconds, (endDate - DateTime.UnixEpoch).TotalMilliseconds) : (0, 0);
}
