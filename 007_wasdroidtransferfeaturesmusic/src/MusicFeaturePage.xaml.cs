using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.ApplicationModel.DataTransfer;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.audio;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.sync;
namespace was.droidtransfer.features.music;
public sealed partial class MusicFeaturePage: FeaturePage, IFeaturePage, INotifyPropertyChanged
{
   private void OnSliderManipulationCompleted(object sender, Microsoft.UI.Xaml.Input.ManipulationCompletedRoutedEventArgs args)
    {
        Page?.CeStartPlayback();
    }

    private void OnPlayPauseClicked(object sender, RoutedEventArgs args)
    {
        // With no playback controls yet, starting means taking the collection and position from
        // the page currently shown. Nothing plays if the frame holds another page type.
        if (Page?.PlayPauseStopButton == null)
        {
            var pageContent = this.contentFrame.Content as MusicContentPage;
            if (pageContent == null)
            {
                return;
            }
            var (idCollection, index) = pageContent.GetCurrentTrackCollectionAndIndex();
            Page?.StartPlayback(idCollection, index);
            return;
        }
        if (Page?.PlaybackState == MusicPlaybackState.Playing)
        {
            Page?.CePausePlayback();
        }
        else if (Page?.PlaybackState == MusicPlaybackState.Paused || Page?.PlaybackState == MusicPlaybackState.Stopped)
        {
            Page?.CeStartPlayback();
        }
    }

    private void OnNextClicked(object sender, RoutedEventArgs args)
    {
        Page?.CeNextTrack();
    }

    private void OnPreviousClicked(object sender, RoutedEventArgs args)
    {
        Page?.CePreviousTrack();
    }

    private void OnCopyProgressCancelTapped(object? sender, EventArgs e)
    {
        ApplicationInsights.TrackEvent(LogEvents.MusicPlaybackStopAppBar);
        var operation = importSource;
        if (operation == null)
        {
            return;
        }

        operation.CeStopPlayback();
    }

    /// <summary>
    /// Any change of copy state, start or end, stops playback both in the import source and on the
    /// page.
    /// </summary>
    private void OnCopyStateChanged(object? sender, bool copying)
    {
        var operation = importSource;
        if (operation != null)
        {
            operation.CeStopPlayback();
        }
        Page?.CeStopPlayback();
    }

    void HandleCopyStarted(object? sender, CopyEventArgs args)
    {
        try
        {
            // The copy raises this event off the UI thread, so the labels are set through the
            // progress control's dispatcher queue.
            var dq = this.copyProgressController.DispatcherQueue;
            dq.TryEnqueue(() =>
            {  
                this.ContentControl.CurrentCopyItemName = args.Status;
                this.ContentControl.CurrentCopyItemIndex = args.MaximumValue;
            });
        }
        catch (System.OperationCanceledException)
        {

        }
        // Each started item uses one unit of the trial copy allowance, whether or not the enqueue
        // succeeded.
        TokenAllowance.DecrementCountForKey(Instrumentation.Keys.MediaCopyLimitTrial);
    }
    void HandleAllItemsCopied(object? sender, CopyEventArgs args)
    {
        // Unsubscribing here keeps a reused container from calling these handlers again on a later
        // copy.
        if(sender is CopyFilesContainer cfc)
        {
            cfc.OnStartCopyingItem -= HandleCopyStarted;
            cfc.OnAllItemsCopied -= HandleAllItemsCopied;
        }
        try
        {
            var dq = this.copyProgressController.DispatcherQueue;
            dq.TryEnqueue(() =>
            {
                this.ContentControl.CurrentCopyItemName = args.Status;
                this.ContentControl.CurrentCopyItemIndex = args.MaximumValue;
            });
            // The reload and count refresh run on the page's own queue. The list is reloaded only
            // when the tag pane is active, while the counts are always refreshed.
            this.DispatcherQueue.TryEnqueue(() =>
            {
                if (this.ContentControl.GetActiveTag == TagNamePane)
                {
                    TriggerReload();
                }

                _ = UpdateMediaFileCounts();
            });
        }
        catch (System.OperationCanceledException)
        {
        }
        catch(System.Exception exc)
        {
            ApplicationInsights.TrackException(exc);
        }
    }

    private void OnDragOver(object sender, DragEventArgs args)
    {
        // With no device connected the drop is not accepted, so the default no-op cursor stays.
        if (!IsDeviceConnected)
        {
            return;
        }
        if (!args.DataView.Contains(StandardDataFormats.StorageItems))
        {
            return;
        }
        args.AcceptedOperation = DataPackageOperation.Copy;
        args.DragUIOverride.Caption = DropCaption;
        args.DragUIOverride.IsCaptionVisible = true;
    }

    /// <summary>
    /// A valid license always allows the sync. In trial mode it is refused when the track count
    /// exceeds the remaining allowance.
    /// </summary>
    private void OnSyncPermissionRequested(object? sender, SyncPermissionEventArgs args)
    {
        if (!DetermineLicenseValid())
        {
            if (!TokenAllowance.IsAllowedForKey(Instrumentation.Keys.MediaCopyLimitTrial, args.TrackCount))
            {
                var allowance = TokenAllowance.GetAllowanceForKey(Instrumentation.Keys.MediaCopyLimitTrial);
                // With nothing left, null is passed, so the dialog gets no count message.
                // Otherwise it shows how many copies remain.
                _ = ShowTrialModeDialogAsync(allowance > 0
                    ? string.Format(TrialModeMediaCopyLimitReachedFormat, allowance)
                    : null);
                args.IsAllowed = false;
                return;
            }
        }
        args.IsAllowed = true;
    }

