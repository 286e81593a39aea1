#pragma warning disable IDE0063 // Use simple 'using' statement

namespace was.droidtransfer.features.photos;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.export;
using was.droidtransfer.features.utilities;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading.Channels;

/// <summary>
/// A page for the photos feature.
/// </summary>
[WinRT.GeneratedBindableCustomProperty]
public sealed partial class PhotosFeaturePage :
    FeaturePage
{
    /// <summary>
    /// Refreshes the currently selected items.
    /// </summary>
    private async void RefreshSelectedItems()
    {
        ApplicationInsights.TrackEvent(StringTable.GetString(13883), null);
        // The grid is rebuilt, so its tiles read their thumbnails again.
        contentPage.RefreshItemsSource();
    }

    /// <summary>
    /// Asks for a destination folder when none is known yet and then shows the overlay.
    /// </summary>
    private async void OnPageLoaded()
    {
        ApplicationInsights.TrackEvent(StringTable.GetString(13911), null);
        // The folder prompt appears only when no export folder is set; cancelling either the
        // dialog or the picker leaves the overlay hidden.
        if (PhotosSettingsPage.ExportDirectoryPath == null)
        {
            if (await ContentDialogManager.TryShowAsync(genericDialog, ContentDialogPlacement.Popup, false, default(CancellationToken)) != ContentDialogResult.Primary)
            {
                return;
            }

            string folderPath = await GetDestinationFolderPath(StringTable.GetString(13721), PickerLocationId.Desktop);
            if (folderPath == null)
            {
                return;
            }

            // Persisted before the overlay is shown, so later exports reuse this folder.
            PhotosSettingsPage.ExportDirectoryPath = folderPath;
        }

        mainContentGrid.Visibility = Visibility.Collapsed;
        overlayGrid.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Exports the selected items, else the visible items, else the selected albums.
    /// </summary>
    private async void ExportSelection()
    {
        ApplicationInsights.TrackEvent(StringTable.GetString(13673), null);

        // Priority order: selected items, then visible items, then selected albums; the first
        // non-empty source wins and the rest are ignored.
        PhotosItem[] items = contentPage.SelectedItems.ToArray();
        if (items.Length != 0)
        {
            await CopyPhotosAsync(items, !PhotosSettingsPage.CreateAlbumFolders);
            return;
        }

        items = contentPage.PhotoItems.ToArray();
        if (items.Length != 0)
        {
            await CopyPhotosAsync(items, !PhotosSettingsPage.CreateAlbumFolders);
            return;
        }

        PhotosAlbum[] albums = albumList.SelectedItems.OfType<PhotosAlbum>().ToArray();
        if (albums.Length != 0)
        {
            await CopyAlbumsAsync(albums);
        }
    }

    /// <summary>
    /// Deletes the given items from the device after confirmation and permission checks.
    /// </summary>
    private async Task DeleteItemsAsync(IEnumerable<PhotosItem> items)
    {
        // Nothing happens without access or with an empty selection; items is enumerated here and
        // again later, so it must be re-enumerable.
        if (!AreFileOperationsAvailable || !items.Any())
        {
            return;
        }

        AndroidClient client = AndroidClient;
        if (client == null)
        {
            return;
        }

        // Storage-permission prompting for Android API level 31 and above happens at most once per
        // page while isRefreshing stays set; later deletes skip straight to the delete
        // confirmation.
        if (AndroidClient.AndroidVersion >= 31 && !isRefreshing)
        {
            // A checked "do not show again" suppresses both the dialog and the permission request;
            // declining the dialog still lets the delete continue.
            if (!fullFilesPermissionsDialog.DoNotShowAgain
                && await ContentDialogManager.TryShowAsync(fullFilesPermissionsDialog, ContentDialogPlacement.Popup, false, default(CancellationToken)) == ContentDialogResult.Primary)
            {
                await RequestFullFilesPermissionsContentDialog.RequestFullFilesPermissionsAsync(AndroidClient);
            }

            // Set even when the permission dialog is declined, so the prompt is not repeated on
            // the next delete.
            isRefreshing = true;
        }

        if (await ContentDialogManager.TryShowAsync(confirmDeleteDialog, ContentDialogPlacement.Popup, false, default(CancellationToken)) != ContentDialogResult.Primary)
        {
            return;
        }

        // Lazy query: it is evaluated once by Any() and again inside RequestPermission.
        IEnumerable<string> folders = items
            .Where(item => !item.IsInternal)
            .Select(item => item.DataPath);
        // Only items outside internal storage need external-storage permission; a refused request
        // abandons the delete after the user has already confirmed it.
        if (folders.Any()
            && !await ExternalStorageUtilities.RequestPermission(client, folders, externalPermissionsRequiredDialog, externalPermissionsRequestedDialog))
        {
            return;
        }

        // The lock guards photoSession so only one session can be claimed at a time; a session
        // already in progress makes this delete return without doing anything.
        await loadLock.WaitAsync();
        try
        {
            if (photoSession != null)
            {
                return;
            }

            photoSession = remover;
            RaiseAllPropertiesChanged();
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            // Logged but not rethrown, so the delete below still runs even when the reset failed.
            ApplicationInsights.TrackException(ex, null);
        }
        finally
        {
            loadLock.Release();
        }

        try
        {
            // Materialised once so marking and removal act on the same set of items, even if the
            // source sequence changes.
            PhotosItem[] itemArray = items.ToArray();
            foreach (PhotosItem item in itemArray)
            {
                item.IsMarkedForDeletion = true;
            }

            contentPage.RefreshItemsSource();
            // Cancellation ends the removal silently; other failures are only logged.
            await remover.RemoveAsync(itemArray, client);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex, null);
        }
    }

    /// <summary>
    /// Copies the given albums, honouring the trial copy allowance.
    /// </summary>
    private async Task CopyAlbumsAsync(IEnumerable<PhotosAlbum> albums)
    {
        if (!AreFileOperationsAvailable)
        {
            return;
        }

        // The progress bar shows full at 1 of 1 as a "preparing" state while batches load.
        copyProgressController.Visibility = Visibility.Visible;
        copyProgressController.ProgressMaximumValue = 1;
        copyProgressController.ProgressValue = 1;
        copyProgressController.ProgressString = Properties.Resources.CopyPreparingText;

        List<PhotosExportBatch> batches = await PhotosExportWorker.GetAlbumItemsAsync(photosReader, albums, true);
        int count = batches.Sum(batch => batch.Items.Count());

        // Licensed users skip the allowance check; trial users are blocked when the total item
        // count across all batches exceeds the allowance, so no partial copy happens.
        if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13699), count))
        {
            int allowance = TokenAllowance.GetAllowanceForKey(StringTable.GetString(13699));
            // A zero or negative allowance shows the dialog without a limit message.
            await ShowTrialModeDialogAsync(allowance > 0 ? string.Format(TrialModeMediaCopyLimitReachedFormat, allowance) : null);
            return;
        }

        await OnCopyToPCAsync(batches);
    }
}
