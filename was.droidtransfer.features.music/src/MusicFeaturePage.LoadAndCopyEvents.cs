/*
 * Loads the music library from a connected Android device and drives the copy-progress UI for
 * music exports. LoadFeatureData subscribes to events, creates a reader and queues sort and filter
 * setup, then awaits HandleMusicAppTypeAvailabilityAsync. That method brackets the library and
 * genre queries between two device requests and fills the genre box. The load status is set from
 * its result. During a copy, OnStartCopy shows an empty progress bar, OnCopyCompleted advances it
 * once per item, and OnCopyOperationStopped resets it, shows the completion dialog, may ask for a
 * rating and logs the result; all of their UI work goes through the DispatcherQueue.
 */
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.android.communication.client;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.settings;

namespace was.droidtransfer.features.music
{
    public sealed partial class MusicFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
    {
        /// <summary>
        /// Subscribes to library, playback and connection events before the load starts, so
        /// changes that arrive while the library is still loading are not missed. The navigation
        /// page hands the client in; null (a reload) keeps the client the page already has.
        /// </summary>
        public async void LoadFeatureData(object dataExtract)
        {
            // The "as" cast also keeps the current client when the argument is some other type,
            // not only when it is null.
            AndroidClient = dataExtract as AndroidClient ?? AndroidClient;
            if (AndroidClient != null)
            {
                MusicContentPage.AppDispatcherQueue = DispatcherQueue;
                MusicPlayback.TrackThumbnailLoaded += OnBitmapReceived;

                MusicContentPage.RequestedPlayback += OnAddToPlaylistRequested;
                MusicLibrary.LibraryChanged += OnLibraryChanged;

                AndroidClient.OnDeviceConnectionLostEvent += OnCopyStateChanged;

                FeatureLoadStatus = EFeatureLoadStatus.Loading;

                musicReader = new MusicReader(AndroidClient);
                // Called without await, so the rest of the load does not wait for it to finish.
                InitializeAsync();

                // Queued on the controls' dispatcher, so the sort and filter options are filled in
                // later, on the UI thread, not inline here.
                songsSortBox.DispatcherQueue.TryEnqueue(InitializeSortOptions);
                albumsSortBox.DispatcherQueue.TryEnqueue(InitializeFilterOptions);

                loadTask = HandleMusicAppTypeAvailabilityAsync();

                var isMusicAvailableOnTheDevice = false;

                // A query that throws is logged and counts as a library that could not be read.
                if (loadTask != null)
                {
                    try { isMusicAvailableOnTheDevice = await loadTask; }
                    catch (Exception ex) { ApplicationInsights.TrackException(ex); }
                }

                // Reports a failed load when the library could not be read, and an empty page when
                // it holds no tracks.
                FeatureLoadStatus = !isMusicAvailableOnTheDevice
                    ? EFeatureLoadStatus.Error
                    : MusicLibrary.AllEntries?.Count > 0 ? EFeatureLoadStatus.Loaded : EFeatureLoadStatus.EmptyData;
            }
            else
            {
                ApplicationInsights.TrackTrace($"MusicFeaturePage.LoadFeatureData: AndroidClient is null. Fatal Error.", SeverityLevel.Error,
                    new Dictionary<string, string>() { { "Reason", "AndroidClient instance passed to the service is null." } });

                FeatureLoadStatus = EFeatureLoadStatus.Error;
            }
        }

        /// <summary>
        /// Turns a device-side setting on for the duration of the library and genre queries and
        /// always turns it back off in the finally block, even when a query throws. The exception
        /// still propagates to LoadFeatureData after the off request is sent.
        /// </summary>
        private async Task<bool> HandleMusicAppTypeAvailabilityAsync()
        {
            List<string> genres;
            // Starts true, but if LoadMusicAsync throws, the exception leaves the method and this
            // value is never returned.
            var isMusicAvailableOnTheDevice = true;

            try
            {
                if (AndroidClient != null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(StringTable.Lookup(32618), new object[] { StringTable.Lookup(32563), true }));
                }

                isMusicAvailableOnTheDevice = await MusicReader.LoadMusicAsync();

                if (isMusicAvailableOnTheDevice)
                {
                    // The "all" entry is added first, so that index 0, selected below, always
                    // means no genre filter.
                    genres = new List<string>()
                    {
                        Strings.Resources.ALL_PLAYLISTS_AND_GENRES
                    };

                    var list = await MusicReader.GetAllGenresAsync();

                    if (list != null)
                    {
                        // The library keeps the genres in the reader's order; only the copy shown
                        // in the box is sorted.
                        MusicLibrary.Genres = list;
                        // Sorting on the lowercase form ignores case, and a null genre sorts as an
                        // empty string, so {"rock", null, "Jazz"} becomes null, "Jazz", "rock".
                        genres.AddRange(list.OrderBy(g => (g ?? "").ToLower()));
                    }

                    // The list built here is handed to the UI thread. The handler is attached only
                    // after SelectedIndex is set, so selecting the first entry does not call
                    // OnSearchSuggestionSelected.
                    artistsSortBox.DispatcherQueue.TryEnqueue(() =>
                    {
                        artistsSortBox.ItemsSource = genres;
                        artistsSortBox.SelectedIndex = 0;
                        artistsSortBox.SelectionChanged += OnSearchSuggestionSelected;
                    });
                }
            }
            finally
            {
                if (AndroidClient != null)
                {
                    await AndroidClient.SendAsync(new AndroidRequest(StringTable.Lookup(32618), new object[] { StringTable.Lookup(32563), false }));
                }
            }

