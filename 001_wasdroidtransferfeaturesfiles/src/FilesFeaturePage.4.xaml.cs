using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.transfer;
using was.droidtransfer.features.settings;
using was.winui.microsoft.store.common;
using was.winui.microsoft.store;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features.files;

public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged, IComponentConnector
{
    private async void LoadFeature(object argument)
    {
        base.FeatureLoadStatus = EFeatureLoadStatus.LoadingBegin;
        AndroidClient androidClient = argument as AndroidClient;
        if (androidClient == null)
        {
            base.FeatureLoadStatus = EFeatureLoadStatus.LoadingFailed;
            return;
        }
        // Sends the same request with true before loading and with false in the finally block, so
        // the false request is sent on success, failure, cancellation and the early return below.
        await androidClient.SendAsync(new AndroidRequest(StringResources.GetString(16706), new object[] { StringResources.GetString(17758), true }));
        try
        {
            try
            {
                // A false result marks the load as failed. An exception leaves the status at
                // LoadingBegin, because neither catch block sets it.
                if (!await SingletonHolder091.LoadFoldersAsync(FolderListProvider.GetFolderList(this), androidClient))
                {
                    base.FeatureLoadStatus = EFeatureLoadStatus.LoadingFailed;
                    return;
                }
                // Default state is applied on the UI thread, and the success status is set without
                // waiting for that work to run.
                DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(ApplyDefaultState));
                base.FeatureLoadStatus = EFeatureLoadStatus.LoadingSuccess;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex, null);
            }
        }
        finally
        {
            await androidClient.SendAsync(new AndroidRequest(StringResources.GetString(16706), new object[] { StringResources.GetString(17758), false }));
        }
    }

    /// <summary>
    /// Runs on every visit. The finally block records the current show-hidden setting, so the next
    /// visit refreshes only when that setting has changed since this one.
    /// </summary>
    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        isPageActive = true;
        base.OnNavigatedTo(e);
        try
        {
            if ((base.AndroidClient != null) && (base.FeatureLoadStatus == EFeatureLoadStatus.LoadingSuccess))
            {
                if (FolderCollectionProvider.GetFolders(this).Any(DelegateCache.Instance.IsExpandableFolder))
                {
                    // The Tag marks that the bar was already opened once, so it is not reopened on
                    // later visits after the user closes it.
                    if (statusInfoBar.Tag == null)
                    {
                        statusInfoBar.IsOpen = true;
                        statusInfoBar.Tag = true;
                    }
                }
                else if (!isInitialized && permissionsDialog.IsLoaded)
                {
                    await SingletonHolder093.ShowPermissionsAsync(this, base.AndroidClient);
                }
            }
            FolderListSettings.Apply(FolderListProvider.GetFolderList(this), FeatureFlags2.GetCurrent());
            if (FeatureFlags.FilesModified)
            {
                FeatureFlags.FilesModified = false;
                // The flag is cleared even when loading has not succeeded, so a pending
                // modification is dropped rather than replayed after a later load.
                if (base.FeatureLoadStatus == EFeatureLoadStatus.LoadingSuccess)
                {
                    PageRefresher.Refresh(this);
                    return;
                }
            }
            // Refreshes when the show-hidden setting differs from the value recorded on the
            // previous visit. The early return above skips this check, but the finally block still
            // updates the recorded value.
            if (isFirstLaunch != SingletonHolder094.GetShowHidden(FolderListProvider.GetFolderList(this)))
            {
                PageRefresher.Refresh(this);
            }
        }
        finally
        {
            isFirstLaunch = SingletonHolder094.GetShowHidden(FolderListProvider.GetFolderList(this));
        }
    }

    /// <summary>
    /// Handlers are detached one for one with the ones attached, so a finished operation raises no
    /// further events into this page. Import operations also carry a progress handler.
    /// </summary>
    private async void OnFilesOperationCompleted(object sender, FilesOperationEventArgs e)
    {
        IFilesOperation operation = sender as IFilesOperation;
        if (operation != null)
        {
            SingletonHolder095.RemoveChangedHandler(operation, new FilesOperationEventHandler(OnFileOperationChanged));
            SingletonHolder096.RemoveFailedHandler(operation, new FilesOperationEventHandler(OnFileOperationFailed));
            SingletonHolder097.RemoveStartedHandler(operation, new FilesOperationEventHandler(OnOperationStarted));
            FilesImportOperation filesImportOperation = operation as FilesImportOperation;
            if (filesImportOperation != null)
            {
                SingletonHolder098.RemoveProgressHandler(filesImportOperation, new FilesOperationEventHandler(OnTransferProgressChanged));
            }
        }
        copyProgressController.Reset();
        // The progress area is reset first, then the command bar is given a forced relayout and an
        // explicit UpdateLayout, so the bar shrinks back before any dialog appears.
        await FeaturePage.ForceRelayoutAsync(commandBar, 400, true);
        commandBar?.UpdateLayout();
        // Dialogs and the rating request appear only while the phone is still connected. The
        // telemetry trace below is sent in every case.
        if (base.AndroidClient?.IsConnected ?? false)
        {
            // The completion or failure dialog needs both the user setting and a destination. Any
            // status other than Finished or FinishedWithError shows no dialog.
            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
            {
                string text = SingletonHolder099.GetDestination(e);
                if (text != null)
                {
                    if (SingletonHolder100.GetStatus(e) == FilesOperationStatus.Finished)
                    {
                        CopyCompleteContentDialog copyCompleteContentDialog = new CopyCompleteContentDialog(base.XamlRoot, false)
                        {
                            DestinationSaveLocation = text
                        };
                        if (sender is FileTransferOperation fileTransferOperation)
                        {
                            string copyCompleteMessage = FeaturePage.CreateCopyCompleteMessage(SingletonHolder101.IsWriteOperation(fileTransferOperation), SingletonHolder102.IsWriteFailureOperation(fileTransferOperation), SingletonHolder103.GetPlatformName(), SingletonHolder104.GetFolderName());
                            if (copyCompleteMessage != null)
                            {
                                copyCompleteContentDialog.CopyCompleteMessage = copyCompleteMessage;
                            }
                        }
                        await ContentDialogManager.TryShowAsync(copyCompleteContentDialog, ContentDialogPlacement.Popup, false, default(CancellationToken));
                    }
                    else if (SingletonHolder100.GetStatus(e) == FilesOperationStatus.FinishedWithError)
                    {
                        await ContentDialogManager.TryShowAsync(new CopyFailureContentDialog(base.XamlRoot)
                        {
                            ErrorInformation = SingletonHolder105.GetErrorInformation(e) ?? ""
                        }, ContentDialogPlacement.Popup, false, default(CancellationToken));
                    }
                }
            }
            // The rating request depends only on a successful copy with a destination, not on the
            // completion-message setting, so it is made even when that dialog is turned off.
            if (SingletonHolder100.GetStatus(e) == FilesOperationStatus.Finished && SingletonHolder099.GetDestination(e) != null)
            {
                await StoreRatings.RequestUserRatingAsync();
            }
        }
        // Every status except FinishedWithError, including cancellation, is recorded as Finished.
        ApplicationInsights.TrackTrace(StringResources.GetString(17918), SeverityLevel.Information, new Dictionary<string, string>
        {
            [StringResources.GetString(17433)] = Enum.GetName(typeof(ECopyStatus), (SingletonHolder100.GetStatus(e) == FilesOperationStatus.FinishedWithError) ? ECopyStatus.FinishedWithError : ECopyStatus.Finished) ?? StringResources.GetString(17455)
        });
    }

    private async void OnOperationStarted(object sender, FilesOperationEventArgs e)
    {
        isOperationCompleted = false;
        // Checks whether the progress area was collapsed before it is made visible. That prior
        // state decides how the command bar is relaid out.
        bool flag = copyProgressController.Visibility == Visibility.Collapsed;
        copyProgressController.ProgressString = SingletonHolder106.GetQuery(e);
        copyProgressController.Visibility = Visibility.Visible;
        await FeaturePage.ForceRelayoutAsync(commandBar, -1, flag);
    }

    private async void OnFileOperationChanged(object sender, FilesOperationEventArgs e)
    {
        if (SingletonHolder100.GetStatus(e) == FilesOperationStatus.Running)
        {
            bool flag = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = SingletonHolder107.GetProgressMaximum(e);
            copyProgressController.ProgressValue = SingletonHolder108.GetProgressValue(e);
            copyProgressController.ProgressString = SingletonHolder106.GetQuery(e);
            await FeaturePage.ForceRelayoutAsync(commandBar, -1, flag);
            // The file extension in the progress text marks the Photos or Music feature as
            // modified, so that feature refreshes on its next visit. Images and videos both set
            // the Photos flag.
            if ((sender is FilesTransfer || sender is FilesImportOperation) && !string.IsNullOrWhiteSpace(SingletonHolder106.GetQuery(e)))
            {
                string text = Path.GetExtension(SingletonHolder106.GetQuery(e))?.ToLower();
                // A Length of 1 is a bare ".", which carries no real extension.
                if (text != null && text.Length > 1)
                {
                    if (MediaFileExtensions.IsSupportedImageExtension(text))
                    {
                        FeatureFlags.PhotosModified = true;
                    }
                    else if (MediaFileExtensions.IsSupportedVideoExtension(text))
                    {
                        FeatureFlags.PhotosModified = true;
                    }
                    else if (MediaFileExtensions.IsSupportedAudioExtension(text))
                    {
                        FeatureFlags.MusicModified = true;
                    }
                }
            }
        }
        else if (SingletonHolder100.GetStatus(e) == FilesOperationStatus.Preparing)
        {
            DeviceFile deviceFile = SingletonHolder109.GetItem(e) as DeviceFile;
            if (deviceFile != null)
            {
                DeviceFolder deviceFolder = SingletonHolder110.GetFolder(deviceFile);
                if (deviceFolder != null)
                {
                    SingletonHolder111.Invalidate(deviceFolder);
                    if (CurrentFolderProvider.GetCurrentFolder(this) == deviceFolder)
                    {
                        CurrentFolderSetter.SetActive(this, false);
                    }
                    return;
                }
            }
            DeviceFolder deviceFolder2 = SingletonHolder109.GetItem(e) as DeviceFolder;
            if (deviceFolder2 == null)
            {
                return;
            }
            // A transfer out of a folder leaves its cache intact. The page only navigates to the
            // folder's own path again when that folder is open.
            if (sender is FilesTransfer)
            {
                if (CurrentFolderProvider.GetCurrentFolder(this) == deviceFolder2)
                {
                    FolderNavigator.NavigateTo(this, SingletonHolder112.GetPath(deviceFolder2));
                }
                return;
            }
            SingletonHolder111.Invalidate(deviceFolder2);
            if (CurrentFolderProvider.GetCurrentFolder(this) == deviceFolder2)
            {
                CurrentFolderSetter.SetActive(this, false);
            }
        }
        else
        {
            bool flag = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.ProgressString = SingletonHolder106.GetQuery(e);
            copyProgressController.Visibility = Visibility.Visible;
            await FeaturePage.ForceRelayoutAsync(commandBar, -1, flag);
        }
    }

    protected override async void OnFileDownload(object P_0, RoutedEventArgs P_1)
    {
        ApplicationInsights.TrackEvent(StringResources.GetString(17531), null);
        DeviceFolder selectedDeviceFolder = SelectedFolderProvider.GetSelectedFolder(this);
        if (selectedDeviceFolder == null)
        {
            return;
        }
        // The false argument downloads to the default location. OnFileSaveAs passes true so the
        // user can choose where. Both methods do nothing when no folder is selected.
        await SingletonHolder113.DownloadFolderAsync(this, selectedDeviceFolder, false);
    }

    protected override async void OnFileSaveAs(object P_0, RoutedEventArgs P_1)
    {
        ApplicationInsights.TrackEvent(StringResources.GetString(17589), null);
        DeviceFolder selectedDeviceFolder = SelectedFolderProvider.GetSelectedFolder(this);
        if (selectedDeviceFolder == null)
        {
            return;
        }
        await SingletonHolder113.DownloadFolderAsync(this, selectedDeviceFolder, true);
    }
}
