/*
 * Lists the photos and videos on a connected Android device that can be copied to a PC folder,
 * groups them by date, lets the user pick which ones to copy, and runs the copy. A search starts
 * when a reader is assigned, when the page is shown for a new destination, or when a relevant
 * setting changes. The identification events arrive off the UI thread and are passed to the
 * dispatcher, where they switch between loading, results, no-media and copy panels and feed the
 * date grouper behind the list. An export checks the license or trial allowance and creates one
 * worker under a lock. It also turns off the device channel's request timeouts for the whole copy
 * and turns them back on afterwards. When the worker reports completion, the page resets the
 * progress display, may offer to delete the copied items, and searches again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using was.azure.applicationinsights;
using was.android.connect.common;
using was.droidtransfer.features;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.photos.export;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using System.IO;
using was.droidtransfer.features.photos.data.readers;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.identification;
using System.Threading.Tasks;
using System.Linq;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.dialogs;
using static was.droidtransfer.features.photos.commands.AndroidCommand;


namespace was.droidtransfer.features.photos
{
    [SuppressMessage("Usage", "CA1822:Mark members as static", Justification = "x:Bind requires instance-methods")]
    public sealed partial class PhotosExportPage : FeaturePage, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by hand for IsExportAvailable and IsSelectionAvailable, because both are computed
        /// from the grouper and bindings would not refresh otherwise.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raised only for the first batch found. newItemsNotificationRaised is set here and never
        /// cleared, and a destination or video setting change sets it as well, so later searches do
        /// not raise this event.
        /// </summary>
        public event EventHandler? FoundNewItemsForExport;
        /// <summary>
        /// Asks the host to hide this page. It is raised when the destination folder cannot be
        /// created while the page is visible, and from the help and settings buttons.
        /// </summary>
        public event EventHandler? HideExportPageRequested;
        /// <summary>
        /// Carries the items the worker reports as copied, raised only when the user picks the
        /// primary button of the completion dialog.
        /// </summary>
        public event EventHandler<IEnumerable<PhotosItem>>? DeleteItemsRequested;

        /// <summary>
        /// The trial allowance the app sets up for copying media (App.OnLaunched: "media").
        /// </summary>
        private const string ALLOWANCE_PHOTOS_KEY = "media";

        /// <summary>
        /// Its start, found-items and finished events are subscribed in the constructor and drive
        /// the page's panels.
        /// </summary>
        private readonly PhotosIdentification photosIdentification;
        private readonly PhotosExportDateGrouper dateGrouper;
        /// <summary>
        /// While null, both searching and exporting return at once without doing anything.
        /// </summary>
        private PhotosReader? photosReader;
        /// <summary>
        /// The running export worker; a non-null value means a copy is in progress. It is created
        /// under exportOperationLocker and cleared in PerformExportOperationAsync's finally block.
        /// </summary>
        private PhotosExportWorker? photosExportDataSource;
        /// <summary>
        /// Prevents FoundNewItemsForExport from being raised twice; ShowNewItems and
        /// ProcessSettingsPropertyChanged set it.
        /// </summary>
        private bool newItemsNotificationRaised;
        /// <summary>
        /// Cleared at the start of each search so that the first batch of that search switches from
        /// the loading panel to the results panel.
        /// </summary>
        private bool newItemsDisplayed;

        /// <summary>
        /// The grouped list's source from the page resources; OnDateGrouperPropertyChanged replaces
        /// its Source whenever the grouper reports new Groups.
        /// </summary>
        internal CollectionViewSource ItemsViewSource => (CollectionViewSource)this.Resources["ExportItemsSource"];

        internal PhotosReader? ActiveReader
        {
            get { return photosReader; }
            set
            {
                photosReader = value;
                // A new reader starts a search only when the page is visible or auto-search is on.
                // Otherwise the search is delayed until the page is shown: the last searched
                // destination is forgotten, so showing the page searches again.
                lastExportDestinationDir = string.Empty;
                if (Visibility == Visibility.Visible || PhotosSettingsPage.AutoSearchNewPhotos)
                {
                    // The returned task is discarded, so the setter returns at once while
                    // identification runs on a pool thread.
                    _ = DetermineTargetPathAndInformUserIfRequired();
                }
            }
        }

        public PhotosIdentification PhotosIdentification => photosIdentification;

        public PhotosExportDateGrouper DateGrouper => dateGrouper;

        /// <summary>
        /// True when at least one item in any group is selected; false when there are no groups.
        /// </summary>
        public bool IsExportAvailable => DateGrouper.Groups.Any(group => group.Any(item => item.IsSelectedForExport));

        /// <summary>
        /// True when any group holds at least one item.
        /// </summary>
        public bool IsSelectionAvailable => DateGrouper.Groups.Any(group => group.Any());

        /// <summary>
        /// Guards only the check-and-create of photosExportDataSource, so two quick export clicks
        /// produce a single worker.
        /// </summary>
        private readonly object exportOperationLocker = new object();
        
        /// <summary>
        /// Set in DetermineTargetPathAndInformUserIfRequired after the folder check, even when
        /// creating the folder failed, and compared against the setting each time the page becomes
        /// visible.
        /// </summary>
        private string lastExportDestinationDir = string.Empty;
                
        public PhotosExportPage()
        {
            this.PageTitle = Properties.Resources.PhotosPageTitle;
            this.InitializeComponent();

            photosIdentification = new PhotosIdentification();

            // Identification runs inside Task.Run, so these handlers are called on pool threads
            // and each of them hops to the DispatcherQueue before touching any UI.
            PhotosIdentification.IdentificationStarted += OnIdentificationStarted;
            PhotosIdentification.MediaIdentified += OnItemsIdentified;
            PhotosIdentification.IdentificationFinished += OnIdentificationCompleted;

            // Starts with the saved grouping type; later changes reach the grouper through
            // ProcessSettingsPropertyChanged.
            dateGrouper = new PhotosExportDateGrouper(PhotosSettingsPage.DateGroupingType);

            DateGrouper.PropertyChanged += OnDateGrouperPropertyChanged;

            // Subscribed through the type name, so this is a static event: the page hears
            // selection changes from every group item.
            PhotosExportGroupItem.SelectionChanged += OnItemSelectionChanged;
            // Showing the page may start a delayed search (see PageVisibilityChanged).
            RegisterPropertyChangedCallback(UIElement.VisibilityProperty, PageVisibilityChanged);

            PhotosSettingsPage.PropertyChanged += ProcessSettingsPropertyChanged;
            // Lets x:Bind and Binding expressions resolve page properties such as
            // IsExportAvailable and IsSelectionAvailable.
            DataContext = this;
        }

        #region Readers-Change-Handling
        private void OnItemSelectionChanged(object? sender, EventArgs args)
        {
            // Selection can change off the UI thread. The handler then queues itself on the
            // dispatcher and returns, so PropertyChanged is only raised from the UI thread.
            if (!DispatcherQueue.HasThreadAccess)
            {
                try
                {
                    DispatcherQueue.TryEnqueue(() => OnItemSelectionChanged(sender, args));
                }
                catch (System.OperationCanceledException) { }
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExportAvailable)));
        }

        private void PageVisibilityChanged(DependencyObject sender, DependencyProperty dp)
        {
            // Hiding the page does nothing; a search that is already running keeps going.
            if (Visibility == Visibility.Visible)
            {
                // Showing the page searches again only when the destination differs from the last
                // one searched, or a new reader came in. Reopening it with an unchanged folder and
                // reader keeps the current results.
                if (PhotosSettingsPage.ExportDirectoryPath != lastExportDestinationDir)
                {
                    _ = DetermineTargetPathAndInformUserIfRequired();
                }
            }
        }

        /// <summary>
        /// Exactly one of the four panels stays visible. Passing any other grid would collapse all
        /// four.
        /// </summary>
        private void SetActiveAvailabilityState(Grid stateToActivate)
        {
            loading_grid.Visibility = stateToActivate == loading_grid ? Visibility.Visible : Visibility.Collapsed;
            export_grid.Visibility = stateToActivate == export_grid ? Visibility.Visible : Visibility.Collapsed;
            nomedia_grid.Visibility = stateToActivate == nomedia_grid ? Visibility.Visible : Visibility.Collapsed;
            copyinprogress_grid.Visibility = stateToActivate == copyinprogress_grid ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// ShowSearchingState both shows the loading panel and clears the previous results from the
        /// grouper.
        /// </summary>
        private void OnIdentificationStarted(object? sender, EventArgs args)
        {
            newItemsDisplayed = false;
            try
            {
                DispatcherQueue.TryEnqueue(ShowSearchingState);
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }
        }

        /// <summary>
        /// The items array is captured by the queued callback and grouped later on the UI thread.
        /// </summary>
        private void OnItemsIdentified(object? sender, PhotosItem[] items)
        {
            try
            {
                DispatcherQueue.TryEnqueue(() => ShowNewItems(items));
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }
        }

        /// <summary>
        /// On completion the page chooses between the results panel and the no-media panel,
        /// depending on whether any groups exist.
        /// </summary>
        private void OnIdentificationCompleted(object? sender, EventArgs args)
        {
            try
            {
                DispatcherQueue.TryEnqueue(ShowSearchResultState);
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }
        }

        /// <summary>
        /// Only a replaced Groups collection matters. The list source is swapped and both computed
        /// availability properties are refreshed.
        /// </summary>
        private void OnDateGrouperPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(PhotosExportDateGrouper.Groups))
            {
                ItemsViewSource.Source = DateGrouper.Groups;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExportAvailable)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectionAvailable)));
            }
        }

        /// <summary>
        /// Each batch is added to the grouper. The notification and the switch to the results panel
        /// happen at most once per search, guarded by the two flags.
        /// </summary>
        private void ShowNewItems(PhotosItem[] items)
        {
            if (!newItemsNotificationRaised)
            {
                newItemsNotificationRaised = true;
                FoundNewItemsForExport?.Invoke(this, EventArgs.Empty);
            }

            DateGrouper.Group(items);

            if (!newItemsDisplayed)
            {
                newItemsDisplayed = true;
                SetActiveAvailabilityState(export_grid);
            }
        }

        private void ShowSearchingState()
        {
            SetActiveAvailabilityState(loading_grid);
            DateGrouper.Clear();
        }

        /// <summary>
        /// Shows the no-media panel when the finished search produced no groups.
        /// </summary>
        private void ShowSearchResultState()
        {
            SetActiveAvailabilityState(DateGrouper.Groups.Any() ? export_grid : nomedia_grid);
        }

        /// <summary>
        /// The settings button stays hidden until ShowCopyCompleteDialog restores it. The preparing
        /// text remains until the first progress update replaces it.
        /// </summary>
        private void ShowCopyInProgressState()
        {
            settings_appbarbutton.Visibility = Visibility.Collapsed;
            export_element_itemindex_textblock.Text = Properties.Resources.CopyPreparingText;
            SetActiveAvailabilityState(copyinprogress_grid);
        }
        #endregion Readers-Change-Handling

        #region Items-Selection-Handling
        /// <summary>
        /// Phase 0 of incremental list rendering binds the group item to the thumbnail control
        /// right away and defers image loading to phase 1. The casts assume the item template's
        /// root is a Grid that holds the named control.
        /// </summary>
        private void PhotoImagesItemsView_ContainerContentChanging(Microsoft.UI.Xaml.Controls.ListViewBase e, ContainerContentChangingEventArgs args)
        {
            if (args.Phase == 0)
            {
                var photosThumbnailControl = (PhotosThumbnailControl)((Grid)args.ItemContainer.ContentTemplateRoot).FindName("export_element_thumbnail_control");
                photosThumbnailControl.BindExportGroupItem((PhotosExportGroupItem)args.Item);
                args.RegisterUpdateCallback(UpdateItemThumbnailInContentChange);
                args.Handled = true;
            }
        }

        /// <summary>
        /// Loads the thumbnail in phase 1 so that scrolling is not held up waiting for images.
        /// Being async void, exceptions from the load are not observed by the list.
        /// </summary>
        private async void UpdateItemThumbnailInContentChange(Microsoft.UI.Xaml.Controls.ListViewBase e, ContainerContentChangingEventArgs args)
        {
            if (args.Phase == 1)
            {
                var photosThumbnailControl = (PhotosThumbnailControl)((Grid)args.ItemContainer.ContentTemplateRoot).FindName("export_element_thumbnail_control");
                await photosThumbnailControl.LoadThumbnailAsync(((PhotosExportGroupItem)args.Item).PhotosItem);
                args.Handled = true;
            }
        }

        private void SelectAllItemsForExport_Button_Click(object sender, RoutedEventArgs e) => SelectAllItemsForExport();

        private void SelectAllItemsForExport_MenuItem_Click(object sender, RoutedEventArgs e) => SelectAllItemsForExport();

        /// <summary>
        /// Unsubscribes from the static selection event while every group is set, so per-item
        /// notifications are not handled one by one. A single IsExportAvailable change is raised at
        /// the end.
        /// </summary>
        public void SelectAllItemsForExport()
        {
            PhotosExportGroupItem.SelectionChanged -= OnItemSelectionChanged;

            foreach (var group in DateGrouper.Groups)
            {
                group.IsSelectedForExport = true;
            }

            PhotosExportGroupItem.SelectionChanged += OnItemSelectionChanged;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExportAvailable)));
        }

        private void ClearSelectedItemsForExport_Button_Click(object sender, RoutedEventArgs e) => ClearSelectedItemsForExport();

        private void ClearSelectedItemsForExport_MenuItem_Click(object sender, RoutedEventArgs e) => ClearSelectedItemsForExport();

        /// <summary>
        /// Same pattern as SelectAllItemsForExport; afterwards IsExportAvailable evaluates to
        /// false.
        /// </summary>
        public void ClearSelectedItemsForExport()
        {
            PhotosExportGroupItem.SelectionChanged -= OnItemSelectionChanged;

            foreach (var group in DateGrouper.Groups)
            {
                group.IsSelectedForExport = false;
            }

            PhotosExportGroupItem.SelectionChanged += OnItemSelectionChanged;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExportAvailable)));
        }
        #endregion Items-Selection-Handling

        #region Items-Export-Handling
        /// <summary>
        /// Builds one batch per date group that holds only that group's selected items and uses the
        /// group's title. For example, three groups with two selected items in the first give three
        /// batches with counts 2, 0 and 0, so the count check below passes whenever any group
        /// exists.
        /// </summary>
        private async void StartExportOperationButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Droidtransfer.PhotoExportFoundInStart", null);

            List<PhotosExportBatch> itemsToExport = new List<PhotosExportBatch>();

            foreach (var group in DateGrouper.Groups)
            {
                itemsToExport.Add(new PhotosExportBatch(group.Where(item => item.IsSelectedForExport).Select((i) => i.PhotosItem), group.Title));
            }

            if (itemsToExport.Count > 0)
            {
                await PerformExportOperationAsync(itemsToExport);
            }
        }

        internal async Task PerformExportOperationAsync(List<PhotosExportBatch> photosExportBatchesToExport)
        {
            // Returns without a message when there is nothing to export or no reader is assigned.
            if (photosExportBatchesToExport.Count == 0 || photosReader == null)
            {
                return;
            }

            string? exportDestination = PhotosSettingsPage.ExportDirectoryPath;
            if (exportDestination == null || string.IsNullOrWhiteSpace(exportDestination))
            {
                return;
            }

            // Adds up the item counts across all batches; for the batches 2, 0 and 0 this gives 2.
            int photosToExportCount = 0;
            photosExportBatchesToExport.ForEach((photosExportBatch) => photosToExportCount += photosExportBatch.Items.Count());

            // A valid license skips the allowance check. Otherwise the "media" allowance must
            // permit the whole count, or a trial dialog is shown. The dialog uses the limit text
            // when the allowance is above zero and its default text (null) otherwise.
            if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(ALLOWANCE_PHOTOS_KEY, photosToExportCount))
            {
                int allowanceLimit = TokenAllowance.GetAllowanceForKey(ALLOWANCE_PHOTOS_KEY);
                await ShowTrialModeDialogAsync(allowanceLimit > 0
                    ? string.Format(TrialModeMediaCopyLimitReachedFormat, allowanceLimit)
                    : null);
                return;
            }

            // A second call while a worker exists returns silently, so only one export runs at a
            // time.
            lock (exportOperationLocker)
            {
                if (photosExportDataSource != null)
                {
                    return;
                }

                photosExportDataSource = new PhotosExportWorker(photosReader!, photosExportBatchesToExport);
            }

            try
            {
                this.DispatcherQueue.TryEnqueue(ShowCopyInProgressState);
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }

            // Options are read once at the start; settings changed during the copy do not affect
            // it.
            var exportParams = new PhotosExportOptions()
            {
                AllowsOverwrite = SettingsCopyToPCPage.OverwriteExistingFiles,
                HeicSaveMode = PhotosSettingsPage.HeicSaveMode,
            };

            // Subscribed before ExportAsync starts so that the first item's progress is not
            // missed.
            photosExportDataSource!.OnStartCopyingItem += ExportDataSource_OnExportingNextItem;
            photosExportDataSource!.OnAllItemsCopied += OnFinishedExportOperation;

            try
            {
                try
                {
                    if (this.AndroidClient != null)
                    {
                        // in preparation for export, disable timeout on the main channel (required for larger exports)
                        AndroidResponse response = await this.AndroidClient.SendAsync(
                            new AndroidRequest(IPC_ACTION_SET_REQUEST_TIMEOUTS_DISABLED_STATE, IPC_KEY_ACTION_ENABLED_STATE, true));
                    }

                    // Task.Run moves the copy off the UI thread, which is why the worker's events
                    // are forwarded to the dispatcher.
                    await Task.Run(async () =>
                    {
                        await photosExportDataSource!.ExportAsync(exportDestination, exportParams);
                    });
                }
                catch (Exception exception)
                {
                    // The worker is passed as the sender because OnFinishedExportOperation ignores
                    // any other sender.
                    ApplicationInsights.TrackException(exception, null);
                    // The worker's completion did not come, so the page finishes the export as
                    // failed: the copy state ends and the user is told.
                    OnFinishedExportOperation(photosExportDataSource, new CopyEventArgs(exportDestination) { CopyStatus = ECopyStatus.Fail });
                }
            }
            finally
            {
                // Removing handlers that were already removed has no effect. Clearing the field
                // lets the next export create a new worker, and the timeouts are turned back on
                // even after a failure.
                photosExportDataSource!.OnStartCopyingItem -= ExportDataSource_OnExportingNextItem;
                photosExportDataSource!.OnAllItemsCopied -= OnFinishedExportOperation;
                photosExportDataSource = null;

                if (this.AndroidClient != null)
                {
                    // after export is complete, enable timeout again
                    AndroidResponse response = await this.AndroidClient.SendAsync(
                        new AndroidRequest(IPC_ACTION_SET_REQUEST_TIMEOUTS_DISABLED_STATE, IPC_KEY_ACTION_ENABLED_STATE, false));
                }
            }
        }

        /// <summary>
        /// Needs both a destination and a reader. It creates a missing folder, records the
        /// destination, and runs identification on a pool thread. Exceptions from identification
        /// end up in the returned task, which every caller here discards.
        /// </summary>
        private async Task DetermineTargetPathAndInformUserIfRequired()
        {
            string? exportDestination = PhotosSettingsPage.ExportDirectoryPath;

            if (exportDestination == null || string.IsNullOrWhiteSpace(exportDestination) || photosReader == null)
            {
                return;
            }

            if (!System.IO.Directory.Exists(exportDestination))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(exportDestination);
                }
                catch (Exception exception)
                {
                    // inform the user about the issue and point him to the Settings-Page, as permission handling is not going to be handled for him automatically 
                    if (Visibility == Visibility.Visible)
                    {
                        PhotosSettingsPage.ExportDirectoryPath = null;
                        HideExportPageRequested?.Invoke(this, EventArgs.Empty);
                    }
                    ApplicationInsights.TrackException(exception, null);
                }
            }

            // Recorded before identification starts, so showing the page again during the search
            // does not start a second search for the same folder.
            lastExportDestinationDir = exportDestination;

            await Task.Run(async () =>
            {
                await PhotosIdentification.IdentifyMediaAsync(exportDestination, photosReader, PhotosSettingsPage.ExportIncludeVideo);
            });
        }

        /// <summary>
        /// Called on the worker's thread for each item. The UI update is queued, and one allowance
        /// unit is consumed per item started, whatever the license state.
        /// </summary>
        private void ExportDataSource_OnExportingNextItem(object? sender, CopyEventArgs e)
        {
            try
            {
                export_grid_copyprogress_controller.DispatcherQueue.TryEnqueue(() => OnExportingNextItem(e));
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }

            TokenAllowance.DecrementCountForKey(ALLOWANCE_PHOTOS_KEY, 1);
        }

        /// <summary>
        /// Remembers whether the progress control was hidden before showing it, and passes that to
        /// ForceRelayoutAsync for the app bar. With ItemIndex 3 and MaximumItemIndex 10, the text
        /// is AmountItemizationFormat filled with 3 and 10.
        /// </summary>
        private async void OnExportingNextItem(CopyEventArgs e)
        {
            bool wasProgressCollapsed = export_grid_copyprogress_controller.Visibility == Visibility.Collapsed;
            export_grid_copyprogress_controller.Visibility = Visibility.Visible;
            export_grid_copyprogress_controller.ProgressMaximumValue = e.MaximumItemIndex;
            export_grid_copyprogress_controller.ProgressValue = e.ItemIndex;
            export_grid_copyprogress_controller.ProgressString = e.Title;
            await ForceRelayoutAsync(export_grid_appbar, -1, wasProgressCollapsed);
            export_element_itemindex_textblock.Text = String.Format(Properties.Resources.AmountItemizationFormat, e.ItemIndex, e.MaximumItemIndex);
        }

        private void OnFinishedExportOperation(object? sender, CopyEventArgs e)
        {
            // only continue to determine ui elements once to prevent duplicated operation
            if (sender is not PhotosExportWorker exportWorker) return;
            
            // The worker's own handlers are removed here, so a repeated completion from the same
            // worker does nothing.
            exportWorker.OnStartCopyingItem -= ExportDataSource_OnExportingNextItem; 
            exportWorker.OnAllItemsCopied -= OnFinishedExportOperation;

            try
            {
                // The progress reset and the dialog are queued separately, one on the progress
                // control's dispatcher and one on the page's.
                export_grid_copyprogress_controller.DispatcherQueue.TryEnqueue(ResetCopyProgress);
                this.DispatcherQueue.TryEnqueue(() => ShowCopyCompleteDialog(e, exportWorker));
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception, null);
            }
        }

        /// <summary>
        /// Clears the progress bar and then lays out the app bar again, so it shrinks back once the
        /// bar is gone.
        /// </summary>
        private async void ResetCopyProgress()
        {
            export_grid_copyprogress_controller.Reset();
            await ForceRelayoutAsync(export_grid_appbar, 400, true);
            export_grid_appbar?.UpdateLayout();
        }

        /// <summary>
        /// The dialog appears only when the completion message setting is on. The delete button is
        /// offered only when the worker lists copied items. A null status or message keeps the
        /// dialog's default text.
        /// </summary>
        private async void ShowCopyCompleteDialog(CopyEventArgs copyArgs, PhotosExportWorker exportWorker)
        {
            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
            {
                var copyCompleteDialog = new CopyCompleteContentDialog(XamlRoot, false) { DestinationSaveLocation = copyArgs.DestinationPath };
                if (exportWorker.Items.Count > 0)
                {
                    copyCompleteDialog.PrimaryButtonText = Properties.Resources.DeleteCopiedItemsButtonText;
                    copyCompleteDialog.IsPrimaryButtonEnabled = true;
                }

                (string, string)? copySummary = exportWorker.GetStatusMessage();
                if (copySummary.HasValue)
                {
                    string? copyCompleteMessage = CreateCopyCompleteMessage(copySummary.Value.Item1, copySummary.Value.Item2);
                    if (copyCompleteMessage != null)
                    {
                        copyCompleteDialog.CopyCompleteMessage = copyCompleteMessage;
                    }
                }

                if (await ContentDialogManager.TryShowAsync(copyCompleteDialog, ContentDialogPlacement.Popup, false, default) == ContentDialogResult.Primary)
                {
                    DeleteItemsRequested?.Invoke(this, exportWorker.Items);
                }
            }

            // Runs whether or not the dialog was shown: the settings button comes back and a new
            // search refreshes the list against the destination's contents.
            settings_appbarbutton.Visibility = Visibility.Visible;
            _ = DetermineTargetPathAndInformUserIfRequired();
        }

        /// <summary>
        /// Does nothing when no export is running.
        /// </summary>
        private void CancelButton_OnClick(object? sender, EventArgs args)
        {
            ApplicationInsights.TrackEvent("Droidtransfer.PhotoExportFoundNoMediaHelp", null);
            photosExportDataSource?.CancelOperation();
        }
        #endregion Items-Export-Handling

        private void NomediaSupportHelp_Click(object sender, RoutedEventArgs e) 
        {
            ApplicationInsights.TrackEvent("Droidtransfer.PhotoExportFoundNoMediaHelp", null);
            HideExportPageRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Settings_Button_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Droidtransfer.PhotoExportOpenSettings", null);
            HideExportPageRequested?.Invoke(this, EventArgs.Empty);
        }

        #region Workarounds
        /// <summary>
        /// Only three setting names are handled. The grouping type goes to the grouper. A
        /// destination or video-inclusion change starts a new search and marks the new-items
        /// notification as raised, so that search does not raise FoundNewItemsForExport.
        /// </summary>
        private void ProcessSettingsPropertyChanged(object? sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(PhotosSettingsPage.DateGroupingType):
                    DateGrouper.DateGroupingType = PhotosSettingsPage.DateGroupingType;
                    break;

                case nameof(PhotosSettingsPage.ExportDirectoryPath):
                case nameof(PhotosSettingsPage.ExportIncludeVideo):
                    newItemsNotificationRaised = true;
                    _ = DetermineTargetPathAndInformUserIfRequired();
                    break;
            }
        }
        #endregion Workarounds
    }
}
