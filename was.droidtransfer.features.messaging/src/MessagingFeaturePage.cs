/*
 * Keeps the messaging conversation list for the page, filters and sorts it from the messaging
 * settings, searches it, and drives exports, printing and attachment saves to the PC. Searching
 * runs in one of two ways. A quick in-memory match checks titles and participants, while a slower
 * pass runs on a background task and asks the messages retriever, per conversation, whether
 * matching messages exist. _allConversations is the source set and Conversations is the filtered,
 * sorted view rebuilt from it, and only one background search owns
 * _messageSearchCancellationSource at a time under _searchLock. Each copy or print operation sends
 * the device a running flag of true before its work and false in a finally block, while progress
 * and dialogs are pushed back onto the UI dispatcher.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.controls;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.export;
using static was.droidtransfer.features.messaging.keys.MessagingKeys;
using was.droidtransfer.features.messaging.ux;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.utilities;
using was.std.android.contacts.data;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;

namespace was.droidtransfer.features.messaging;

/// <summary>
/// Feature page for Messaging export
/// </summary>
public partial class MessagingFeaturePage : FeaturePage, INotifyPropertyChanged
{
    /// <summary>
    /// Raised for Conversations, IsSearchInProgress and SearchProgress so that bindings pick up the
    /// new values, since the displayed collection is replaced rather than edited in place.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Guards every read and swap of _messageSearchCancellationSource, which is touched both when a
    /// new search starts and in the finally block of a finishing search.
    /// </summary>
    private readonly object _searchLock = new();
    /// <summary>
    /// The displayed view of the conversations. UpdateConversations swaps in a new collection each
    /// time, so bindings depend on the Conversations PropertyChanged notification and not on
    /// collection-change events.
    /// </summary>
    private ObservableCollection<IMessageConversation> _conversations;

    /// <summary>
    /// Entire set of conversations from which the User can search through
    /// </summary>
    public ObservableCollection<IMessageConversation> Conversations
    {
        get => _conversations;
        // The setter raises no notification itself; UpdateConversations raises it after assigning.
        private set => _conversations = value;
    }

    /// <summary>
    /// The actual full set of results
    /// </summary>
    protected ICollection<IMessageConversation> AllConversations
    {
        get => _allConversations;
        set
        {
            _allConversations = value;

            // An empty collection is stored but does not refresh the view, so whatever
            // Conversations last showed stays on screen until UpdateConversations is called some
            // other way.
            if (value.Count > 0)
            {
                UpdateConversations();
            }
        }
    }

    /// <summary>
    /// The retriever used to find the actual messages for a given thread
    /// </summary>
    protected IMessagesRetriever? MessagesRetriever { get; set; }

    /// <summary>
    /// The converter that takes the WebView and creates the PDF
    /// </summary>
    protected WebViewPDFConverterUserControl? WebViewPdfConverter { get; set; }

    /// <summary>
    /// The converter that allows the system to print the WebView
    /// </summary>
    protected WebViewPrintUserControl? WebViewPrintUserControl { get; set; }

    /// <summary>
    /// The worker handling exporting the SMS
    /// </summary>
    protected MessagingExportWorker? MessagingExportWorker;

    /// <summary>
    /// Page displaying the progress of the copying operation
    /// </summary>
    protected CopyProgressAppBarUserController? ProgressAppBarControl
    {
        // Derived pages can assign the progress bar but only this class reads it, from the copy
        // and export handlers.
        private get => _messagingCopyProgressAppBarControl;
        set => _messagingCopyProgressAppBarControl = value;
    }
    /// <summary>
    /// Control manage the App Bar of the page
    /// </summary>
    protected MessagingAppBarControl? AppBarControl
    {
        private get => _messagingAppBarControl;
        set => _messagingAppBarControl = value;
    }

    /// <summary>
    /// Whether or not the user is actively trying to filter the messages by a search term and the search term is not blank
    /// </summary>
    protected static bool FilterMessagesBySearchTerm => MessagingSettingsPage.MessageSearchOption == MessageSearchOption.ConversationsAndMessages && MessagingSettingsPage.ShowMatchingSearchOnly;

    /// <summary>
    /// Whether or not the search is in progress
    /// </summary>
    public bool IsSearchInProgress
    {
        get => _isSearchInProgress;
        set
        {
            // An unchanged value returns early so that no redundant notifications are raised.
            if (_isSearchInProgress == value)
            {
                return;
            }

            _isSearchInProgress = value;

            PropertyChanged?.Invoke(this, new(nameof(IsSearchInProgress)));
            // SearchProgress is notified too, because its getter depends on this flag.
            PropertyChanged?.Invoke(this, new(nameof(SearchProgress)));
        }
    }

    /// <summary>
    /// Represents progress for the current search operation, as a string value
    /// </summary>
    public string SearchProgress
    {
        // The text is hidden while no search runs. For example, if _searchProgress still holds a
        // percentage but the flag is false, bindings see an empty string.
        get => IsSearchInProgress ? _searchProgress : string.Empty;
        set
        {
            // Skips the notification when the text has not changed; progress callbacks often
            // repeat the same percentage.
            if (_searchProgress == value)
            {
                return;
            }

            _searchProgress = value;

            PropertyChanged?.Invoke(this, new(nameof(SearchProgress)));
        }
    }

    /// <summary>
    /// The actual full set of conversations
    /// </summary>
    private ICollection<IMessageConversation> _allConversations;

    /// <summary>
    /// Backing field of the progress app bar control
    /// </summary>
    private CopyProgressAppBarUserController? _messagingCopyProgressAppBarControl;
    /// <summary>
    /// Backing field of the app bar control
    /// </summary>
    private MessagingAppBarControl? _messagingAppBarControl;
    /// <summary>
    /// Whether or not the user is currently searching
    /// </summary>
    private bool _isSearchInProgress;
    /// <summary>
    /// Represents progress for the current search operation, as a string value
    /// </summary>
    private string _searchProgress = string.Empty;
    /// <summary>
    /// Source of cancellation events
    /// </summary>
    private CancellationTokenSource? _messageSearchCancellationSource;

    /// <summary>
    /// Constructor
    /// </summary>
    public MessagingFeaturePage()
    {
        // Both collections start empty, not null, so the Count check in PerformConversationSearch
        // and the enumeration in UpdateConversations work before any data arrives.
        _allConversations = new Collection<IMessageConversation>();
        Conversations = [];

        // A change to any messaging setting comes through SettingsPage_OnSettingsChanged, which
        // re-sorts or re-searches the list.
        MessagingSettingsPage.PropertyChanged += SettingsPage_OnSettingsChanged;
    }

    /// <summary>
    /// Set the primary content for this page
    /// </summary>
    /// <param name="conversations"></param>
    public virtual void UpdateConversations(ICollection<IMessageConversation>? conversations = null)
    {
        // With no argument, the whole set is filtered and sorted again. With an argument, such as
        // search results, that subset is used instead. _allConversations itself is never changed
        // here.
        IEnumerable<IMessageConversation> sortedConversations = conversations ?? _allConversations;

        if (MessagingSettingsPage.HideEmptyConversations)
        {
            // Deferred LINQ; the filter and the sort are evaluated together when the new
            // ObservableCollection enumerates them.
            sortedConversations = sortedConversations.Where(c => c.HasContent);
        }

        // Name sorting orders lower-cased titles with StringAlphaFirstComparer. LastUpdated puts
        // the largest LastUpdatedToken first. Any other option keeps the incoming order, which for
        // search results is the order of _allConversations.
        sortedConversations = MessagingSettingsPage.ConversationSortOption switch
        {
            ConversationSortOption.Name => sortedConversations.OrderBy(c => c.Title.ToLowerInvariant(), new StringAlphaFirstComparer()),
            ConversationSortOption.LastUpdated => sortedConversations.OrderByDescending(c => c.LastUpdatedToken),
            _ => sortedConversations,
        };

        // Materialises the query once, so later changes to the source do not alter what is shown.
        Conversations = new ObservableCollection<IMessageConversation>(sortedConversations);

        PropertyChanged?.Invoke(this, new(nameof(Conversations)));
    }

    /// <summary>
    /// When the user changes the search term, perform any correct action to respond to that change
    /// </summary>
    /// <param name="searchTerm"></param>
    /// <param name="dateFilterOptions"></param>
    protected async void PerformConversationSearch(string? searchTerm = null, DateFilterOptions? dateFilterOptions = null)
    {
        // With nothing loaded, a search is pointless and the current view stays as it is.
        if (_allConversations.Count == 0)
        {
            return;
        }

        var hasSearchTerm = !string.IsNullOrWhiteSpace(searchTerm);
        // A date filter only counts when options were passed and they report a range.
        var hasDateFilter = dateFilterOptions is not null && dateFilterOptions.HasRange;

        // Clearing both the term and the date range stops any background search and shows the full
        // sorted set again.
        if (!hasSearchTerm && !hasDateFilter)
        {
            //Cancel any outstanding message search operation when the user has cleared the search filter
            CancelCurrentSearchOperation();

            UpdateConversations();

            return;
        }

        // True only when there is a term and the setting restricts searching to conversation
        // metadata, that is, titles and participants.
        var searchTypeIsConversations = hasSearchTerm && MessagingSettingsPage.MessageSearchOption == MessageSearchOption.Conversations;
        var filterMessagesBySearchTerm = FilterMessagesBySearchTerm;

        // The in-memory path runs when there is no retriever, or when message filtering is off and
        // either there is no term or the search is metadata-only. For example, with a date range
        // but no term and ShowMatchingSearchOnly off, this branch is taken and the full list is
        // shown. With message filtering on and a retriever present, the background query below
        // runs instead.
        if (MessagesRetriever is null || (!filterMessagesBySearchTerm && (!hasSearchTerm || searchTypeIsConversations)))
        {
            CancelCurrentSearchOperation();

            if (!hasSearchTerm)
            {
                UpdateConversations();
                return;
            }

            // Capacity is sized for the case where every conversation matches.
            var messageContainingConversations = new List<IMessageConversation>(_allConversations.Count);

            foreach (var conversation in _allConversations)
            {
                // Keeps conversations whose title or any participant's address or name contains
                // the term.
                if (hasSearchTerm && InMemoryContains(conversation, searchTerm!))
                {
                    messageContainingConversations.Add(conversation);
                }
            }

            UpdateConversations(messageContainingConversations);

            return;
        }

        // A local copy of the retriever, so the background loop keeps using the one present when
        // the search started even if the property is reassigned.
        var messagesRetriever = MessagesRetriever;

        // A fresh source for this search only. Registering it cancels any older search and sets
        // IsSearchInProgress; the using disposes it when this method ends.
        using var tokenSource = new CancellationTokenSource();

        CancelCurrentSearchOperation(tokenSource);

        try
        {
            // The scan runs on the thread pool. If the token is cancelled before the task starts,
            // Task.Run throws TaskCanceledException, which the catch below swallows.
            var matchingConversations = await Task.Run(SearchOperationAsync, tokenSource.Token);

            // A search cancelled by a newer search, or by a cleared filter, drops its results, so
            // a stale search cannot overwrite a newer list.
            if (matchingConversations is not null && !tokenSource.IsCancellationRequested)
            {
                UpdateConversations(matchingConversations);
            }

            // Only a search that was not cancelled clears the flag. A replaced search leaves
            // IsSearchInProgress to the search that replaced it, which set it to true.
            if (!tokenSource.IsCancellationRequested)
            {
                IsSearchInProgress = false;
            }
        }
        catch (TaskCanceledException) { }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            // Any other failure is logged and the displayed list is left unchanged.
            ApplicationInsights.TrackException(e);
        }
        finally
        {
            // The shared field is cleared only if it still holds this search's source, so a newer
            // search's source is not wiped. This also happens before the using disposes the
            // source; CancelCurrentSearchOperation separately tolerates ObjectDisposedException.
            lock (_searchLock)
            {
                if (_messageSearchCancellationSource == tokenSource)
                {
                    _messageSearchCancellationSource = null;
                }
            }
        }

        // A local function that captures the flags, the term, the date options, the retriever copy
        // and tokenSource from the enclosing call. It returns null when cancelled midway.
        async Task<List<IMessageConversation>?> SearchOperationAsync()
        {
            var processedCount = 0;
            // totalCount is at least 1, so the percentage below never divides by zero on an empty
            // set.
            var totalCount = Math.Max(1, AllConversations.Count);

            // The counter is incremented when each queued callback runs on the UI thread, not in
            // the loop. Min caps it at totalCount. With 200 conversations and 50 callbacks run,
            // the text is 50/200*100 = 25 followed by the resource suffix.
            DispatcherQueueHandler reportProgress = () => SearchProgress =
                $"{(int)((double)Math.Min(++processedCount, totalCount) / totalCount * 100)}{StringResources.GetString(29404)}";

            // Sized for the case where every conversation matches.
            var conversationsContainingSearchTerm = new List<IMessageConversation>(_allConversations.Count);

            foreach (var conv in AllConversations)
            {
                // One progress tick per conversation, queued before that conversation is checked.
                // A failed enqueue is ignored.
                _ = DispatcherQueue.TryEnqueue(reportProgress);

                var conversationMatchesSearchTerm = hasSearchTerm && InMemoryContains(conv, searchTerm!);

                // In metadata-only mode, a conversation whose title and participants do not match
                // is skipped without any retriever query.
                if (searchTypeIsConversations && !conversationMatchesSearchTerm)
                {
                    continue;
                }

                // A metadata match is accepted without a query unless message filtering and a date
                // filter are both active. In that case even a matching conversation must also have
                // messages inside the date range. For example, a title match with
                // ShowMatchingSearchOnly on and a date range still goes to the retriever.
                if ((!filterMessagesBySearchTerm || !hasDateFilter) && conversationMatchesSearchTerm)
                {
                    conversationsContainingSearchTerm.Add(conv);
                    continue;
                }

                // In metadata-only mode the term sent to the retriever is empty, so only the
                // conversation and the date filter decide the result. Otherwise the term is sent
                // as well, so the message text must also match.
                var queryForConversation = new MessageConversationQuery
                (
                    conv, dateFilterOptions, searchTypeIsConversations ? string.Empty : searchTerm!,
                    tokenSource.Token
                );

                //Get the count of messages or files in the database for the specified conversation
                if (await messagesRetriever.ConversationHasMessagesAsync(queryForConversation))
                {
                    //When in conversation filtering mode and a search term is specified, also verify the search term matches
                    if ((searchTypeIsConversations && conversationMatchesSearchTerm) || !searchTypeIsConversations)
                    {
                        // Reached only when the retriever reports matching messages. In
                        // metadata-only mode the earlier skip has already guaranteed that the
                        // metadata matched.
                        conversationsContainingSearchTerm.Add(conv);
                    }
                }

                // Cancellation is checked after each conversation's query. Returning null tells
                // the caller to keep the current list. The token is also passed in the query, so a
                // retriever that honours it may throw OperationCanceledException instead, and the
                // caller swallows that.
                if (tokenSource.IsCancellationRequested)
                {
                    return null;
                }
            }

            return conversationsContainingSearchTerm;
        }
    }

    /// <summary>
    /// Cancels the current search operation in a thread-safe manner.
    /// </summary>
    /// <param name="tokenSource"></param>
    private void CancelCurrentSearchOperation(CancellationTokenSource? tokenSource = null)
    {
        // Serialises this swap with the finally block of PerformConversationSearch, so two
        // searches cannot both end up registered as current.
        lock (_searchLock)
        {
            try
            {
                //Cancel any in progress message search operation
                var currentSource = _messageSearchCancellationSource;

                // Reading Token from, or calling Cancel on, a source that its own search has
                // already disposed throws ObjectDisposedException, which the catches below
                // swallow.
                if (currentSource is not null && currentSource.Token.CanBeCanceled)
                {
                    // Cancel signals the running loop but does not dispose the source. The search
                    // that created it disposes it through its using.
                    currentSource.Cancel();
                    _messageSearchCancellationSource = null;
                }
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }
            catch (ObjectDisposedException) { }
            catch (Exception e)
            {
                ApplicationInsights.TrackException(e);
            }

            // Progress text is reset whenever a search is cancelled or replaced, so an old
            // percentage is never shown for a new search.
            SearchProgress = string.Empty;

            if (tokenSource is not null)
            {
                // Passing a source registers it as the current search and turns the flag on.
                // Passing none only cancels and turns the flag off, as when the filter is cleared.
                _messageSearchCancellationSource = tokenSource;
                IsSearchInProgress = true;
            }
            else
            {
                IsSearchInProgress = false;
            }
        }
    }

    /// <summary>
    /// A very primitive search algorithm, in the event search by message content is disabled
    /// </summary>
    /// <param name="conversation"></param>
    /// <param name="searchTerm"></param>
    /// <returns></returns>
    private static bool InMemoryContains(IMessageConversation conversation, string searchTerm)
    {
        // The title is checked first, then each participant's address and then name. The first hit
        // returns true. A conversation with no participants matches only through its title.
        if (conversation.Title.ContainsInvariant(searchTerm, true))
        {
            return true;
        }

        var conversationParticipants = conversation.Participants;

        foreach (var ghostParticipant in conversationParticipants)
        {
            if (ghostParticipant.Address.ContainsInvariant(searchTerm, true))
            {
                return true;
            }

            if (ghostParticipant.Name.ContainsInvariant(searchTerm, true))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Displays a folder browser dialog to the user and runs the actual export of the SMSes on a dedicated worker thread
    /// </summary>
    /// <param name="exportFormat">Format to use when exporting</param>
    /// <param name="messageConversations">Conversations to export</param>
    /// <param name="dateFilterOptions"> </param>
    /// <param name="searchTerm"> </param>
    /// <returns>An awaitable task representing the current operation</returns>
    protected async Task InitiateExportAsync(MessagingExportFormat exportFormat, IEnumerable<IMessageConversation>? messageConversations, DateFilterOptions dateFilterOptions, string searchTerm)
    {
        // The conversations are materialised once. A null or empty selection exports nothing.
        var messageConversationsList = messageConversations?.ToList();
        // A local copy, so the same client is used to subscribe, unsubscribe and send both flag
        // requests even if the property changes during the export.
        var androidClient = AndroidClient;

        // Frame is disabled while an export runs, so a second request made during an export
        // returns here.
        if (androidClient is null || messageConversationsList is null || messageConversationsList.Count == 0 || Frame is null || !Frame.IsEnabled)
        {
            return;
        }

        // The start time names the default forensic CSV file and is also passed to the export
        // options.
        var operationStartTime = DateTime.Now;
        string? directoryPath;
        string? exportedFileName = null;

        // A single conversation, or a forensic CSV export, gets a file picker. Other
        // multi-conversation exports ask for a folder instead.
        if (messageConversationsList.Count == 1 || exportFormat == MessagingExportFormat.ForensicCSV)
        {
            if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
            {
                // Chooses the picker's file-type entry for the format; an unrecognised format
                // gives empty strings.
                var (defaultExt, otherExt) = exportFormat switch
                {
                    MessagingExportFormat.HTML => (Standard_Html, Standard_Html),
                    MessagingExportFormat.PDF => (Standard_PDF, Standard_PDF),
                    MessagingExportFormat.StandardCSV or MessagingExportFormat.ForensicCSV => (Standard_Std, Standard_Std),
                    MessagingExportFormat.Text => (Standard_Text, Standard_Text),
                    _ => ("", "")
                };

                // For a forensic CSV of several conversations, the suggested name is a format
                // string filled with the start time as yyyy-MM-dd_HH_mm_ss_ffffffK. Otherwise it
                // is the first conversation's title. Both pass through GetSafeFileName.
                var destinationFullFilePath = await GetDestinationFilePath(
                    FileSystemUtilities.GetSafeFileName
                    (
                        exportFormat == MessagingExportFormat.ForensicCSV && messageConversationsList.Count != 1 ?
                            $"{string.Format(MessagingThreadPage_CSVForensicsFileName_IncludingMessageText, $"{operationStartTime:yyyy-MM-dd_HH_mm_ss_ffffffK}")}"
                            :
                            $"{messageConversationsList[0].Title}"
                    ),
                    PickerLocationId.Desktop,
                    new Dictionary<string, List<string>>
                    {
                        { defaultExt ?? "", [otherExt ?? ""] }
                    }
                );

                // A cancelled picker ends the export before Frame is disabled.
                if (destinationFullFilePath is null)
                {
                    return;
                }

                // The picked path is split so that the worker receives the directory and the file
                // name separately.
                directoryPath = Path.GetDirectoryName(destinationFullFilePath);
                exportedFileName = Path.GetFileName(destinationFullFilePath);
            }
            else
            {
                // Without a picker, the configured save path is used and exportedFileName stays
                // null.
                directoryPath = SettingsCopyToPCPage.SavePath;
            }
        }
        else
        {
            if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
            {
                // The folder picker is used for multi-conversation exports when the user is asked
                // every time.
                directoryPath = await GetDestinationFolderPath(MessagingImageVideoDestinationSelectionText, PickerLocationId.Desktop);
            }
            else
            {
                directoryPath = SettingsCopyToPCPage.SavePath;
            }
        }

        // A cancelled folder picker, or a missing directory, ends the export here with nothing to
        // undo.
        if (directoryPath is null)
        {
            return;
        }

        // Frame is disabled before the try, so the outer finally re-enables it on every later
        // exit, including the early return inside.
        Frame.IsEnabled = false;

        try
        {
            // An unlicensed app exports in trial mode; the worker receives the Trial flag rather
            // than being refused.
            var isTrialMode = !DetermineLicenseValid();

            // The search term is passed only when ShowMatchingSearchOnly is on, so exports
            // otherwise include all messages in the date range.
            var options = new MessagingExportOptions(androidClient, operationStartTime)
            {
                AllowsOverwrite = SettingsCopyToPCPage.OverwriteExistingFiles,
                Format = exportFormat,
                DirectoryPath = directoryPath,
                DateFilterOptions = dateFilterOptions,
                SearchTerm = MessagingSettingsPage.ShowMatchingSearchOnly ? searchTerm : null,
                Trial = isTrialMode,
                FileName = exportedFileName
            };

            // Copies the layout, numbering and sender overrides from the settings page.
            CopyExportSettings(options);

            // If the thread page, found by a resource-supplied name, has finished loading and
            // shows a thread with messages, that thread goes to the worker as CachedMessageThread.
            if (FindName(StringResources.GetString(29569)) is MessagingThreadContentPage threadPage && !threadPage.IsLoading)
            {
                var selectedThread = threadPage.SelectedThread;

                if (selectedThread is not null && selectedThread.Messages.Count > 0)
                {
                    options.CachedMessageThread = selectedThread;
                }
            }

            // Replaces any earlier worker reference. The connection-lost handler cancels whichever
            // worker this field holds.
            MessagingExportWorker = new MessagingExportWorker(messageConversations!)
            {
                WebViewPdfConverter = WebViewPdfConverter
            };

            // These handlers are one-shot; Worker_OnAllItemsCopied detaches both.
            MessagingExportWorker.OnStartCopyingItem += Worker_OnStartCopyingItem;
            MessagingExportWorker.OnAllItemsCopied += Worker_OnAllItemsCopied;

            // An empty directory or a missing retriever ends the method here without exporting;
            // the outer finally still re-enables Frame.
            if (string.IsNullOrEmpty(directoryPath) || MessagesRetriever is null)
            {
                return;
            }

            // The connection-lost handler is attached only for the duration of ExportAsync.
            androidClient.OnDeviceConnectionLostEvent += AndroidClient_OnDeviceConnectionLost;
            options.DirectoryPath = directoryPath;

            try
            {
                // The running flag is sent only while the device is connected.
                if (androidClient.IsConnected)
                {
                    await androidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, true }));
                }

                // Any exception from the export runs both finally blocks and then reaches the
                // caller.
                await MessagingExportWorker.ExportAsync(directoryPath, MessagesRetriever, options);
            }
            finally
            {
                // Unsubscribing and clearing the device flag happen even when the export throws;
                // the false flag is again sent only if the device is still connected.
                androidClient.OnDeviceConnectionLostEvent -= AndroidClient_OnDeviceConnectionLost;

                if (androidClient.IsConnected)
                {
                    await androidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, false }));
                }
            }
        }
        finally
        {
            // Re-enables the page for every exit path, re-opening the guard at the start of this
            // method.
            Frame.IsEnabled = true;
        }
    }

    /// <summary>
    /// Cancel the export when the device connection is lost
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void AndroidClient_OnDeviceConnectionLost(object? sender, bool e)
    {
        // Cancels the current export; nothing happens if no worker exists yet.
        MessagingExportWorker?.CancelOperation();
    }

    /// <summary>
    /// Handle when the export worker signals that all items have been copied
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Worker_OnAllItemsCopied(object? sender, CopyEventArgs e)
    {
        // The sender identifies the finished worker, so both handlers are detached from that
        // worker even if the field already points to a newer one.
        var messagingExportWorker = sender as MessagingExportWorker;

        if (messagingExportWorker is not null)
        {
            messagingExportWorker.OnStartCopyingItem -= Worker_OnStartCopyingItem;
            messagingExportWorker.OnAllItemsCopied -= Worker_OnAllItemsCopied;
        }

        // The worker may raise this event off the UI thread, so the progress bar is reset on its
        // own dispatcher.
        _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(ProgressAppBarControl!.Reset);

        // The dialog, the relayout, the telemetry and the rating prompt all run on the page's
        // dispatcher.
        _ = DispatcherQueue.TryEnqueue(async () =>
        {
            // The completion dialog appears only when the setting is on and the device is still
            // connected.
            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage && (AndroidClient?.IsConnected ?? false))
            {
                var messageDialog = new CopyCompleteContentDialog(XamlRoot, false)
                {
                    DestinationSaveLocation = e.DestinationPath
                };

                // A summary is set only when CreateCopyCompleteMessage returns one for the
                // worker's results.
                if (messagingExportWorker is not null
                    && CreateCopyCompleteMessage<IMessageConversation>(messagingExportWorker, ConversationsCopyIncompleteMessage, ConversationMessagesCopyIncompleteMessage)
                    is { } summaryMessage)
                {
                    messageDialog.CopyCompleteMessage = summaryMessage;
                }

                // Shown without closing other open dialogs; the result is not used.
                _ = await ContentDialogManager.TryShowAsync(messageDialog, ContentDialogPlacement.Popup, closingOthers: false);
            }

            // Relayouts the frame after the progress bar reset, so the space the bar used is
            // reclaimed.
            await ForceRelayoutAsync(Frame, 400, true);

            Frame?.UpdateLayout();

            // Every status other than Cancelled, Fail included, is logged as complete.
            ApplicationInsights.TrackTrace(MessagingPage_Handle_OnItemCopied_Status_To_Completed_Key, SeverityLevel.Information, new Dictionary<string, string>
            {
                { Stu_ECopyStatus_Key, e.CopyStatus != ECopyStatus.Cancelled ? Stu_Complete : Stu_Not_Completed }
            });

            // A rating is requested only after a clean run: status not Fail, at least one success
            // and no failures. For example, 5 successes and 0 failures prompts, but 5 and 1 does
            // not.
            if (e.CopyStatus != ECopyStatus.Fail && messagingExportWorker is not null && messagingExportWorker.SuccessCount > 0 && messagingExportWorker.FailureCount == 0)
            {
                await StoreRatings.RequestUserRatingAsync();
            }
        });
    }

    /// <summary>
    /// Handle when the export worker starts copying a new item
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Worker_OnStartCopyingItem(object? sender, CopyEventArgs e)
    {
        // Runs on the progress bar's dispatcher. isCollapsed tells the relayout whether the bar
        // has only just appeared.
        _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(async () =>
        {
            var isCollapsed = ProgressAppBarControl!.Visibility == Visibility.Collapsed;

            ProgressAppBarControl.Visibility = Visibility.Visible;
            // The bar's maximum and value come straight from the worker's item indexes, and its
            // text from the item title.
            ProgressAppBarControl.ProgressMaximumValue = e.MaximumItemIndex;
            ProgressAppBarControl.ProgressValue = e.ItemIndex;
            ProgressAppBarControl.ProgressString = e.Title;

            await ForceRelayoutAsync(Frame, -1, isCollapsed);
        });
    }

    /// <summary>
    /// Displays a print dialog to the user for the given conversation
    /// </summary>
    /// <returns>An awaitable task representing the current operation</returns>
    protected async Task InitiatePrintAsync(IMessageConversation messageConversation, DateFilterOptions dateFilterOptions, string searchTerm)
    {
        // Printing needs a conversation, a retriever, the print control and a client; without any
        // of them it does nothing.
        if (messageConversation is null || MessagesRetriever is null || WebViewPrintUserControl is null || AndroidClient is null)
        {
            return;
        }

        var isTrialMode = !DetermineLicenseValid();

        // Unlike export, printing is refused outright in trial mode.
        if (isTrialMode)
        {
            await ShowTrialModeDialogAsync(null);
            return;
        }

        // If the print control cannot be prepared, printing stops before a worker is created.
        if (!await WebViewPrintUserControl.PrepareAsync())
        {
            return;
        }

        // The conversation is rendered as HTML into the app's temporary folder. Overwrite is
        // allowed, so repeated prints replace the earlier output.
        var exportTempFolder = Windows.Storage.ApplicationData.Current.TemporaryFolder.Path;

        var options = new MessagingExportOptions(AndroidClient)
        {
            AllowsOverwrite = true,
            Format = MessagingExportFormat.HTML,
            DirectoryPath = exportTempFolder,
            DateFilterOptions = dateFilterOptions,
            SearchTerm = MessagingSettingsPage.ShowMatchingSearchOnly ? searchTerm : null,
            Trial = isTrialMode,
            FileName = StringResources.GetString(30508)
        };

        CopyExportSettings(options);

        // The same cached-thread reuse as in export, with the page found under a different
        // resource name.
        if (FindName(StringResources.GetString(30633)) is MessagingThreadContentPage threadPage && !threadPage.IsLoading)
        {
            var selectedThread = threadPage.SelectedThread;

            if (selectedThread is not null && selectedThread.Messages.Count > 0)
            {
                options.CachedMessageThread = selectedThread;
            }
        }

        // A one-conversation worker that replaces the field. It gets print handlers rather than
        // progress-bar handlers.
        MessagingExportWorker = new MessagingExportWorker(new[] { messageConversation });

        // Printing starts from OnItemCopied once the last item is copied; an error closes the
        // print control instead.
        MessagingExportWorker.OnItemCopied += MessagingExportWorker_OnItemCopied;
        MessagingExportWorker.OnErrorCopyingItem += MessagingExportWorker_OnErrorCopyingItem;

        try
        {
            // Unlike export, the running flag is sent without checking IsConnected.
            if (AndroidClient is not null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, true }));
            }

            // The print is started by the OnItemCopied handler, which may run before this await
            // completes.
            await MessagingExportWorker.ExportAsync(exportTempFolder, MessagesRetriever, options);

            // OK is logged once ExportAsync returns without throwing, whether or not the print
            // itself succeeds.
            ApplicationInsights.TrackTrace(MessagingPage_InitiatePrint_Print_Key, SeverityLevel.Information, new Dictionary<string, string>
            {
                { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.OK) ?? Msg_Null_Placeholder_Key }
            });
        }
        catch (Exception e)
        {
            // Export failures are logged and not rethrown, so callers see the print task complete
            // normally.
            ApplicationInsights.TrackException(e);

            ApplicationInsights.TrackTrace(MessagingPage_InitiatePrint_Print_Key, SeverityLevel.Information, new Dictionary<string, string>
            {
                { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.Cancelled) ?? Msg_Null_Placeholder_Key }
            });
        }
        finally
        {
            // The flag is cleared on every exit from the try.
            if (AndroidClient is not null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, false }));
            }
        }
    }

    /// <summary>
    /// Lazily handle the signaling OnItemCopied
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void MessagingExportWorker_OnItemCopied(object? sender, CopyEventArgs e)
    {
        // Only the final item triggers printing; intermediate events and senders that are not a
        // worker are ignored.
        if (e.ItemIndex != e.MaximumItemIndex || sender is not MessagingExportWorker messagingExportWorker)
        {
            return;
        }

        //Detach handlers
        messagingExportWorker.OnItemCopied -= MessagingExportWorker_OnItemCopied;
        // Detaches both handlers, so later events from this worker do not print again or close the
        // control.
        messagingExportWorker.OnErrorCopyingItem -= MessagingExportWorker_OnErrorCopyingItem;

        if (WebViewPrintUserControl is null)
        {
            return;
        }

        // The print path is built from the temporary folder and PrintFileName_Key, separately from
        // the file name given to the export options.
        var printFilePath = System.IO.Path.Combine(Windows.Storage.ApplicationData.Current.TemporaryFolder.Path, PrintFileName_Key);

        // Hands the rendered file to the print control, which shows the print UI.
        await WebViewPrintUserControl.BeingPrintAsync(printFilePath);
    }

    /// <summary>
    /// Lazily handle the signaling OnErrorCopyingItem
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MessagingExportWorker_OnErrorCopyingItem(object? sender, EventArgs e)
    {
        // Events from anything other than an export worker are ignored.
        if (sender is not MessagingExportWorker messagingExportWorker)
        {
            return;
        }

        messagingExportWorker.OnItemCopied -= MessagingExportWorker_OnItemCopied;
        messagingExportWorker.OnErrorCopyingItem -= MessagingExportWorker_OnErrorCopyingItem;

        // Closes the print control prepared earlier, because no document will arrive.
        WebViewPrintUserControl?.Close();
    }

    /// <summary>
    /// Save the content of a single message to the PC
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="messageContent"></param>
    protected async void MessagingThreadPage_OnRequestSaveMessageContent(object? sender, IMessageContent messageContent)
    {
        // This is an async void handler, so the outer catch keeps any exception from escaping onto
        // the dispatcher.
        try
        {
            // Licensed users pass. A trial user needs an allowance of at least 1 remaining for the
            // media key.
            if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, 1))
            {
                await ShowTrialModeDialogAsync(null);
                return;
            }

            // Builds the save picker's file-type entry from the content's MIME type. Contacts and
            // other types get no entry.
            var validExtensions = messageContent.ContentType switch
            {
                MessageContentType.Image => new Dictionary<string, List<string>>() { { BestResolutionJpegByte_Key, [FileSystemUtilities.GetExtensionForMimeType(messageContent.MimeType)] } },
                MessageContentType.Video => new Dictionary<string, List<string>>() { { Video_Key, [FileSystemUtilities.GetExtensionForMimeType(messageContent.MimeType)] } },
                MessageContentType.Audio => new Dictionary<string, List<string>>() { { Audio_Key, [FileSystemUtilities.GetExtensionForMimeType(messageContent.MimeType)] } },
                MessageContentType.Contact => null,
                _ => null
            };

            // Contacts are handled by the vCard path before the null-filter check below.
            if (messageContent.ContentType == MessageContentType.Contact)
            {
                await SaveSingleMessageContent_VCardContent(messageContent);
                return;
            }

            // Content types other than image, video, audio or contact are not saved.
            if (validExtensions is null)
            {
                return;
            }

            // With the date-time setting on and a timestamp present, the base name, an underscore,
            // the local time as yyyy-MM-dd_HH_mm_ss_ffffffK and a resource suffix are joined.
            // Otherwise the content's own file name is used.
            var suggestedFileName = MessagingSettingsPage.AttachmentsDateTimeFileName && messageContent.Timestamp != default(DateTime) ?
                $"{Path.GetFileNameWithoutExtension(messageContent.FileName)}_{messageContent.Timestamp.ToLocalTime():yyyy-MM-dd_HH_mm_ss_ffffffK}{StringResources.GetString(30825)}" :
                messageContent.FileName;

            // A cancelled picker ends the save before any flag or progress bar changes.
            var file = await GetDestinationFile(suggestedFileName, PickerLocationId.Desktop, validExtensions);

            if (file is null)
            {
                return;
            }

            // The device flag is raised only after a destination is chosen.
            if (AndroidClient is not null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, true }));
            }

            try
            {
                // Shows a one-of-one progress bar while the single item is copied.
                _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(ShowCopyProgressAppBar);

                var copySuccessful = false;

                // Non-inline media is downloaded straight into the chosen file; everything else is
                // read into memory and written out.
                if (!messageContent.IsInlineContent &&
                    (messageContent.ContentType == MessageContentType.Image ||
                    messageContent.ContentType == MessageContentType.Video ||
                    messageContent.ContentType == MessageContentType.Audio))
                {
                    var resultedFileWasCopied = await messageContent.DownloadToFileAsync(file.Path);

                    // The trial allowance is used up only when the download succeeds.
                    if (resultedFileWasCopied)
                    {
                        copySuccessful = true;
                        TokenAllowance.DecrementCountForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, 1);
                    }
                    else
                    {
                        // A failed download removes whatever partial file it left behind.
                        if (File.Exists(file.Path))
                        {
                            // delete the file
                            await file.DeleteAsync();
                        }
                    }
                }
                else
                {
                    var messageContentAsByteArray = await messageContent.GetContentBytesAsync();

                    // Empty content writes nothing; the finally block still clears the device
                    // flag.
                    if (messageContentAsByteArray is null || messageContentAsByteArray.Length == 0)
                    {
                        return;
                    }

                    // A file the picker already created is opened through its StorageFile;
                    // otherwise a new one is created.
                    using var destination = File.Exists(file.Path) ? await file.OpenStreamForWriteAsync() : File.Create(file.Path);

                    // Truncates an existing file, so a shorter payload does not leave stale
                    // trailing bytes.
                    destination.SetLength(0);

                    await destination.WriteAsync(messageContentAsByteArray);
                    await destination.FlushAsync();

                    copySuccessful = true;

                    TokenAllowance.DecrementCountForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, 1);
                }

                // Resets the progress bar on its own dispatcher once the copy is done.
                _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(ProgressAppBarControl!.Reset);

                if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                {
                    var messageDialog = new CopyCompleteContentDialog(XamlRoot, false)
                    {
                        DestinationSaveLocation = Path.GetDirectoryName(file.Path)
                    };

                    // The summary counts are one success and no failures, or the reverse.
                    if (CreateCopyCompleteMessage(copySuccessful ? 1 : 0, copySuccessful ? 0 : 1, PhotosCopyIncompleteMessage, MessagesCopyIncompleteMessage) is { } summaryMessage)
                    {
                        messageDialog.CopyCompleteMessage = summaryMessage;
                    }

                    _ = await ContentDialogManager.TryShowAsync(messageDialog, ContentDialogPlacement.Popup, closingOthers: false);
                }

                // OK is logged whenever this block finishes without an exception, including a
                // download that returned false.
                ApplicationInsights.TrackTrace(MessagingPage_SaveSingleMessageContent_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key, SeverityLevel.Information, new Dictionary<string, string>
                {
                    { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.OK) ?? "[null]" }
                });

                // Relayouts after the dialog, so the space freed by the reset progress bar is
                // reclaimed.
                await ForceRelayoutAsync(Frame, 400, true);

                Frame?.UpdateLayout();
            }
            catch (Exception e)
            {
                // Errors during the copy are logged as Cancelled and not rethrown.
                ApplicationInsights.TrackException(e);

                ApplicationInsights.TrackTrace(MessagingPage_SaveSingleMessageContent_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key, SeverityLevel.Information, new Dictionary<string, string>
                {
                    { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.Cancelled) ?? "[null]" }
                });
            }
            finally
            {
                // Always paired with the true flag sent before the copy.
                if (AndroidClient is not null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, false }));
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Transfer a .vCard to the PC
    /// </summary>
    /// <param name="messageContent"></param>
    /// <returns></returns>
    private async Task SaveSingleMessageContent_VCardContent(IMessageContent messageContent)
    {
        // The content must come back as a string; anything else is treated as empty and nothing is
        // saved.
        var content = await messageContent.GetContentAsync(2) as string;

        if (string.IsNullOrWhiteSpace(content))
        {
            return;
        }

        try
        {
            // The vCard is parsed only to find the first contact's name for the suggested file
            // name; the raw text is what gets written.
            var vCardContent = await VCardReader.ReadAsync(content);

            // A vCard with no contacts saves nothing.
            var defaultFile = vCardContent.FirstOrDefault();

            if (defaultFile is null)
            {
                return;
            }

            var validExtensions = new Dictionary<string, List<string>>
            {
                { Contact_Key, [VCardFileExtension_Key] }
            };

            // The suggested name is the contact's name plus the vCard extension.
            var destinationFile = await GetDestinationFile($"{defaultFile.ContactName}{VCardFileExtension_Key}", PickerLocationId.Desktop, validExtensions);

            if (destinationFile is null)
            {
                return;
            }

            // Write failures are caught here, so the dialog still appears and reports zero
            // successes and one failure.
            bool doDecrementTrialUsageAllowance;

            try
            {
                // An existing picked file is written through FileIO; a missing one is written
                // through File.WriteAllTextAsync. Both use UTF-8.
                if (File.Exists(destinationFile.Path))
                {
                    await FileIO.WriteTextAsync(destinationFile, content, UnicodeEncoding.Utf8);
                }
                else
                {
                    await File.WriteAllTextAsync(destinationFile.Path, content, System.Text.Encoding.UTF8);
                }

                doDecrementTrialUsageAllowance = true;
            }
            catch (Exception)
            {
                doDecrementTrialUsageAllowance = false;
            }

            // The trial allowance is used up only after a successful write.
            if (doDecrementTrialUsageAllowance)
            {
                TokenAllowance.DecrementCountForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, 1);
            }

            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
            {
                var messageDialog = new CopyCompleteContentDialog(XamlRoot, false)
                {
                    DestinationSaveLocation = Path.GetDirectoryName(destinationFile.Path)
                };

                // The counts reported in the summary follow the outcome of the write.
                if (CreateCopyCompleteMessage(doDecrementTrialUsageAllowance ? 1 : 0, doDecrementTrialUsageAllowance ? 0 : 1, ContactsCopyIncompleteMessage, ContactMessagesCopyIncompleteMessage) is { } summaryMessage)
                {
                    messageDialog.CopyCompleteMessage = summaryMessage;
                }

                _ = await ContentDialogManager.TryShowAsync(messageDialog, ContentDialogPlacement.Popup, closingOthers: false);
            }

            // OK is logged even after a failed write, because that failure was already caught
            // above.
            ApplicationInsights.TrackTrace(MessagingPage_SaveSingleMessageContent_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key, SeverityLevel.Information, new Dictionary<string, string>
            {
                { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.OK) ?? Msg_Null_Placeholder_Key }
            });
        }
        catch (Exception e)
        {
            // Parsing, picker and dialog failures are logged as Cancelled.
            ApplicationInsights.TrackException(e);

            ApplicationInsights.TrackTrace(MessagingPage_SaveSingleMessageContent_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key, SeverityLevel.Information, new Dictionary<string, string>
            {
                { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.Cancelled) ?? Msg_Null_Placeholder_Key }
            });
        }
    }

    /// <summary>
    /// Save the attachments of a conversation to a folder on the PC
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="messageContents"></param>
    protected async void MessagingThreadPage_OnRequestSaveAttachments(object? sender, List<IMessageContent> messageContents)
    {
        // These counters are captured by the progress lambdas, which read them when the lambdas
        // run on the UI thread and so show the values current at that moment.
        var maximumValue = 0;
        var currentValue = 0;

        // An empty list returns before the license check and before any flag is sent.
        if (messageContents.Count == 0)
        {
            return;
        }

        try
        {
            try
            {
                // A trial user needs enough allowance for the whole batch. For example, 5
                // attachments with 3 remaining shows the limit message with 3, while 0 remaining
                // shows the default trial dialog.
                if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, messageContents.Count))
                {
                    var remainingCount = TokenAllowance.GetAllowanceForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count);
                    await ShowTrialModeDialogAsync(remainingCount > 0 ? string.Format(TrialModeMediaCopyLimitReachedFormat, remainingCount) : null);
                    return;
                }

                // A cancelled folder picker ends the save; the outer finally still sends the false
                // flag.
                var destinationFolder = await GetDestinationFolder(MessagingImageVideoDestinationSelectionText, PickerLocationId.Desktop);

                if (destinationFolder is null)
                {
                    return;
                }

                if (AndroidClient is not null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, true }));
                }

                // The counters are reset to zero of the batch size before the first progress
                // update.
                currentValue = 0;
                maximumValue = messageContents.Count;

                // Shows the bar at zero of the batch size before any item is copied.
                _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(async () =>
                {
                    var isCollapsed = ProgressAppBarControl!.Visibility == Visibility.Collapsed;

                    ProgressAppBarControl.Visibility = Visibility.Visible;
                    ProgressAppBarControl.ProgressMaximumValue = maximumValue;
                    ProgressAppBarControl.ProgressValue = currentValue;
                    ProgressAppBarControl.ProgressString = @$"{0:##.#}%";

                    await ForceRelayoutAsync(Frame, -1, isCollapsed);
                });

                // Per-item text with the current index and the total, joined by two resource
                // strings.
                DispatcherQueueHandler updateProgressText = async () =>
                {
                    var isCollapsed = ProgressAppBarControl!.Visibility == Visibility.Collapsed;

                    ProgressAppBarControl.Visibility = Visibility.Visible;
                    ProgressAppBarControl.ProgressMaximumValue = maximumValue;
                    ProgressAppBarControl.ProgressValue = currentValue;
                    ProgressAppBarControl.ProgressString = $"{StringResources.GetString(29456)}{currentValue}{StringResources.GetString(25788)}{maximumValue}";

                    await ForceRelayoutAsync(Frame, -1, isCollapsed);
                };

                var successfullyCopiedCount = 0;
                var failureCount = 0;

                foreach (var messageContent in messageContents)
                {
                    // Incremented before the copy, so the first item shows as 1 of N.
                    ++currentValue;

                    try
                    {
                        _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(updateProgressText);

                        // The same split as the single save: non-inline media is downloaded,
                        // everything else is written from memory.
                        if (!messageContent.IsInlineContent &&
                            (messageContent.ContentType == MessageContentType.Image ||
                            messageContent.ContentType == MessageContentType.Video ||
                            messageContent.ContentType == MessageContentType.Audio))
                        {
                            // Here the original extension is appended after the resource suffix.
                            string suggestedFileName = MessagingSettingsPage.AttachmentsDateTimeFileName && messageContent.Timestamp != default(DateTime) ?
                                $"{Path.GetFileNameWithoutExtension(messageContent.FileName)}_{messageContent.Timestamp.ToLocalTime():yyyy-MM-dd_HH_mm_ss_ffffffK}" +
                                $"{StringResources.GetString(29930)}{Path.GetExtension(messageContent.FileName)}" :
                                messageContent.FileName;

                            // With overwrite on, an existing file is replaced; otherwise a unique
                            // name is generated, so the batch never stops to ask.
                            var file = await destinationFolder.CreateFileAsync
                            (
                                suggestedFileName,
                                SettingsCopyToPCPage.OverwriteExistingFiles ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.GenerateUniqueName
                            );

                            // The download targets the path of the file just created in the chosen
                            // folder.
                            var resultedFileWasCopied = await messageContent.DownloadToFileAsync(file.Path);

                            if (resultedFileWasCopied)
                            {
                                ++successfullyCopiedCount;
                            }
                            else
                            {
                                // A failed download removes the empty or partial file it created.
                                if (File.Exists(file.Path))
                                {
                                    // delete the file
                                    await file.DeleteAsync();
                                }

                                ++failureCount;
                            }

                            // In this branch the allowance is decremented after every download
                            // attempt, successful or not.
                            TokenAllowance.DecrementCountForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, 1);
                        }
                        else
                        {
                            var messageContentAsByteArray = await messageContent.GetContentBytesAsync();

                            // Empty content counts as a failure and no file is created for it.
                            if (messageContentAsByteArray is null || messageContentAsByteArray.Length == 0)
                            {
                                ++failureCount;
                                continue;
                            }

                            string suggestedFileName = MessagingSettingsPage.AttachmentsDateTimeFileName && messageContent.Timestamp != default(DateTime) ?
                                $"{Path.GetFileNameWithoutExtension(messageContent.FileName)}_{messageContent.Timestamp.ToLocalTime():yyyy-MM-dd_HH_mm_ss_ffffffK}" +
                                $"{StringResources.GetString(29930)}{Path.GetExtension(messageContent.FileName)}" :
                                messageContent.FileName;

                            var file = await destinationFolder.CreateFileAsync
                            (
                                suggestedFileName,
                                SettingsCopyToPCPage.OverwriteExistingFiles ? CreationCollisionOption.ReplaceExisting : CreationCollisionOption.GenerateUniqueName
                            );

                            // The file just created is opened through its StorageFile if it
                            // exists, otherwise created with File.Create.
                            using var destination = File.Exists(file.Path) ? await file.OpenStreamForWriteAsync() : File.Create(file.Path);

                            await destination.WriteAsync(messageContentAsByteArray);
                            await destination.FlushAsync();

                            ++successfullyCopiedCount;

                            // For in-memory content the allowance is decremented only after a
                            // successful write.
                            TokenAllowance.DecrementCountForKey(ApplicationKeys.TrialModeLimit_Media_Keyword_Count, 1);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation ends the whole batch without resetting the bar or showing a
                        // dialog; the outer finally still clears the device flag.
                        return;
                    }
                    catch (Exception)
                    {
                        // Any other per-item error is counted and the loop moves on to the next
                        // attachment.
                        ++failureCount;
                    }
                }

                // Resets the progress bar once all items have been tried.
                _ = ProgressAppBarControl?.DispatcherQueue.TryEnqueue(ProgressAppBarControl!.Reset);

                if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                {
                    var messageDialog = new CopyCompleteContentDialog(XamlRoot, false)
                    {
                        DestinationSaveLocation = destinationFolder.Path
                    };

                    // The summary uses the success and failure counts gathered across the batch.
                    if (CreateCopyCompleteMessage(successfullyCopiedCount, failureCount, PhotosCopyIncompleteMessage, MessagesCopyIncompleteMessage) is { } summaryMessage)
                    {
                        messageDialog.CopyCompleteMessage = summaryMessage;
                    }

                    _ = await ContentDialogManager.TryShowAsync(messageDialog, ContentDialogPlacement.Popup, closingOthers: false);
                }

                // OK is logged once the loop completes, even if some items failed.
                ApplicationInsights.TrackTrace(MessagingPage_SaveAttachments_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key, SeverityLevel.Information, new Dictionary<string, string>
                {
                    { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.OK) ?? "[null]" }
                });

                // Relayouts after the bar reset, so the space it used is reclaimed.
                await ForceRelayoutAsync(Frame, 400, true);
                Frame?.UpdateLayout();
            }
            catch (Exception e)
            {
                // An exception outside the per-item handling ends the batch and is logged as
                // Cancelled.
                ApplicationInsights.TrackException(e);

                ApplicationInsights.TrackTrace(MessagingPage_SaveAttachments_ContentCopiedToPCPath_SaveMessageContentMessageContext_Key, SeverityLevel.Information, new Dictionary<string, string>
                {
                    { Stu_ECopyStatus_Key, System.Enum.GetName(typeof(ECopyStatus), ECopyStatus.Cancelled) ?? "[null]" }
                });
            }
        }
        finally
        {
            // The false flag is sent on every exit, including the license and picker returns that
            // happen before the true flag is sent.
            if (AndroidClient is not null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(Opt_SetFlagThreadRunning_Key, new object[] { Some_MessagingExportWorker_Thread_Active_Key, false }));
            }
        }
    }

    /// <summary>
    /// Respond to Setting Changed events
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void SettingsPage_OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        var propertyName = e.PropertyName;

        // Two settings are matched by resource-supplied property names; either one only requires
        // re-sorting and re-filtering the current full set.
        if (propertyName == StringResources.GetString(31055) || propertyName == StringResources.GetString(31076))
        {
            UpdateConversations();
        }
        else if (propertyName == nameof(MessagingSettingsPage.MessageSearchOption))
        {
            // MessageSearchOptionChanged may start a search. In the base class,
            // UpdateDisplayedConversationAsync then rebuilds the view from the full set, and a
            // background search replaces that view when it finishes.
            MessageSearchOptionChanged(MessagingSettingsPage.MessageSearchOption);
            await UpdateDisplayedConversationAsync();
        }
        else if (propertyName == nameof(ConversationSortOption))
        {
            // Matches a property named ConversationSortOption and re-sorts the displayed list.
            await UpdateDisplayedConversationAsync();
        }
        else if (propertyName == StringResources.GetString(31016))
        {
            // Passes the current message-filtering state so that an override can re-run the text
            // filter.
            HideEmptyConversationsChanged(FilterMessagesBySearchTerm);
        }
    }

    /// <summary>
    /// Cause the filter by Conversations containing text to update the TextSearchTextBox
    /// </summary>
    protected virtual void HideEmptyConversationsChanged(bool newValue)
    {
        // Does nothing unless both the search box and the thread page are found under these names;
        // the box's current text is searched again.
        if (FindName(MessagingPage_TextSearchTextBox) is TextBox searchTextBox)
        {
            if
            (
                FindName(MessagingPage_MessageThreadPage) is MessagingThreadContentPage page
            )
            {
                UpdateConversationFilteringWithText(searchTextBox.Text, page.SelectedConversation);
            }
        }
    }

    /// <summary>
    /// Cause the filter by Conversations containing text to update the TextSearchTextBox
    /// </summary>
    protected virtual void MessageSearchOptionChanged(MessageSearchOption newValue)
    {
        // With non-blank search text and the date-filtering thread page present, the search runs
        // again and returns. Otherwise the full set is simply re-sorted and re-filtered.
        if (FindName(MessagingPage_TextSearchTextBox) is TextBox searchTextBox)
        {
            if (!string.IsNullOrWhiteSpace(searchTextBox.Text))
            {
                if (FindName(MessagingPage_DateFilteringThreadPage) is MessagingThreadContentPage page)
                {
                    UpdateConversationFilteringWithText(searchTextBox.Text, page.SelectedConversation);
                    return;
                }
            }
        }

        UpdateConversations();
    }

    /// <summary>
    /// Re-sorts and re-filters the displayed conversations after a settings change
    /// </summary>
    protected virtual Task UpdateDisplayedConversationAsync()
    {
        // The base version works synchronously and returns a completed task; overrides can do
        // asynchronous work here.
        UpdateConversations();

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs the conversation search again for the given search text
    /// </summary>
    protected virtual void UpdateConversationFilteringWithText(string searchText, IMessageConversation? selectedConversation)
    {
        // The base version searches by text alone, with no date options; the selected conversation
        // is available to overrides.
        PerformConversationSearch(searchText);
    }

    /// <summary>
    /// Hands the export choices of the messaging settings page on to the export options
    /// </summary>
    private static void CopyExportSettings(MessagingExportOptions options)
    {
        options.EmbedMedia = MessagingSettingsPage.EmbedMedia;
        options.ExportLayout = MessagingSettingsPage.ExportLayout;
        options.FontSizeStyle = MessagingSettingsPage.FontSizeStyle;
        options.FooterStyle = MessagingSettingsPage.FooterStyle;
        options.DisplayContactImages = MessagingSettingsPage.ShowContactImages;
        options.IncludeMessageNumbering = MessagingSettingsPage.IncludeMessageNumbering;
        options.IncludeBatesNumbering = MessagingSettingsPage.IncludeBatesNumbering;
        // The Bates prefix is passed only when its own setting is on; otherwise it is null.
        options.BatesNumberingPrefix = MessagingSettingsPage.IncludeBatesNumberingPrefix ? MessagingSettingsPage.BatesNumberingPrefix : null;
        options.IncludePageNumbers = MessagingSettingsPage.IncludePageNumbers;

        if (MessagingSettingsPage.ShowCustomDetailOnSentMessages)
        {
            // Custom sender details are set only when enabled; otherwise the options keep whatever
            // the constructor gave them.
            options.CustomSenderDetails = (MessagingSettingsPage.CustomNameOnSentMessages, MessagingSettingsPage.CustomNumberOnSentMessages);
        }

        if (MessagingSettingsPage.UseCustomDeviceSerial)
        {
            // The same applies to the device serial number, which is replaced only when a custom
            // serial is in use.
            options.DeviceSerialNumber = MessagingSettingsPage.CustomDeviceSerial;
        }
    }

    /// <summary>
    /// Show the progress app bar for a single item copy
    /// </summary>
    private async void ShowCopyProgressAppBar()
    {
        // Runs on the progress bar's dispatcher from the single-item save and shows a full
        // one-of-one bar with fixed text while that item copies.
        var isCollapsed = ProgressAppBarControl!.Visibility == Visibility.Collapsed;

        ProgressAppBarControl.Visibility = Visibility.Visible;
        ProgressAppBarControl.ProgressMaximumValue = 1;
        ProgressAppBarControl.ProgressValue = 1;
        ProgressAppBarControl.ProgressString = MessageCenter_PingingForAllClear_CopyProgressAppBarUserController_ProgressString;

        await ForceRelayoutAsync(Frame, -1, isCollapsed);
    }
}
