/*
 * Handles the music page's input and navigation events: key presses, the delete button,
 * drag-and-drop imports, the sync page closing and content frame navigation. Delete requests go to
 * DeleteTracks. Drops collect supported audio paths into a set that is passed to ImportFilesAsync.
 * RefreshContentAsync reloads the library through MusicReader, then clears navigatedContentTypes
 * and calls RefreshContent. The song and album helpers load their data, display it in the order
 * set by MusicSortSettings, and then call OnListCompleted.
 */
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.droidtransfer.features.music.options;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using System.ComponentModel;
using System.Collections.Generic;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.System;
using System.Threading.Tasks;
using System.Linq;

namespace was.droidtransfer.features.music
{
    public sealed partial class MusicFeaturePage :
        FeaturePage,
        IFeaturePage,
        INotifyPropertyChanged
    {
        /// <summary>
        /// Loads tracks using the songs page's GenreFilter and SearchQuery, then sorts the list in
        /// place with TrackComparer and the current TrackSort setting. It returns an empty sequence
        /// when the frame is not showing a songs page or when the load returns null.
        /// </summary>
        private async Task<IEnumerable<TrackDetail>> GetSortedTracksAsync()
        {
            MusicContentSongsPage songsPage = contentFrame.Content as MusicContentSongsPage;
            if (songsPage == null)
            {
                return Enumerable.Empty<TrackDetail>();
            }
            List<TrackDetail> tracks = await MusicLibrary.LoadTracksAsync(songsPage.GenreFilter, songsPage.SearchQuery);
            if (tracks == null)
            {
                return Enumerable.Empty<TrackDetail>();
            }
            tracks.Sort(new TrackComparer(MusicSortSettings.TrackSort));
            return tracks;
        }

        /// <summary>
        /// Every key press is tracked before the key is checked, but only Delete starts a deletion.
        /// </summary>
        private async void OnPageKeyDown(object sender, KeyRoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent(StringTable.Lookup(25118), null);
            if (e.Key != VirtualKey.Delete)
            {
                return;
            }
            // Marking the key as handled before the awaited deletion stops the Delete key from also
            // reaching parent controls.
            e.Handled = true;
            await DeleteTracks();
        }

        /// <summary>
        /// Every navigation of the content frame starts a full library reload.
        /// </summary>
        private async void OnContentFrameNavigated(object sender, NavigationEventArgs e)
        {
            await RefreshContentAsync();
        }

        private async void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent(StringTable.Lookup(25514), null);
            await DeleteTracks();
        }

        /// <summary>
        /// When the sync page closes, the main grid is shown again. Only a requested scan marks
        /// files as modified, reloads the library, resets the progress controller and forces a
        /// command bar relayout. The finally block runs OnListCompleted on every path, including
        /// the early return and any exception.
        /// </summary>
        private async void OnSyncPageClosed(object sender, bool scanRequested)
        {
            try
            {
                syncPage.Visibility = Visibility.Collapsed;
                rootGrid.Visibility = Visibility.Visible;
                if (!scanRequested)
                {
                    return;
                }
                FeatureFlags.FilesModified = true;
                await RefreshContentAsync();
                copyProgressController.Reset();
                await ForceRelayoutAsync(commandBar, 400, true);
                commandBar?.UpdateLayout();
            }
            finally
            {
                OnListCompleted();
            }
        }

        private async void OnDrop(object sender, DragEventArgs e)
        {
            // Drops that carry no storage items are ignored.
            if (!e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                return;
            }
            IReadOnlyList<IStorageItem> items = await e.DataView.GetStorageItemsAsync();
            if (items.Count == 0)
            {
                return;
            }
            // The licence is checked only after the items are read, so an empty drop never shows
            // the trial dialog.
            if (!DetermineLicenseValid())
            {
                await ShowTrialModeDialogAsync(null);
                return;
            }
            ApplicationInsights.TrackEvent(StringTable.Lookup(25423), null);
            // The set removes duplicate paths, so a file dropped directly and also found inside a
            // dropped folder is imported only once.
            HashSet<string> importedPaths = new HashSet<string>();
            foreach (IStorageItem item in items)
            {
                StorageFile storageFile = item as StorageFile;
                // Unavailable or unsupported files fall through to the folder cast, which fails,
                // so they are skipped.
                if (storageFile != null && storageFile.IsAvailable && MediaFileExtensions.IsSupportedAudioExtension(storageFile.FileType))
                {
                    importedPaths.Add(storageFile.Path);
                    continue;
                }
                StorageFolder storageFolder = item as StorageFolder;
                if (storageFolder == null)
                {
                    continue;
                }
                // The query searches every subfolder without the indexer, so files that are not
                // yet indexed are still found. Its results are filtered by extension again before
                // their paths are added.
                IReadOnlyList<IStorageFile> files = await storageFolder.CreateFileQueryWithOptions(new QueryOptions(CommonFileQuery.OrderByName, MediaFileExtensions.AudioExtensions)
                {
                    FolderDepth = FolderDepth.Deep,
                    IndexerOption = IndexerOption.DoNotUseIndexer
                }).GetFilesAsync();
                if (files.Count != 0)
                {
                    foreach (IStorageFile file in files.Where(f => MediaFileExtensions.IsSupportedAudioExtension(f.FileType)))
                    {
                        importedPaths.Add(file.Path);
                    }
                }
            }
            // This runs even when no supported paths were found and the set is empty.
            await ImportFilesAsync(importedPaths);
        }

        private async Task RefreshContentAsync()
        {
            // Records whether the progress controller was hidden before it is shown, and passes
            // that to ForceRelayoutAsync.
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            // Setting the value equal to the maximum shows a full bar for the whole refresh.
            copyProgressController.ProgressMaximumValue = 1;
            copyProgressController.ProgressValue = 1;
            copyProgressController.ProgressString = Properties.Resources.RefreshingLibrary;
            await ForceRelayoutAsync(commandBar, -1, wasCollapsed);
            // When the library cannot be read again, the cached content types are kept and the
            // lists are not refreshed.
            if (!await MusicReader.LoadMusicAsync())
            {
                return;
            }
            // navigatedContentTypes is cleared only after a successful load, so RefreshContent
            // starts from an empty set.
            navigatedContentTypes.Clear();
            RefreshContent();
        }

        private async void ShowSongsPage(MusicContentSongsPage songsPage)
        {
            // If no load task has started, there is nothing to show and the songs page is left
            // unchanged.
            if (loadTask == null)
            {
                return;
            }
            // Waits for the library load without blocking the UI thread. A load that threw, which
            // LoadFeatureData has logged, leaves the page empty.
            try { await loadTask; }
            catch (Exception) { return; }
            IEnumerable<TrackDetail> tracks = await GetSortedTracksAsync();
            songsPage.DisplayTracks(tracks, MusicSortSettings.TrackSort, false);
            OnListCompleted();
        }

        /// <summary>
        /// Albums from GetAlbums are shown with the current AlbumSort setting, and OnListCompleted
        /// runs after they are displayed.
        /// </summary>
        private async void SortAlbumsPage(AlbumsPage albumsPage)
        {
            IEnumerable<Album> albums = await GetAlbums();
            albumsPage.ShowAlbums(albums, MusicSortSettings.AlbumSort);
            OnListCompleted();
        }
    }
}
