/*
 * Lists a device's message conversations, shows the chosen one in MessageThreadPage, and lets the
 * user filter the list by text and date, then export, print or save attachments. LoadFeatureData
 * reads the conversations through a MessagesReader, hands the reader and the list to the thread
 * view and the base page on the UI thread, and reports its progress through FeatureLoadStatus. The
 * search box text and _dateFilterOptions are the shared state: every search, export and print call
 * gets both of them. A selection in ConversationsListView drives the thread view, and a property
 * change there switches the app bar mode. Most app bar handlers only pass these values on to
 * base-class methods.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.export;
using was.droidtransfer.features.messaging.messages.data;
using was.droidtransfer.features.messaging.ux;

namespace was.droidtransfer.features.messaging.messages;

/// <summary>
/// The messages feature: the device's conversations, the selected thread, search, date filter,
/// export, print and saving attachments
/// </summary>
public sealed partial class MessagesFeaturePage : MessagingFeaturePage, IFeaturePage
{
    /// <summary>
    /// The date range chosen in the date filter dialog; empty means no range
    /// </summary>
    private DateFilterOptions _dateFilterOptions = new();

    /// <summary>
    /// The base class is pointed at XAML-created controls here. Those controls exist only after
    /// InitializeComponent, so it has to come first or the assignments below would store null. The
    /// PropertyChanged handler recomputes the app bar mode on any thread view change. Example: a
    /// thread with HasAttachments true gives VisualAttachments, and no selected thread gives
    /// Conversation.
    /// </summary>
    public MessagesFeaturePage()
    {
        InitializeComponent();
        FeatureType = EDeviceFunctionality.Messages;

        WebViewPdfConverter = PdfConverterControl;
        WebViewPrintUserControl = PrintControl;
        AppBarControl = MessagingAppBar;
        ProgressAppBarControl = MessagingAppBar.CopyProgressControl;

        MessageThreadPage.OnRequestSaveMessageContent += MessagingThreadPage_OnRequestSaveMessageContent;
        // A shown conversation with attachments offers to save and view them.
        MessageThreadPage.PropertyChanged += (_, _) => MessagingAppBar.ViewMode = MessageThreadPage.SelectedThread?.HasAttachments == true
            ? MessagingAppBarControlViewMode.VisualAttachments
            : MessagingAppBarControlViewMode.Conversation;
    }

    /// <summary>
    /// Reads the device's conversations and matches their participants to the device's contacts
    /// </summary>
    public async void LoadFeatureData(object dataExtract)
    {
        // Loading is set before any await, so an UnloadFeatureData call during the read sees
        // Loading and returns without changing the state.
        FeatureLoadStatus = EFeatureLoadStatus.Loading;

        // Without a client or a dispatcher queue there is nowhere to read from or to post results
        // to. The load ends in Error instead of staying in Loading.
        if (AndroidClient is not { } client || DispatcherQueue is not { } dispatcherQueue)
        {
            FeatureLoadStatus = EFeatureLoadStatus.Error;
            return;
        }

        try
        {
            var messagesReader = new MessagesReader(client);
            var conversations = await messagesReader.GetConversationsAsync(FeatureLoadProgressNotifier);

            // Null means no usable reply came from the device; an empty list means it has no
            // conversations.
            if (conversations is null)
            {
                FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }

            if (conversations.Count == 0)
            {
                FeatureLoadStatus = EFeatureLoadStatus.EmptyData;
                return;
            }

            // The reader is kept on the page and also given to the thread view, so later thread
            // loads reuse this reader.
            MessagesRetriever = messagesReader;

            // Work on the list and its selection is queued to the UI thread. The queued block runs
            // after this method moves on, so Loaded can be set before AllConversations is filled.
            dispatcherQueue.TryEnqueue(() =>
            {
                MessageThreadPage.MessagesRetriever = messagesReader;
                AllConversations = conversations;

                // Example: with the setting on and 12 listed conversations, index 0 is selected.
                // That fires SelectionChanged and shows the first conversation in the thread view.
                if (MessagingSettingsPage.AutoLoadFirstConversation && ConversationsListView.Items.Count > 0)
                {
                    ConversationsListView.SelectedIndex = 0;
                }
            });

            FeatureLoadStatus = EFeatureLoadStatus.Loaded;
        }
        catch (Exception e)
        {
            // Any failure while reading is logged and turned into Error. Otherwise it would leave
            // this async void method, where no caller can catch it.
            ApplicationInsights.TrackException(e);
            FeatureLoadStatus = EFeatureLoadStatus.Error;
        }
    }

    /// <inheritdoc />
    public void UnloadFeatureData()
    {
        // A load in progress keeps its state, so it is not overwritten mid-way.
        if (FeatureLoadStatus == EFeatureLoadStatus.Unloaded || FeatureLoadStatus == EFeatureLoadStatus.Loading)
        {
            return;
        }

        // Only the status changes. The reader and the conversation list stay assigned.
        FeatureLoadStatus = EFeatureLoadStatus.Unloaded;
    }

    /// <inheritdoc />
    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // The first conversation is picked only when nothing is selected yet, so a selection the
        // user already made survives navigation back to the page.
        if (MessagingSettingsPage.AutoLoadFirstConversation && ConversationsListView.SelectedIndex < 0 && ConversationsListView.Items.Count > 0)
        {
            ConversationsListView.SelectedIndex = 0;
        }
    }

    /// <inheritdoc />
    protected override void UpdateConversationFilteringWithText(string searchText, IMessageConversation? selectedConversation)
    {
        // Uses the same date range as the search box, so a text search started by the base class
        // keeps the current date filter.
        PerformConversationSearch(searchText, _dateFilterOptions);
    }

    /// <summary>
    /// The conversations an export covers: the selected ones, else all that are listed
    /// </summary>
    private IEnumerable<IMessageConversation> ConversationsToExport()
    {
        // OfType drops any selected item that is not a conversation. Example: three selected
        // conversations export those three; with none selected, every listed conversation is
        // exported.
        var selected = ConversationsListView.SelectedItems.OfType<IMessageConversation>().ToList();
        return selected.Count > 0 ? selected : Conversations;
    }

    private void ConversationsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // When the selection is cleared, the as cast gives null, and that null is passed to the
        // thread view.
        MessageThreadPage.SelectedConversation = ConversationsListView.SelectedItem as IMessageConversation;
    }

    private void TextSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        var searchText = TextSearchTextBox.Text;
        PerformConversationSearch(searchText, _dateFilterOptions);

        // The thread shows only matching messages when the settings ask for it.
        if (MessagingSettingsPage.ShowMatchingSearchOnly)
        {
            MessageThreadPage.SearchTerm = searchText;
            // Not awaited, so typing is not blocked. Each keystroke starts a new thread load with
            // the latest search term.
            _ = MessageThreadPage.LoadThreadAsync();
        }
    }

    /// <summary>
    /// All five export handlers pass the same date range and search text, plus the conversation set
    /// from ConversationsToExport. Only the format differs.
    /// </summary>
    private async void MessagingAppBar_SavePdf(object sender, RoutedEventArgs e)
        => await InitiateExportAsync(MessagingExportFormat.PDF, ConversationsToExport(), _dateFilterOptions, TextSearchTextBox.Text);

    private async void MessagingAppBar_SaveHtml(object sender, RoutedEventArgs e)
        => await InitiateExportAsync(MessagingExportFormat.HTML, ConversationsToExport(), _dateFilterOptions, TextSearchTextBox.Text);

    private async void MessagingAppBar_SaveStandardCsv(object sender, RoutedEventArgs e)
        => await InitiateExportAsync(MessagingExportFormat.StandardCSV, ConversationsToExport(), _dateFilterOptions, TextSearchTextBox.Text);

    private async void MessagingAppBar_SaveForensicCsv(object sender, RoutedEventArgs e)
        => await InitiateExportAsync(MessagingExportFormat.ForensicCSV, ConversationsToExport(), _dateFilterOptions, TextSearchTextBox.Text);

    private async void MessagingAppBar_SavePlainText(object sender, RoutedEventArgs e)
        => await InitiateExportAsync(MessagingExportFormat.Text, ConversationsToExport(), _dateFilterOptions, TextSearchTextBox.Text);

    /// <summary>
    /// Saves the attachments of the thread shown in the thread view, not those of the conversations
    /// selected in the list.
    /// </summary>
    private void MessagingAppBar_SaveAttachments(object sender, RoutedEventArgs e)
        => MessagingThreadPage_OnRequestSaveAttachments(this, MessageThreadPage.GetAttachments());

    private async void MessagingAppBar_ViewAttachments(object sender, RoutedEventArgs e)
        => await MessageThreadPage.ShowAttachmentsPreviewAsync();

    private async void MessagingAppBar_Print(object sender, RoutedEventArgs e)
    {
        // Printing covers only the conversation shown in the thread view. With none shown, nothing
        // happens.
        if (MessageThreadPage.SelectedConversation is { } conversation)
        {
            await InitiatePrintAsync(conversation, _dateFilterOptions, TextSearchTextBox.Text);
        }
    }

    private async void MessagingAppBar_FilterDates(object sender, RoutedEventArgs e)
    {
        // Primary applies the dialog's range and Secondary resets it. Any other result leaves the
        // filter, the list and the thread as they were.
        switch (await ContentDialogManager.TryShowAsync(DateFilterDialog))
        {
            case ContentDialogResult.Primary:
                // A null range from the dialog becomes an empty one, which means no date filter.
                _dateFilterOptions = DateFilterDialog.DateFilterOptions ?? new();
                break;
            case ContentDialogResult.Secondary:
                _dateFilterOptions = new();
                // The dialog's own fields are cleared too, so they match the reset range the next
                // time it opens.
                DateFilterDialog.Clear();
                break;
            default:
                return;
        }

        // The list is filtered again with the new range. The thread view's DateFilter is set
        // before LoadThreadAsync, so the reload uses the new range and not the old one.
        PerformConversationSearch(TextSearchTextBox.Text, _dateFilterOptions);
        MessageThreadPage.DateFilter = _dateFilterOptions;
        _ = MessageThreadPage.LoadThreadAsync();
    }

    private void MessagingAppBar_CancelOperation(object? sender, EventArgs e)
    {
        // Does nothing when no export worker exists.
        MessagingExportWorker?.CancelOperation();
    }
}
