/*
 * Shows the calendars of a connected Android device, lets the user pick calendars and a date,
 * lists the matching events grouped by date, and exports the selected calendars to files.
 * LoadFeatureData fetches the calendars and binds them, grouped, to _calendarGroups. When the
 * calendar list loads, every calendar is selected once. From then on, each change of selection,
 * date or view-mode setting goes through UpdateCalendarsList, which regroups the events off the UI
 * thread and rebinds _calendarItemGroups. An export uses at most one CalendarExporter at a time,
 * held in a field guarded by _exporterLock, and is framed by FunctionalityActiveState true/false
 * requests to the device; the exporter's progress and completion events are posted to the page's
 * dispatcher queue.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using was.android.communication.client;
using was.azure.applicationinsights;
using was.droidtransfer.features.calendars.data;
using was.droidtransfer.features.calendars.export;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.settings;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using CalendarEvent = Ical.Net.CalendarComponents.CalendarEvent;
using Windows.ApplicationModel.Resources;
using Microsoft;

namespace was.droidtransfer.features.calendars
{
    /// <summary>
    /// Represents calendars management.
    /// </summary>
    [SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Calendars pages are reused")]
    [SuppressMessage("Maintainability", "CA1506:Avoid excessive class coupling", Justification = "WinUI template class")]
    public sealed partial class CalendarsFeaturePage : FeaturePage,
                                                       IFeaturePage,
                                                       INotifyPropertyChanged
    {
        #region Properties
        /// <summary>
        /// Gets the data source for the calendar groups.
        /// </summary>
        public CollectionViewSource CalendarGroups => _calendarGroups;

        /// <summary>
        /// Gets the data source for the calendar item groups.
        /// </summary>
        public CollectionViewSource CalendarItemGroups => _calendarItemGroups;

        /// <summary>
        /// Gets a value indicatiing whether the calendar items can be exported.
        /// </summary>
        public bool IsExportAvailable => CalendarsList.SelectedItems.Count > 0;

        /// <summary>
        /// Gets the list of selected calendars.
        /// </summary>
        public IEnumerable<Calendar> SelectedCalendars => CalendarsList.SelectedItems.OfType<Calendar>();
        #endregion

        #region Data Members
        /// <summary>
        /// Day whose events are listed, with the time stripped. LoadFeatureData resets it to today
        /// and SelectedDatesChanged moves it. When the export mode setting is not Full, it is also
        /// the earliest date exported.
        /// </summary>
        private DateTime _selectedDate = DateTime.Now.Date;
        /// <summary>
        /// Created in the constructor before InitializeComponent, so CalendarGroups returns a live
        /// source from the first moment the markup can read it.
        /// </summary>
        private readonly CollectionViewSource _calendarGroups;
        /// <summary>
        /// Rebound to a new collection by every UpdateCalendarsList call instead of being changed
        /// in place.
        /// </summary>
        private readonly CollectionViewSource _calendarItemGroups;
        /// <summary>
        /// The export in progress, or null. CreateCalendarExporter refuses to make a second one
        /// while this is set, and CancelFileCopy reaches the running export through it.
        /// </summary>
        private CalendarExporter _calendarExporter;
        /// <summary>
        /// Serialises CreateCalendarExporter and DestroyCalendarExporter, so the check for an
        /// existing exporter and the assignment of a new one happen together.
        /// </summary>
        private readonly object _exporterLock = new();
        /// <summary>
        /// Makes the select-all in LoadedCalendars run only once per load. Loaded can fire again
        /// when the list is re-entered; LoadFeatureData sets the flag back to false.
        /// </summary>
        private bool _calendarsSelected;
        #endregion

        #region Events
        /// <summary>
        /// Indicates that a property of the object has changed.
        /// </summary> 
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the CalendarsFeaturePage class.
        /// </summary>
        public CalendarsFeaturePage()
        {
            // Bindings resolve against the page itself, so IsExportAvailable and SelectedCalendars
            // are read here and refreshed through PropertyChanged.
            DataContext = this;

            // Both sources are grouped, so the view reads each group's own items rather than
            // treating the groups as plain entries.
            _calendarGroups    = new CollectionViewSource { IsSourceGrouped = true }; 
            _calendarItemGroups = new CollectionViewSource { IsSourceGrouped = true };

            // Runs after both sources exist, so named controls such as CalendarsList and
            // ComboBoxViewMode are only touched below this line.
            InitializeComponent();

            FeatureType = EDeviceFunctionality.Calendars;

            // The initial select-all waits for Loaded because the list has no items to select
            // until its grouped source has been bound and rendered.
            CalendarsList.Loaded += LoadedCalendars;

            foreach (ComboBoxItem comboBoxItem in ComboBoxViewMode.Items.OfType<ComboBoxItem>())
            {
                // Lowercases the text of each view-mode choice using the current culture.
                comboBoxItem.Content = (comboBoxItem.Content as string)?.ToLower();
            }
        }
        #endregion
         
        #region Event Handling
        /// <summary>
        /// Selects every calendar the first time the list loads after LoadFeatureData and shows
        /// that day's events. SelectionChanged is attached only after the loop, so the per-item
        /// selections do not each start a refresh; there is exactly one UpdateCalendarsList call.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void LoadedCalendars(object sender, RoutedEventArgs e)
        {
            if (_calendarsSelected)
            {
                return;
            }

            // Set before selecting, so a Loaded event that fires again later returns at the check
            // above.
            _calendarsSelected = true;

            foreach (object item in CalendarsList.Items)
            {
                CalendarsList.SelectedItems.Add(item);
            }

            UpdateCalendarsList(_selectedDate);
            CalendarsList.SelectionChanged += SelectedCalendarsChanged;
        }

        /// <summary>
        /// Ignores selection changes until loading has finished. Before then, the grouped sources
        /// may still be filling in.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void SelectedCalendarsChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FeatureLoadStatus == EFeatureLoadStatus.Loaded)
            {
                UpdateCalendarsList(_selectedDate);
            }
        }

        /// <summary>
        /// Attached by LoadFeatureData and detached by UnloadFeatureData. Only a change reported
        /// under the view-mode key refreshes the list, for example after ViewModeSelectionChanged
        /// writes EventViewMode.
        /// </summary>
        private void CalendarSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == ConfigConstants.EVENT_VIEW_MODE_KEY)
            {
                UpdateCalendarsList(_selectedDate);
            }
        }
        #endregion

        #region View Mode
        /// <summary>
        /// Stores the combo box position as the saved view mode. The index is cast straight to the
        /// enum, and Enum.IsDefined with an int checks for a defined value. An index of -1, meaning
        /// no selection, is therefore skipped unless the enum defines -1.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void ViewModeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Enum.IsDefined(typeof(CalendarEventViewMode), ComboBoxViewMode.SelectedIndex))
            {
                CalendarsSettingsPage.EventViewMode = (CalendarEventViewMode)ComboBoxViewMode.SelectedIndex;
            }
        }

        /// <summary>
        /// Moves the listed day to the date the user picked in the calendar view. Exceptions are
        /// reported through ApplicationInsights and swallowed, because nothing awaits an event
        /// handler.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void SelectedDatesChanged (CalendarView sender, CalendarViewSelectedDatesChangedEventArgs args)
        {
            try
            { 
                IList<DateTimeOffset> selectedDates = sender.SelectedDates;

                // An empty selection, such as after a deselect or a Clear, keeps the previous
                // _selectedDate and does not refresh.
                if (selectedDates.Count == 0)
                {
                    return;
                }

                DateTimeOffset firstSelectedDate = selectedDates.First();
                // DateTimeOffset.DateTime keeps the clock time of the value's own offset without
                // converting it; .Date then drops that time.
                _selectedDate = firstSelectedDate.DateTime.Date; 

                UpdateCalendarsList(_selectedDate);
            }
            catch (Exception x)
            {
                ApplicationInsights.TrackException(x, null);
            }
        }
        #endregion

        #region Calendars Management
        /// <summary>
        /// Removes every calendar from the selection, refreshes the event list (now built from no
        /// calendars) and announces SelectedCalendars. SelectionChanged stays attached here, so
        /// once loading has finished the Clear itself also triggers a refresh.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void ShowSelectedCalendarItemsClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Show Selected Calendars Menu Item Clicked");
            CalendarsList.SelectedItems.Clear(); 

            UpdateCalendarsList(_selectedDate);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedCalendars"));
        }

        /// <summary>
        /// Selects every calendar. SelectionChanged is detached during the loop so that adding N
        /// items does not start N refreshes; it is reattached afterwards and one refresh is made.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void ShowAllCalendarItemsClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Show All Calendars Menu Item Clicked");
            CalendarsList.SelectionChanged -= SelectedCalendarsChanged;

            foreach (object item in CalendarsList.Items)
            {
                CalendarsList.SelectedItems.Add(item);
            }

            CalendarsList.SelectionChanged += SelectedCalendarsChanged;
             
            UpdateCalendarsList(_selectedDate);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedCalendars"));
        }

        /// <summary>
        /// Jumps the calendar view to today. Clearing first leaves today as the only selected date.
        /// If Clear raises SelectedDatesChanged, the empty-selection check there ignores it, and
        /// adding today then updates _selectedDate and the list.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void ShowTodayClicked(object sender, RoutedEventArgs e)
        {
            CalendarViewDates.SelectedDates.Clear();
            CalendarViewDates.SelectedDates.Add(DateTime.Now.Date);
            CalendarViewDates.SetDisplayDate(DateTime.Now.Date);
        }

        /// <summary>
        /// Does the same as ShowTodayClicked, but scrolls the view to today before selecting it.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler")]
        private void TodayButtonClicked(object sender, RoutedEventArgs e)
        {
            CalendarViewDates.SelectedDates.Clear();
            CalendarViewDates.SetDisplayDate(DateTime.Now.Date);
            CalendarViewDates.SelectedDates.Add(DateTime.Now.Date);
        }

        /// <summary>
        /// Exports the selected calendars with ExportFormat.Full. The date range still follows the
        /// CalendarExportMode setting, not this format.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler"),
         SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Event handler is async void")]
        private async void ExportAllClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Export All Calendar Items Clicked");
            await ExportCalendarsAsync(ExportFormat.Full);
        }

        /// <summary>
        /// Exports the selected calendars with ExportFormat.Partial. It shares every other step
        /// with ExportAllClicked.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler"),
         SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Event handler is async void")]
        private async void ExportSelectedClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("Export Selected Calendar Items Clicked");

            await ExportCalendarsAsync(ExportFormat.Partial);
        }

        /// <summary>
        /// Exports the selected calendars to a folder. It returns without doing anything when there
        /// is no connected client, no selected calendar, no destination path, or when an exporter
        /// is already running. Otherwise it tells the device the feature is active, picks the date
        /// range, runs the exporter and always cleans up in the finally block.
        /// </summary>
        private async Task ExportCalendarsAsync(ExportFormat aExportFormat)
        {
            AndroidClient aClient = AndroidClient;

            if ((aClient == null) || !aClient.IsConnected)
            {
                return;
            }

            // Copied into a list so that selection changes made during the export do not alter
            // what is being exported.
            List<Calendar> selectedCalendars = SelectedCalendars.ToList();

            if (selectedCalendars.Count == 0)
            {
                return;
            }

            string destPath = await GetOutputFolderPath();

            if (destPath == null)
            {
                return;
            }

            // Null here means another export still holds _calendarExporter, so only one export
            // runs at a time.
            CalendarExporter exporter = CreateCalendarExporter(destPath);

            if (exporter == null)
            {
                return;
            }

            DateTime dtEarliest;
            CalendarEventViewMode viewMode;

            try
            {
                try
                {
                    // ConfigureAwait(true) keeps the rest of the method on the UI thread, which
                    // the settings reads and the dialog shown by PromptEmptyExportAsync rely on.
                    if (aClient.IsConnected)
                    {
                        _ = await aClient.SendAsync(new was.android.connect.common.AndroidRequest("FunctionalityActiveState",
                                                                                                  "CalendarsManagement",
                                                                                                  true)).
                                ConfigureAwait(true);
                    }

                    // Any mode other than Full starts at the listed day and spans the current view
                    // mode. Full starts at the Unix epoch converted to local time and truncated to
                    // its date, with DistantFuture as the span. West of UTC, that date falls on
                    // the day before the epoch.
                    if (CalendarsSettingsPage.CalendarExportMode != CalendarExportMode.Full)
                    {
                        dtEarliest = _selectedDate;
                        viewMode = CalendarsSettingsPage.EventViewMode;
                    }
                    else
                    {
                        dtEarliest = DateTime.UnixEpoch.ToLocalTime().Date;
                        viewMode = CalendarEventViewMode.DistantFuture;
                    }

                    // Losing the connection cancels the running export. The handler is attached
                    // only for the length of the export and removed in the finally block.
                    aClient.OnDeviceConnectionLostEvent += CancelFileCopy;

                    // PromptEmptyExportAsync is handed over as a callback. Its nullable result
                    // gives a replacement start date and view mode, or null to decline.
                    await exporter.ExportAsync(selectedCalendars,
                                          aExportFormat,
                                          dtEarliest,
                                          viewMode,
                                          () => PromptEmptyExportAsync(dtEarliest, viewMode));
                }
                catch (Exception x)
                {
                    // Failures are reported and not rethrown, because this method is awaited only
                    // by async void handlers.
                    ApplicationInsights.TrackException(x, null);
                }
            }
            finally
            {
                // Cleanup runs in this order. The connection-loss handler is detached, then the
                // exporter is released so that a later export can start, and the device is told
                // the feature is inactive only if it is still connected.
                aClient.OnDeviceConnectionLostEvent -= CancelFileCopy;

                DestroyCalendarExporter(exporter);

                if (aClient.IsConnected)
                {
                    _ = await aClient.SendAsync(new was.android.connect.common.AndroidRequest("FunctionalityActiveState",
                                                                                              "CalendarsManagement",
                                                                                              false)).
                            ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Decides what to do when an export range turns out to be empty. A saved answer other than
        /// the enum's default value decides without asking: SaveAnyway keeps the range,
        /// SaveAllEntries widens it to the epoch with DistantFuture, and anything else returns
        /// null. In Full mode the range is already the widest one, so it returns null without
        /// asking.
        /// </summary>
        private async Task<(DateTime, CalendarEventViewMode)?> PromptEmptyExportAsync(DateTime dtEarliest, CalendarEventViewMode viewMode)
        {
            CalendarEmptyExportAction action = CalendarsSettingsPage.EmptyExportAction;

            if (action != default)
            {
                return action switch
                {
                    CalendarEmptyExportAction.SaveAnyway
                        => (dtEarliest, viewMode),
                    CalendarEmptyExportAction.SaveAllEntries
                        => (DateTime.UnixEpoch.ToLocalTime().Date, CalendarEventViewMode.DistantFuture),
                    _
                        => null,
                };
            }

            if (CalendarsSettingsPage.CalendarExportMode == CalendarExportMode.Full)
            {
                return null;
            }

            // Unchecked each time, so a tick from an earlier prompt does not carry over.
            CheckBoxDontAskMeAgain.IsChecked = false;
            // The "D" format is the current culture's long date pattern.
            TextBlockEmptyExportDate.Text = dtEarliest.ToString("D");
            // View modes without their own case, such as a single day, get the default range text.
            TextBlockEmptyExportRange.Text = viewMode switch
            {
                CalendarEventViewMode.Week => "calendarViewModeWeek".ResourceString(),
                CalendarEventViewMode.Month => "calendarViewModeMonth".ResourceString(),
                CalendarEventViewMode.Year => "calendarViewModeYear".ResourceString(),
                CalendarEventViewMode.Future => "calendarViewModeFuture".ResourceString(),
                CalendarEventViewMode.DistantFuture => "calendarViewModeDistantFuture".ResourceString(),
                _ => "calendarViewModeDefault".ResourceString(),
            };

            ContentDialogResult result = await ContentDialogManager.TryShowAsync(ContentDialogEmptyExport);

            // An indeterminate check box (null) counts as unchecked. When it is ticked, the answer
            // is saved so that later empty exports use it without asking.
            if (CheckBoxDontAskMeAgain.IsChecked.GetValueOrDefault())
            {
                // Primary maps to SaveAnyway, Secondary to SaveAllEntries, and any other result,
                // such as closing the dialog, to Skip.
                CalendarsSettingsPage.EmptyExportAction = result switch
                {
                    ContentDialogResult.Primary => CalendarEmptyExportAction.SaveAnyway,
                    ContentDialogResult.Secondary => CalendarEmptyExportAction.SaveAllEntries,
                    _ => CalendarEmptyExportAction.Skip,
                };
            }

            // Primary keeps the range and Secondary widens it to every entry from the epoch
            // onward. Any other result returns null.
            return result switch
            {
                ContentDialogResult.Primary
                    => (dtEarliest, viewMode),
                ContentDialogResult.Secondary
                    => (DateTime.UnixEpoch.ToLocalTime().Date, CalendarEventViewMode.DistantFuture),
                _
                    => null,
            };
        }

        /// <summary>
        /// Opens a details dialog for the event selected in the list. It does nothing when the
        /// selected item is not an Ical.Net CalendarEvent.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Event handler"),
         SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Event handler")]
        private async void CalendarItemDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
        {
            if (CalendarEventList.SelectedItem is CalendarEvent aSEvent)
            {
                ApplicationInsights.TrackEvent("Remove Selected Calendar Item");

                _ = await ContentDialogManager.TryShowAsync(new CalendarEventDetailsContentDialog(XamlRoot,
                                                                                                  aSEvent)).
                                                    ConfigureAwait(true);
            }
        }
        #endregion

        #region File Export
        /// <summary>
        /// Returns the export folder. When the setting asks for it, a folder picker starting at the
        /// Desktop is shown; otherwise the saved path is used. A null result from either source
        /// makes ExportCalendarsAsync stop.
        /// </summary>
        private async Task<string> GetOutputFolderPath()
        {
            string result;

            if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
            {
                result = await FeaturePage.GetDestinationFolderPath("calendarSaveFile", 
                                                                    Windows.Storage.Pickers.PickerLocationId.Desktop).
                                            ConfigureAwait(true);
            }
            else
            {
                result = SettingsCopyToPCPage.SavePath;
            }

            return result;
        }

        /// <summary>
        /// Makes the single exporter for a new export, or returns null if one already exists. Its
        /// progress and completion handlers are attached before it is returned, so no event is
        /// raised before ExportAsync has listeners.
        /// </summary>
        private CalendarExporter CreateCalendarExporter(string destPath)
        {
            lock (_exporterLock)
            {
                if (_calendarExporter != null)
                {
                    return null;
                }

                _calendarExporter = new CalendarExporter
                {
                    DestinationPath = destPath
                };

                _calendarExporter.OnStartCopyingItem += ProgressItemCopying;
                _calendarExporter.OnAllItemsCopied += ExporterOnAllItemsCopied;

                return _calendarExporter;
            }
        }

        /// <summary>
        /// Detaches the handlers from the given exporter. The field is cleared only if it still
        /// holds that same instance, so a late call cannot drop a newer exporter.
        /// </summary>
        private void DestroyCalendarExporter(CalendarExporter aCalendarExporter)
        {
            lock (_exporterLock)
            {
                aCalendarExporter.OnStartCopyingItem -= ProgressItemCopying;
                aCalendarExporter.OnAllItemsCopied -= ExporterOnAllItemsCopied;

                if (_calendarExporter == aCalendarExporter)
                {
                    _calendarExporter = null;
                }
            }
        }

        /// <summary>
        /// The exporter's events are not guaranteed to arrive on the UI thread, so the progress
        /// update is posted to the page's dispatcher queue.
        /// </summary>
        private void ProgressItemCopying(object sender, CopyEventArgs e)
        {
            _ = DispatcherQueue.TryEnqueue(
                async () =>
                {
                    // True only for the first progress event, the one that makes the collapsed bar
                    // appear. It is passed to ForceRelayoutAsync together with the -1 argument.
                    bool visible = CopyProgress.Visibility == Visibility.Collapsed;

                    CopyProgress.Visibility = Visibility.Visible;

                    // The bar takes the exporter's own index values; for example, ItemIndex 3 with
                    // MaximumItemIndex 10 shows 3 of 10.
                    CopyProgress.ProgressMaximumValue = e.MaximumItemIndex;
                    CopyProgress.ProgressValue = e.ItemIndex;
                    CopyProgress.ProgressString = e.Title;

                    await FeaturePage.ForceRelayoutAsync(CommandBarCalendars, -1, visible).ConfigureAwait(true);
                });
        }

        /// <summary>
        /// Finishes an export on the UI thread. It resets the progress bar and lays the command bar
        /// out again. If the device is still connected, it shows a completion or failure dialog,
        /// depending on the status. Every status is recorded as a trace.
        /// </summary>
        private void ExporterOnAllItemsCopied(object sender, CopyEventArgs e)
        {
            _ = DispatcherQueue.TryEnqueue(
                async () =>
                {
                    CopyProgress.Reset();
                    await FeaturePage.ForceRelayoutAsync(CommandBarCalendars, 400, true).ConfigureAwait(true);
                    CommandBarCalendars?.UpdateLayout();

                    if (AndroidClient?.IsConnected ?? false)
                    {
                        switch (e.CopyStatus)
                        {
                            case ECopyStatus.OK:
                                // Null when the event comes from anything other than a
                                // CalendarExporter; the custom message and the rating request are
                                // then skipped.
                                CalendarExporter exporter = sender as CalendarExporter;

                                if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                                {
                                    CopyCompleteContentDialog copyCompleteDialog = new (XamlRoot, false)
                                    {
                                        DestinationSaveLocation = e.DestinationPath
                                    };

                                    if (exporter != null)
                                    {
                                        // Builds the summary from the exporter's counts, using the
                                        // singular and plural event nouns. A null result leaves
                                        // the dialog's own default message.
                                        string msg = CreateCopyCompleteMessage<CalendarEvent>(exporter,
                                                                                              "calendarEventSingular".ResourceString(),
                                                                                              "calendarEventPlural".ResourceString());

                                        if (msg != null)
                                        {
                                            copyCompleteDialog.CopyCompleteMessage = msg;
                                        }
                                    }

                                    _ = await ContentDialogManager.TryShowAsync(copyCompleteDialog).ConfigureAwait(true);
                                }

                                // The rating request is made only for an export with at least one
                                // success and no failures.
                                if ((e.CopyStatus != ECopyStatus.Cancelled) && 
                                    (exporter != null) &&
                                    (exporter.SuccessCount > 0) &&
                                    (exporter.FailureCount == 0))
                                {
                                    await StoreRatings.RequestUserRatingAsync().ConfigureAwait(true);
                                }

                                break;

                            case ECopyStatus.Fail:
                                // The failure dialog is not awaited. Its text is built from the
                                // destination path and the event's title.
                                _ = ContentDialogManager.
                                    TryShowAsync(new CopyFailureContentDialog(XamlRoot)
                                    {
                                        ErrorInformation = string.Format("defExportErrMessage".ResourceString(),
                                                                         e.DestinationPath,
                                                                         e.Title)
                                    });
                                break;

                            // Other statuses, such as Cancelled, show no dialog.
                            default:
                                break;
                        }
                    }

                    // Enum.GetName returns null for a value the enum does not define; "??" is
                    // logged in that case.
                    ApplicationInsights.TrackTrace("Copy operation complete", SeverityLevel.Information,
                        new Dictionary<string, string>() { { "Result", Enum.GetName(typeof(ECopyStatus), e.CopyStatus) ?? "??" }});
                });
        }

        /// <summary>
        /// Cancel the calendars export operation...
        /// </summary>
        [SuppressMessage("Reliability", "CA2016:Forward the \'System.Threading.CancellationToken\' parameter to methods", 
            Justification = "No way to tell if cancelled")]
        private void CancelFileCopy(object sender, bool e)
        {
            // Attached to connection loss only during an export. It reads the field, so nothing
            // happens when no exporter exists, and the bool argument is not used.
            _calendarExporter?.CancelOperation();
        }
        #endregion

        #region Clean-Up
        /// <summary>
        /// Marks the feature unloaded and detaches the settings handler. It does nothing while data
        /// is still loading or when already unloaded, so a load in progress is not cut short.
        /// </summary>
        public void UnloadFeatureData()
        {
            if ((FeatureLoadStatus == EFeatureLoadStatus.Unloaded) || (FeatureLoadStatus == EFeatureLoadStatus.Loading))
            {
                return;
            }

            FeatureLoadStatus = EFeatureLoadStatus.Unloaded;

            CalendarsSettingsPage.PropertyChanged -= CalendarSettingsChanged;
        }
        #endregion

        #region FeatureData
        /// <summary>
        /// Loads the device's calendars. It resets the per-load state, so the next Loaded event
        /// selects every calendar again and the list shows today. The status becomes Error for a
        /// missing client, a null list or an exception, EmptyData for no calendars, and Loaded
        /// otherwise. The finally block tells the device the feature is inactive, even after the
        /// early returns inside the try.
        /// </summary>
        [SuppressMessage("", "VSTHRD100:Avoid async void methods", Justification = "This method cannot be awaited"),
         SuppressMessage("Reliability", "CA1031:Do not catch general exception types", Justification = "General methods are evaluated")]
        public async void LoadFeatureData(object dataExtract)
        {
            _calendarsSelected = false;
            _selectedDate = DateTime.Now.Date;
            FeatureLoadStatus = EFeatureLoadStatus.Loading;
             
            AndroidClient aClient = AndroidClient;

            if (aClient == null)
            {
                FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }

            _ = await aClient.SendAsync(new was.android.connect.common.AndroidRequest("FunctionalityActiveState",
                                                                                      "CalendarsManagement",
                                                                                      true)).
                    ConfigureAwait(true);

            try
            {
                try
                {
                    List<Calendar> calendars = await CalendarFetcher.GetCalendarsAsync(aClient);

                    if (calendars == null)
                    {
                        FeatureLoadStatus = EFeatureLoadStatus.Error;
                        return;
                    }

                    if (calendars.Count == 0)
                    {
                        FeatureLoadStatus = EFeatureLoadStatus.EmptyData;
                        return;
                    }

                    // Calendars are grouped by the value of their first property named "CALID".
                    // Those without it share a null key. The query is deferred and only runs when
                    // the ObservableCollection constructor enumerates it inside the queued
                    // callback.
                    IEnumerable<CalendarGroup> grouped
                        = from c in calendars
                          group c by c.Properties.FirstOrDefault(x => x.Name.Equals("CALID"))?.Value into cg
                          orderby cg.Key
                          select new CalendarGroup(cg) { Key = cg.Key };

                    try
                    {
                        // The source is assigned when the queued callback runs, which can be after
                        // the status below has already become Loaded.
                        _ = DispatcherQueue?.
                                TryEnqueue(() => _calendarGroups.Source = new ObservableCollection<CalendarGroup>(grouped));
                    }
                    catch (OperationCanceledException)
                    {
                        FeatureLoadStatus = EFeatureLoadStatus.Error;
                        return;
                    }

                    // Loaded is what lets SelectedCalendarsChanged start refreshing the list.
                    FeatureLoadStatus = EFeatureLoadStatus.Loaded;
                    CalendarsSettingsPage.PropertyChanged += CalendarSettingsChanged;
                }
                catch (OperationCanceledException)
                {
                    FeatureLoadStatus = EFeatureLoadStatus.Error;
                }
                catch (Exception x)
                {
                    FeatureLoadStatus = EFeatureLoadStatus.Error;
                    ApplicationInsights.TrackException(x, null);
                }
            }
            finally
            {
                // Sent after every outcome of the try, pairing with the true request sent before
                // it.
                _ = await aClient.SendAsync(new was.android.connect.common.AndroidRequest("FunctionalityActiveState",
                                                                                          "CalendarsManagement",
                                                                                          false)).
                        ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Rebuilds the event list for the given day from the selected calendars and the saved view
        /// mode. The selection is copied on the UI thread before Task.Run, because the control must
        /// not be read from a pool thread. The await resumes on the captured UI context, where the
        /// source and visibility are changed.
        /// </summary>
        [SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Method is event handler"),
         SuppressMessage("Usage", "VSTHRD100:Avoid async void methods", Justification = "Event handler is async void")]
        private async void UpdateCalendarsList(DateTime dtCalendarsFetchTime)
        {
            List<Calendar> selectedCalendars = SelectedCalendars.ToList();

            IReadOnlyList<CalendarItemGroup> itemGroups = 
                await Task.Run(() =>
                    CalendarHelper.
                                GroupEventsByDate(selectedCalendars,
                                                              dtCalendarsFetchTime,
                                                              CalendarsSettingsPage.EventViewMode,
                                                              true));

            // Clearing the source first makes the view release the previous groups before the new
            // collection is bound.
            _calendarItemGroups.Source = null;
            _calendarItemGroups.Source = new ObservableCollection<CalendarItemGroup>(itemGroups);

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CalendarsCollectionSource"));
            // IsExportAvailable depends on the selection count, which raises no notification of
            // its own, so it is announced after each refresh.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExportAvailable"));

            // Flattens all groups. The list is shown only if at least one event exists across
            // them, so groups that are all empty count as no entries.
            if (itemGroups.SelectMany(x => x).Any())
            {
                GridNoEntries.Visibility = Visibility.Collapsed;
                CalendarEventList.Visibility = Visibility.Visible;
            }
            else
            {
                TextBlockNoEntries.Text = dtCalendarsFetchTime.ToString("');'h:m");
                // When the range has no entries, the view-mode box is set to match the saved
                // setting; the setting's enum values are assumed to share their order with the
                // combo box items (day, week, month, year, future, distant future).
                ComboBoxViewMode.SelectedIndex = (int)CalendarsSettingsPage.EventViewMode;
                // The list is hidden and the no-entries grid shown in its place.
                CalendarEventList.Visibility = Visibility.Collapsed;

                GridNoEntries.Visibility = Visibility.Visible;
            }
        }
        #endregion
    }
}