    /// <summary>
    /// Each tracked sync request uses one allowance unit, regardless of how many tracks it holds.
    /// </summary>
    private void OnSyncRequestTracked(object? sender, EventArgs args)
    {
        TokenAllowance.DecrementCountForKey(Instrumentation.Keys.MediaCopyLimitTrial);
    }

    /// <summary>
    /// Reselects the sort box without raising OnTrackSortSelectionChanged, so setting the sort from
    /// code does not reload the songs page. The handler is detached, the index set, then
    /// reattached; reattaching before the set would trigger a reload.
    /// </summary>
    private void SetTrackSort(ETrackSort value)
    {
        (this.songsSortBox as Selector)!.SelectionChanged -= OnTrackSortSelectionChanged;
        (this.songsSortBox as Selector)!.SelectedIndex = (int) value;
        (this.songsSortBox as Selector)!.SelectionChanged += OnTrackSortSelectionChanged;
    }
    /// <summary>
    /// Falls back to index 0 when the value has no container in the list, including null. Index 0
    /// is the entry OnSearchSuggestionSelected reads as no filter.
    /// </summary>
    private void ApplySearchSuggestion(string? value)
    {
        searchBox.Text = value ?? "";
        (this.artistsSortBox as Selector)!.SelectionChanged -= OnSearchSuggestionSelected;
        var index = 0;
        var dependency = (this.artistsSortBox as ItemsControl)!.ContainerFromItem(value);
        if(dependency != null)
        {
            index = (this.artistsSortBox as ItemsControl)!.IndexFromContainer(dependency);
        }
        (this.artistsSortBox as Selector)!.SelectedIndex = index;
        (this.artistsSortBox as Selector)!.SelectionChanged += OnSearchSuggestionSelected;
    }
    private void OnSearchSuggestionSelected(object sender, SelectionChangedEventArgs args)
    {
        // Index 0 always means no filter, so null is passed on and the search box is emptied.
        string? value = (this.artistsSortBox as Selector)!.SelectedIndex == 0
            ? null
            : (this.artistsSortBox as Selector)!.SelectedValue as string;
            
        searchBox.Text = value ?? "";
        if (this.contentFrame.Content is MusicContentPage page)
        {
            page.FilterByPlaylistName(value);
            this.CeMarkPlaybackPaneDirty();
        }
    }
    /// <summary>
    /// Both search handlers are detached while the text is written, so filling the box from code
    /// neither refilters nor submits a query.
    /// </summary>
    private void SetSearchText(string value)
    {
        searchBox.QuerySubmitted -= OnSearchQuerySubmitted;
        searchBox.TextChanged -= OnSearchTextChangedAsync;
        searchBox.Text = value ?? string.Empty;
        searchBox.TextChanged += OnSearchTextChangedAsync;
        searchBox.QuerySubmitted += OnSearchQuerySubmitted;
    }
    private void OnSearchQuerySubmitted(AutoSuggestBox e, AutoSuggestBoxQuerySubmittedEventArgs x)
    {
        if (this.contentFrame.Content is not MusicContentPage page)
        {
            return;
        }

        page.FilterByArtistName(x.QueryText);
        this.CeMarkPlaybackPaneDirty();
    }
    private void OnTrackSortSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // An index outside ETrackSort, such as -1 when nothing is selected, falls back to sort 0
        // instead of casting an undefined value.
        var sortSelection = Enum.IsDefined(typeof(ETrackSort),  songsSortBox.SelectedIndex ) ? songsSortBox.SelectedIndex : 0;
        if (this.contentFrame.Content is MusicContentAlbumDetailPage detailsPage)
        {
            detailsPage.SortByIndex((ETrackSort) sortSelection);
        }
        else if (this.contentFrame.Content is MusicContentSongsPage songsPage)
        { 
            SetCollectionSortOption((ETrackSort)sortSelection);
            this.TriggerReload(songsPage);  
        }
    }
    /// <summary>
    /// Same detach, set, reattach order as SetTrackSort, so a programmatic album sort does not
    /// reach OnAlbumSortSelectionChanged.
    /// </summary>
    private void SetAlbumSort(EAlbumSort value)
    {
        (this.albumsSortBox as Selector)!.SelectionChanged -= OnAlbumSortSelectionChanged;
        (this.albumsSortBox as Selector)!.SelectedIndex = (int) value;
        (this.albumsSortBox as Selector)!.SelectionChanged += OnAlbumSortSelectionChanged;
    }
    
    private void OnAlbumSortSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // Same guard as the track sort: an undefined index becomes album sort 0.
        var sortSelection = Enum.IsDefined(typeof(EAlbumSort),  albumsSortBox.SelectedIndex ) ? albumsSortBox.SelectedIndex : 0;
        if (this.contentFrame.Content is MusicContentArtistDetailPage detailsPage)
        {
            detailsPage.FilterByMessageTypeAsing((EAlbumSort)sortSelection);
        }
        else if (this.contentFrame.Content is AlbumsPage pageController)
        {
            SetAlbumsSortOption((EAlbumSort)sortSelection);
            this.TriggerReload(pageController);
        }
    }
}
