using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using was.droidtransfer.features.photos.api;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.displays;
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

            if (!IsDemoRestricted())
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

            var files = await PickFilePaths(SupportedFileType.Files, PickerLocationId.Desktop);

            string targetName = null;
            // A target album is used only when exactly one album is selected and its type is
            // Album. Otherwise targetName stays null, and every upload item carries null as its
            // target.
            if (albumList.SelectedItems.Count == 1)
            {
                var selectedAlbum = albumList.SelectedItem as PhotosAlbum;
                if (selectedAlbum != null && selectedAlbum.PhotosAlbumType == PhotosAlbumType.Album)
                {
                    targetName = selectedAlbum.Id;
                }
            }

            var uploadFiles = files
                .Where(picked => ContentHelper.IsPhoto(picked))
                .Select(picked => new UploadItem(picked, targetName))
                .ToList();

            await UploadFilesAsync(uploadFiles);
        }

        private async void OnUploadFolderClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnUploadFolderClicked");

            if (!IsDemoRestricted())
            {
                return;
            }

            if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13543), 1))
            {
                await ShowTrialModeDialogAsync();
                return;
            }

            var stFolder = await GetDestinationFolder(SupportedFileType.Files, PickerLocationId.Desktop);
            if (stFolder == null)
            {
                return;
            }

            // The query takes the folder's files sorted by name and limited to the supported file
            // types. Photos are then filtered again with ContentHelper.IsPhoto.
            var queryOption = new QueryOptions(CommonFileQuery.OrderByName, SupportedFileType.Files);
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
                if (selectedAlbum != null && selectedAlbum.PhotosAlbumType == PhotosAlbumType.Album)
                {
                    folderName = selectedAlbum.Id;
                }
            }

            // The cast picks the IEnumerable<IStorageFile> view of the query result so that LINQ
            // can filter it.
            var uploadFiles = ((IEnumerable<IStorageFile>)files)
                .Where(picked => ContentHelper.IsPhoto(picked))
                .Select(picked => new UploadItem(picked, folderName))
                .ToList();

            await UploadFilesAsync(uploadFiles);
        }

        private async void OnDownloadClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnDownloadClicked");

            // Albums whose CanBeDownloaded is false are skipped. If none remain, nothing is read
            // from the phone.
            var albumsToDownload = albumList.SelectedItems.OfType<PhotosAlbum>().Where(item => item.CanBeDownloaded);
            if (!albumsToDownload.Any())
            {
                return;
            }

            // Items are deduplicated by DataId, not by object identity, because each album read
            // returns its own item instances.
            var itemsToDownload = new HashSet<string>();
            var downloads = new List<PhotosItem>();

            foreach (var item in albumsToDownload)
            {
                var items = await photosReader.GetItemsForAlbumAsync(item);
                foreach (var data in items)
                {
                    // HashSet.Add returns false for a DataId already seen, so a photo that sits in
                    // several selected albums is queued only once, in the order it first appears.
                    if (itemsToDownload.Add(data.DataId))
                    {
                        downloads.Add(data);
                    }
                }
            }

            await DownloadItemsAsync(downloads);
        }

        private async void OnDeleteClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PhotosFeaturePage.OnDeleteClicked");

            var albums = albumList.SelectedItems.OfType<PhotosAlbum>().ToArray();
            if (albums.Length == 0)
            {
                return;
            }

            await DeleteAlbumsAsync(albums);
        }

        private async void OnMoveClick(IEnumerable<PhotosItem> items)
        {
            await ImportItemsAsync(items, false);
        }

        private async void OnAlbumItems(IEnumerable<PhotosItem> items)
        {
            await DownloadItemsAsync(items);
        }

        private async void OnItemsChanged(IEnumerable<PhotosItem> items)
        {
            // An empty list leaves the overlay and main content visibility unchanged and starts no
            // download.
            if (!items.Any())
            {
                return;
            }

            // The overlay is hidden and the main content shown before the download starts.
            overlayGrid.Visibility = Visibility.Collapsed;
            mainContentGrid.Visibility = Visibility.Visible;

            await DownloadItemsAsync(items);
        }
    }
}
