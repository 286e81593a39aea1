/*
 * Runs a two-way music sync between an Android device and a computer-side track source, which is a
 * local folder (LocalTrackSync) or ITunesTrackSync, and shows its states as four views that
 * StatusChanged switches between. BeginLocalSync or BeginITunesSync sets the source type in
 * m_itemFactory and creates a service. BeginSync has that service work out which tracks differ,
 * and UpdateStatus then shows a summary. From the summary the user can copy everything one way, or
 * open a review list (LoadTracks) to filter, search, group, check and sync chosen tracks. Failure
 * results go to ProcessResult's error view, and the rest end in CancelOrFinish, which raises
 * Finished with the m_canceled flag.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.media;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.music.sync;
using was.droidtransfer.features.music.sync.iTunes;
using was.droidtransfer.features.music.sync.local;
using was.droidtransfer.features.extensions;

namespace was.droidtransfer.features.music
{
    public sealed partial class MusicSyncPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Joins artist and album into one key in SelectSameAlbumClicked, so same-titled albums by
        /// different artists stay apart, e.g. "A|Live" and "B|Live".
        /// </summary>
        const string AlbumKeySeparator = "|";

        /// <summary>
        /// Background for even-indexed rows and for hovered rows; if the resource is missing or is
        /// not a SolidColorBrush, a default SolidColorBrush is used instead.
        /// </summary>
        private static readonly SolidColorBrush __s_oddBackground =
            Application.Current.Resources["CardBackgroundFillColorDefaultBrush"] as SolidColorBrush
            ?? new SolidColorBrush();

        /// <summary>
        /// Chosen once, from the theme the app requested when the field is first initialized:
        /// opaque white for Light, opaque black otherwise. Used as the background of odd-indexed
        /// rows.
        /// </summary>
        private static readonly SolidColorBrush __s_presentBorder =
            Application.Current.RequestedTheme == ApplicationTheme.Light
                ? new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))
                : new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));

        /// <summary>
        /// Raised before every copy with the number of tracks involved; the copy goes ahead only if
        /// HasPermission reads true once the handlers return.
        /// </summary>
        public event SyncPermissionEvent? SyncPermissionRequested;

        /// <summary>
        /// Re-raised with this page as sender each time the current service raises its own
        /// DidSyncTrack.
        /// </summary>
        public event EventHandler? DidSyncTrack;

        /// <summary>
        /// The bool argument is m_canceled at the time RaiseFinished runs.
        /// </summary>
        public event EventHandler<bool>? Finished;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Passed to each sync service at creation so it can report progress; its
        /// CancellationRequested is routed into CancelOrFinish.
        /// </summary>
        readonly ProgressNotifier m_progressNotifier;

        /// <summary>
        /// Null until the first BeginSync; each click handler that needs it finishes the page
        /// instead when it is null.
        /// </summary>
        IMusicSyncService m_syncService;
        /// <summary>
        /// Reset to false by BeginSync, set to true by CopyToComputerClicked, and OR-ed in
        /// SyncSelectedClicked when any checked track is a device track; it is never cleared
        /// between those.
        /// </summary>
        bool m_canceled;
        /// <summary>
        /// Free space the device reports in LoadTracks, or 0 when the reply is null or does not
        /// carry a long; UpdateCounter hides the size line while it is 0.
        /// </summary>
        long m_localSize;

        public ProgressNotifier ProgressNotifier
        {
            get { return m_progressNotifier; }
        }

        /// <summary>
        /// Bound by the list view; RefreshTracks replaces Source and raises PropertyChanged so the
        /// binding picks up the new grouping.
        /// </summary>
        CollectionViewSource m_trackItems = new CollectionViewSource();

        public CollectionViewSource TrackItems
        {
            get { return m_trackItems; }
            set { m_trackItems = value; }
        }
        /// <summary>
        /// Its SourceTrackType (Local or ITunes) tells source tracks apart from device tracks and
        /// is handed to ResourceHelpers to pick source-specific texts.
        /// </summary>
        readonly TrackMetadata m_itemFactory = new TrackMetadata();
        /// <summary>
        /// Review list in LoadTracks order: source tracks first, then device tracks. Filters and
        /// sorts build new sequences over it, so the IsSelected flags survive changes of filter,
        /// grouping and search.
        /// </summary>
        readonly List<TrackItem> m_tracks = new List<TrackItem>();

        public MusicSyncPage()
        {
            InitializeComponent();

            // Starts indeterminate and cancelable with empty texts; BeginSync and the copy
            // handlers set it up again before each run.
            m_progressNotifier = new ProgressNotifier();
            m_progressNotifier.CancellationRequested += HandleCancellationRequested;
            m_progressNotifier.Title = String.Empty;
            m_progressNotifier.Message = String.Empty;
            m_progressNotifier.CanBeCanceled = true;
            m_progressNotifier.Progress = 0;
            m_progressNotifier.IsIndeterminate = true;

            // Removing before adding keeps a single subscription when Loaded fires again after the
            // page re-enters the tree; Unloaded removes it.
            Loaded += (s, e) =>
            {
                TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
                TrackItem.SelectionChanged += HandleTrackSelectionChanged;
            };
            Unloaded += (s, e) => TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
        }

        ~MusicSyncPage()
        {
            // Detaches the same handlers as Unloaded and BeginSync, as a last step when the page
            // is collected.
            TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
            if (m_syncService != null)
            {
                m_syncService.DidSyncTrack -= HandleSyncCompleted;
            }
        }

        /// <summary>
        /// Reached on Cancelled results, from CancelOrFinish when nothing is running, and from the
        /// null-service guards. It logs m_canceled before raising Finished with it.
        /// </summary>
        void RaiseFinished()
        {
            ApplicationInsights.TrackTrace(nameof(MusicSyncPage) + " Finished", SeverityLevel.Information,
                new Dictionary<string, string> { { "Page-Instance-Hash-Code", m_canceled.ToString() } });
            this.Finished?.Invoke(this, m_canceled);
        }

        /// <summary>
        /// Goes through CancelOrFinish, so Done stops a running operation first and only closes the
        /// page once nothing is running.
        /// </summary>
        void HandleDoneClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_Done");

            CancelOrFinish();
        }

        /// <summary>
        /// Shows only the element passed in and collapses the other three; an element that is none
        /// of the four collapses all of them.
        /// </summary>
        void StatusChanged(UIElement state)
        {
            ProgressView.Visibility = ProgressView == state ? Visibility.Visible : Visibility.Collapsed;
            SummaryView.Visibility = SummaryView == state ? Visibility.Visible : Visibility.Collapsed;
            TracksView.Visibility = TracksView == state ? Visibility.Visible : Visibility.Collapsed;
            ErrorView.Visibility = ErrorView == state ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fired by the progress notifier's own cancel control.
        /// </summary>
        void HandleCancellationRequested(object? sender, EventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_Cancel");

            CancelOrFinish();
        }

        void HandleStopClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_TabAndroid");

            CancelOrFinish();
        }

        /// <summary>
        /// While an operation is running, this only asks the service to cancel; the awaiting
        /// handler then gets the result and, for Cancelled, calls RaiseFinished itself. With no
        /// service or no running operation, the page finishes at once.
        /// </summary>
        void CancelOrFinish()
        {
            if (m_syncService != null && m_syncService.CurrentOperation != MusicSyncOperationType.None)
            {
                m_syncService?.CancelOperation();
                return;
            }

            RaiseFinished();
        }

        void HandleSyncCompleted(object? sender, EventArgs e)
        {
            // Forwards the service's per-track notification so owners of the page don't need to
            // know which service is in use.
            this.DidSyncTrack?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only exceptions from setting the source type or from the LocalTrackSync constructor land
        /// in this catch. Because BeginSync is async, its own failures go into its returned task
        /// and its own catch.
        /// </summary>
        public Task BeginLocalSync(IList<AudioMediaEntry> androidEntries, AndroidClient androidClient, string localFolderPath)
        {
            try
            {
                // Set before BeginSync, since the progress texts it builds through ResourceHelpers
                // depend on the source type.
                m_itemFactory.SourceTrackType = TrackSource.Local;

                var localClient = new LocalTrackSync(androidClient, localFolderPath, this.m_progressNotifier, this.DispatcherQueue);
                return BeginSync(localClient, androidEntries);
            }
            catch (Exception ex)
            {
                ProcessResult(MusicSyncOperationResult.UnknownFailure);
                ApplicationInsights.TrackException(ex);
                return Task.CompletedTask;
            }
        }

        public Task BeginITunesSync(IList<AudioMediaEntry> androidEntries, AndroidClient androidClient)
        {
            try
            {
                m_itemFactory.SourceTrackType = TrackSource.ITunes;

                // Same flow as BeginLocalSync, but the service needs no folder path.
                var iTunesClient = new ITunesTrackSync(androidClient, this.m_progressNotifier, this.DispatcherQueue);
                return BeginSync(iTunesClient, androidEntries);
            }
            catch (Exception ex)
            {
                ProcessResult(MusicSyncOperationResult.UnknownFailure);
                ApplicationInsights.TrackException(ex);
                return Task.CompletedTask;
            }
        }

        async Task BeginSync(IMusicSyncService syncClient, IList<AudioMediaEntry> androidEntries)
        {
            // A new discovery starts with the flag cleared, so a flag left over from earlier
            // copies does not carry into Finished.
            m_canceled = false;

            this.ProgressTitleTextBlock.Text = ResourceHelpers.GetBeginData(m_itemFactory);
            this.ProgressDetailTextBlock.Text = ResourceHelpers.GetProgressData(m_itemFactory);

            this.m_progressNotifier.Title = Strings.Resources.ProgressSearchingThisMac;
            this.m_progressNotifier.Message = Strings.Resources.ProgressConnecting;
            this.m_progressNotifier.CanBeCanceled = true;
            this.m_progressNotifier.Progress = 0;
            this.m_progressNotifier.IsIndeterminate = true;

            try
            {
                StatusChanged(ProgressView);

                // Moves the DidSyncTrack subscription from any earlier service to the new one, so
                // events from an old service no longer reach this page.
                if (m_syncService != null)
                {
                    m_syncService.DidSyncTrack -= HandleSyncCompleted;
                }
                m_syncService = syncClient;
                m_syncService.DidSyncTrack += HandleSyncCompleted;

                // Discovery runs on the thread pool so the UI stays responsive. The await resumes
                // on the UI thread, which the control updates after it require.
                var syncResult = await Task.Run(async () => await m_syncService.DetermineTracksToSyncAsync(androidEntries));

                // Completed shows the summary, Cancelled closes the page, and any other result
                // goes to ProcessResult, whose default branch also handles results it has no error
                // text for.
                switch (syncResult)
                {
                    case MusicSyncOperationResult.Completed:
                        UpdateStatus(m_syncService);
                        break;
                    case MusicSyncOperationResult.Cancelled:
                        RaiseFinished();
                        break;
                    default:
                        ProcessResult(syncResult);
                        break;
                }
            }
            catch (Exception ex)
            {
                ProcessResult(MusicSyncOperationResult.UnexpectedError);
                ApplicationInsights.TrackException(ex);
            }
        }

        /// <summary>
        /// Builds the summary from the service's two lists: AndroidTracksToSync feeds the
        /// copy-to-computer side and SourceTracksToSync the copy-to-device side. The finally block
        /// shows the summary even on the early return or an exception.
        /// </summary>
        void UpdateStatus(IMusicSyncService cloneResult)
        {
            try
            {
                var targetCount = cloneResult.AndroidTracksToSync.Count();
                var managedCount = cloneResult.SourceTracksToSync.Count();
                // With 0 and 0, the copy and review buttons are hidden, the nothing-to-sync panel
                // appears and Done is centered.
                var hasDifferences = targetCount > 0 || managedCount > 0;

                if (!hasDifferences)
                {
                    CopyToComputerButton.Visibility = Visibility.Collapsed;
                    CopyToDeviceButton.Visibility = Visibility.Collapsed;
                    ReviewTracksButton.Visibility = Visibility.Collapsed;
                    NothingToSyncView.Visibility = Visibility.Visible;
                    SummaryDoneButton.HorizontalAlignment = HorizontalAlignment.Center;
                    return;
                }

                CopyToComputerButton.Visibility = Visibility.Visible;
                CopyToDeviceButton.Visibility = Visibility.Visible;
                ReviewTracksButton.Visibility = Visibility.Visible;
                NothingToSyncView.Visibility = Visibility.Collapsed;
                SummaryDoneButton.HorizontalAlignment = HorizontalAlignment.Left;

                // Zero device tracks disables copy-to-computer. One or more also shows the total
                // size; e.g. 3 tracks of 4 MB each gives ItemsData formatted with 3 and the
                // formatted sum of 12 MB.
                switch (targetCount)
                {
                    case 0:
                        NewPlaylistIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + ResourceHelpers.NoItemsData;
                        NewPlaylistSummaryTextBlock.Text = ResourceHelpers.GetNewItemNoData(m_itemFactory);
                        CopyToComputerButton.IsEnabled = false;
                        break;
                    case 1:
                        NewPlaylistIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + ResourceHelpers.OneItemData + ", " +
                            Strings.Resources.SyncIconEnFileSizeLabel + cloneResult.AndroidTracksToSync.Sum(t => t.Size).ToFormattedFileSize() + ")";
                        NewPlaylistSummaryTextBlock.Text = ResourceHelpers.GetNewItemData(m_itemFactory);
                        CopyToComputerButton.IsEnabled = true;
                        break;
                    default:
                        NewPlaylistIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + String.Format(ResourceHelpers.ItemsData, targetCount) + ", " +
                            Strings.Resources.SyncIconEnFileSizeLabel + cloneResult.AndroidTracksToSync.Sum(t => t.Size).ToFormattedFileSize() + ")";
                        NewPlaylistSummaryTextBlock.Text = String.Format(ResourceHelpers.GetNewItemsData(m_itemFactory), targetCount);
                        CopyToComputerButton.IsEnabled = true;
                        break;
                }

                // Unlike the device side, the source side shows counts only and no size.
                ManagedPlaylistSummaryTextBlock.Text = ResourceHelpers.GetExistingItemData(m_itemFactory);
                // Zero source tracks disables copy-to-device; for 2 or more, ItemsData and
                // GetManagedItemsData are formatted with the count.
                switch (managedCount)
                {
                    case 0:
                        ManagedPlaylistIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + ResourceHelpers.NoItemsData;
                        ManagedPlaylistSummaryEn.Text = ResourceHelpers.GetManagedItemNoData(m_itemFactory);
                        CopyToDeviceButton.IsEnabled = false;
                        break;
                    case 1:
                        ManagedPlaylistIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + ResourceHelpers.OneItemData;
                        ManagedPlaylistSummaryEn.Text = ResourceHelpers.GetManagedItemData(m_itemFactory);
                        CopyToDeviceButton.IsEnabled = true;
                        break;
                    default:
                        ManagedPlaylistIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + String.Format(ResourceHelpers.ItemsData, managedCount);
                        ManagedPlaylistSummaryEn.Text = String.Format(ResourceHelpers.GetManagedItemsData(m_itemFactory), managedCount);
                        CopyToDeviceButton.IsEnabled = true;
                        break;
                }

                SyncSettingsIconEn.Text = Strings.Resources.SyncIconEnNoNewItems + Strings.Resources.SyncIconEnSyncSettings;
                SyncSettingsTextBlock.Text = ResourceHelpers.GetSyncSettingsData(m_itemFactory);

                // Always true at this point, because the no-difference case returned above.
                ReviewTracksButton.IsEnabled = hasDifferences;
            }
            finally
            {
                StatusChanged(SummaryView);
            }
        }

        /// <summary>
        /// Rebuilds the review list from the service and picks a starting filter. Only device
        /// tracks gives index 0, only source tracks gives index 1, and a mix gives index 2. If an
        /// exception escapes, the finally block still shows the tracks view.
        /// </summary>
        async Task LoadTracks(IMusicSyncService service)
        {
            bool showTracks = true;
            try
            {
                var response = await service.AndroidClient.SendAsync(new AndroidRequest(AndroidRequests.FreeSpace));
                // A null reply or any object that is not a long counts as unknown, which
                // UpdateCounter treats as no size to show.
                m_localSize = response?.responseObject is long freeSpace ? freeSpace : 0L;

                m_tracks.Clear();
                m_tracks.AddRange(service.SourceTracksToSync.Select(CreateSourceItem));
                var sourceCount = m_tracks.Count;
                // deviceCount is the difference of counts, e.g. 5 items after adding 2 source
                // tracks gives 3 device tracks.
                m_tracks.AddRange(service.AndroidTracksToSync.Select(m => new TrackItem(m, TrackSource.AndroidDevice)));
                var deviceCount = m_tracks.Count - sourceCount;

                // An empty list returns to the summary. showTracks is cleared so the finally block
                // does not replace the summary with an empty tracks view.
                if (m_tracks.Count == 0)
                {
                    showTracks = false;
                    UpdateStatus(service);
                    return;
                }

                if (sourceCount == 0)
                {
                    // Setting SelectedIndex may raise SortChanged, which refreshes already; the
                    // explicit calls below cover the case where the index does not change.
                    SortComboBox.SelectedIndex = 0;
                }
                else if (deviceCount == 0)
                {
                    SortComboBox.SelectedIndex = 1;
                }
                else
                {
                    SortComboBox.SelectedIndex = 2;
                }

                this.RefreshTracks();
                UpdateCounter();
            }
            finally
            {
                if (showTracks)
                {
                    StatusChanged(TracksView);
                }
            }
        }

        /// <summary>
        /// Builds the grouped view in this order: filter by SortComboBox, filter by search text,
        /// sort for the grouping mode, then group. An empty list skips all of this and binds an
        /// ungrouped empty list.
        /// </summary>
        void RefreshTracks()
        {
            if (m_tracks.Count == 0)
            {
                this.TrackItems.Source = new List<TrackItem>();
                this.TrackItems.IsSourceGrouped = false;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrackItems)));
                return;
            }

            IEnumerable<TrackItem> items = m_tracks;

            // Index 0 keeps device tracks and 1 keeps source tracks; any other index, including 2
            // or -1, keeps all.
            if (SortComboBox.SelectedIndex == 0)
            {
                items = items.Where(m => m.TrackType == TrackSource.AndroidDevice);
            }
            else if (SortComboBox.SelectedIndex == 1)
            {
                items = items.Where(m => m.TrackType == m_itemFactory.SourceTrackType);
            }

            string query = TrackSearchBox.Text;
            // A blank or whitespace-only query applies no filter; TrackItem.Contains decides what
            // matches.
            if (query != null && !String.IsNullOrWhiteSpace(query))
            {
                items = items.Where(m => m.Contains(query));
            }

            // Sort keys treat a null as empty and compare lowercase-invariant text. Artist mode
            // orders by artist, album, track number and title; album mode swaps the first two;
            // other modes order by title first.
            if (GroupComboBox.SelectedIndex == 1)
            {
                items = items.OrderBy(m => (m.Track.Artist ?? String.Empty).ToLowerInvariant()).ThenBy(m => (m.Track.Album ?? String.Empty).ToLowerInvariant()).ThenBy(m => m.TrackNumber).ThenBy(m => (m.Track.Title ?? String.Empty).ToLowerInvariant());
            }
            else if (GroupComboBox.SelectedIndex == 2)
            {
                items = items.OrderBy(m => (m.Track.Album ?? String.Empty).ToLowerInvariant()).ThenBy(m => (m.Track.Artist ?? String.Empty).ToLowerInvariant()).ThenBy(m => m.TrackNumber).ThenBy(m => (m.Track.Title ?? String.Empty).ToLowerInvariant());
            }
            else
            {
                items = items.OrderBy(m => (m.Track.Title ?? String.Empty).ToLowerInvariant()).ThenBy(m => (m.Track.Artist ?? String.Empty).ToLowerInvariant()).ThenBy(m => (m.Track.Album ?? String.Empty).ToLowerInvariant()).ThenBy(m => m.TrackNumber);
            }

            // The sort above sets the order of items within each group, because GroupBy keeps
            // elements in source order; SortGroup then reorders only the groups by key.
            var groups = SortGroup(items, GroupComboBox.SelectedIndex);

            this.TrackItems.Source = groups;
            this.TrackItems.IsSourceGrouped = true;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrackItems)));
        }

        /// <summary>
        /// Keys are the artist or album, with a localized unknown placeholder for null, or else the
        /// upper-cased first character of the title. A null or empty title falls into a group keyed
        /// by a single space, and "abba" goes under "A".
        /// </summary>
        private static IOrderedEnumerable<IGrouping<string, TrackItem>> SortGroup(IEnumerable<TrackItem> items, int comboSelected)
        {
            switch (comboSelected)
            {
                case 1:
                    return items.GroupBy(m => m.Artist ?? Strings.Resources.UnknownArtist).OrderBy(m => m.Key);
                case 2:
                    return items.GroupBy(m => m.Album ?? Strings.Resources.UnknownAlbum).OrderBy(m => m.Key);
                default:
                    return items.GroupBy(m => char.ToUpper(m.Title?.FirstOrDefault() ?? ' ').ToString()).OrderBy(m => m.Key);
            }
        }

        /// <summary>
        /// Gives rows alternating styles: odd indexes get __s_presentBorder and a 0.5 border, even
        /// indexes get __s_oddBackground and no border. RowPointerExited later reads that border to
        /// restore the right background.
        /// </summary>
        void ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            try
            {
                var itemRoot = (Border)args.ItemContainer.ContentTemplateRoot;

                if (args.ItemIndex % 2 != 0)
                {
                    itemRoot.Background = __s_presentBorder;
                    itemRoot.BorderThickness = new global::Microsoft.UI.Xaml.Thickness(0.5d);
                }
                else
                {
                    itemRoot.Background = __s_oddBackground;
                    itemRoot.BorderThickness = new global::Microsoft.UI.Xaml.Thickness(0.0d);
                }

                // Reaches the icon by a fixed path in the item template (Border, Grid, first
                // StackPanel, first child). If the template differs, the cast throws and the empty
                // catch leaves the row as far as it got.
                var icon = (FontIcon)((StackPanel)((Grid)itemRoot.Child).Children[0]).Children[0];

                var source = args.Item as TrackItem;
                // A non-TrackItem item or an unmatched type gives a null tooltip, which removes
                // any tooltip the recycled container carried.
                string tooltip = (source?.TrackType) switch
                {
                    TrackSource.AndroidDevice => Strings.Resources.TooltipDeviceData,
                    TrackSource.Local => Strings.Resources.TooltipLocalData,
                    TrackSource.ITunes => Strings.Resources.TooltipITunesData,
                    _ => null,
                };
                ToolTipService.SetToolTip(icon, tooltip);
            }
            catch { }
        }

        /// <summary>
        /// Right-clicking a row outside the current selection selects that row, so later
        /// highlighted-row commands act on it. Right-clicking inside a multi-selection keeps it
        /// intact.
        /// </summary>
        void RightTappedHandler(object sender, RightTappedRoutedEventArgs e)
        {
            var element = e.OriginalSource as FrameworkElement;
            var track = element?.DataContext as TrackItem;

            if (track == null)
            {
                return;
            }

            if (!this.TrackItemsListView.SelectedItems.Contains(track))
            {
                this.TrackItemsListView.SelectedItem = track;
            }
        }

        /// <summary>
        /// Hover always uses the even-row brush, whatever the row's index.
        /// </summary>
        void RowPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Border border)
            {
                border.Background = __s_oddBackground;
            }
        }

        void RowPointerExited(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Border border)
            {
                // A zero top border marks an even row (see ContainerContentChanging), so each row
                // gets back its own brush.
                border.Background = border.BorderThickness.Top == 0.0d ? __s_oddBackground : __s_presentBorder;
            }
        }

        /// <summary>
        /// The filter changes which checked tracks count, so the counter is refreshed too; a
        /// grouping change leaves the counts alone and only refreshes the view.
        /// </summary>
        void SortChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshTracks();
            UpdateCounter();
        }

        void GroupChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RefreshTracks();
        }

        void SearchQuerySubmitted(AutoSuggestBox sender, AutoSuggestBoxQuerySubmittedEventArgs args)
        {
            this.RefreshTracks();
        }

        /// <summary>
        /// Debounces typing: it waits 650 ms and refreshes only if CheckCurrent shows no newer text
        /// change. Typing "abc" quickly fires three events and only the last refreshes.
        /// Programmatic changes are ignored.
        /// </summary>
        async void SearchTextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
        {
            if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
            {
                await Task.Delay(650);
                if (args.CheckCurrent())
                {
                    this.RefreshTracks();
                }
            }
        }

        void HandleTrackSelectionChanged(object? sender, EventArgs e)
        {
            UpdateCounter();
        }

        /// <summary>
        /// Counts checked tracks (IsSelected, not list-view highlight) that pass the current
        /// SortComboBox filter. The search text is not applied here, so checked tracks hidden by a
        /// search still count.
        /// </summary>
        void UpdateCounter()
        {
            if (m_tracks.Count == 0)
            {
                return;
            }

            IEnumerable<TrackItem> items = m_tracks
                .Where(m => m.IsSelected);

            if (SortComboBox.SelectedIndex == 0)
            {
                items = items.Where(m => m.TrackType == TrackSource.AndroidDevice);
            }
            else if (SortComboBox.SelectedIndex == 1)
            {
                items = items.Where(IsSourceTrack);
            }

            var list = items.ToList();
            var selectedCount = list.Count;
            this.SelectAllCountTextBlock.Text = selectedCount switch
            {
                0 => ResourceHelpers.SelectedNoItemsData,
                1 => ResourceHelpers.SelectedOneItemData,
                _ => String.Format(ResourceHelpers.SelectedMultipleItemsData, selectedCount),
            };

            // Only device tracks add to the size, shown next to m_localSize. E.g. 3 MB and 5 MB
            // device tracks with 1 GB reported give the two formatted values 8 MB and 1 GB; the
            // line is hidden if either value is 0.
            var selectedSize = list.Where(m => m.TrackType == TrackSource.AndroidDevice).Sum(m => m.FileSize);
            var isSynced = this.m_localSize > 0 && selectedSize > 0;
            this.SelectAllSizeTextBlock.Text = isSynced ? String.Format(ResourceHelpers.SelectedSizeData, selectedSize.ToFormattedFileSize(), this.m_localSize.ToFormattedFileSize()) : string.Empty;
            this.SelectAllSizeTextBlock.Visibility = isSynced ? Visibility.Visible : Visibility.Collapsed;

            this.SyncSelectedButton.IsEnabled = selectedCount > 0;
        }

        /// <summary>
        /// Returns from the review list to a summary rebuilt from the service's current lists.
        /// </summary>
        void ShowSyncSettingsClicked(object sender, RoutedEventArgs e)
        {
            if (m_syncService == null)
            {
                this.RaiseFinished();
                return;
            }

            UpdateStatus(m_syncService);
        }

        void SelectAllClicked(object sender, RoutedEventArgs e)
        {
            // Each bulk selection detaches the handler while flags change, so UpdateCounter runs
            // once at the end rather than once per track.
            TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
            // Covers only the TrackItem entries the list view holds, not the whole of m_tracks.
            foreach (TrackItem track in this.TrackItemsListView.Items.OfType<TrackItem>())
            {
                track.IsSelected = true;
            }
            TrackItem.SelectionChanged += HandleTrackSelectionChanged;

            UpdateCounter();
        }

        /// <summary>
        /// Checks the highlighted rows without unchecking anything else.
        /// </summary>
        void SelectHighlightedClicked(object sender, RoutedEventArgs e)
        {
            TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
            foreach (TrackItem track in this.TrackItemsListView.SelectedItems.OfType<TrackItem>())
            {
                track.IsSelected = true;
            }
            TrackItem.SelectionChanged += HandleTrackSelectionChanged;

            UpdateCounter();
        }

        void SelectSameArtistClicked(object sender, RoutedEventArgs e)
        {
            // Every track in m_tracks whose artist matches a highlighted row gets checked,
            // including tracks hidden by the filter or search. A null artist is a valid set entry
            // and matches other null artists.
            var artists = new HashSet<string>(this.TrackItemsListView.SelectedItems.OfType<TrackItem>().Select(m => m.Artist));

            TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
            foreach (TrackItem track in m_tracks.Where(m => artists.Contains(m.Artist)))
            {
                track.IsSelected = true;
            }
            TrackItem.SelectionChanged += HandleTrackSelectionChanged;

            UpdateCounter();
        }

        void SelectSameAlbumClicked(object sender, RoutedEventArgs e)
        {
            // Null parts concatenate as empty text, so a null artist with album "X" gives the key
            // "|X".
            var albums = new HashSet<string>(this.TrackItemsListView.SelectedItems.OfType<TrackItem>().Select(m => m.Artist + AlbumKeySeparator + m.Album));

            TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
            foreach (TrackItem track in m_tracks.Where(m => albums.Contains(m.Artist + AlbumKeySeparator + m.Album)))
            {
                track.IsSelected = true;
            }
            TrackItem.SelectionChanged += HandleTrackSelectionChanged;

            UpdateCounter();
        }

        /// <summary>
        /// Clears the checks on every track, visible or not.
        /// </summary>
        void SelectNoneClicked(object sender, RoutedEventArgs e)
        {
            TrackItem.SelectionChanged -= HandleTrackSelectionChanged;
            foreach (TrackItem track in m_tracks)
            {
                track.IsSelected = false;
            }
            TrackItem.SelectionChanged += HandleTrackSelectionChanged;

            UpdateCounter();
        }

        /// <summary>
        /// Copies the whole source-side list to the device after permission. Completed rebuilds the
        /// summary from the service, Cancelled closes the page, and other results go to
        /// ProcessResult.
        /// </summary>
        async void CopyToDeviceClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_ToDevice");

            if (m_syncService == null)
            {
                this.RaiseFinished();
                return;
            }

            // The count covers the whole source-side list, since no track selection applies on
            // this path.
            var permission = new SyncPermissionEventArgs(m_syncService.SourceTracksToSync.Count());
            this.SyncPermissionRequested?.Invoke(this, permission);
            if (!permission.HasPermission)
            {
                return;
            }

            this.m_progressNotifier.Title = Strings.Resources.ProgressSyncing;
            this.m_progressNotifier.Message = Strings.Resources.ProgressConnecting;
            this.m_progressNotifier.CanBeCanceled = true;
            this.m_progressNotifier.Progress = 0;
            this.m_progressNotifier.IsIndeterminate = true;
            StatusChanged(ProgressView);

            try
            {
                var syncResult = await Task.Run(() => CopyTracksToDevice());
                if (syncResult == MusicSyncOperationResult.Completed)
                {
                    UpdateStatus(m_syncService);
                }
                else if (syncResult == MusicSyncOperationResult.Cancelled)
                {
                    RaiseFinished();
                }
                else
                {
                    ProcessResult(syncResult);
                }
            }
            catch (Exception ex)
            {
                ProcessResult(MusicSyncOperationResult.UnexpectedError);
                ApplicationInsights.TrackException(ex);
            }
        }

        /// <summary>
        /// Mirror of CopyToDeviceClicked for device tracks going to the computer side.
        /// </summary>
        async void CopyToComputerClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_ToComputer");

            if (m_syncService == null)
            {
                this.RaiseFinished();
                return;
            }

            var permission = new SyncPermissionEventArgs(m_syncService.AndroidTracksToSync.Count());
            this.SyncPermissionRequested?.Invoke(this, permission);
            if (!permission.HasPermission)
            {
                return;
            }

            this.m_progressNotifier.Title = Strings.Resources.ProgressSyncing;
            this.m_progressNotifier.Message = Strings.Resources.ProgressConnecting;
            this.m_progressNotifier.CanBeCanceled = true;
            this.m_progressNotifier.Progress = 0;
            this.m_progressNotifier.IsIndeterminate = true;
            StatusChanged(ProgressView);

            try
            {
                // Set before the copy runs, so Finished reports true after this path whatever the
                // copy result.
                m_canceled = true;
                var syncResult = await Task.Run(() => CopyTracksToComputer());
                if (syncResult == MusicSyncOperationResult.Completed)
                {
                    UpdateStatus(m_syncService);
                }
                else if (syncResult == MusicSyncOperationResult.Cancelled)
                {
                    RaiseFinished();
                }
                else
                {
                    ProcessResult(syncResult);
                }
            }
            catch (Exception ex)
            {
                ProcessResult(MusicSyncOperationResult.UnexpectedError);
                ApplicationInsights.TrackException(ex);
            }
        }

        /// <summary>
        /// Opens the review list built from the service's current lists.
        /// </summary>
        async void ReviewTracksClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_Review");

            if (m_syncService == null)
            {
                this.RaiseFinished();
                return;
            }

            await LoadTracks(m_syncService);
        }

        /// <summary>
        /// Syncs the checked tracks that pass the current filter, but not the search. The direction
        /// follows the mix: all device tracks go to the source, no device tracks go to the device,
        /// and a mix uses SyncTracksAsync. A Completed result reloads the list.
        /// </summary>
        async void SyncSelectedClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Music_Sync_Selected");

            if (m_syncService == null)
            {
                this.RaiseFinished();
                return;
            }

            IEnumerable<TrackItem> items = m_tracks.Where(m => m.IsSelected);
            if (SortComboBox.SelectedIndex == 0)
            {
                items = items.Where(m => m.TrackType == TrackSource.AndroidDevice);
            }
            else if (SortComboBox.SelectedIndex == 1)
            {
                items = items.Where(m => m.TrackType == m_itemFactory.SourceTrackType);
            }

            var selected = items.ToList();
            if (selected.Count == 0)
            {
                return;
            }

            var permission = new SyncPermissionEventArgs(selected.Count);
            this.SyncPermissionRequested?.Invoke(this, permission);
            if (!permission.HasPermission)
            {
                return;
            }

            this.m_progressNotifier.Title = Strings.Resources.ProgressSyncing;
            this.m_progressNotifier.Message = Strings.Resources.ProgressConnecting;
            this.m_progressNotifier.CanBeCanceled = true;
            this.m_progressNotifier.Progress = 0;
            this.m_progressNotifier.IsIndeterminate = true;
            StatusChanged(ProgressView);

            try
            {
                // OR-assignment keeps the flag set once any earlier path has set it.
                m_canceled |= selected.Any(m => m.TrackType == TrackSource.AndroidDevice);

                MusicSyncOperationResult syncResult;
                // Exactly one branch applies; e.g. two device tracks plus one local track fail
                // both All tests and take the mixed call.
                if (selected.All(m => m.TrackType == TrackSource.AndroidDevice))
                {
                    syncResult = await Task.Run(async () => await m_syncService.SyncAndroidTracksToSourceAsync(selected.Select(m => m.Track)));
                }
                else if (selected.All(m => m.TrackType != TrackSource.AndroidDevice))
                {
                    syncResult = await Task.Run(async () => await m_syncService.SyncSourceTracksToAndroidAsync(selected.Select(m => m.Track)));
                }
                else
                {
                    syncResult = await Task.Run(async () => await m_syncService.SyncTracksAsync(selected.Select(m => m.Track)));
                }

                if (syncResult == MusicSyncOperationResult.Completed)
                {
                    // LoadTracks builds new TrackItems, so all checks are cleared after a
                    // successful sync.
                    await LoadTracks(m_syncService);
                }
                else if (syncResult == MusicSyncOperationResult.Cancelled)
                {
                    RaiseFinished();
                }
                else
                {
                    ProcessResult(syncResult);
                }
            }
            catch (Exception ex)
            {
                ProcessResult(MusicSyncOperationResult.UnexpectedError);
                ApplicationInsights.TrackException(ex);
            }
        }

        /// <summary>
        /// Only the five failure codes below get an error view. Any other result, including
        /// Completed or Cancelled, goes to CancelOrFinish instead.
        /// </summary>
        void ProcessResult(MusicSyncOperationResult result)
        {
            string title;
            string message;
            switch (result)
            {
                case MusicSyncOperationResult.DeviceDisconnected:
                    title = Strings.Resources.SyncErrorDeviceDisconnectedTitle;
                    message = Strings.Resources.SyncErrorDeviceDisconnectedMessage;
                    break;
                case MusicSyncOperationResult.LibraryUnavailable:
                    title = Strings.Resources.SyncErrorLibraryUnavailableTitle;
                    message = Strings.Resources.SyncErrorLibraryUnavailableMessage;
                    break;
                case MusicSyncOperationResult.UnknownFailure:
                    title = Strings.Resources.SyncErrorUnknownFailureTitle;
                    message = Strings.Resources.SyncErrorUnknownFailureMessage;
                    break;
                case MusicSyncOperationResult.NotEnoughSpace:
                    title = Strings.Resources.SyncErrorNotEnoughSpaceTitle;
                    message = Strings.Resources.SyncErrorNotEnoughSpaceMessage;
                    break;
                case MusicSyncOperationResult.UnexpectedError:
                    title = Strings.Resources.SyncErrorUnexpectedTitle;
                    message = Strings.Resources.SyncErrorUnexpectedMessage;
                    break;
                default:
                    CancelOrFinish();
                    return;
            }

            ErrorTitleTextBlock.Text = title;
            ErrorMessageTextBlock.Text = message;
            StatusChanged(ErrorView);
        }

        /// <summary>
        /// Tags source tracks with the current source type; used as a method group in LoadTracks.
        /// </summary>
        TrackItem CreateSourceItem(MusicTrack track)
        {
            return new TrackItem(track, m_itemFactory.SourceTrackType);
        }

        /// <summary>
        /// Used as the source filter in UpdateCounter; RefreshTracks and SyncSelectedClicked run
        /// the same test inline.
        /// </summary>
        bool IsSourceTrack(TrackItem track)
        {
            return track.TrackType == m_itemFactory.SourceTrackType;
        }

        /// <summary>
        /// Called inside Task.Run by CopyToDeviceClicked; passes null rather than a track list.
        /// </summary>
        async Task<MusicSyncOperationResult> CopyTracksToDevice()
        {
            return await m_syncService.SyncSourceTracksToAndroidAsync(null);
        }

        /// <summary>
        /// Called inside Task.Run by CopyToComputerClicked; passes null rather than a track list.
        /// </summary>
        async Task<MusicSyncOperationResult> CopyTracksToComputer()
        {
            return await m_syncService.SyncAndroidTracksToSourceAsync(null);
        }
    }
}
