using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.upload;
using was.azure.applicationinsights;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Search;


namespace was.droidtransfer.features.photos
{
    public sealed partial class PhotosFeaturePage : FeaturePage, IFeaturePage
    {
        private async void OnUploadFilesClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnUploadFilesClicked");

            if (!IsFileImportAvailable)
            {
                return;
            }

            // Without a valid license, the action goes ahead only if the token allowance for this
            // key permits one more use. Otherwise the trial dialog is shown and nothing is
            // uploaded.
            if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13651), 1))
            {
                await ShowTrialModeDialogAsync();
                return;
            }

            var files = await PickFilePaths(MediaTypeHelper.AllMediaExtensions, PickerLocationId.Desktop);

            string targetName = null;
            // A target album is used only when exactly one album is selected and its type is
            // Album. Otherwise targetName stays null, and every upload item carries null as its
            // target.
            if (albumList.SelectedItems.Count == 1)
            {
                var selectedAlbum = albumList.SelectedItem as PhotosAlbum;
                if (selectedAlbum != null && selectedAlbum.AlbumType == PhotosAlbumType.Album)
                {
                    targetName = selectedAlbum.Title;
                }
            }

            var uploadFiles = files
                .Where(picked => MediaTypeHelper.IsSupportedMediaExtension(System.IO.Path.GetExtension(picked)))
                .Select(picked => new UploadItem(picked, targetName))
                .ToList();

            await HandleCopySelectedToCacheAsync(uploadFiles);
        }

        private async void OnUploadFolderClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnUploadFolderClicked");

            if (!IsFileImportAvailable)
            {
                return;
            }

            if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13543), 1))
            {
                await ShowTrialModeDialogAsync();
                return;
            }

            var stFolder = await GetDestinationFolder(MediaTypeHelper.AllMediaExtensions, PickerLocationId.Desktop);
            if (stFolder == null)
            {
                return;
            }

            // The query takes the folder's files sorted by name and limited to the supported file
            // types. Photos are then filtered again by their extension.
            var queryOption = new QueryOptions(CommonFileQuery.OrderByName, MediaTypeHelper.AllMediaExtensions);
            var files = await stFolder.CreateFileQueryWithOptions(queryOption).GetFilesAsync();

            // An empty folder ends here, before the album lookup and before UploadFilesAsync is
            // called.
            if (files.Count == 0)
            {
                return;
            }

            string folderName = null;
            if (albumList.SelectedItems.Count == 1)
            {
                var selectedAlbum = albumList.SelectedItem as PhotosAlbum;
                if (selectedAlbum != null && selectedAlbum.AlbumType == PhotosAlbumType.Album)
                {
                    folderName = selectedAlbum.Title;
                }
            }

            // The cast picks the IEnumerable<IStorageFile> view of the query result so that LINQ
            // can filter it.
            var uploadFiles = ((IEnumerable<IStorageFile>)files)
                .Where(picked => MediaTypeHelper.IsSupportedMediaExtension(picked.FileType))
                .Select(picked => new UploadItem(picked.Path, folderName))
                .ToList();

            await HandleCopySelectedToCacheAsync(uploadFiles);
        }

        private async void OnDownloadClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnDownloadClicked");

            // With no album selected, nothing is read from the phone.
            var albumsToDownload = albumList.SelectedItems.OfType<PhotosAlbum>();
            if (!albumsToDownload.Any())
            {
                return;
            }

            // Items are deduplicated by Id, not by object identity, because each album read
            // may return its own item instances.
            var itemsToDownload = new HashSet<long>();
            var downloads = new List<PhotosItem>();

            foreach (var item in albumsToDownload)
            {
                var items = await photosReader.ReadAlbumItemsAsync(item);
                foreach (var data in items)
                {
                    // HashSet.Add returns false for an Id already seen, so a photo that sits in
                    // several selected albums is queued only once, in the order it first appears.
                    if (itemsToDownload.Add(data.Id))
                    {
                        downloads.Add(data);
                    }
                }
            }

            await CopyPhotosAsync(downloads, false);
        }

        private async void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnDeleteClicked");

            var albums = albumList.SelectedItems.OfType<PhotosAlbum>().ToArray();
            if (albums.Length == 0)
            {
                return;
            }

            // A photo sits in its folder album and in the libraries: each is removed once.
            await DeleteItemsAsync((await photosReader.ReadItemsAsync(albums)).Distinct());
        }

        private async void OnMoveClick(IEnumerable<PhotosItem> items)
        {
            await CopyPhotosAsync(items, false);
        }

        private async void OnAlbumItems(IEnumerable<PhotosItem> items)
        {
            await CopyPhotosAsync(items, false);
        }

        private async void OnItemsChanged(IEnumerable<PhotosItem> items)
        {
            // An empty list leaves the overlay and main content visibility unchanged and removes
            // nothing.
            if (!items.Any())
            {
                return;
            }

            // The overlay is hidden and the main content shown before the removal starts.
            overlayGrid.Visibility = Visibility.Collapsed;
            mainContentGrid.Visibility = Visibility.Visible;

            await DeleteItemsAsync(items);
        }
    }
}
