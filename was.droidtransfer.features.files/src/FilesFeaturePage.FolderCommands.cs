/*
 * Handles the folder-level actions of the device files page: asking for file permissions when the
 * page gets focus, reloading the shown folder, importing PC files or folders, creating subfolders,
 * keyboard shortcuts and drag-and-drop from the PC. Picker imports and drops both end in
 * CreateEntriesAsync with a list of local paths and a target DeviceFolder. Imports and drops
 * return at once while activeOperation is set. Imports and folder creation first check
 * DetermineLicenseValid and show the trial dialog if it fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.files.data;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.ComponentModel;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.files;

/// <summary>
/// Files page to manage files on an Android device and to transfer files from the PC to it.
/// </summary>
public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
{
#pragma warning disable IL2026
    private async void FilesFeaturePage_OnGotFocus(object? sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent($"{nameof(FilesFeaturePage)}.{nameof(FilesFeaturePage_OnGotFocus)}");

        var androidClient = AndroidClient;
        if (androidClient == null)
            return;

        var contentDialogResult = await ContentDialogManager.TryShowAsync(permissionsDialog);
        if (contentDialogResult != ContentDialogResult.Primary)
            return;

        ApplicationInsights.TrackTrace($"{nameof(FilesFeaturePage)} … {nameof(permissionsDialog)}", SeverityLevel.Information);
        await RequestFullFilesPermissionsContentDialog.RequestFullFilesPermissionsAsync(androidClient);

        // Polls up to six times, five seconds apart (about 30 seconds), for access to non-media
        // files. The loop stops early if loadToken changes or the page becomes inactive.
        var eventCount = ++loadToken;
        for (int i = 0; eventCount == loadToken && i < 6 && isPageActive; i++)
        {
            await Task.Delay(5000);
            // The token is checked again after each await, because a newer load may have
            // incremented it during the delay.
            if (eventCount != loadToken) return;
            if (!await fileService.DetermineAccessToNonMediaFilesAsync(true)) continue;

            if (eventCount != loadToken) return;
            errorInfoBar.IsOpen = false;
            ResetView();
            return;
        }
    }
#pragma warning restore IL2026

    /// <summary>
    /// The null defaults let this be called directly as well as wired to an event.
    /// </summary>
    private async void ReloadCurrentFolder(object sender = null, RoutedEventArgs e = null)
    {
        ApplicationInsights.TrackEvent(StringResources.GetString(18992));

        var deviceFolder = DisplayedFolder;
        if (deviceFolder == null)
        {
            ResetView();
            return;
        }

        try
        {
            try
            {
                // A request with true is sent before retrieval, and the same request with false is
                // sent in finally. The false request therefore goes out even when retrieval fails
                // or is cancelled.
                if (AndroidClient != null)
                    await AndroidClient.SendAsync(new AndroidRequest(StringResources.GetString(19095), new object[] { StringResources.GetString(19131), true }));

                await deviceFolder.RetrieveChildrenAsync(true);
                RefreshEntries(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception);
            }
        }
        finally
        {
            if (AndroidClient != null)
                await AndroidClient.SendAsync(new AndroidRequest(StringResources.GetString(19095), new object[] { StringResources.GetString(19131), false }));
        }
    }

    private async Task ImportIntoFolderAsync(bool pickFolder, DeviceFolder destination)
    {
        if (activeOperation != null) return;

        if (!DetermineLicenseValid())
        {
            await ShowTrialModeDialogAsync();
            return;
        }

        IEnumerable<string> sourcePaths;
        // Picks either one folder or several files. Cancelling the picker (null) or choosing
        // nothing returns without importing.
        if (pickFolder)
        {
            var folderPath = await GetDestinationFolderPath(StringResources.GetString(18634), PickerLocationId.Desktop);
            if (folderPath == null) return;
            sourcePaths = new[] { folderPath };
        }
        else
        {
            var filePaths = await PickFilePaths(StringResources.GetString(18634), PickerLocationId.Desktop);
            if (filePaths == null || !filePaths.Any()) return;
            sourcePaths = filePaths;
        }

        await CreateEntriesAsync(sourcePaths.ToList(), destination);
    }

    private async Task CreateFolderAsync(bool openCreatedFolder)
    {
        if (!DetermineLicenseValid())
        {
            await ShowTrialModeDialogAsync();
            return;
        }

        var parentFolder = GetActionableFolder();
        // Nothing happens when there is no actionable folder or it is root or read-only.
        if (parentFolder == null || parentFolder.IsRoot || parentFolder.IsReadOnly) return;

        var folderName = await OpenFolderCreatorAsync();
        if (folderName == null || string.IsNullOrWhiteSpace(folderName)) return;

        // When openCreatedFolder is set and creation succeeded, the new folder is opened.
        // Otherwise the current listing is refreshed.
        var createdFolder = await parentFolder.CreateSubFolderAsync(folderName);
        if (createdFolder != null & openCreatedFolder)
            NavigateToFolder(createdFolder);
        else
            RefreshEntries(false);
    }

    /// <summary>
    /// Handles key presses on the entries grid.
    /// </summary>
    private async void FilesPage_KeyDown(object? sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            // Enter opens a folder only when exactly one item is selected and it is a folder.
            // Otherwise it falls through to the property refresh below.
            if (entriesGrid.SelectedItems.Count == 1 &&
                entriesGrid.SelectedItem is DeviceFolder deviceFolder)
            {
                NavigateToFolder(deviceFolder);
                e.Handled = true;
                return;
            }
        }

        // Delete passes every selected entry to MoveEntriesAsync, but only when the setting allows
        // it.
        if (e.Key == Windows.System.VirtualKey.Delete && KeyboardDeleteFilesFilesTabEnabled)
        {
            await MoveEntriesAsync(entriesGrid.SelectedItems.OfType<IDeviceEntry>().ToList());
            e.Handled = true;
            return;
        }

        RaiseAllPropertiesChanged();
    }

    private async void DualListView_DragDropInfo_Drop(object sender, DragEventArgs e)
    {
        // The drop is marked handled before any checks, so it does not bubble up even when it is
        // ignored.
        e.Handled = true;

        if (activeOperation != null) return;
        // The target folder is the DataContext of the element the items were dropped on.
        if ((sender as FrameworkElement)?.DataContext is not DeviceFolder deviceFolder) return;
        if (!e.DataView.Contains(StandardDataFormats.StorageItems)) return;

        var storageItems = await e.DataView.GetStorageItemsAsync();
        if (storageItems.Count == 0) return;

        ApplicationInsights.TrackEvent($"{nameof(FilesFeaturePage)}.{nameof(DualListView_DragDropInfo_Drop)}");

        var storagePaths = new List<string>();
        // Files with blank paths are skipped, and folder paths are taken as they are. File paths
        // come before folder paths in the list.
        storagePaths.AddRange(storageItems.OfType<StorageFile>().Where(x => !string.IsNullOrWhiteSpace(x.Path)).Select(x => x.Path));
        storagePaths.AddRange(storageItems.OfType<StorageFolder>().Select(x => x.Path));

        await CreateEntriesAsync(storagePaths, deviceFolder);
    }
}
