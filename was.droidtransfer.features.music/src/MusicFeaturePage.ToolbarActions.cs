/*
 * Handles the music page's toolbar and search actions. Each import handler checks that import is
 * available and that the license is valid or a token allowance permits it; if not, it shows the
 * trial dialog, and if so, it collects audio file paths and passes them to ImportFilesAsync. Both
 * export handlers take a snapshot of the library, try to enable external storage, then hide the
 * root grid and show the sync page, which runs the local or iTunes sync. Search text is debounced
 * before the content page is refreshed. The setup helpers select the first sort option without
 * firing its handler and give the player its dispatcher queue, reader and client.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Search;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.music.audio;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.removal;
using was.droidtransfer.features.music.sync.iTunes;
using was.droidtransfer.features.utilities;
using static was.droidtransfer.features.data.MediaFileExtensions;

namespace was.droidtransfer.features.music;

public sealed partial class MusicFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
{
    private async void ImportFiles_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(ImportFiles_Click));

        // Stop with no tracking beyond the event while import is not available.
        if (!IsFileImportAvailable)
        {
            return;
        }

        // Either condition allows the import; if neither holds, the trial dialog is shown and no
        // picker opens.
        var valid = DetermineLicenseValid() || TokenAllowance.IsAllowedForKey(nameof(Properties.ApplicationInsightsKeys.AllowMusicImport), 1);

        if (!valid)
        {
            await ShowTrialModeDialogAsync(null);
            return;
        }

        // The picker offers only AudioExtensions and starts on the Desktop; the chosen paths go
        // straight to ImportFilesAsync.
        var files = await PickFilePaths(AudioExtensions, PickerLocationId.Desktop);
        await ImportFilesAsync(files);
    }

    private async void ImportFolder_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(ImportFolder_Click));

        if (!IsFileImportAvailable)
        {
            return;
        }

        var valid = DetermineLicenseValid() || TokenAllowance.IsAllowedForKey(nameof(Properties.ApplicationInsightsKeys.AllowMusicImport), 1);

        if (!valid)
        {
            await ShowTrialModeDialogAsync(null);
            return;
        }

        var folder = await GetDestinationFolder(AudioExtensions, PickerLocationId.Desktop);
        if (folder != null)
        {
            // A deep query walks every subfolder, sorted by name. It skips the indexer, so files
            // the search index has not picked up are still found.
            var storageFiles = await folder.CreateFileQueryWithOptions(new QueryOptions(CommonFileQuery.OrderByName, AudioExtensions)
            {
                FolderDepth = FolderDepth.Deep,
                IndexerOption = IndexerOption.DoNotUseIndexer
            }).GetFilesAsync();

            // If the folder has no matching audio files, nothing is imported.
            if (storageFiles.Count != 0)
            {
                // Files whose names contain the CreatedByDroidTransferExtension resource text are
                // left out. Only the paths of the remaining files are passed on.
                var files = storageFiles.Where(f => !f.Name.Contains(Properties.Resources.CreatedByDroidTransferExtension))
                    .Select(f => f.Path);

                await ImportFilesAsync(files.ToList());
            }
        }
    }

    private async void ReloadMusic_Click(object sender, RoutedEventArgs e)
    {
        // This handler awaits the asynchronous refresh, while RefreshAlbums_Click below calls the
        // synchronous RefreshContent.
        ApplicationInsights.TrackEvent(StringTable.Lookup(31953));
        await RefreshContentAsync();
    }

    private async void RefreshAlbums_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(StringTable.Lookup(27649));
        RefreshContent();
    }

    private async void ExportToWindows_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(ExportToWindows_Click));

        if (AndroidClient != null)
        {
            // ToList copies the entries, so the sync gets a fixed list. A null or empty library
            // ends the handler without any message.
            var musicEntries = MusicLibrary.AllEntries?.ToList();
            if (musicEntries != null && musicEntries.Count != 0)
            {
                var destination = await GetDestinationFolderPath(suggestedStartLocation: PickerLocationId.Desktop);
                if (destination != null)
                {
                    // The result of this attempt is not checked; the sync starts either way.
                    await ExternalStorageUtilities.TryEnableExternalStorge(AndroidClient, sdCardDetectedDialog, externalPermissionsRequestedDialog);

                    // The page's content is swapped for the sync view before the sync starts, so
                    // its progress is what the user sees.
                    rootGrid.Visibility = Visibility.Collapsed;
                    syncPage.Visibility = Visibility.Visible;

                    await syncPage.BeginLocalSync(musicEntries, AndroidClient, destination);
                }
            }
        }
    }

    private async void DownloadPlaylist_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(DownloadPlaylist_Click));

        // Both a connected client and an installed iTunes are required; otherwise the click does
        // nothing. No destination is picked on this path.
        if (AndroidClient != null && ITunesWrapper.IsInstalled)
        {
            var musicEntries = MusicLibrary.AllEntries?.ToList();
            if (musicEntries != null && musicEntries.Count != 0)
            {
                await ExternalStorageUtilities.TryEnableExternalStorge(AndroidClient, sdCardDetectedDialog, externalPermissionsRequestedDialog);

                rootGrid.Visibility = Visibility.Collapsed;
                syncPage.Visibility = Visibility.Visible;

                await syncPage.BeginITunesSync(musicEntries, AndroidClient);
            }
        }
    }

    private async void MusicSearch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
        {
            // This is a debounce. After 650 ms, CheckCurrent is true only if the text has not
            // changed since this event. Typing "a" then "ab" within that time refreshes once, for
            // "ab".
            await Task.Delay(650);
            if (args.CheckCurrent())
            {
                // The query is applied only when the frame is showing a MusicContentPage.
                if (contentFrame.Content is MusicContentPage musicContentPage)
                {
                    musicContentPage.SearchQuery = sender.Text;
                    RefreshContent();
                }
            }
        }
    }

    private void InitializeSortOptions()
    {
        songsSortBox.ItemsSource = new[] {
            SortOptionLabels.SongSortOption1,
            SortOptionLabels.SongSortOption2,
            SortOptionLabels.SongSortOption3,
            SortOptionLabels.SongSortOption4,
            SortOptionLabels.SongSortOption5,
            SortOptionLabels.SongSortOption6
        };
        // The handler is detached while index 0 is set, so this initial choice of the first of the
        // six options does not trigger a sort. It is reattached afterwards.
        songsSortBox.SelectionChanged -= OnTrackSortSelectionChanged;
        songsSortBox.SelectedIndex = 0;
        songsSortBox.SelectionChanged += OnTrackSortSelectionChanged;
    }

    private void InitializeFilterOptions()
    {
        albumsSortBox.ItemsSource = new[] {
            SortOptionLabels.AlbumSortOption1,
            SortOptionLabels.AlbumSortOption2,
            SortOptionLabels.AlbumSortOption3,
            SortOptionLabels.AlbumSortOption4
        };
        // The same detach and reattach pattern as for the songs box, here with four album options.
        albumsSortBox.SelectionChanged -= OnAlbumSortSelectionChanged;
        albumsSortBox.SelectedIndex = 0;
        albumsSortBox.SelectionChanged += OnAlbumSortSelectionChanged;
    }

    /// <summary>
    /// This method and OnLibraryChanged both route to OnListCompleted.
    /// </summary>
    private void ReloadPage()
    {
        OnListCompleted();
    }

    private async void InitializeAsync()
    {
        // InitializeMusicPlayback finishes synchronously, so this await completes at once.
        await InitializeMusicPlayback();
    }

    /// <summary>
    /// Hands the player what it needs to load and report tracks: the page's dispatcher queue, the
    /// reader for album art and the phone client.
    /// </summary>
    private Task InitializeMusicPlayback()
    {
        // The values are copied into MusicPlayback when this runs.
        MusicPlayback.DispatcherQueue = DispatcherQueue;
        MusicPlayback.MusicReader = musicReader;
        MusicPlayback.AndroidClient = AndroidClient;
        return Task.CompletedTask;
    }

    private void OnLibraryChanged(object sender, EventArgs e) => OnListCompleted();

    /// <summary>
    /// The export is delegated to ExportMediaToTransferFolder without any check in this handler.
    /// </summary>
    private async void CopyToPC_Click(object sender, RoutedEventArgs e) => await ExportMediaToTransferFolder();
}
