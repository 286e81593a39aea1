/*
 * Routes the music page's toolbar input into playback, search, sort and sync state. The transport
 * buttons and the seek slider drive the MusicPlayback object. The search, suggestion and sort
 * controls write into whichever MusicContentPage the content frame currently shows, then refresh
 * or re-show that page. The setter helpers detach a control's change handler, set the control, and
 * reattach the handler, so updates made from code never loop back into those handlers. Trial
 * checks consult TokenAllowance before a sync and decrement it once per tracked request, while
 * cancel taps and copy-state changes cancel the current importSource.
 */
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
using was.droidtransfer.features.music.options;
using was.droidtransfer.features.music.sync;
namespace was.droidtransfer.features.music;
public sealed partial class MusicFeaturePage: FeaturePage, IFeaturePage, INotifyPropertyChanged
{
   private void OnSliderManipulationCompleted(object sender, Microsoft.UI.Xaml.Input.ManipulationCompletedRoutedEventArgs args)
    {
        // The position is written only when the drag ends, and playback then resumes even if it
        // was paused before the drag.
        MusicPlayback.Position = seekSlider.Value;
        MusicPlayback.Resume();
    }

    private void OnPlayPauseClicked(object sender, RoutedEventArgs args)
    {
        // With no loaded track yet, starting means taking the collection and position from
        // the page currently shown. Nothing plays if the frame holds another page type.
        if (MusicPlayback.LoadedTrack == null)
        {
            var pageContent = this.contentFrame.Content as MusicContentPage;
            if (pageContent == null)
            {
                return;
            }
            var (idCollection, index) = pageContent.GetTracksForPlayback();
            MusicPlayback.Play(idCollection, index);
            return;
        }
        // Any state other than Playing, Paused or Stopped falls through, so the click does
        // nothing.
        if (MusicPlayback.PlaybackState == MusicPlaybackState.Playing)
        {
            MusicPlayback.Pause();
        }
        else if (MusicPlayback.PlaybackState == MusicPlaybackState.Paused || MusicPlayback.PlaybackState == MusicPlaybackState.Stopped)
        {
            MusicPlayback.Resume();
        }
    }

    private void OnNextClicked(object sender, RoutedEventArgs args)
    {
        MusicPlayback.Next();
    }

    private void OnPreviousClicked(object sender, RoutedEventArgs args)
    {
        MusicPlayback.Previous();
    }

    private void OnCopyProgressCancelTapped(object? sender, EventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(OnCopyProgressCancelTapped));
        // Reading the field into a local makes the null check and the cancel call see the same
        // operation, even if importSource is reassigned in between.
        var operation = importSource;
        if (operation == null)
        {
            return;
        }

