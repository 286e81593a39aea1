/*
 * A feature page that shows the phone's clipboard entries in a grouped list and offers commands on
 * them: saving entries to files, putting one on the PC clipboard, sending the PC clipboard or an
 * entry to the phone, refreshing and clearing history. LoadFeatureData checks the helper version,
 * loads the clipboard and, only when that succeeds, registers for phone events; UnloadFeatureData
 * and the finalizer remove them. One export worker at a time is held in copyOperation, guarded by
 * copyOperationLock, and its events drive the progress control, the error flag and the closing
 * dialogs. Phone notifications may arrive off the UI thread, so those handlers re-post themselves
 * through DispatcherQueue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Windows.ApplicationModel.DataTransfer;
using ClipboardData = was.android.connect.common.clipboard.ClipboardData;
using War = was.android.connect.common;
using was.android.communication.client;
using was.azure.applicationinsights;
using was.droidtransfer.features.clipboard.controls;
using was.droidtransfer.features.clipboard.Properties;
using was.droidtransfer.features.clipboard.data;
using was.droidtransfer.features.clipboard.export;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.settings;


namespace was.droidtransfer.features.clipboard
{
    public sealed partial class ClipboardFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
    {

        #region Public members

        /// <summary>
        /// Raised by EnableCommandBarControls for DataViewSource and KeepCommandBarControlVisible,
        /// so XAML bindings re-read them after the collection changes.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Exposed for binding, since the constructor makes the page its own DataContext.
        /// </summary>
        public CollectionViewSource DataViewSource => dataViewSource;

        #endregion Public members


        #region Private members

        /// <summary>
        /// Grouped view whose Source is clipboardDataCollection. EnableCommandBarControls
        /// re-assigns it before notifying.
        /// </summary>
        private readonly CollectionViewSource dataViewSource;
        /// <summary>
        /// Every load appends the phone's current clipboard here, and LoadFeatureData clears it
        /// first.
        /// </summary>
        private readonly ClipboardDataCollection clipboardDataCollection;
        /// <summary>
        /// The running export, or null when idle. CreateCopyOperation sets it and
        /// CompleteCopyOperation clears it, both under copyOperationLock, and the cancel handlers
        /// read it.
        /// </summary>
        private ClipboardExportWorker? copyOperation = null;
        private readonly object copyOperationLock = new();
        /// <summary>
        /// Set by the worker's error event and reset by StartCopyOperation before each export.
        /// CopyOperation_OnAllItemsCopied reads it to choose the failure dialog and the logged
        /// status.
        /// </summary>
        private bool copyErrorOccurred = false;

        #endregion Private members

        #region Constructor / Destructor

        public ClipboardFeaturePage()
        {
            // The collection must exist before the view source that points at it. DataContext is
            // set before InitializeComponent so bindings resolve against the page.
            clipboardDataCollection = [];
            dataViewSource = new()
            {
                IsSourceGrouped = true,
                Source = clipboardDataCollection
            };
            DataContext = this;
            InitializeComponent();
            FeatureType = EDeviceFunctionality.Clipboard;
        }

        /// <summary>
        /// Removes the phone event handlers if a client is still attached when the page is
        /// finalized.
        /// </summary>
        ~ClipboardFeaturePage()
        {
            if (AndroidClient != null)
            {
                UnregisterClipboardEvents(AndroidClient);
            }
        }

        #endregion Constructor / Destructor

        #region IFeaturePage implementation

        /// <summary>
        /// Being async void, it reports failures through FeatureLoadStatus rather than to a caller.
        /// Status goes from Loading to Loaded even when the clipboard load returns false; in that
        /// case the page is shown but no phone events are registered.
        /// </summary>
        public async void LoadFeatureData(object dataExtract)
        {
            // Clearing first keeps a reload from mixing old entries with the new one.
            clipboardDataCollection.ClearAll();
            FeatureLoadStatus = EFeatureLoadStatus.Loading;
            var client = this.AndroidClient;
            // Both the client and the dispatcher are needed, the latter to show the content
            // afterwards.
            if (client == null || DispatcherQueue == null)
            {
                ApplicationInsights.TrackTrace("ClipBoardFeaturePage.LoadFeatureData", SeverityLevel.Error, new() { { "status", $"{nameof(client)} or {nameof(DispatcherQueue)} is null" } });
                FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }

            if (!IsClipboardSupportedByHelper()) // Can do this test since earlier version will return nothing.
            {
                ApplicationInsights.TrackTrace("ClipBoardFeaturePage.LoadFeatureData", SeverityLevel.Warning, new() { { "status", "Not supported by helper" } });
                FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }
            // LoadClipboardAsync sends its own on/off pair inside this one.
            _ = await client.SendAsync(new(RequestMethods.ChangeSubscription, [SubscriptionOperation.Activate, true]));
            // A cancellation is swallowed and leaves the status at Loading. Any other exception is
            // logged and sets Error.
            try
            {
                if (await LoadClipboardAsync(client))
                {
                    RegisterClipboardEvents(client);
                }
                FeatureLoadStatus = EFeatureLoadStatus.Loaded;
                DispatcherQueue.TryEnqueue(() => ShowClipboardContent());
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
                FeatureLoadStatus = EFeatureLoadStatus.Error;
            }
            finally
            {
                _ = await client.SendAsync(new(RequestMethods.ChangeSubscription, [SubscriptionOperation.Activate, false]));
            }
        }

        public void UnloadFeatureData()
        {
            // Does nothing while the status is Loading, leaving both handlers and status
            // unchanged.
            if (FeatureLoadStatus == EFeatureLoadStatus.Loading)
                return;
            var client = this.AndroidClient;

            if (client != null)
            {
                this.UnregisterClipboardEvents(client);
            }

            FeatureLoadStatus = EFeatureLoadStatus.Unloaded;
        }

        /// <summary>
        /// The helper (the phone's companion app) answers the clipboard requests from version 3.05 on.
        /// </summary>
        internal static bool IsClipboardSupportedByHelper() => AndroidClient.HelperVersion >= 3.05;

        #endregion IFeaturePage implementation

        #region Commands / events handlers

        /// <summary>
        /// Copies the selected entries to files, or every entry when none is selected.
        /// </summary>
        private async void CopyToPC(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_CopyToPC", null);
            var clipboardData = GetData();
            if (clipboardData.Count == 0)
                return;
            await StartCopyOperation(clipboardData);
        }

        /// <summary>
        /// Acts only when GetData yields exactly one entry: one selected item, or no selection and
        /// a single entry in the list.
        /// </summary>
        private void CopyToClipboard(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_CopyToClipboard", null);
            var clipboardData = GetData();
            if (clipboardData.Count == 1)
                SetPCClipboard(clipboardData[0]);
        }

        /// <summary>
        /// A per-item button, so the single-entry path of StartCopyOperation with its file picker
        /// is taken.
        /// </summary>
        private async void DataItemCommand_OnPCButtonTapped(object sender, ClipboardData e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_DataItemCommandOnPCButtonTapped", null);
            await StartCopyOperation(new() { e });
        }

        private void DataItemCommand_OnCopyTapped(object sender, ClipboardData e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_DataItemCommandOnCopyTapped", null);
            SetPCClipboard(e);
        }

        private async void RefreshClipboard(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_RefreshClipboard", null);
            if (AndroidClient == null)
                return;
            // On success the phone's current clipboard has been appended, and the bindings are
            // refreshed to show it.
            if (await LoadClipboardAsync(AndroidClient))
                EnableCommandBarControls();
        }

        private async void DataItemCommand_OnRefreshTapped(object sender, EventArgs e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_DataItemCommandOnRefreshTapped", null);
            if (AndroidClient == null)
                return;
            if (await LoadClipboardAsync(AndroidClient))
                EnableCommandBarControls();
        }

        #endregion Commands / events handlers

        #region Copy to PC processing.

        /// <summary>
        /// StartCopyOperation subscribes this only for the duration of the export, so a dropped
        /// phone cancels the running worker.
        /// </summary>
        private void ClipboardFeaturePage_OnDeviceConnectionLostEvent(object? sender, bool e)
        {
            copyOperation?.CancelOperation();
        }

        private void CopyProgressAppBarUserControl_OnCancelTapped(object? sender, EventArgs e)
        {
            copyOperation?.CancelOperation();
        }

        /// <summary>
        /// Creates the worker and wires its three events under the lock, returning null while
        /// another worker is set. CompleteCopyOperation must be called afterwards to undo both.
        /// </summary>
        private ClipboardExportWorker? CreateCopyOperation(List<ClipboardData> clipboardData)
        {
            lock (copyOperationLock)
            {
                if (copyOperation != null)
                    return null;
                copyOperation = new(clipboardData);
                copyOperation.OnStartCopyingItem += CopyOperation_OnStartCopyingItem;
                copyOperation.OnErrorCopyingItem += Clipboard_OnErrorCopyingItem;
                copyOperation.OnAllItemsCopied += CopyOperation_OnAllItemsCopied;
                return copyOperation;
            }
        }

        private async void CopyOperation_OnStartCopyingItem(object? sender, CopyEventArgs e)
        {
            // Must do it this way or widths will not be correctly determined.
            bool toggle = CopyProgressAppBarUserControl.Visibility == Visibility.Collapsed;
            CopyProgressAppBarUserControl.Visibility = Visibility.Visible;
            // The bar shows progress as item index over maximum index, with the item's title as
            // text.
            CopyProgressAppBarUserControl.ProgressMaximumValue = e.MaximumItemIndex;
            CopyProgressAppBarUserControl.ProgressValue = e.ItemIndex;
            CopyProgressAppBarUserControl.ProgressString = e.Title;
            // toggle, true only when the control was collapsed before this item, is passed on to
            // ForceRelayoutAsync.
            await FeaturePage.ForceRelayoutAsync(CommandBarElement, -1, toggle);
        }

        private void Clipboard_OnErrorCopyingItem(object? sender, EventArgs e)
        {
            copyErrorOccurred = true;
        }

        /// <summary>
        /// Resets the progress control, then acts only while the phone is still connected. If any
        /// item errored, it shows a failure dialog; for an OK status, it shows an optional
        /// completion dialog and may request a rating. The status is logged in every case.
        /// </summary>
        private async void CopyOperation_OnAllItemsCopied(object? sender, CopyEventArgs e)
        {
            CopyProgressAppBarUserControl.Reset();
            await FeaturePage.ForceRelayoutAsync(CommandBarElement, 400, true);
            CommandBarElement?.UpdateLayout();
            if (AndroidClient?.IsConnected ?? false)
            {
                if (copyErrorOccurred)
                {
                    // The dialog is not awaited, so the trace below is written without waiting for
                    // it.
                    _ = ContentDialogManager.TryShowAsync(new CopyFailureContentDialog(XamlRoot)
                    {
                        ErrorInformation = string.Format(Strings.ResourceText10, e.DestinationPath)
                    });
                }
                else
                {
                    if (e.CopyStatus == ECopyStatus.OK)
                    {
                        // sender is the finishing worker. Its counts feed both the message and the
                        // rating check.
                        var worker = sender as ClipboardExportWorker;
                        if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                        {
                            var dialog = new CopyCompleteContentDialog(XamlRoot, false)
                            {
                                DestinationSaveLocation = e.DestinationPath,
                            };
                            if (worker != null)
                            {
                                var msg = FeaturePage.CreateCopyCompleteMessage(worker, Strings.ClipboardItem, Strings.ClipboardItems);
                                // A null message leaves the dialog's default text in place.
                                if (msg != null)
                                    dialog.CopyCompleteMessage = msg;
                            }
                            _ = await ContentDialogManager.TryShowAsync(dialog);
                        }

                        // The rating request needs the worker's counts to show at least one
                        // success and no failure, for example 3 saved and 0 failed.
                        if (e.CopyStatus != ECopyStatus.Cancelled && worker != null && worker.SuccessCount > 0 && worker.FailureCount == 0)
                        {
                            await StoreRatings.RequestUserRatingAsync();
                        }
                    }
                }
            }
            // A flagged error is logged as Fail whatever status the worker reported. Enum.GetName
            // returns null for a value outside the enum, hence the fallback text.
            ApplicationInsights.TrackTrace("ClipboardFeaturePage", SeverityLevel.Information, new()
            {
                [nameof(e.CopyStatus)] = copyErrorOccurred ? nameof(ECopyStatus.Fail) : Enum.GetName(typeof(ECopyStatus), e.CopyStatus) ?? "Status is null."
            });
        }

        /// <summary>
        /// Detaches this worker's handlers and clears copyOperation only if it still holds this
        /// worker, so a different worker that is set is left alone.
        /// </summary>
        private void CompleteCopyOperation(ClipboardExportWorker operation)
        {
            lock (copyOperationLock)
            {
                operation.OnStartCopyingItem -= CopyOperation_OnStartCopyingItem;
                operation.OnErrorCopyingItem -= Clipboard_OnErrorCopyingItem;
                operation.OnAllItemsCopied -= CopyOperation_OnAllItemsCopied;
                if (copyOperation == operation)
                    copyOperation = null;
            }
        }

        #endregion Copy to PC processing.

        #region Synchronize PC clipboard with Android

        /// <summary>
        /// Text entries become plain text. Html entries carry both CF_HTML and plain text, so apps
        /// without HTML support can still paste text. Any other data type changes nothing.
        /// </summary>
        private static void SetPCClipboard(ClipboardData cd)
        {
            switch (cd.DataType)
            {
                case War.clipboard.ClipboardDataType.Text:
                    {
                        var datapkg = new DataPackage();
                        datapkg.SetText(cd.Text ?? string.Empty);
                        Clipboard.SetContent(datapkg);
                        break;
                    }
                case was.android.connect.common.clipboard.ClipboardDataType.Html:
                    {
                        var datapkg = new DataPackage();
                        datapkg.SetHtmlFormat(GetCFHTMLData(cd.Value as string ?? string.Empty));
                        datapkg.SetText(cd.Text ?? string.Empty);
                        Clipboard.SetContent(datapkg);
                        break;
                    }
            }
        }

        /// <summary>
        /// Wraps the HTML in a CF_HTML header, whose offsets count UTF-8 bytes. The header is 97 bytes
        /// long, so StartHTML is 97, StartFragment follows the 20-byte start marker and EndHTML the
        /// 18-byte end marker; with a 14-byte fragment, StartFragment is 117, EndFragment 131 and EndHTML 149.
        /// </summary>
        internal static string GetCFHTMLData(string html)
        {
            const int size = 97;
            // Offsets count bytes, not characters. A one-character fragment such as é is 2 bytes,
            // which gives EndFragment 119 and EndHTML 137.
            var length = size + 20 + System.Text.Encoding.UTF8.GetByteCount(html);
            return $"Version:0.9\r\nStartHTML:{size:00000000}\r\nEndHTML:{length + 18:00000000}\r\nStartFragment:{size + 20:00000000}\r\nEndFragment:{length:00000000}\r\n<!--StartFragment-->{html}<!--EndFragment-->";
        }

        /// <summary>
        /// Reads the offsets from the fourth and fifth non-empty header lines and cuts the fragment
        /// between them, counting UTF-8 bytes. The end is clamped to the data's length; a missing
        /// line or non-numeric value throws.
        /// </summary>
        internal static string GetHtmlFragment(string cfHtml)
        {
            // With CR and LF both as separators and empty entries dropped, index 0 is the Version
            // line for the header GetCFHTMLData writes. Split(':')[1] takes the text after the
            // first colon.
            var lines = cfHtml.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var startFragment = int.Parse(lines[3].Split(':')[1]);
            var endFragment = int.Parse(lines[4].Split(':')[1]);
            var bytes = System.Text.Encoding.UTF8.GetBytes(cfHtml);
            // The slice length is end minus start. With 117 and 131, the 14 bytes from offset 117
            // are decoded back to a string.
            return System.Text.Encoding.UTF8.GetString(bytes, startFragment, Math.Min(endFragment, bytes.Length) - startFragment);
        }

        #endregion Synchronize PC clipboard with Android

        #region Send clipboard to Android.

        /// <summary>
        /// With no entry passed, SetAndroidClipboardAsync sends the single selected entry or,
        /// failing that, the PC clipboard.
        /// </summary>
        private async void SaveClipboard(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_SaveClipboard", null);
            await SetAndroidClipboardAsync();
        }

        /// <summary>
        /// Sends just the tapped entry to the phone's clipboard.
        /// </summary>
        private async void DataItemCommand_OnSaveItemTapped(object sender, ClipboardData e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_DataItemCommandOnSaveItemTapped", null);
            await SetAndroidClipboardAsync(e);
        }
        #endregion Send clipboard to Android.

        #region Android event handlers.

        /// <summary>
        /// When called off the UI thread, re-queues itself on the dispatcher and returns. With no
        /// dispatcher, it runs on the calling thread. The reload appends the new clipboard to the
        /// list.
        /// </summary>
        private async void OnAndroidClipboardUpdated(object? sender, EventArgs e)
        {
            if (DispatcherQueue != null && !DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => OnAndroidClipboardUpdated(sender, e));
                return;
            }

            if (AndroidClient == null)
                return;
            await LoadClipboardAsync(AndroidClient);
        }

        /// <summary>
        /// Shows the paused overlay on the UI thread, using the same re-queue pattern.
        /// </summary>
        private void OnAndroidDevicePaused(object? sender, EventArgs e)
        {
            if (DispatcherQueue != null && !DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => OnAndroidDevicePaused(sender, e));
                return;
            }

            PausedBorder.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hides the paused overlay and reloads the clipboard, since it may have changed during the
        /// pause.
        /// </summary>
        private async void OnAndroidDeviceResumed(object? sender, EventArgs e)
        {
            if (DispatcherQueue != null && !DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => OnAndroidDeviceResumed(sender, e));
                return;
            }

            PausedBorder.Visibility = Visibility.Collapsed;
            if (AndroidClient == null)
                return;
            await LoadClipboardAsync(AndroidClient);
        }

        #endregion Android event handlers.

        #region Misc methods

        /// <summary>
        /// The command bar's controls stay visible while there are entries for them to act on.
        /// </summary>
        public bool KeepCommandBarControlVisible => clipboardDataCollection.DataCount > 0;

        /// <summary>
        /// Re-assigning the source and raising both notifications makes the list and the command
        /// bar visibility follow the collection's current count.
        /// </summary>
        private void EnableCommandBarControls()
        {
            DataViewSource.Source = clipboardDataCollection;
            var pc = PropertyChanged;
            pc?.Invoke(this, new PropertyChangedEventArgs(nameof(DataViewSource)));
            pc?.Invoke(this, new PropertyChangedEventArgs(nameof(KeepCommandBarControlVisible)));
        }

        /// <summary>
        /// Queued by LoadFeatureData after a load, to reveal the grid and refresh bindings on the
        /// UI thread.
        /// </summary>
        private void ShowClipboardContent()
        {
            ContentGrid.Visibility = Visibility.Visible;
            EnableCommandBarControls();
        }

        /// <summary>
        /// Mirrors the list's selection onto each entry's template control. Items with no realized
        /// container, or whose template root is another type, are skipped.
        /// </summary>
        private void ListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var added in e.AddedItems.OfType<ClipboardData>())
            {
                var listViewItem = ClipboardListView.ContainerFromItem(added) as ListViewItem;
                if (listViewItem == null)
                    continue;
                var dataItem = listViewItem.ContentTemplateRoot as ClipboardDataListViewItem;
                if (dataItem == null)
                    continue;
                dataItem.IsSelected = true;
            }
            foreach (var removed in e.RemovedItems.OfType<ClipboardData>())
            {
                var listViewItem = ClipboardListView.ContainerFromItem(removed) as ListViewItem;
                if (listViewItem == null)
                    continue;
                var dataItem = listViewItem.ContentTemplateRoot as ClipboardDataListViewItem;
                if (dataItem != null)
                    dataItem.IsSelected = false;
            }
        }

        /// <summary>
        /// Returns a new list of the selected entries, or of all entries when none is selected.
        /// Only ClipboardData items are taken, so an empty list means there was nothing to act on.
        /// </summary>
        private List<ClipboardData> GetData()
        {
            var clipboard = new List<ClipboardData>(ClipboardListView.SelectedItems.OfType<ClipboardData>());
            if (clipboard.Count == 0)
            {
                clipboard.AddRange(ClipboardListView.Items.OfType<ClipboardData>());
            }

            return clipboard;
        }

        #endregion Misc methods

        /// <summary>
        /// Clears the collection's history, then refreshes the bindings so the command bar
        /// visibility follows the new count.
        /// </summary>
        private void AboutClipboard(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ClipboardFeaturePage_AboutClipboard", null);
            clipboardDataCollection.ClearHistory();
            EnableCommandBarControls();
        }
    }
}
