using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.messaging.ux;

namespace was.droidtransfer.features.messaging;

/// <summary>
/// Shows the messages of one conversation, with their parts through the content templates
/// </summary>
public sealed partial class MessagingThreadContentPage : Page, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Raised when a content template asks to save a part of a message to the PC
    /// </summary>
    public event EventHandler<IMessageContent>? OnRequestSaveMessageContent;

    private IMessageConversation? _selectedConversation;
    private CancellationTokenSource? _loadCancellationSource;

    /// <summary>
    /// The retriever the thread is read with
    /// </summary>
    public IMessagesRetriever? MessagesRetriever { get; set; }

    /// <summary>
    /// Date filter applied when the thread is read
    /// </summary>
    public DateFilterOptions? DateFilter { get; set; }

    /// <summary>
    /// Search term applied when the thread is read
    /// </summary>
    public string? SearchTerm { get; set; }

    /// <summary>
    /// The conversation shown; setting it reads its thread
    /// </summary>
    public IMessageConversation? SelectedConversation
    {
        get => _selectedConversation;
        set
        {
            _selectedConversation = value;
            PropertyChanged?.Invoke(this, new(nameof(SelectedConversation)));
            _ = LoadThreadAsync();
        }
    }

    /// <summary>
    /// The thread read for the selected conversation, sorted with its day dividers
    /// </summary>
    public MessageThread? SelectedThread { get; private set; }

    /// <summary>
    /// The messages shown
    /// </summary>
    public ObservableCollection<IMessageDetail> Messages { get; } = [];

    /// <summary>
    /// Whether the thread is still being read
    /// </summary>
    public bool IsLoading { get; private set; }

    public MessagingThreadContentPage()
    {
        InitializeComponent();
        DataContext = this;

        // The content templates report save and preview requests; the page hands them on.
        foreach (var dictionary in Resources.MergedDictionaries)
        {
            switch (dictionary)
            {
                case MessageContentImageDataTemplate template:
                    template.OnRequestSaveImageFromMessageContent += ContentTemplate_OnRequestSave;
                    template.OnRequestPreviewImageInMessageContent += ContentTemplate_OnRequestPreview;
                    break;
                case MessageContentImageCTLDataTemplate template:
                    template.OnRequestSaveImageFromMessageContent += ContentTemplate_OnRequestSave;
                    template.OnRequestPreviewImageInMessageContent += ContentTemplate_OnRequestPreview;
                    break;
                case MessageContentVideoDataTemplate template:
                    template.OnRequestSaveVideoFromMessageContent += ContentTemplate_OnRequestSave;
                    template.OnRequestPreviewVideoInMessageContent += ContentTemplate_OnRequestPreview;
                    break;
                case MessageContentVideoCTLDataTemplate template:
                    template.OnRequestSaveVideoFromMessageContent += ContentTemplate_OnRequestSave;
                    template.OnRequestPreviewVideoInMessageContent += ContentTemplate_OnRequestPreview;
                    break;
                case MessageContentAudioCTLDataTemplate template:
                    template.OnRequestSaveAudioFromMessageContent += ContentTemplate_OnRequestSave;
                    break;
                case MessageContentContactDataTemplate template:
                    template.OnRequestSaveContactFromMessageContent += ContentTemplate_OnRequestSave;
                    break;
            }
        }
    }

    /// <summary>
    /// Reads the selected conversation's thread; a newer call cancels an older one
    /// </summary>
    public async Task LoadThreadAsync()
    {
        _loadCancellationSource?.Cancel();
        var cancellationSource = new CancellationTokenSource();
        _loadCancellationSource = cancellationSource;

        SelectedThread = null;
        Messages.Clear();

        var conversation = _selectedConversation;
        var messagesRetriever = MessagesRetriever;
        if (conversation is null || messagesRetriever is null)
        {
            SetLoading(false);
            return;
        }

        SetLoading(true);

        try
        {
            var query = new MessageConversationQuery(conversation, DateFilter, SearchTerm, cancellationSource.Token);
            var thread = await messagesRetriever.GetMessageThreadAsync(query, cancellationSource.Token);

            if (cancellationSource.IsCancellationRequested)
            {
                return;
            }

            thread?.SortMessages(MessagingSettingsPage.MessageSortOption);
            SelectedThread = thread;

            foreach (var message in thread?.Messages ?? [])
            {
                Messages.Add(message);
            }

            PropertyChanged?.Invoke(this, new(nameof(SelectedThread)));
            SetLoading(false);
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);

            if (!cancellationSource.IsCancellationRequested)
            {
                SetLoading(false);
            }
        }
    }

    /// <summary>
    /// Every part of the thread that is saved as a file (pictures, videos, audio, cards, documents)
    /// </summary>
    public List<IMessageContent> GetAttachments()
        => SelectedThread?.Messages
               .Where(message => message.ContainsContent)
               .SelectMany(message => message.Contents)
               .Where(content => !content.IsInlineContent)
               .ToList() ?? [];

    /// <summary>
    /// Shows the thread's pictures and videos in the preview
    /// </summary>
    public async Task ShowAttachmentsPreviewAsync()
    {
        var previewImages = new List<IPreviewImage>();

        foreach (var content in GetAttachments())
        {
            if (await CreatePreviewImageAsync(content) is { } previewImage)
            {
                previewImages.Add(previewImage);
            }
        }

        if (previewImages.Count == 0)
        {
            return;
        }

        PreviewPopup.Visibility = Visibility.Visible;
        await PreviewPopup.SetPreviewImageSourcesAsync(previewImages);
    }

    /// <summary>
    /// Pictures are decoded in memory; a video is downloaded to the message cache first
    /// </summary>
    private static async Task<IPreviewImage?> CreatePreviewImageAsync(IMessageContent content)
    {
        switch (content.ContentType)
        {
            case MessageContentType.Image:
                return new MessagePreviewImage(content);
            case MessageContentType.Video:
                var targetFilePath = await StorageFileHelper.CreateFileAndGetPathAsync(content.FileName);
                return targetFilePath is null ? null : new MessageFilePreviewImage(content, targetFilePath);
            default:
                return null;
        }
    }

    private void SetLoading(bool isLoading)
    {
        IsLoading = isLoading;
        LoadingProgressRing.IsActive = isLoading;
        PropertyChanged?.Invoke(this, new(nameof(IsLoading)));
    }

    private void ContentTemplate_OnRequestSave(object? sender, IMessageContent messageContent)
    {
        OnRequestSaveMessageContent?.Invoke(this, messageContent);
    }

    private async void ContentTemplate_OnRequestPreview(object? sender, IMessageContent messageContent)
    {
        if (await CreatePreviewImageAsync(messageContent) is not { } previewImage)
        {
            return;
        }

        PreviewPopup.Visibility = Visibility.Visible;
        await PreviewPopup.SetPreviewImageSourcesAsync([previewImage]);
    }
}
