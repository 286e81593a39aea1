/*
 * Drives music imports to the connected Android device and reports import and removal progress on
 * the page. ImportFilesAsync checks the trial allowance and the connection, then claims the shared
 * importSource slot under navigationLock with a MusicUploader whose events are wired to the
 * handlers below. Progress events update copyProgressController and force a command bar relayout.
 * The finish handler, OnTrackListChanged for uploads or OnTrackSelectionChanged for removals,
 * unhooks the events, clears importSource, notifies the device, refreshes the content and resets
 * the progress bar.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.Win32;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.removal;
using was.droidtransfer.features.music.upload;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.music
{
    /// <summary>
    /// An page that displays the music feature IFeaturePage.Content and user interface.
    /// </summary>
    public sealed partial class MusicFeaturePage : FeaturePage
    {
        /// <summary>
        /// Awaits the artist list before handing it to the page, and only then raises
        /// OnListCompleted, so completion is signalled after the artists are displayed.
        /// </summary>
        private async void LoadArtists(MusicContentArtistsPage page)
        {
            IEnumerable<Artist> artists = await GetArtists();
            page.DisplayArtists(artists);

            OnListCompleted();
        }

        private async Task ImportFilesAsync(IEnumerable<string> files)
        {
            // An empty sequence returns before any licence, connection or device work is done.
            int count = files.Count();
            if (count == 0)
            {
                return;
            }

            // An unlicensed copy may import only when the token allowance covers the whole batch,
            // so 5 files against an allowance of 3 are refused as a group rather than partly
            // imported.
            if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.Lookup(24694), count))
            {
                int allowance = TokenAllowance.GetAllowanceForKey(StringTable.Lookup(24694));
                // With an allowance of 3 the dialog gets the formatted limit message; with 0 it
                // gets null.
                await ShowTrialModeDialogAsync(allowance > 0 ? string.Format(TrialModeMediaCopyLimitReachedFormat, allowance) : null);
                return;
            }

            // The client is read once into a local so that the rest of the import uses the same
            // instance even if the property changes during the awaits.
            AndroidClient client = AndroidClient;
            if (client == null)
            {
                return;
            }

            MusicUploader uploader;
            // importSource is the single slot for the running operation, so claiming it happens
            // under the lock.
            lock (navigationLock)
            {
                // Another kind of operation, such as a removal, already owns the slot, so the
                // import is dropped rather than run alongside it.
                if (importSource != null && !(importSource is MusicUploader))
                {
                    return;
                }

                // A running uploader is reused so new files join its queue; otherwise a fresh one
                // is created.
                uploader = importSource as MusicUploader ?? new MusicUploader();
                uploader.Progress += new ProgressEventHandler(OnCopyProgressCompleted);
                uploader.FileProgress += new ProgressEventHandler(OnCopyProgressChanged);
                uploader.UploadFinished += new OperationChangedHandler(OnTrackListChanged);
                importSource = uploader;

                OnListCompleted();
            }

            try
            {
                // External storage is prepared and the device is notified before any file is
                // queued.
                await ExternalStorageUtilities.TryEnableExternalStorge(client, sdCardDetectedDialog, externalPermissionsRequestedDialog);
                await client.SendAsync(new AndroidRequest(StringTable.Lookup(27388), new object[] { StringTable.Lookup(27332), true }));
                await uploader.EnqueueFiles(files, client);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Cancellation is swallowed silently above, while other failures are logged before
                // the import is ended.
                ApplicationInsights.TrackException(ex, null);
                // A throw before the upload ran leaves no UploadFinished to release importSource,
                // so the page ends the import here with every file failed.
                OnTrackListChanged(uploader, new StringSequenceHolder(files));
            }
        }

        #region Events Handlers
        /// <summary>
        /// Runs when a TrackRemover finishes and undoes the setup of the removal, mirroring
        /// OnTrackListChanged for uploads.
        /// </summary>
        private async void OnTrackSelectionChanged(object sender, StringSequenceHolder e)
        {
            TrackRemover remover = sender as TrackRemover;
            if (remover == null)
            {
                return;
            }

            // Unsubscribing with new delegate instances works because delegates compare equal by
            // target and method.
            remover.ProgressChanged -= new ProgressEventHandler(OnSyncProgressCompleted);
            remover.ItemProgressChanged -= new ProgressEventHandler(OnSyncProgressChanged);
            remover.RemovalFinished -= new OperationChangedHandler(OnTrackSelectionChanged);
            // Clearing the slot lets ImportFilesAsync start a new operation.
            importSource = null;

            if (AndroidClient != null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(StringTable.Lookup(24807), new object[] { StringTable.Lookup(24747), false }));
            }

            // Cached favourite track ids are dropped before the refresh so it reloads them.
            MusicLibrary.favoriteTrackIds.Clear();
            await RefreshContentAsync();

            copyProgressController.Reset();
            await ForceRelayoutAsync(commandBar, 400, true);
            commandBar?.UpdateLayout();

            OnListCompleted();

            ApplicationInsights.TrackTrace(StringTable.Lookup(24669), SeverityLevel.Information, new Dictionary<string, string>
            {
                [StringTable.Lookup(24625)] = e.Items.Count().ToString()
            });
        }

        /// <summary>
        /// Per-item removal progress; it also marks the files as modified.
        /// </summary>
        private async void OnSyncProgressChanged(object sender, ProgressEventArgs e)
        {
            // The collapsed state is read before Visibility is set, since afterwards it would
            // always read Visible.
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = e.Status ?? string.Empty;

            await ForceRelayoutAsync(commandBar, -1, wasCollapsed);

            FeatureFlags.FilesModified = true;

            TrackDetail selectedTrack = MusicPlayback.LoadedTrack;
            // When the track being processed is the one loaded in the player, playback is
            // stopped so the removed track is no longer played.
            if (selectedTrack != null && (e.Status?.Equals(selectedTrack.TrackName) ?? false))
            {
                MusicPlayback.Stop();
            }
        }

        /// <summary>
        /// Overall removal progress, which also sends a request to the device after each update.
        /// </summary>
        private async void OnSyncProgressCompleted(object sender, ProgressEventArgs e)
        {
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = e.Status ?? string.Empty;

            await ForceRelayoutAsync(commandBar, -1, wasCollapsed);

            if (AndroidClient != null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(StringTable.Lookup(24778), new object[] { StringTable.Lookup(24737), true }));
            }
        }

        /// <summary>
        /// Overall upload progress; it only updates the progress bar.
        /// </summary>
        private async void OnCopyProgressCompleted(object sender, ProgressEventArgs e)
        {
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = e.Status ?? string.Empty;

            await ForceRelayoutAsync(commandBar, -1, wasCollapsed);
        }

        /// <summary>
        /// Per-file upload progress, which marks the files as modified.
        /// </summary>
        private async void OnCopyProgressChanged(object sender, ProgressEventArgs e)
        {
            bool wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = e.Status ?? string.Empty;

            await ForceRelayoutAsync(commandBar, -1, wasCollapsed);

            FeatureFlags.FilesModified = true;

            // Each FileProgress event takes one from the allowance count, so the trial limit
            // shrinks as files are copied.
            TokenAllowance.DecrementCountForKey(StringTable.Lookup(24749), 1);
        }

        /// <summary>
        /// Runs when a MusicUploader finishes, and is also called directly when ImportFilesAsync
        /// fails.
        /// </summary>
        private async void OnTrackListChanged(object sender, StringSequenceHolder e)
        {
            MusicUploader uploader = sender as MusicUploader;
            if (uploader == null)
            {
                return;
            }

            // The handlers are unhooked before importSource is cleared, so a reused uploader
            // cannot report to this page after the slot is released.
            uploader.Progress -= new ProgressEventHandler(OnCopyProgressCompleted);
            uploader.FileProgress -= new ProgressEventHandler(OnCopyProgressChanged);
            uploader.UploadFinished -= new OperationChangedHandler(OnTrackListChanged);
            importSource = null;

            if (AndroidClient != null)
            {
                await AndroidClient.SendAsync(new AndroidRequest(StringTable.Lookup(24767), new object[] { StringTable.Lookup(24711), false }));
            }

            // Content is refreshed before the progress bar is reset, so the list already shows the
            // new tracks when the bar goes away.
            await RefreshContentAsync();

            copyProgressController.Reset();
            await ForceRelayoutAsync(commandBar, 400, true);
            commandBar?.UpdateLayout();

            // The item count of the finished sequence is sent as a property of the trace.
            ApplicationInsights.TrackTrace(StringTable.Lookup(24733), SeverityLevel.Information, new Dictionary<string, string>
            {
                [StringTable.Lookup(24652)] = e.Items.Count().ToString()
            });
        }
        #endregion Events Handlers
    }
}