        operation.CancelOperation();
    }

    /// <summary>
    /// A lost connection cancels the running import, removal or export and stops playback.
    /// </summary>
    private void OnCopyStateChanged(object? sender, bool copying)
    {
        var operation = importSource;
        if (operation != null)
        {
            operation.CancelOperation();
        }
        // Playback stops even when no operation was running.
        MusicPlayback.Stop();
    }

    private void OnDragOver(object sender, DragEventArgs args)
    {
        if (AndroidClient?.IsConnected != true)
        {
            return;
        }
        // If either check returns early, AcceptedOperation keeps its default value and the drop is
        // refused.
        if (!args.DataView.Contains(StandardDataFormats.StorageItems))
        {
            return;
        }
        args.AcceptedOperation = DataPackageOperation.Copy;
        args.DragUIOverride.Caption = Properties.Resources.DropCaption;
        args.DragUIOverride.IsCaptionVisible = true;
    }

    private void OnSyncPermissionRequested(object? sender, SyncPermissionEventArgs args)
    {
        if (!DetermineLicenseValid())
        {
            // Only unlicensed sessions are metered; with a valid license the handler goes straight
            // to granting permission below.
            if (!TokenAllowance.IsAllowedForKey(Instrumentation.Keys.MediaCopyLimitTrial, args.TrackCount))
            {
                var allowance = TokenAllowance.GetAllowanceForKey(Instrumentation.Keys.MediaCopyLimitTrial);
                // The dialog is started without being awaited, so HasPermission is set before the
                // handler returns. When the allowance is 0, no count message is formatted and null
                // is passed instead.
                _ = ShowTrialModeDialogAsync(allowance > 0
                    ? string.Format(TrialModeMediaCopyLimitReachedFormat, allowance)
                    : null);
                args.HasPermission = false;
                return;
            }
        }
        args.HasPermission = true;
    }

    private void OnSyncRequestTracked(object? sender, EventArgs args)
    {
        // The count drops by one per tracked event, however many tracks the request carried.
        TokenAllowance.DecrementCountForKey(Instrumentation.Keys.MediaCopyLimitTrial);
    }

    private void SetTrackSort(ETrackSort value)
    {
        // Detaching first keeps this change from running OnTrackSortSelectionChanged, which would
        // overwrite MusicSortSettings and re-show the songs page.
        this.songsSortBox.SelectionChanged -= OnTrackSortSelectionChanged;
        this.songsSortBox.SelectedIndex = (int) value;
        this.songsSortBox.SelectionChanged += OnTrackSortSelectionChanged;
    }
    private void ApplySearchSuggestion(string? value)
    {
        searchBox.Text = value ?? "";
        this.artistsSortBox.SelectionChanged -= OnSearchSuggestionSelected;
        var index = 0;
        // If no container is found for value, for example a null or unknown suggestion, index
        // stays 0. That is the entry OnSearchSuggestionSelected treats as no filter.
        var dependency = (this.artistsSortBox as ItemsControl)!.ContainerFromItem(value);
        if(dependency != null)
        {
            index = (this.artistsSortBox as ItemsControl)!.IndexFromContainer(dependency);
        }
        this.artistsSortBox.SelectedIndex = index;
        this.artistsSortBox.SelectionChanged += OnSearchSuggestionSelected;
    }
    private void OnSearchSuggestionSelected(object sender, SelectionChangedEventArgs args)
    {
        // Entry 0 means no filter, so null is stored as GenreFilter and the search box shows empty
        // text.
        string? value = this.artistsSortBox.SelectedIndex == 0
            ? null
            : this.artistsSortBox.SelectedValue as string;
            
        searchBox.Text = value ?? "";
        if (this.contentFrame.Content is MusicContentPage page)
        {
            page.GenreFilter = value;
            RefreshContent();
        }
    }
    private void SetSearchText(string value)
    {
        // Both handlers are detached so that filling the box from code neither submits a query nor
        // runs the text-changed logic.
        searchBox.QuerySubmitted -= OnSearchQuerySubmitted;
        searchBox.TextChanged -= MusicSearch_TextChanged;
        searchBox.Text = value ?? string.Empty;
        searchBox.TextChanged += MusicSearch_TextChanged;
        searchBox.QuerySubmitted += OnSearchQuerySubmitted;
    }
    private void OnSearchQuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
    {
        if (this.contentFrame.Content is not MusicContentPage page)
        {
            return;
        }

        page.SearchQuery = args.QueryText;
        RefreshContent();
    }
    private void OnTrackSortSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // An index that is not a defined ETrackSort value, such as -1 when nothing is selected,
        // falls back to 0.
        var sortSelection = Enum.IsDefined(typeof(ETrackSort),  songsSortBox.SelectedIndex ) ? songsSortBox.SelectedIndex : 0;
        // An album detail page keeps its sort to itself. For the songs page, the sort is saved in
        // MusicSortSettings before the page is shown again.
        if (this.contentFrame.Content is MusicContentAlbumDetailPage detailsPage)
        {
            detailsPage.TrackSort = (ETrackSort)sortSelection;
        }
        else if (this.contentFrame.Content is MusicContentSongsPage songsPage)
        { 
            MusicSortSettings.TrackSort = (ETrackSort)sortSelection;
            ShowSongsPage(songsPage);
        }
    }
    private void SetAlbumSort(EAlbumSort value)
    {
        this.albumsSortBox.SelectionChanged -= OnAlbumSortSelectionChanged;
        this.albumsSortBox.SelectedIndex = (int) value;
        this.albumsSortBox.SelectionChanged += OnAlbumSortSelectionChanged;
    }
    
    private void OnAlbumSortSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // The fallback and split match the track sort: artist detail pages sort locally, while the
        // albums page stores the choice in MusicSortSettings and is re-sorted.
        var sortSelection = Enum.IsDefined(typeof(EAlbumSort),  albumsSortBox.SelectedIndex ) ? albumsSortBox.SelectedIndex : 0;
        if (this.contentFrame.Content is MusicContentArtistDetailPage detailsPage)
        {
            detailsPage.AlbumSort = (EAlbumSort)sortSelection;
        }
        else if (this.contentFrame.Content is AlbumsPage pageController)
        {
            MusicSortSettings.AlbumSort = (EAlbumSort)sortSelection;
            SortAlbumsPage(pageController);
        }
    }
}
