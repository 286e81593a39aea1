/*
 * Runs the files page's load and navigation lifecycle and turns file operation events into
 * progress display, result dialogs and telemetry. Loading initializes the file service against an
 * Android client, wrapped in a pair of device requests that differ only in a trailing true/false
 * flag. It then queues the default view onto the UI thread. On each navigation the page re-reads
 * the hidden-files setting and resets the view when files were flagged as modified or that setting
 * changed. Start and progress events show the copy progress controller and force a command bar
 * relayout. Completion detaches the handlers, resets the controller, shows dialogs and records a
 * trace.
 */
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
using was.winui.microsoft.store;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features.files;

public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged, IComponentConnector
{
    /// <summary>
    /// Declared async void, so callers cannot await it and learn the outcome only through
    /// FeatureLoadStatus. Any argument that is not an AndroidClient, including null, ends in Error
    /// before the device is contacted.
    /// </summary>
    public async void LoadFeatureData(object argument)
    {
        base.FeatureLoadStatus = EFeatureLoadStatus.Loading;
        AndroidClient androidClient = argument as AndroidClient;
        if (androidClient == null)
        {
            base.FeatureLoadStatus = EFeatureLoadStatus.Error;
            return;
        }
        // Once this call returns, the matching request with false in the finally block runs on
        // every later path, including the early return and caught exceptions.
        await androidClient.SendAsync(new AndroidRequest(StringResources.GetString(16706), new object[] { StringResources.GetString(17758), true }));
        try
        {
            try
            {
                // A false result marks the load as failed. An exception leaves the status at
                // Loading, because neither catch block sets it.
                if (!await fileService.InitializeAsync(androidClient))
                {
                    base.FeatureLoadStatus = EFeatureLoadStatus.Error;
                    return;
                }
                // ApplyDefaultState is queued rather than called inline, so it runs later on the
                // UI thread; Loaded is set right away and can be observed before the default state
                // is applied.
                DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(ApplyDefaultState));
                base.FeatureLoadStatus = EFeatureLoadStatus.Loaded;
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

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        isPageActive = true;
        base.OnNavigatedTo(e);
        try
        {
            // Only a page that has finished loading and has a client does the folder and
            // permission checks below.
            if ((base.AndroidClient != null) && (base.FeatureLoadStatus == EFeatureLoadStatus.Loaded))
            {
                // Folders holds groups, and each group is searched for DeviceFolder items. A
                // non-null Tag marks the info bar as already shown, so it opens on the first such
                // navigation only.
                if (Folders.Any(folder => folder.OfType<DeviceFolder>().Any()))
                {
                    if (statusInfoBar.Tag == null)
                    {
                        statusInfoBar.IsOpen = true;
                        statusInfoBar.Tag = true;
                    }
                }
                else if (!isInitialized && permissionsDialog.IsLoaded)
                {
                    await OnPageLoaded(base.AndroidClient);
                }
            }
            fileService.IncludeHiddenItems = FilesSettingsPage.ShowHiddenFiles;
            // The flag is cleared even when the page is not Loaded; in that case no reset comes
            // from it and only the hidden-items comparison below can reset the view.
            if (FeatureFlags.FilesModified)
            {
                FeatureFlags.FilesModified = false;
                if (base.FeatureLoadStatus == EFeatureLoadStatus.Loaded)
                {
                    ResetView();
                    return;
                }
            }
            // isFirstLaunch holds the IncludeHiddenItems value from the previous navigation. For
            // example, false last time and true now means the listing must be rebuilt. The finally
            // block updates it even after the early return above.
            if (isFirstLaunch != fileService.IncludeHiddenItems)
            {
                ResetView();
            }
        }
        finally
        {
            isFirstLaunch = fileService.IncludeHiddenItems;
        }
    }

    private async void OnFilesOperationCompleted(object sender, FilesOperationEventArgs e)
    {
        IFilesOperation operation = sender as IFilesOperation;
        if (operation != null)
        {
            // Unsubscribing with new delegate instances works because delegates compare equal by
            // target and method, so a finished operation stops calling back into this page.
            operation.OnProgressUpdated -= new FilesOperationEventHandler(OnFileOperationChanged);
            operation.OnOperationFinished -= new FilesOperationEventHandler(OnFilesOperationCompleted);
            operation.OnOperationStarted -= new FilesOperationEventHandler(OnOperationStarted);
            FilesImportOperation filesImportOperation = operation as FilesImportOperation;
            if (filesImportOperation != null)
            {
                filesImportOperation.RequiresOverwritePermission -= new FilesOperationEventHandler(OnOverwritePermissionRequired);
            }
        }
        copyProgressController.Reset();
        await FeaturePage.ForceRelayoutAsync(commandBar, 400, true);
        commandBar?.UpdateLayout();
        // Dialogs and the rating request are skipped once the device is no longer connected; the
        // trace at the end is still recorded.
        if (base.AndroidClient?.IsConnected ?? false)
        {
            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
            {
                // A null Path suppresses both dialogs, whatever the status.
                string text = e.Path;
                if (text != null)
                {
                    if (e.Status == FilesOperationStatus.Finished)
                    {
                        CopyCompleteContentDialog copyCompleteContentDialog = new CopyCompleteContentDialog(base.XamlRoot, false)
                        {
                            DestinationSaveLocation = text
                        };
                        // Processed and failed counts are used only for FileTransferOperation
                        // senders, and a null message leaves the dialog's own text in place.
                        if (sender is FileTransferOperation fileTransferOperation)
                        {
                            string copyCompleteMessage = FeaturePage.CreateCopyCompleteMessage(fileTransferOperation.ProcessedCount, fileTransferOperation.FailedCount, "file".ResourceString(), "files".ResourceString());
                            if (copyCompleteMessage != null)
                            {
                                copyCompleteContentDialog.CopyCompleteMessage = copyCompleteMessage;
                            }
                        }
                        await ContentDialogManager.TryShowAsync(copyCompleteContentDialog, ContentDialogPlacement.Popup, false, default(CancellationToken));
                    }
                    else if (e.Status == FilesOperationStatus.FinishedWithError)
                    {
                        // A null error is replaced by an empty string so the dialog always gets a
                        // string.
                        await ContentDialogManager.TryShowAsync(new CopyFailureContentDialog(base.XamlRoot)
                        {
                            ErrorInformation = e.Error ?? ""
                        }, ContentDialogPlacement.Popup, false, default(CancellationToken));
                    }
                }
            }
            // The rating request does not depend on DisplayCopyCompleteMessage, only on a finished
            // status with a path.
            if (e.Status == FilesOperationStatus.Finished && e.Path != null)
            {
                await StoreRatings.RequestUserRatingAsync();
            }
        }
        // Every status except FinishedWithError, including cancellation, is recorded as OK.
        ApplicationInsights.TrackTrace(StringResources.GetString(17918), SeverityLevel.Information, new Dictionary<string, string>
        {
            [StringResources.GetString(17433)] = Enum.GetName(typeof(ECopyStatus), (e.Status == FilesOperationStatus.FinishedWithError) ? ECopyStatus.ErrorsDetected : ECopyStatus.OK) ?? StringResources.GetString(17455)
        });
    }

    private async void OnOperationStarted(object sender, FilesOperationEventArgs e)
    {
        isOperationCompleted = false;
        // Visibility is captured before it is changed, so ForceRelayoutAsync can tell whether the
        // controller just appeared.
        bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
        copyProgressController.ProgressString = e.Title;
        copyProgressController.Visibility = Visibility.Visible;
        await FeaturePage.ForceRelayoutAsync(commandBar, -1, wasCollapsed);
    }

    private async void OnFileOperationChanged(object sender, FilesOperationEventArgs e)
    {
        // Running updates the progress bar, Preparing refreshes folder views, and any other status
        // only updates the title and visibility.
        if (e.Status == FilesOperationStatus.Running)
        {
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            // The maximum is set before the value so the new progress is taken against the new
            // range.
            copyProgressController.ProgressMaximumValue = e.ProgressTarget;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = e.Title;
            await FeaturePage.ForceRelayoutAsync(commandBar, -1, wasCollapsed);
            // For transfers and imports the title is treated as a file name. For example,
            // "IMG_1.JPG" gives ".jpg"; if that is a supported image type, the photos flag is set.
            // The length check rejects a lone ".".
            if ((sender is FilesTransfer || sender is FilesImportOperation) && !string.IsNullOrWhiteSpace(e.Title))
            {
                string extension = Path.GetExtension(e.Title)?.ToLower();
                if (extension != null && extension.Length > 1)
                {
                    if (MediaFileExtensions.IsSupportedImageExtension(extension))
                    {
                        FeatureFlags.PhotosModified = true;
                    }
                    else if (MediaFileExtensions.IsSupportedVideoExtension(extension))
                    {
                        FeatureFlags.PhotosModified = true;
                    }
                    else if (MediaFileExtensions.IsSupportedAudioExtension(extension))
                    {
                        FeatureFlags.MusicModified = true;
                    }
                }
            }
        }
        else if (e.Status == FilesOperationStatus.Preparing)
        {
            // A file entry invalidates its parent folder, which is redrawn only if it is
            // displayed. The method returns whether or not that folder is shown.
            DeviceFile deviceFile = e.Entry as DeviceFile;
            if (deviceFile != null)
            {
                DeviceFolder deviceFolder = deviceFile.Parent;
                if (deviceFolder != null)
                {
                    deviceFolder.Invalidate();
                    if (GetCurrentFolder() == deviceFolder)
                    {
                        OnDisplayedFolderUpdated(false);
                    }
                    return;
                }
            }
            DeviceFolder entryFolder = e.Entry as DeviceFolder;
            if (entryFolder == null)
            {
                return;
            }
            // For FilesTransfer, a folder entry triggers navigation to it when it is current,
            // without invalidating it here; other senders invalidate it and refresh the display.
            if (sender is FilesTransfer)
            {
                if (GetCurrentFolder() == entryFolder)
                {
                    NavigateToFolder(entryFolder);
                }
                return;
            }
            entryFolder.Invalidate();
            if (GetCurrentFolder() == entryFolder)
            {
                OnDisplayedFolderUpdated(false);
            }
        }
        else
        {
            // Progress value and maximum are left unchanged in this branch.
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.ProgressString = e.Title;
            copyProgressController.Visibility = Visibility.Visible;
            await FeaturePage.ForceRelayoutAsync(commandBar, -1, wasCollapsed);
        }
    }

    private async void OnFileDownload(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(StringResources.GetString(17531), null);
        // When no actionable folder exists, only the telemetry event is recorded.
        DeviceFolder selectedDeviceFolder = GetActionableFolder();
        if (selectedDeviceFolder == null)
        {
            return;
        }
        // Save As below differs only in its telemetry event and the true passed here, which this
        // page passes for Save As.
        await DownloadToPC_TransferPaths_Core(new List<IDeviceEntry> { selectedDeviceFolder }, false);
    }

    private async void OnFileSaveAs(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(StringResources.GetString(17589), null);
        DeviceFolder selectedDeviceFolder = GetActionableFolder();
        if (selectedDeviceFolder == null)
        {
            return;
        }
        await DownloadToPC_TransferPaths_Core(new List<IDeviceEntry> { selectedDeviceFolder }, true);
    }
}
