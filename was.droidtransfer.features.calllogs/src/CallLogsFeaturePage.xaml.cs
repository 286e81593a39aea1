/*
 * Shows the call logs read from a connected Android device in a list with a detail view, lets the
 * user narrow it by text and date, sorts it, and exports or prints the selection. LoadFeatureData
 * fills the private backend list and hands the same logs to the CollectionViewSource.
 * SearchVisibleLogs later rebuilds the view from backend, and SortCallLogs sorts whatever list the
 * view currently holds in place. Export and print share one copyOperation slot guarded by
 * thisLock, so only one worker runs at a time. The worker's events drive the progress bar and
 * either the completion dialog or printing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.export;
using was.droidtransfer.features.calllogs.Extensions;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using Microsoft.UI.Xaml.Controls.Primitives;
using was.droidtransfer.features.controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Dispatching;
using System.Threading.Tasks;
using was.azure.applicationinsights;
using was.droidtransfer.features.settings;
using was.android.connect.common.calllog;
using was.droidtransfer.features.utilities;
using was.android.communication.client;
using was.android.connect.common;
using System.IO;
using was.std.android.contacts.data;
using System.Linq;
using Windows.Storage;
using Windows.Storage.Pickers;

namespace was.droidtransfer.features.calllogs
{
    /// <summary>
    /// View Model for a call log feature page to read, search, export and print
    /// </summary>
    public sealed partial class CallLogsFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
    {
        /// <summary>
        /// Declared with new so the page raises its own notifications. The constructor also
        /// subscribes OnPropertyChanged to it, so raising DateFilterOptions or
        /// SupplementalLicenseInformation triggers a re-sort or a selection rebuild.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The list binds to this view source; SortCallLogs raises a change for this name after
        /// each sort or filter.
        /// </summary>
        public CollectionViewSource CallLogsViewSource => this.source;
        /// <summary>
        /// Null when nothing is selected or the filter leaves no rows. With several rows selected
        /// in a packaged run it holds a merged log built by OnLogChanged, not one of the list
        /// items.
        /// </summary>
        public CallLog? SelectedCallLog { get; private set; } = null;
        public DateFilterOptions DateFilterOptions
        {
            get => this.dateFilterOptions;
            // Raising the change also re-sorts the visible list through OnPropertyChanged, even
            // when the same options are assigned again.
            set
            {
                this.dateFilterOptions = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateFilterOptions)));
            }
        }

        /// <summary>
        /// Returns a value indicating whether exporting call logs is possible
        /// </summary>
        /// <remarks>Notifies a property change</remarks>
        public bool IsExportAvailable => (this.CallLogsViewSource.Source as List<CallLog>)?.Count > 0;

        /// <summary>
        /// Guards the check-and-set of copyOperation so that two clicks arriving together cannot
        /// both start a worker.
        /// </summary>
        private readonly object thisLock = new();
        /// <summary>
        /// The view holds a flat list of logs, not groups.
        /// </summary>
        private readonly CollectionViewSource source = new() { IsSourceGrouped = false };
        /// <summary>
        /// Holds every log of the last load, unfiltered. SearchVisibleLogs always filters from
        /// here, so clearing the search brings back all rows.
        /// </summary>
        private readonly List<CallLog> backend = [];
        private DateFilterOptions dateFilterOptions = new();
        /// <summary>
        /// The running export or print worker, or null when idle; a non-null value makes export and
        /// print return early.
        /// </summary>
        private CallLogExportWorker? copyOperation;
        private string? supplementalLicenseInformation;

        // The page's background: the app's base background brush, as the feature container has.
        private const string LayoutSubTheme = "SolidBackgroundFillColorBaseBrush";
        // File type filters for the folder picker, per export format.
        private const string ext_html = ".html", ext_pdf = ".pdf", ext_csv = ".csv", ext_auto = "*";

        /// <summary>
        /// Licence details beyond the licence state; a change re-evaluates the selection.
        /// </summary>
        public string? SupplementalLicenseInformation
        {
            get => this.supplementalLicenseInformation;
            // Raising this change makes OnPropertyChanged call OnLogChanged, which recomputes
            // SelectedCallLog.
            set
            {
                this.supplementalLicenseInformation = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SupplementalLicenseInformation)));
            }
        }

        /// <summary>
        /// Initializes a new instance of the page
        /// </summary>
        public CallLogsFeaturePage()
        {
            // The page is its own binding source, so Binding expressions in the markup resolve
            // against its properties.
            this.DataContext = this;
            this.InitializeComponent();
            this.FeatureType = EDeviceFunctionality.CallLogs;
            // Routes this page's own property notifications back into it; see OnPropertyChanged.
            this.PropertyChanged += this.OnPropertyChanged;
        }

        /// <summary>
        /// (Re-)loads call logs
        /// </summary>
        public async void LoadFeatureData(object dataExtract)
        {
            // The backend is cleared first so a reload never appends to the previous data, even
            // when the load then fails or finds nothing.
            this.backend.Clear();
            this.FeatureLoadStatus = EFeatureLoadStatus.Loading;

            // Without a device client or a dispatcher the logs cannot be fetched or shown, so the
            // load ends in the Error state.
            if (this.AndroidClient is not { } client || DispatcherQueue is not { } dispatcherQueue)
            {
                this.FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }

            // Sends the access request with true before reading; the finally block sends it with
            // false, so the pair brackets the retrieval even when it throws.
            await client.SendAsync(new(AccessController.ASK_REQUEST, [AccessController.ASK_KEY, true]));

            try
            {
                var logs = await CallLogRetriever.RetrieveAsync(client);
                // A null result counts as a failure, while an empty list is reported separately as
                // EmptyData.
                if (logs == null)
                {
                    this.FeatureLoadStatus = EFeatureLoadStatus.Error;
                    return;
                }

                if (logs.Count == 0)
                {
                    this.FeatureLoadStatus = EFeatureLoadStatus.EmptyData;
                    return;
                }

                try
                {
                    // backend gets its own list holding the same items, whereas source.Source
                    // receives the retrieved list itself, which SortCallLogs then sorts in place.
                    this.backend.AddRange(logs);
                    // The view work is queued to the UI thread, so the status below becomes Loaded
                    // before the list is actually filled. UpWhenReady is hooked so the first row
                    // gets selected once the list has loaded.
                    dispatcherQueue.TryEnqueue(() =>
                    {
                        this.source.Source = logs;
                        this.SortCallLogs();
                        this.CallLogsListView.Loaded += this.UpWhenReady;
                        this.ContentGrid.Visibility = Visibility.Visible;
                    });
                    this.FeatureLoadStatus = EFeatureLoadStatus.Loaded;
                }
                catch (OperationCanceledException) { return; }
                catch (Exception) { this.FeatureLoadStatus = EFeatureLoadStatus.Error; }
            }
            finally
            {
                await client.SendAsync(new(AccessController.ASK_REQUEST, [AccessController.ASK_KEY, false]));
            }
        }

        /// <inheritdoc />
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The background brush is looked up by key each time the page is shown; a missing
            // resource or a non-brush value yields null.
            Background = Application.Current.Resources[LayoutSubTheme] as Brush;
            // Selects the first row on return to the page when nothing is selected, so the detail
            // view is not left empty.
            if (this.CallLogsListView.SelectedIndex < 0 && this.CallLogsListView.Items.Count > 0) this.CallLogsListView.SelectedIndex = 0;
        }

        /// <inheritdoc />
        public void UnloadFeatureData()
        {
            // A load still in progress is left alone, and a page that is already unloaded is not
            // set again.
            if (this.FeatureLoadStatus == EFeatureLoadStatus.Unloaded || this.FeatureLoadStatus == EFeatureLoadStatus.Loading) return;
            this.FeatureLoadStatus = EFeatureLoadStatus.Unloaded;
        }

        /// <summary>
        /// One-shot handler: it unsubscribes itself first, so later Loaded events do not override a
        /// selection the user made.
        /// </summary>
        private void UpWhenReady(object sender, RoutedEventArgs e)
        {
            if (sender is not ListView list) return;
            list.Loaded -= UpWhenReady;
            if (list.SelectedIndex < 0 && list.Items.Count > 0) list.SelectedIndex = 0;
        }

        // Handles the list selection event.
        private void OnLogSelectionChanged(object sender, SelectionChangedEventArgs e) => this.OnLogChanged();

        private void OnLogChanged()
        {
            CallLog? selected;
            // Packaged runs merge several selected rows into one log; otherwise only the single
            // SelectedItem is used.
            if (GraphicsUtilities.is_run_in_msix())
            {
                if (this.CallLogsListView.SelectedItems == null || this.CallLogsListView.SelectedItems.Count == 0) selected = null;
                else
                {
                    // A fresh empty log collects the participants and entries of all selected
                    // rows. It becomes the selection only when two or more logs are selected.
                    selected = new();
                    var logs = this.CallLogsListView.SelectedItems.OfType<CallLog>().ToList();
                    if (logs.Count == 0) selected = null;
                    else if (logs.Count == 1) selected = logs[0];
                    else
                    {
                        // Sorting by display name first fixes the order in the merged log:
                        // selecting "Zoe" and then "Adam" puts Adam's participants and entries
                        // before Zoe's.
                        logs.Sort(CallLog.CompareByDisplayName);
                        foreach (var log in logs)
                        {
                            selected.Participants.AddRange(log.Participants);
                            selected.Entries.AddRange(log.Entries);
                        }
                    }
                }
            }
            else
            {
                selected = this.CallLogsListView.SelectedItem as CallLog;
            }

            if (selected != null)
            {
                // Entries are sorted newest first in place; for a single selection this reorders
                // the entries of the list item itself.
                selected.Entries.Sort((x, y) => y.Date.CompareTo(x.Date));
            }

            // Stops here when the result equals the current selection, so no change is raised. A
            // merged log is a new object on each call.
            if (this.SelectedCallLog == selected)
            {
                return;
            }

            this.SelectedCallLog = selected;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCallLog)));
        }

        // Returns a list of the selected items or all items if none are selected
        private List<CallLog> GetSelectedItemsOrAllItems()
        {
            // With no selection, every item currently in the list is taken, which reflects the
            // active search and date filter.
            var list = this.CallLogsListView.SelectedItems.OfType<CallLog>().ToList();
            if (list.Count == 0)
            {
                list.AddRange(this.CallLogsListView.Items.OfType<CallLog>());
            }
            return list;
        }

        // Configures the flyout opening event to programmatically update SelectedItems
        private void OnMenuFlyoutOpening(object sender, object e)
        {
            // Right-clicking an unselected row makes it the only selection, while right-clicking
            // inside an existing selection keeps it, so the menu's commands act on the row the
            // user pointed at.
            if (sender is not MenuFlyout flyout) return;
            if (flyout.Target is not ListViewItem item) return;
            if (this.CallLogsListView.ItemFromContainer(item) is not CallLog log) return;
            if (!this.CallLogsListView.SelectedItems.Contains(log)) this.CallLogsListView.SelectedItem = log;
        }

        // Exports the selected call logs as HTML from the command bar
        private async void OnSaveHtml(object sender, RoutedEventArgs e)
        {
            // The telemetry name differs from the export menu's handler, but both run the same
            // export path.
            ApplicationInsights.TrackEvent("PreviewCallLogsAsHtml", null);
            await this.ExportCallLogsAsync(CallLogExportFormat.HTML);
        }

        // Exports the selected call logs as PDF from the command bar
        private async void OnSavePdf(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PreviewCallLogsAsPdf", null);
            await this.ExportCallLogsAsync(CallLogExportFormat.PDF);
        }

        // Saves call logs to CSV file from the command bar
        private async void OnSaveCsv(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ExportCallLogsAsCsv", null);
            await this.ExportCallLogsAsync(CallLogExportFormat.CSV);
        }

        // Saves call logs to the users choice of CSV, HTML or PDF file
        private async Task ExportCallLogsAsync(CallLogExportFormat format)
        {
            // Returns at once while another export or print worker exists or while the device is
            // not connected.
            if (this.copyOperation != null || this.AndroidClient is not { IsConnected: true } client) return;
            var list = this.GetSelectedItemsOrAllItems();
            if (list.Count == 0) return;

            // Get the desired save path and ensure directory creation rights later
            CallLogExportOptions options;
            // One log, or any packaged run, writes a single file named by the user or from the
            // log's name. Several logs outside a package go into a folder, and the file name is
            // left null for the worker.
            if (list.Count == 1 || GraphicsUtilities.is_run_in_msix())
            {
                // Single call log chosen, or packaged app: Show save file dialog
                var name = list.Count == 1 ? FileSystemUtilities.GetSafeFileName(list.First().DisplayName.Trim() + $" ({client.DeviceInfo.Model})") : $" ({client.DeviceInfo.Model})";
                // The name is the display name plus the model, e.g. "Anna (ModelX)", or just "
                // (ModelX)" for several logs. When the setting asks for a path on each save, the
                // save dialog offers only the chosen format's extension, and cancelling it or
                // getting a path with no folder ends the export.
                if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
                {
                    var types = format switch { CallLogExportFormat.HTML => new Dictionary<string, List<string>>() { { "HyperText_Markup_Language", new() { ".html" } } }, CallLogExportFormat.PDF => new Dictionary<string, List<string>>() { { "PortableDocumentFormat", new() { ".pdf" } } }, CallLogExportFormat.CSV => new Dictionary<string, List<string>>() { { "CommaSeparatedValues_File_CSV_file", new() { ".csv" } } }, _ => new() };
                    if (await GetDestinationFilePath(name, PickerLocationId.Desktop, types) is not { } path || Path.GetDirectoryName(path) is not { } folder) return;
                    var filename = Path.GetFileName(path);
                    options = new CallLogExportOptions(folder, filename, this.DateFilterOptions);
                }
                else
                {
                    // Otherwise the file goes into the configured save folder; a null folder ends
                    // the export.
                    var savePath = SettingsCopyToPCPage.SavePath;
                    if (savePath == null) return;
                    string ext = format switch { CallLogExportFormat.HTML => ".html", CallLogExportFormat.PDF => ".pdf", CallLogExportFormat.CSV => ".csv", _ => "" };
                    // The extension is appended before GetUniqueSafeFileName receives the name and
                    // the folder, so it works on the complete file name.
                    name = FileSystemUtilities.GetUniqueSafeFileName(name + ext, savePath);
                    options = new CallLogExportOptions(savePath, name, this.DateFilterOptions);
                }
            }
            else
            {
                // The filter type for the folder picker; "*" is used for any other format.
                string type = format switch { CallLogExportFormat.HTML => ext_html, CallLogExportFormat.PDF => ext_pdf, CallLogExportFormat.CSV => ext_csv, _ => ext_auto };
                var path = SettingsCopyToPCPage.AlwaysSelectSavePathOnSave ? await GetDestinationFolderPath(type, PickerLocationId.Desktop) : SettingsCopyToPCPage.SavePath;
                if (path == null) return;
                // Only the folder route sets OverwriteFileIfExists from the settings; the
                // single-file routes leave the option at its default.
                options = new CallLogExportOptions(path, null, this.DateFilterOptions) { OverwriteFileIfExists = SettingsCopyToPCPage.OverwriteExistingFiles };
            }
            // Without a valid licence the export holds only a sample and the upgrade notice.
            options.IsSampleOnly = !this.DetermineLicenseValid();

            // The slot is checked again under the lock because the awaits above let another export
            // or print start in the meantime.
            lock (thisLock)
            {
                if (this.copyOperation != null) return;
                this.copyOperation = new(list) { PdfConverterControl = this.PdfConverterControl };
            }
            // Shows the bar on the UI thread at 0 of 1 with "Preparing". Passing whether it was
            // collapsed lets ForceRelayoutAsync lay out the command bar again when the bar first
            // appears.
            this.CopyProgressBar.DispatcherQueue.TryEnqueue(async () =>
            {
                var wasCollapsed = this.CopyProgressBar.Visibility == Visibility.Collapsed;
                this.CopyProgressBar.Visibility = Visibility.Visible;
                this.CopyProgressBar.ProgressString = "Preparing".ResourceString();
                this.CopyProgressBar.ProgressMaximumValue = 1;
                this.CopyProgressBar.ProgressValue = 0;
                await ForceRelayoutAsync(this.BottomCommandBar, -1, wasCollapsed);
            });
            // The handlers are attached before ExportAsync starts so the first progress event is
            // not missed.
            this.copyOperation.OnStartCopyingItem += this.OnCopyOperationStartCopyingItem;
            this.copyOperation.OnAllItemsCopied += this.OnCopyOperationCompletion;

            try
            {
                // Asks the device to stay awake during the export; the finally block lifts that
                // request if the device is still connected.
                if (client.IsConnected) await client.SendAsync(new(FileCopyRequest.FILE_COPY_REQUEST, [FileCopyRequest.PREVENT_DEVICE_SLEEP, true]));
                // Losing the connection during the export cancels the worker through
                // OnCopyOperationCancelation.
                client.OnDeviceConnectionLostEvent += this.OnCopyOperationCancelation;
                // Runs the export off the UI thread; progress and completion come back through the
                // worker's events.
                await Task.Run(() => this.copyOperation.ExportAsync(format, options));
            }
            finally
            {
                client.OnDeviceConnectionLostEvent -= this.OnCopyOperationCancelation;
                if (client.IsConnected) await client.SendAsync(new(FileCopyRequest.FILE_COPY_REQUEST, [FileCopyRequest.PREVENT_DEVICE_SLEEP, false]));
                this.copyOperation.OnStartCopyingItem -= this.OnCopyOperationStartCopyingItem;
                this.copyOperation.OnAllItemsCopied -= this.OnCopyOperationCompletion;
                // Clearing the slot re-enables export and print, which both return early while a
                // worker exists; it is cleared here so that a throw does not keep them disabled.
                this.copyOperation = null;
            }
        }

        // Exports the selected call logs as HTML
        private async void OnExportHtml(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ExportCallLogsAsHtml", null);
            await this.ExportCallLogsAsync(CallLogExportFormat.HTML);
        }

        // Exports the selected call logs as PDF
        private async void OnExportPdf(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ExportCallLogsAsPdf", null);
            await this.ExportCallLogsAsync(CallLogExportFormat.PDF);
        }

        // Exports the selected call logs as CSV
        private async void OnExportCsv(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("ExportCallLogsAsCsv", null);
            await this.ExportCallLogsAsync(CallLogExportFormat.CSV);
        }

        // Sends the call logs to the printer
        private async Task PrintLogsAsync()
        {
            // Printing shares the single worker slot with export, so it does nothing while either
            // one is running.
            if (this.copyOperation != null) return;
            var list = this.GetSelectedItemsOrAllItems();
            if (list.Count == 0) return;

            // Export without a valid licence falls back to a sample, but printing shows the trial
            // dialog and stops.
            if (!this.DetermineLicenseValid())
            {
                await this.ShowTrialModeDialogAsync(null);
                return;
            }

            // Outside a packaged run only the first log is printed, e.g. three selected rows print
            // just the top one.
            if (list.Count > 1 && !GraphicsUtilities.is_run_in_msix()) list = [list.First()];
            // If the print control cannot be prepared, nothing is exported.
            if (!await this.PrintControl.PrepareAsync()) return;

            var path = ApplicationData.Current.TemporaryFolder.Path;
            // Printing always writes to the same temporary "print.html" with overwrite on, so each
            // print replaces the previous file; OnPrintCompletion then prints that file.
            var options = new CallLogExportOptions(path, "print.html", this.DateFilterOptions) { OverwriteFileIfExists = true };
            // Rechecked under the lock because the awaits above yield.
            lock (thisLock)
            {
                if (this.copyOperation != null) return;
                this.copyOperation = new(list) { PdfConverterControl = this.PdfConverterControl };
            }
            // Only completion is observed here; printing shows no progress bar.
            this.copyOperation.OnAllItemsCopied += this.OnPrintCompletion;

            await Task.Run(() => this.copyOperation.ExportAsync(CallLogExportFormat.HTML, options));

            this.copyOperation.OnAllItemsCopied -= this.OnPrintCompletion;
            // Clearing the slot re-enables export and print once the HTML has been written.
            this.copyOperation = null;
        }

        // Prints the selected call logs from the command bar
        private async void OnPrint(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PrintCallLogs", null);
            await this.PrintLogsAsync();
        }

        // Prints the selected call logs from the context menu
        private async void OnPrintMenu(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PrintCallLogsFromMenu", null);
            await this.PrintLogsAsync();
        }

        /// <summary>
        /// Cancel request from the UI; it does nothing when no worker is running.
        /// </summary>
        private void CancelCopyOperation(object? sender, EventArgs e)
        {
            ApplicationInsights.TrackEvent("CancelCallLogOperation", null);
            this.copyOperation?.CancelOperation();
        }

        // Prints the exported HTML, or closes the print control when no HTML was created
        private async void OnPrintCompletion(object? sender, CopyEventArgs e)
        {
            // Detaches itself first so it runs once per worker.
            if (sender is not CallLogExportWorker export) return;
            export.OnAllItemsCopied -= this.OnPrintCompletion;
            // Looks for the same temporary file that PrintLogsAsync asked the worker to write.
            var html = Path.Combine(ApplicationData.Current.TemporaryFolder.Path, "print.html");
            // When the worker produced no HTML the print control is closed on the UI thread instead
            // of printing.
            if (File.Exists(html)) _ = await this.PrintControl.BeingPrintAsync(html);
            else this.DispatcherQueue.TryEnqueue(this.ClosePrintControl);
        }

        private void ClosePrintControl() => this.PrintControl.Close();

        /// <summary>
        /// Connection-lost handler: the bool argument is ignored and any running worker is
        /// cancelled.
        /// </summary>
        private void OnCopyOperationCancelation(object? sender, bool e) => this.copyOperation?.CancelOperation();

        /// <summary>
        /// Raised from the worker's thread, so the bar is updated through its dispatcher. For
        /// example, ItemIndex 2 with MaximumItemIndex 5 sets value 2 against maximum 5, and the
        /// item's title becomes the progress text.
        /// </summary>
        private void OnCopyOperationStartCopyingItem(object? sender, CopyEventArgs e)
        {
            var _ = this.CopyProgressBar.DispatcherQueue.TryEnqueue(async () =>
            {
                var wasNotVisible = this.CopyProgressBar.Visibility != Visibility.Visible;
                this.CopyProgressBar.Visibility = Visibility.Visible;
                this.CopyProgressBar.ProgressMaximumValue = e.MaximumItemIndex;
                this.CopyProgressBar.ProgressValue = e.ItemIndex;
                this.CopyProgressBar.ProgressString = e.Title;
                await ForceRelayoutAsync(this.BottomCommandBar, -1, wasNotVisible);
            });
        }

        /// <summary>
        /// Detaches both handlers from the worker that raised the event. ExportCallLogsAsync's
        /// finally block detaches them as well.
        /// </summary>
        private void OnCopyOperationCompletion(object? sender, CopyEventArgs e)
        {
            var export = sender as CallLogExportWorker;
            if (export != null)
            {
                export.OnStartCopyingItem -= this.OnCopyOperationStartCopyingItem;
                export.OnAllItemsCopied -= this.OnCopyOperationCompletion;
            }

            // Resets the progress bar on the UI thread, then forces the command bar to lay out
            // again.
            _ = this.CopyProgressBar.DispatcherQueue.TryEnqueue(async () =>
            {
                this.CopyProgressBar.Reset();
                await ForceRelayoutAsync(this.BottomCommandBar, 400, true);
                this.BottomCommandBar?.UpdateLayout();
            });
            this.DispatcherQueue.TryEnqueue(async () =>
            {
                // The dialog and the rating request happen only while the device is still
                // connected; the trace below is logged either way. A rating is requested only if
                // the operation was not cancelled, at least one log succeeded and none failed.
                if (this.AndroidClient?.IsConnected ?? false)
                {
                    // Display a message to notify user that the copy operation has completed
                    if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                    {
                        var dlg = new CopyCompleteContentDialog(this.XamlRoot, false) { DestinationSaveLocation = e.DestinationPath };
                        if (export != null)
                        {
                            string? message = null;
                            // A packaged export of exactly one successful file with no failures is
                            // reported as one file. Otherwise the message counts call logs through
                            // the generic helper.
                            if (GraphicsUtilities.is_run_in_msix() && export.SuccessCount == 1 && export.FailureCount == 0)
                            {
                                message = CreateCopyCompleteMessage(1, 0, "file".ResourceString(), string.Empty);
                            }
                            message ??= CreateCopyCompleteMessage<CallLog>(export, "callLog".ResourceString(), "calllogs".ResourceString());
                            if (message != null)
                            {
                                dlg.CopyCompleteMessage = message;
                            }
                        }
                        await ContentDialogManager.TryShowAsync(dlg);
                    }

                    // Request a rating if possible
                    if (e.CopyStatus != ECopyStatus.Cancelled && export != null && export.SuccessCount > 0 && export.FailureCount == 0) await StoreRatings.RequestUserRatingAsync();
                }
                // Logs the final status by its enum name, or "null" when the value has no name.
                ApplicationInsights.TrackTrace("OnCopyOperationCompletion called", SeverityLevel.Information, new Dictionary<string, string>() { { nameof(ECopyStatus), Enum.GetName(typeof(ECopyStatus), e.CopyStatus) ?? "null" } });
            });
        }

        // Refreshes results when the search text changes
        private void OnSearchChanged(object sender, TextChangedEventArgs e) => this.SearchVisibleLogs();

        // Clears the search filter
        private void OnSearchCleared(object? sender, EventArgs e) => this.SearchTextBox.Text = string.Empty;

        private async void OnDateFilterClick(object sender, RoutedEventArgs e)
        {
            // None (the dialog was dismissed) keeps the current filter, Primary applies the
            // dialog's options or empty ones, and Secondary clears the filter.
            var result = await ContentDialogManager.TryShowAsync(this.DateFilterDialog);
            switch (result)
            {
                case ContentDialogResult.None:
                    break;
                case ContentDialogResult.Primary:
                    // Assigning DateFilterOptions already re-sorts through OnPropertyChanged;
                    // SearchVisibleLogs then rebuilds the filtered list.
                    this.DateFilterOptions = this.DateFilterDialog.DateFilterOptions ?? new();
                    this.SearchVisibleLogs();
                    break;
                case ContentDialogResult.Secondary:
                    this.ClearDateFilter();
                    break;
            }
        }

        // Clears the date filter and refreshes results
        private void OnDateFilterCleared(object? sender, EventArgs e) => this.ClearDateFilter();

        // Resets the date filter and refreshes results
        private void ClearDateFilter()
        {
            // Resets the options both on the page and in the dialog before filtering again.
            this.DateFilterOptions = new();
            this.DateFilterDialog.Clear();
            this.SearchVisibleLogs();
        }

        private void SearchVisibleLogs()
        {
            // Filtering always starts from the full backend, so a log stays only if it passes both
            // filters. The text filter matches the display name or any entry number, ignoring
            // case, e.g. "0171" keeps a log with any number containing it. The date filter keeps a
            // log when any of its entries falls in range.
            IEnumerable<CallLog> e = this.backend;

            // Text filter if available
            if (this.SearchTextBox.Text.Length > 0) e = e.Where(p => p.DisplayName.Contains(this.SearchTextBox.Text, StringComparison.InvariantCultureIgnoreCase) || p.Entries.Any(q => q.Number != null && q.Number.Contains(this.SearchTextBox.Text, StringComparison.InvariantCultureIgnoreCase)));

            // Date filter if available
            if (this.DateFilterOptions.HasRange) e = e.Where(p => p.Entries.Any(q => this.DateFilterOptions.IsInRange(q.DateAsDateTime())));

            // A new list is built on each call; the view gets this list and SortCallLogs sorts it
            // in place.
            var logs = e.ToList();
            this.source.Source = logs;
            this.SortCallLogs();

            // With nothing left to select, the detail view is cleared directly.
            if (logs.Count == 0)
            {
                // Ensure indicator updates if we have no data
                this.SelectedCallLog = null;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedCallLog)));
            }
            else
            {
                // Make sure SelectedItem is valid after filtering
                var item = this.SelectedCallLog;
                // A selection that the filter removed falls back to the first row; a selection
                // that is still present is reselected at its new position.
                if (item == null || !logs.Contains(item)) this.CallLogsListView.SelectedIndex = 0;
                else this.CallLogsListView.SelectedIndex = logs.IndexOf(item);
            }
        }

        // Sorts call logs by contact name
        private void OnSortName(object sender, RoutedEventArgs e)
        {
            // The sort choice is stored in the settings page's static property, and SortCallLogs
            // reads it on each call.
            CallLogsSettingsPage.SortType = CallLogSortType.Name;
            this.SortCallLogs();
        }

        // Sorts call logs by date
        private void OnSortDate(object sender, RoutedEventArgs e)
        {
            CallLogsSettingsPage.SortType = CallLogSortType.LastUpdated;
            this.SortCallLogs();
        }

        private void SortCallLogs()
        {
            try
            {
                // Only sort if there are call logs
                if (this.source.Source is not List<CallLog> list) return;
                // Sorts the list held by the view in place; any other sort type leaves the order
                // unchanged.
                switch (CallLogsSettingsPage.SortType)
                {
                    case CallLogSortType.Name: list.Sort(CallLog.CompareByDisplayName); break;
                    case CallLogSortType.LastUpdated: list.Sort(CallLog.CompareByLastUpdated); break;
                }

                // The same list is assigned back and notifications are raised so bindings pick up
                // the new order and the export availability.
                this.source.Source = list;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CallLogsViewSource)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsExportAvailable)));
            }
            catch (Exception exception)
            {
                // Sorting errors are only reported to telemetry; the list keeps whatever order it
                // had.
                ApplicationInsights.TrackException(exception);
            }
        }

        /// <summary>
        /// Reacts to the page's own notifications: a new date filter re-sorts, and new licence
        /// information recomputes the selection.
        /// </summary>
        private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.DateFilterOptions):
                    this.SortCallLogs();
                    break;
                case nameof(this.SupplementalLicenseInformation):
                    this.OnLogChanged();
                    break;
            }
        }
    }
}
