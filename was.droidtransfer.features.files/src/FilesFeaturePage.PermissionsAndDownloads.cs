/*
 * After the page loads, this code checks whether the Android device grants access to non-media
 * files and, if not, shows a permissions dialog and polls until access appears. Several download
 * buttons choose a set of device entries and pass it to one core routine. That routine allows only
 * one transfer at a time through `activeOperation` and `lockObject`. It checks the connection and
 * license, picks a destination, and tells the device that AFC commands are in use for the length
 * of the transfer. Expanding a tree folder fetches the children of each of its subfolders.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;
using was.android.connect.common;
using was.android.communication.client;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.transfer;
using was.azure.applicationinsights;
using was.droidtransfer.features.settings;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.UI.Xaml.Shapes;
using Windows.System;
using was.droidtransfer.features.dialogs;
using Microsoft.UI.Text;
using Windows.UI.Text;

namespace was.droidtransfer.features.files
{
    public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
    {
        private async Task OnPageLoaded(AndroidClient androidClient)
        {
            permissionsDialog.Loaded -= OnUnloadedAsync;

            isInitialized = true;

            // The check runs only on Android version 31 or later, and only while the user has not
            // turned the dialog off with its do-not-show-again option.
            if (AndroidClient.AndroidVersion >= 31 && !permissionsDialog.DoNotShowAgain)
            {
                var fullFilesAccess = await fileService.DetermineAccessToNonMediaFilesAsync(false);

                if (!fullFilesAccess)
                {
                    errorInfoBar.IsOpen = true;

                    if (await ContentDialogManager.TryShowAsync(permissionsDialog, ContentDialogPlacement.Popup, false, default) == ContentDialogResult.Primary)
                    {
                        ApplicationInsights.TrackTrace("TellMeMoreClicked", SeverityLevel.Information);

                        await RequestFullFilesPermissionsContentDialog.RequestFullFilesPermissionsAsync(androidClient);

                        // Each pass that reaches this line increments `loadToken`, so any earlier
                        // polling loop sees a mismatch with its own `localVersion` and stops.
                        var localVersion = ++loadToken;

                        // The loop checks access up to 6 times, 5 seconds apart, which gives the
                        // user about 30 seconds. It ends early if the page becomes inactive.
                        for (var executeCounter = 0; localVersion == loadToken && executeCounter < 6 && isPageActive; executeCounter++)
                        {
                            await Task.Delay(5000);

                            // The token is checked again after the delay because another load may
                            // have started during the wait.
                            if (localVersion != loadToken)
                            {
                                break;
                            }

                            fullFilesAccess = await fileService.DetermineAccessToNonMediaFilesAsync(true);

                            if (fullFilesAccess)
                            {
                                // The access check is also awaited, so the token is checked once
                                // more before the view is touched.
                                if (localVersion != loadToken)
                                {
                                    break;
                                }

                                // When access is found, the error bar is hidden and the view is
                                // reset, which ends the polling.
                                errorInfoBar.IsOpen = false;
                                ResetView();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The grid selection is downloaded. If nothing is selected, every entry in the grid is
        /// downloaded. If the grid is empty, nothing happens.
        /// </summary>
        private async void OnBtnDownloadToPC_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent($"Files_{nameof(OnBtnDownloadToPC_Click)}");

            var selectedFilesAndDirs = entriesGrid.SelectedItems.OfType<IDeviceEntry>().ToList();

            if (selectedFilesAndDirs.Count == 0)
            {
                selectedFilesAndDirs.AddRange(entriesGrid.Items.OfType<IDeviceEntry>());

                if (selectedFilesAndDirs.Count == 0)
                {
                    return;
                }
            }

            await DownloadToPC_TransferPaths_Core(selectedFilesAndDirs);
        }

        private async void OnBtnDownloadToPC_List_CI_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent($"Files_{nameof(OnBtnDownloadToPC_List_CI_Click)}");

            // This handler uses the data context of the clicked element. Only a `DeviceFolder`
            // item starts a download, and any other item is ignored.
            var clickSender = (e.OriginalSource as FrameworkElement);

            if (clickSender != null)
            {
                var selFile = clickSender.DataContext as DeviceFolder;

                if (selFile != null)
                {
                    await DownloadToPC_TransferPaths_Core(new List<IDeviceEntry> { selFile });
                }
            }
        }

        private async void OnBtnDownloadToPC_List_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent($"Files_{nameof(OnBtnDownloadToPC_List_Click)}");

            // The entries are chosen in this order: the grid selection, then the folder tree
            // selection, then every item in the grid.
            if (entriesGrid.SelectedItems.Count > 0)
            {
                await DownloadToPC_TransferPaths_Core(entriesGrid.SelectedItems.OfType<IDeviceEntry>().ToList());
            }
            else if (folderTree.SelectedItems.Count > 0)
            {
                await DownloadToPC_TransferPaths_Core(folderTree.SelectedItems.OfType<IDeviceEntry>().ToList());
            }
            else if (entriesGrid.Items.Count > 0)
            {
                await DownloadToPC_TransferPaths_Core(entriesGrid.Items.OfType<IDeviceEntry>().ToList());
            }
        }

        private async Task DownloadToPC_TransferPaths_Core(List<IDeviceEntry> transferEntries, bool selectSavePath = false)
        {
            if (transferEntries.Count == 0)
            {
                return;
            }

            // This first check without the lock exits before the folder picker opens if a transfer
            // is already running. The check is repeated under the lock because the awaits in
            // between let another click get through.
            if (activeOperation != null)
            {
                return;
            }

            var androidClient = AndroidClient;

            if (androidClient == null || !androidClient.IsConnected)
            {
                return;
            }

            if (!DetermineLicenseValid())
            {
                await ShowTrialModeDialogAsync(null);
                return;
            }

            isOperationCompleted = false;
            transferEntries = RemoveNestedEntries(transferEntries);

            var destinationPath = SettingsCopyToPCPage.SavePath;

            // The saved path from settings is used unless a picker is requested here or the
            // settings always require one. Cancelling the picker gives null and exits before any
            // operation is created.
            if (selectSavePath || SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
            {
                destinationPath = await GetDestinationFolderPath(StringResources.GetString(19474), PickerLocationId.Desktop);

                if (destinationPath == null)
                {
                    return;
                }
            }

            lock (lockObject)
            {
                // Only one caller can pass this test and create the operation, so concurrent
                // clicks cannot start two transfers.
                if (activeOperation != null)
                {
                    return;
                }

                var deviceTransfer = new FileTransferOperation();
                deviceTransfer.OverwriteExisting = SettingsCopyToPCPage.OverwriteExistingFiles;
                activeOperation = deviceTransfer;
            }

            try
            {
                if (androidClient.IsConnected)
                {
                    // The device is told that the PC uses AFC commands before the transfer starts.
                    // The finally block turns this off again.
                    await androidClient.SendAsync(new AndroidRequest(AndroidCommons.AndroidRequests_PcUsesAfcCommands, new object[] { "PcUsesAfc", true }));
                }

                activeOperation.OnProgressUpdated += OnFileOperationChanged;
                activeOperation.OnOperationFinished += OnFilesOperationCompleted;
                activeOperation.OnOperationStarted += OnOperationStarted;

                // Losing the connection during the transfer calls the cancel handler. The handler
                // is removed in finally, so later disconnects do not reach it.
                androidClient.OnDeviceConnectionLostEvent += OnCopyCancelRequested;

                await ((FileTransferOperation)activeOperation).StartTransfer(transferEntries, destinationPath);
            }
            catch (OperationCanceledException) { }
            catch (Exception error)
            {
                ApplicationInsights.TrackException(error);
            }
            finally
            {
                androidClient.OnDeviceConnectionLostEvent -= OnCopyCancelRequested;

                // Clearing `activeOperation` lets the next download start.
                activeOperation = null;

                // The flag is turned off only while the client is still connected, because a lost
                // connection cannot receive the request.
                if (androidClient.IsConnected)
                {
                    await androidClient.SendAsync(new AndroidRequest(AndroidCommons.AndroidRequests_PcUsesAfcCommands, new object[] { "PcUsesAfc", false }));
                }
            }
        }

        private async void OnTvDeviceContentExpanding(TreeView sender, TreeViewExpandingEventArgs args)
        {
            // The children of each subfolder are fetched one at a time, so each await finishes
            // before the next folder is asked.
            if (args.Item is DeviceFolder parentDeviceFolder)
            {
                foreach (var deviceFolder in parentDeviceFolder.OfType<DeviceFolder>())
                {
                    await deviceFolder.RetrieveChildrenAsync(false);
                }
            }
        }
    }
}
