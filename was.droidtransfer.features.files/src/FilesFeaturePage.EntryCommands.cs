/*
 * Runs the page's entry commands. App-bar and flyout handlers log a telemetry event and hand off
 * to import, download or navigation helpers, while CreateEntriesAsync and MoveEntriesAsync drive
 * one long-running file operation. Both operations share the activeOperation field, guarded by
 * lockObject, so neither can start while the other runs. Each checks the license first, sends an
 * AndroidClient request with true before the work and with false in finally, hooks the start,
 * progress and finish events, then invalidates and reloads the folder view. Cancellation is
 * swallowed, and other exceptions are tracked but not rethrown.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.transfer;

namespace was.droidtransfer.features.files
{
    public sealed partial class FilesFeaturePage : FeaturePage
    {
        /// <summary>
        /// Imports the given paths into folder; an empty list returns before any license check or
        /// dialog.
        /// </summary>
        private async Task CreateEntriesAsync(List<string> paths, DeviceFolder folder)
        {
            if (paths.Count == 0)
            {
                return;
            }

            if (!DetermineLicenseValid())
            {
                await ShowTrialModeDialogAsync(null);
                return;
            }

            // The check and the assignment happen under the lock, so two concurrent calls cannot
            // both create an operation. A call that loses returns before the try block, so its
            // finally never clears the operation that is still running.
            lock (lockObject)
            {
                if (activeOperation != null)
                {
                    return;
                }

                activeOperation = new FilesImportOperation();
            }

            try
            {
                if (AndroidClient != null)
                {
                    // Sent before the events are hooked; the matching request with false in
                    // finally is sent even after a failure or cancellation.
                    await AndroidClient.SendAsync(new AndroidRequest(StringResources.GetString(18189), new object[] { StringResources.GetString(18286), true }));
                }

                activeOperation.OnProgressUpdated += OnFileOperationChanged;
                activeOperation.OnOperationFinished += OnFilesOperationCompleted;
                activeOperation.OnOperationStarted += OnOperationStarted;
                ((FilesImportOperation)activeOperation).RequiresOverwritePermission += OnOverwritePermissionRequired;
                await ((FilesImportOperation)activeOperation).ImportAsync(paths, folder);

                // A null folder skips invalidation. The view reloads only when the target is the
                // displayed folder, so importing elsewhere leaves the current list as it is.
                folder?.Invalidate();
                if (DisplayedFolder == folder)
                {
                    ReloadCurrentFolder();
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
            }
            finally
            {
                // Cleared in finally so that a failed or cancelled import still lets the next
                // operation start.
                activeOperation = null;
                if (AndroidClient != null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(StringResources.GetString(18189), new object[] { StringResources.GetString(18286), false }));
                }
            }
        }

        private async void UIElement_OnAppBarButtonDeleteDevice(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("FilesFeaturePage.UIElement_OnAppBarButtonDeleteDevice");
            // Passes false where the send handlers pass true; all three target the folder returned
            // by GetActionableFolder.
            await ImportIntoFolderAsync(false, GetActionableFolder());
        }

        /// <summary>
        /// LocalDevice Send Button
        /// Initiate send from the Computer
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void UIElement_OnAppBarButtonSend(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("FilesFeaturePage.UIElement_OnAppBarButtonSend");
            await ImportIntoFolderAsync(true, GetActionableFolder());
        }

        private async void UIElement_OnFlyoutItemButtonSend(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("FilesFeaturePage.UIElement_OnFlyoutItemButtonSend");
            await ImportIntoFolderAsync(true, GetActionableFolder());
        }

        /// <summary>
        /// Transfers the given entries, but only after the user confirms in a dialog.
        /// </summary>
        private async Task MoveEntriesAsync(List<IDeviceEntry> deviceEntries)
        {
            if (!DetermineLicenseValid())
            {
                await ShowTrialModeDialogAsync(null);
                return;
            }

            // Removes every entry for which IsVisibleEntry returns true, changing the caller's own
            // list. If none remain, or an operation is already running, nothing happens.
            deviceEntries.RemoveAll(IsVisibleEntry);
            if (deviceEntries.Count == 0 || activeOperation != null)
            {
                return;
            }

            // Any result other than the primary button cancels the move.
            if (await ContentDialogManager.TryShowAsync(createDialog, ContentDialogPlacement.Popup, false, default) != ContentDialogResult.Primary)
            {
                return;
            }

            // Checked again under the lock because another operation may have started while the
            // dialog was open.
            lock (lockObject)
            {
                if (activeOperation != null)
                {
                    return;
                }

                // The tree selection is cleared inside the lock, only after this call has claimed
                // the operation slot.
                folderTree.SelectedItems.Clear();
                activeOperation = new FilesTransfer();
            }

            try
            {
                if (AndroidClient != null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(StringResources.GetString(18096), new object[] { StringResources.GetString(20466), true }));
                }

                activeOperation.OnProgressUpdated += OnFileOperationChanged;
                activeOperation.OnOperationFinished += OnFilesOperationCompleted;
                activeOperation.OnOperationStarted += OnOperationStarted;
                await ((FilesTransfer)activeOperation).TransferAsync(deviceEntries);

                // Unlike import, the displayed folder is invalidated and reloaded whenever the
                // transfer completes, because no target folder is passed in to compare against.
                DisplayedFolder?.Invalidate();
                ReloadCurrentFolder();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
            }
            finally
            {
                activeOperation = null;
                // Raised after the operation is cleared, so bound properties see that no operation
                // is active.
                RaiseAllPropertiesChanged();
                if (AndroidClient != null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(StringResources.GetString(18096), new object[] { StringResources.GetString(20466), false }));
                }
            }
        }

        /// <summary>
        /// Wird gerufen wenn in der Liste ausgewählte Objekte kopiert werden sollen.
        /// Copy-Button wurde geklickt
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void UIElement_OnAppBarButtonCopy(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("FilesFeaturePage.UIElement_OnAppBarButtonCopy");
            // OfType drops selected items that are not IDeviceEntry, so the download runs only
            // when at least one real entry is selected.
            List<IDeviceEntry> entries =
                entriesGrid.SelectedItems.OfType<IDeviceEntry>()
                    .ToList();
            if (entries.Count > 0)
            {
                await DownloadToPC_TransferPaths_Core(entries);
            }
        }


        private async void UIElement_OnOpenOnDeviceButtonClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("FilesFeaturePage.UIElement_OnOpenOnDeviceButtonClicked");
            // Check we have valid event data
            if (e.OriginalSource is FrameworkElement element && element.DataContext is DeviceFolder folder)
            {
                // Only a clicked element whose DataContext is a DeviceFolder leads to navigation;
                // any other source is ignored.
                NavigateToFolder(folder);
            }
        }
    }
}
