/*
 * Keeps one shared list of tracks waiting to sync, holding both directions and split on demand by
 * IsFromAndroidDevice, and reports the current operation type to listeners. Derived classes supply
 * the actual determine and sync steps and run them through RunOperationAsync. That method lets
 * only one operation run at a time, gives each run a fresh cancellation token, turns exceptions
 * into result codes and always ends by cancelling the token and resetting the operation to None.
 * Progress updates and operation-type events are posted to the dispatcher queue when called off
 * its thread.
 */
using Microsoft.UI.Dispatching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common.media;
using was.droidtransfer.features.copying;

namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Abstract base class for music sync services with common functionality
    /// </summary>
    internal abstract class MusicSyncBase : IMusicSyncService
    {
        // Class-level variables
        private EventHandler m_DidSyncTrack;
        /// <summary>
        /// Raised only from the CurrentOperation setter, either directly or posted to the
        /// dispatcher queue.
        /// </summary>
        private OperationTypeChangedHandler m_MusicSyncOperationTypeChanged;
        private AndroidClient m_AndroidClient;
        private readonly ProgressNotifier m_ProgressNotifier;
        private readonly DispatcherQueue m_DispatcherQueue;
        /// <summary>
        /// Guards _cancellationTokenSource, because CancelOperation can replace or dispose it on a
        /// different thread from a running operation.
        /// </summary>
        private readonly object _lockObject = new object();
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Count of one, so a second RunOperationAsync call waits asynchronously until the first
        /// has fully finished.
        /// </summary>
        private readonly SemaphoreSlim _operationLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Shared with derived classes; both directions live here and the views below filter it on
        /// each read.
        /// </summary>
        protected readonly List<MusicTrack> tracksToSync;
        private MusicSyncOperationType m_CurrentOperation;

        // Constructor
        public MusicSyncBase(AndroidClient androidClient, ProgressNotifier progressNotifier, DispatcherQueue dispatcherQueue = null)
        {
            m_AndroidClient = androidClient;
            tracksToSync = new List<MusicTrack>();
            m_CurrentOperation = MusicSyncOperationType.None;
            m_ProgressNotifier = progressNotifier;
            // With a null queue, events and progress updates run on whatever thread calls them.
            m_DispatcherQueue = dispatcherQueue;
        }

        /// <summary>
        /// Gets or sets the Android client
        /// </summary>
        public AndroidClient AndroidClient
        {
            get => m_AndroidClient;
            set
            {
                m_AndroidClient = value;
                // Handlers run while the list still holds the previous client's tracks; the list
                // is cleared only afterwards.
                RaiseDidSyncTrack();
                tracksToSync.Clear();
                // Raises OperationTypeChanged only if an operation other than None was set.
                CurrentOperation = MusicSyncOperationType.None;
            }
        }

        /// <summary>
        /// Gets the current operation type
        /// </summary>
        public MusicSyncOperationType CurrentOperation
        {
            get => m_CurrentOperation;
            protected set
            {
                // Setting the same value again raises no event.
                if (m_CurrentOperation == value)
                    return;

                m_CurrentOperation = value;
                if (m_DispatcherQueue == null || m_DispatcherQueue.HasThreadAccess)
                {
                    m_MusicSyncOperationTypeChanged?.Invoke(this, new OperationTypeHolder(value));
                }
                else
                {
                    // The lambda captures value, so the posted handler gets the value set here
                    // even if the property changes before the queue runs it.
                    m_DispatcherQueue.TryEnqueue(() =>
                        m_MusicSyncOperationTypeChanged?.Invoke(this, new OperationTypeHolder(value)));
                } 
            }
        }

        /// <summary>
        /// Gets all tracks to sync
        /// </summary>
        public IEnumerable<MusicTrack> AllTracksToSync => tracksToSync.AsReadOnly();

        /// <summary>
        /// Gets tracks to sync from Android
        /// </summary>
        public IEnumerable<MusicTrack> AndroidTracksToSync =>
            tracksToSync.Where(t => t.IsFromAndroidDevice);

        /// <summary>
        /// Gets tracks to sync to Android
        /// </summary>
        public IEnumerable<MusicTrack> SourceTracksToSync =>
            tracksToSync.Where(t => !t.IsFromAndroidDevice);

        /// <summary>
        /// Gets the total file size of tracks to sync to Android
        /// </summary>
        public long SizeOfSourceTracksToSync => SourceTracksToSync.Sum(t => t.Size);

        /// <summary>
        /// Event that fires when a track is synced
        /// </summary>
        public event EventHandler DidSyncTrack
        {
            add => m_DidSyncTrack += value;
            remove => m_DidSyncTrack -= value;
        }

        /// <summary>
        /// Event that fires when the operation type changes
        /// </summary>
        public event OperationTypeChangedHandler OperationTypeChanged
        {
            add => m_MusicSyncOperationTypeChanged += value;
            remove => m_MusicSyncOperationTypeChanged -= value;
        }

        // Core abstract methods to be implemented by derived classes
        public abstract Task<MusicSyncOperationResult> DetermineTracksToSyncAsync(IList<AudioMediaEntry> androidMediaTracks);
        public abstract Task<MusicSyncOperationResult> SyncTracksAsync(IEnumerable<MusicTrack> tracksToSync = null);
        public abstract Task<MusicSyncOperationResult> SyncAndroidTracksToSourceAsync(IEnumerable<MusicTrack> tracksToSync = null);
        public abstract Task<MusicSyncOperationResult> SyncSourceTracksToAndroidAsync(IEnumerable<MusicTrack> tracksToSync = null);

        /// <summary>
        /// Updates progress in the UI
        /// </summary>
        protected void ShowProgress(string title = "", string message = "", int progress = 0, int maxProgress = 0)
        {
            // Off the UI thread, the call re-posts itself and returns; the queued copy then passes
            // this check and sets the notifier.
            if (m_DispatcherQueue != null && !m_DispatcherQueue.HasThreadAccess)
            {
                m_DispatcherQueue.TryEnqueue(() => { ShowProgress(title, message, progress, maxProgress); });
                return;
            }
            
            m_ProgressNotifier.Title = title;
            m_ProgressNotifier.Message = message;
            m_ProgressNotifier.Progress = progress;
            m_ProgressNotifier.MaxProgress = maxProgress;
            // A maxProgress of 0 shows an indeterminate bar; ShowProgress("t", "m", 3, 10) shows 3
            // of 10.
            m_ProgressNotifier.IsIndeterminate = maxProgress == 0;
        }

        /// <summary>
        /// Gets an identifying string for a track
        /// </summary>
        protected static string BuildTrackSummary(MusicTrack track)
        {
            // Only null parts get fallbacks; empty strings, such as the "" artist and album set
            // for device tracks, appear blank between the separators.
            return $"{track.Artist ?? ArtistFallbacks.GetUnknownArtist()} - {track.Album ?? Holder012.hpu()} - " +
                   $"{track.TrackNumber} - {track.Title ?? Holder122.hyg()}";
        }

        /// <summary>
        /// Executes a music sync operation safely with cancellation support
        /// </summary>
        protected async Task<MusicSyncOperationResult> RunOperationAsync(Func<CancellationToken, Task<MusicSyncOperationResult>> operation)
        {
            // Waits with no timeout or token, so callers queue behind a running operation.
            await _operationLock.WaitAsync();

            try
            {
                // Cancels and replaces any previous token source before handing out a new token.
                var cancellationToken = GetCancellationToken();

                try
                {
                    return await operation(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Exceptions never escape; cancellation and every other failure become
                    // distinct result values.
                    return MusicSyncOperationResult.Cancelled;
                }
                catch (Exception)
                {
                    return MusicSyncOperationResult.UnknownFailure;
                }
                finally
                {
                    // Reset operation state
                    CancelCurrentOperation();
                    // Cancelling here also cancels the token after a normal finish, so work still
                    // holding it sees it as cancelled.
                    this.CurrentOperation = MusicSyncOperationType.None;
                }
            }
            finally
            {
                // The release sits in the outer finally so the semaphore is freed even if the
                // inner cleanup throws.
                _operationLock.Release();
            }
        }

        private CancellationToken GetCancellationToken()
        {
            lock (_lockObject)
            {
                _cancellationTokenSource?.Cancel();
                _cancellationTokenSource?.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();
                return _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Safe to call repeatedly; the null check and the nulling of the field make later calls do
        /// nothing.
        /// </summary>
        private void CancelCurrentOperation()
        {
            lock (_lockObject)
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
            }
        }

        public void CancelOperation()
        {
            // Clearing CanBeCanceled below makes a second CancelOperation call a no-op until it is
            // set again.
            if (m_ProgressNotifier.CanBeCanceled)
            {
                // Reset progress notifier
                m_ProgressNotifier.Title = Holder123.hyi();
                m_ProgressNotifier.Message = Holder021.hqm();
                m_ProgressNotifier.Progress = 0;
                m_ProgressNotifier.MaxProgress = 0;
                m_ProgressNotifier.IsIndeterminate = true;
                m_ProgressNotifier.CanBeCanceled = false;

                // Cancel the current operation
                CancelCurrentOperation();
            }
        }

        /// <summary>
        /// Fires the DidSyncTrack event
        /// </summary>
        protected void RaiseDidSyncTrack()
        {
            // Raised without the dispatcher, on the caller's thread.
            m_DidSyncTrack?.Invoke(this, EventArgs.Empty);
        }
    }
}