            return isMusicAvailableOnTheDevice;
        }

        private void OnCopyCompleted(object sender, global::was.droidtransfer.features.copying.CopyEventArgs e)
        {
            // Each started track uses one unit of the trial copy allowance.
            TokenAllowance.DecrementCountForKey(Instrumentation.Keys.MediaCopyLimitTrial);
            // The decrement runs on the event's own thread, while the progress update is queued
            // for the UI thread.
            DispatcherQueue.TryEnqueue(async () =>
            {
                // Records whether the progress controller was hidden before this update and passes
                // that to ForceRelayoutAsync.
                var wasCollapsed = copyProgressController.Visibility == Microsoft.UI.Xaml.Visibility.Collapsed;

                copyProgressController.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                // The bar shows e.ItemIndex out of e.MaximumItemIndex, so the values from each
                // event replace the 0-of-1 set in OnStartCopy.
                copyProgressController.ProgressMaximumValue = e.MaximumItemIndex;
                copyProgressController.ProgressValue = e.ItemIndex;
                copyProgressController.ProgressString = e.Title;

                await ForceRelayoutAsync(commandBar, -1, wasCollapsed);
            });
        }

        private void OnStartCopy(object sender, CopyEventArgs e)
        {
            DispatcherQueue.TryEnqueue(async () =>
            {
                var wasCollapsed = copyProgressController.Visibility == Microsoft.UI.Xaml.Visibility.Collapsed;

                copyProgressController.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
                copyProgressController.ProgressString = "Processing...";
                // A maximum of 1 and a value of 0 show an empty bar until the first per-item event
                // brings the real counts.
                copyProgressController.ProgressMaximumValue = 1;
                copyProgressController.ProgressValue = 0;

                await ForceRelayoutAsync(commandBar, -1, wasCollapsed);
            });
        }

        private void OnCopyOperationStopped(object sender, CopyEventArgs e)
        {
            // When the sender is not a MusicExportWorker, this is null and both the count message
            // and the rating request are skipped.
            var container = sender as MusicExportWorker;

            DispatcherQueue.TryEnqueue(async () =>
            {
                copyProgressController.Reset();

                await ForceRelayoutAsync(commandBar, 400, true);

                commandBar?.UpdateLayout();
            });

            // This is a separate queued callback. Because the first one yields at its await, the
            // dialog can open before the relayout above completes.
            DispatcherQueue.TryEnqueue(async () =>
            {
                if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                {
                    // The dialog gets a flag that says only whether the copy was cancelled; a
                    // failed copy shows the same dialog as a successful one.
                    var dialog = new CopyCompleteContentDialog(XamlRoot, e.CopyStatus == global::was.droidtransfer.features.copying.ECopyStatus.Cancelled)
                    {
                        DestinationSaveLocation = e.DestinationPath
                    };

                    if (container != null)
                    {
                        // Uses the singular or plural track resource for the counts; a null result
                        // leaves the dialog's default message in place.
                        string copyCompleteMessage = FeaturePage.CreateCopyCompleteMessage<MusicExportContainer>(container,
                            Properties.Resources.Track,
                            Properties.Resources.Tracks);

                        if (copyCompleteMessage != null)
                        {
                            dialog.CopyCompleteMessage = copyCompleteMessage;
                        }
                    }

                    await ContentDialogManager.TryShowAsync(dialog);
                }

                // Only suggest reviews when the entire batch was successful
                if (e.CopyStatus != global::was.droidtransfer.features.copying.ECopyStatus.Fail && container != null &&
                    container.SuccessCount > 0 && container.FailureCount == 0)
                {
                    await StoreRatings.RequestUserRatingAsync();
                }

                // Logged whether or not the dialog was shown. Enum.GetName returns null for a
                // value that ECopyStatus does not define, and that case is logged as "Failed".
                ApplicationInsights.TrackTrace("MusicFeatureStopped", SeverityLevel.Information, new Dictionary<string, string>()
                    {
                        { "Result", Enum.GetName(typeof(ECopyStatus), e.CopyStatus) ?? "Failed"}
                    });
            });
        }
    }
}
