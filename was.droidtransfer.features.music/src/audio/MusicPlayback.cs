/*
 * Plays music tracks stored on a connected Android device through one shared Windows MediaPlayer,
 * keeping an ordered queue of TrackDetail items with a cursor to the next one. Play, LoadTracks
 * and Next call Load under the lock. Load picks the next track that can be operated on and starts
 * LoadTrackRemote, which copies the file from the Android client into a local cache file and hands
 * it to the player. MediaOpened, MediaEnded and MediaFailed then start playback or move the queue
 * on. Property changes and the thumbnail are raised through DispatcherQueue, and a generation
 * counter drops downloads that a newer load has overtaken.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;
using System.Net.Sockets;
using System.Text.Json;
using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.logging;


namespace was.droidtransfer.features.music.audio
{
	public class MusicPlayback :INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler? PropertyChanged;

		public event EventHandler<TrackDetail>? TrackLoaded;
		public event EventHandler<TrackDetail>? TrackUnloaded;
		public event EventHandler<TrackDetail>? TrackLoadFailed;
		public event EventHandler<BitmapImage>? TrackThumbnailLoaded;
		public event EventHandler? MusicPlaybackNotAvailable;
		
		/// <summary>
		/// Single shared instance; the constructor is private, so every caller drives the same
		/// player and queue.
		/// </summary>
		public static MusicPlayback Instance { get; } = new();

		/// <summary>
		/// Property-change notifications and thumbnail events are raised only through this queue,
		/// so none are raised while it is null.
		/// </summary>
		public DispatcherQueue? DispatcherQueue { get; internal set; }


        private readonly object locker = new();
        private readonly List<TrackDetail> tracklist = [];
        /// <summary>
        /// A 500 ms threshold used twice: seeks closer than this to the current position are
        /// ignored, and position notifications are throttled to at most one per interval.
        /// </summary>
        private readonly TimeSpan nextRefreshAllowedIn = TimeSpan.FromMilliseconds(500);
		private DateTime lastPositionSent = DateTime.UtcNow;
        /// <summary>
        /// Index of the next queue entry Load will try; after a successful Load it points one past
        /// the loaded track.
        /// </summary>
        private int trackListNextTo;
        /// <summary>
        /// Read by PlayerMediaOpened to decide whether the newly opened source starts playing.
        /// </summary>
        private bool playAfterLoad;
        /// <summary>
        /// Bumped at the start of each LoadTrackRemote; a download whose captured value no longer
        /// matches is discarded.
        /// </summary>
        private int loadGeneration;
        
		/// <summary>
		/// Returns the player, or raises MusicPlaybackNotAvailable on each access while it is null
		/// (through the dispatcher if one is set) and returns null.
		/// </summary>
		private Windows.Media.Playback.MediaPlayer? player
        {
            get
            {
                if (playerAvailable != null) return playerAvailable;

                if (DispatcherQueue != null)
                    DispatcherQueue.TryEnqueue(() => MusicPlaybackNotAvailable?.Invoke(this, new()));
                else
                    MusicPlaybackNotAvailable?.Invoke(this, new());

				return null;
            }
        }
        private readonly Windows.Media.Playback.MediaPlayer? playerAvailable;


        public MusicReader? MusicReader { get; set; }
        public static AndroidClient? AndroidClient { get; set; }


		/// <summary>
		/// Setting the same instance, or a track with the same DatabaseId, changes nothing and
		/// raises no events; otherwise TrackUnloaded fires for the old track, then the change
		/// notification, then TrackLoaded for a non-null new one.
		/// </summary>
		public TrackDetail? LoadedTrack
		{
			get => currentTrack;
			set
			{
				if (currentTrack == value) return;
				if (currentTrack != null && value != null && currentTrack.DatabaseId == value.DatabaseId) return;

				if (currentTrack != null) TrackUnloaded?.Invoke(this, currentTrack);

                currentTrack = value;
                NotifyPropertyChanged(nameof(LoadedTrack));

				if (value == null) return;
				TrackLoaded?.Invoke(this, value);
            }
		}
        private TrackDetail? currentTrack;


		public MusicPlaybackState PlaybackState
		{
			get => state;
			set
			{
				if (state == value) return;
				state = value;
				NotifyPropertyChanged(nameof(PlaybackState));
            }
		}
        private MusicPlaybackState state;
        

		public bool IsMuted
		{ 
			// Reports muted when no player exists.
			get => playerAvailable?.IsMuted ?? true;
			set
			{
                if (playerAvailable != null)
					playerAvailable.IsMuted = value;
            }
		}
		
		public double Volume
		{
			// Maps the player's 0 to 1 volume to 0 to 100, so 0.35 reads as 35 and setting 35
			// stores 0.35.
			get => (playerAvailable?.Volume ?? 0) * 100.0;
			set
			{
                if (playerAvailable != null)
					playerAvailable.Volume = value / 100.0;
            }
		}

		/// <summary>
		/// Whole seconds, rounded down: a 215.8 s track reports 215.
		/// </summary>
		public double Duration => Math.Floor(player?.NaturalDuration.TotalSeconds ?? 0);

        public double Position
        {
            get => player?.Position.TotalSeconds ?? 0;
            set
            {
				if (player == null) return;
                lock (locker)
                {
                    try
                    {
                        // A seek is applied only when it differs from the current position by more
                        // than 500 ms: at 10.0 s, setting 10.3 does nothing and 11.0 seeks; any
                        // player exception is swallowed.
                        if (!player.CanSeek) return;

                        var pos = TimeSpan.FromSeconds(value);
                        var playerPos = player.Position;

                        if (pos > playerPos)
                        {
                            if ((pos - playerPos) > nextRefreshAllowedIn) player.Position = pos;
                        }
                        else if (pos < playerPos)
                        {
                            if ((playerPos - pos) > nextRefreshAllowedIn) player.Position = pos;
                        }
                    }
                    catch (Exception)
                    {
                        // Not our problem
                    }
                }
            }
        }

        /// <summary>
        /// If creating the player throws, the exception is logged and playerAvailable stays null,
        /// so the player getter raises MusicPlaybackNotAvailable from then on.
        /// </summary>
        private MusicPlayback()
		{
			try
			{
                // With AutoPlay off, playback starts only from PlayerMediaOpened when
                // playAfterLoad is set, or from Resume.
                playerAvailable = new Windows.Media.Playback.MediaPlayer { AutoPlay = false };

                playerAvailable.MediaOpened += PlayerMediaOpened;
                playerAvailable.MediaFailed += PlayerMediaFailed;
                playerAvailable.MediaEnded += PlayerMediaEnded;
                playerAvailable.CurrentStateChanged += PlayerCurrentStateChanged;
                playerAvailable.IsMutedChanged += PlayerIsMutedChanged;
                playerAvailable.VolumeChanged += PlayerVolumeChanged;

                playerAvailable.PlaybackSession.PositionChanged += PlayerPositionChanged;
			}
			catch (Exception e)
			{
				ApplicationInsights.TrackException(e);
			}
		}

		
		public void Play(TrackDetail track) => Play([track]);

        /// <summary>
        /// Replaces the whole queue and plays starting at index.
        /// </summary>
        public void Play(IEnumerable<TrackDetail> tracks, int index = 0)
		{
			LoadTracks(tracks, index, true);
        }

        /// <summary>
        /// Queues the tracks right after the loaded one: trackListNextTo points one past it.
        /// </summary>
        public void PlayNext(IEnumerable<TrackDetail> tracks)
        {
            lock (locker) tracklist.InsertRange(trackListNextTo, tracks);
        }

        public void Append(IEnumerable<TrackDetail> tracks)
        {
            // Adds to the end of the queue without touching the loaded track or cursor.
            lock (locker) tracklist.AddRange(tracks);
        }

        public void LoadTrack(TrackDetail track, bool playOnLoad = false) => LoadTracks([track], 0, playOnLoad);

        /// <summary>
        /// Does nothing when MusicReader is null; otherwise replaces the queue, sets the cursor to
        /// index and loads from there.
        /// </summary>
        public void LoadTracks(IEnumerable<TrackDetail> tracks, int index = 0, bool playOnLoad = false)
		{
			if (MusicReader == null) return;

            lock (locker)
            {
				playAfterLoad = playOnLoad;
				tracklist.Clear();
                tracklist.AddRange(tracks);
                trackListNextTo = index;
                Load();
            }
        }

        public void Next()
		{
            lock (locker)
            {
                Load();
            }
        }

		/// <summary>
		/// Walks forward from the cursor, skipping tracks that are not IsAbleToPerformOperations.
		/// Running past the end wraps to 0 and clears playAfterLoad, so a wrapped queue loads
		/// without playing. Example: queue [A (unusable), B, C], cursor 3 wraps to 0, skips A,
		/// loads B paused and leaves the cursor at 2.
		/// </summary>
		private void Load()
		{
			try
			{
				TrackDetail? track = null;
				while (track == null)
				{
					if (trackListNextTo < 0 || trackListNextTo >= tracklist.Count)
					{
						if (tracklist.Count == 0)
						{
							Stop();
							return;
						}
						else
						{
							// Stopping here when no entry is usable keeps the wrap-around loop
							// from spinning forever.
							if(!tracklist.Any(e => e.IsAbleToPerformOperations))
							{
								Stop();
								return;
							}

							trackListNextTo = 0;
							playAfterLoad = false;
						}
					}

					if (trackListNextTo < tracklist.Count)
					{
						var possible = tracklist[trackListNextTo++];
						if (possible.IsAbleToPerformOperations)
						{
							track = possible;
						}
					}
				}

				// LoadedTrack is set before the download finishes; LoadTrackRemote is async void,
				// so Load returns at its first await.
				LoadedTrack = track;
				LoadTrackRemote(track);
            }
			catch (Exception e)
			{
                Stop();
                ApplicationInsights.TrackException(e);
            }
		}

		/// <summary>
		/// Builds a new cache file path named from the current tick count plus the source file's
		/// extension, inside a "music" folder under LocalCacheFolder. Returns null if that folder
		/// can't be created. A leftover file is deleted with up to three tries 500 ms apart, and
		/// the path is returned even if every try fails.
		/// </summary>
		private static string? GetTrackPath(TrackDetail track)
		{
			try
			{
				var path = Path.Combine(Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path, "music");
				if (!Directory.Exists(path)) if (!Directory.CreateDirectory(path).Exists) return null;

                var file = Path.Combine(path, $"{DateTime.Now.Ticks}{Path.GetExtension(track.Path)}");
				int retryCount = 3;

				while (retryCount > 0)
				{
					try
					{
						if (File.Exists(file)) File.Delete(file);
						break;
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.ToString());	
						Thread.Sleep(500);
						retryCount--;
					}
				}

				return file;	
			}
			catch (Exception exception)
			{
				ApplicationInsights.TrackException(exception);
				return null;
			}
		}
		
		private async void LoadTrackRemote(TrackDetail track)
		{
            var generation = Interlocked.Increment(ref loadGeneration);
            try
			{
                var trackPath = GetTrackPath(track);
                if (trackPath != null && AndroidClient != null)
                {
                    try
                    {
                        // The Android side is sent "nextTrack" true before streaming and, through
                        // the finally block, false afterwards, even when streaming throws.
                        await AndroidClient!.SendAsync(new AndroidRequest("/music", new object[] { "nextTrack", true }));
                        await MediaNetworkStream.StreamFromClient(new() { DataPath = track.Path, Size = track.FileSize, Id = track.DatabaseId }, trackPath, AndroidClient!);
                    }
                    catch (Exception e)
                    {
                        // A failed download is logged and ends this load without moving to another
                        // track.
                        Logging.AddExceptionLogItem(e.ToString());
                        return;
                    }
                    finally
                    {
                        await AndroidClient!.SendAsync(new AndroidRequest("/music", new object[] { "nextTrack", false }));
                    }

                    // A newer load has started since this download began.
                    if (generation != Volatile.Read(ref loadGeneration)) return;

                    if (File.Exists(trackPath) && playerAvailable != null)
                    {
                        var fs = File.OpenRead(trackPath);
                        // The position is reset before the new stream replaces the old source.
                        if (playerAvailable.CanSeek) { playerAvailable.Position = TimeSpan.FromSeconds(0); }
                        playerAvailable.SetStreamSource(fs.AsRandomAccessStream());

                        // Artwork is looked up only while someone handles TrackThumbnailLoaded, by
                        // matching the track's DatabaseId in MusicLibrary.AllEntries; the
                        // BitmapImage is built on the dispatcher thread.
                        if (TrackThumbnailLoaded != null)
                        {
                            var id = await MusicReader.GetArtworkPath(MusicLibrary.AllEntries?.FirstOrDefault(e => e.Id == track.DatabaseId));
                            if (id != null)
                            {
                                DispatcherQueue?.TryEnqueue(() =>
                                {
                                    BitmapImage thumbnail = new(new Uri(id, UriKind.Absolute));
                                    TrackThumbnailLoaded?.Invoke(this, thumbnail);
                                });
                            }
                        }

                        return;
                    }
                }
			}
			catch (OperationCanceledException)
			{
				// This is fine
				return;
			}
			catch (Exception exception)
			{
                ApplicationInsights.TrackException(exception);
            }

            // Reached when there was no cache path, no client, no downloaded file or no player, or
            // when an exception other than cancellation occurred. The next queued track is tried
            // if one remains; otherwise TrackLoadFailed fires and LoadedTrack is cleared.
            if (trackListNextTo < tracklist.Count)
			{
				Load();
				return;                
            }

			TrackLoadFailed?.Invoke(this, track);
            LoadedTrack = null;
		}

		public void Previous()
		{
            lock (locker)
            {
                Rewind();
            }

            
        }

		private void Rewind()
		{
			// The cursor sits one past the loaded track, so minus 2 selects the previous one:
			// loaded index 3, cursor 4, becomes 2. On the first track the cursor 1 becomes 0 and
			// the same track reloads.
			trackListNextTo = Math.Max(trackListNextTo - 2, 0);
			Load();
		}

        public void Pause()
		{
            lock (locker)
            {
                PauseImpl();
            }
        }

        private void PauseImpl()
		{
			// Pauses only when the player reports it can pause.
			if (playerAvailable?.CanPause ?? false) playerAvailable.Pause();
		}

        public void Resume()
		{
            lock (locker)
            {
                ResumeImpl();
            }
        }

		private void ResumeImpl()
		{
			// Acts only from the Paused state and only while a track is loaded.
			if (player?.CurrentState == Windows.Media.Playback.MediaPlayerState.Paused)
			{
				if(currentTrack != null)
					player.Play();
            }
		}

		public void Stop()
		{
			Reset();
		}

        /// <summary>
        /// Pauses, empties the queue, rewinds the cursor and clears LoadedTrack, which raises
        /// TrackUnloaded; the player's source is left in place.
        /// </summary>
        private void Reset()
		{
            lock (locker)
            {
                PauseImpl();

                tracklist.Clear();
                trackListNextTo = 0;
                LoadedTrack = null;
			}
		}

        private void PlayerPositionChanged(Windows.Media.Playback.MediaPlaybackSession sender, object args)
        {
			// Drops PositionChanged notifications that arrive within 500 ms of the last one sent.
			if (DateTime.UtcNow - lastPositionSent < nextRefreshAllowedIn) return;
            lastPositionSent = DateTime.UtcNow;
            NotifyPropertyChanged(nameof(Position));
        }

        private void PlayerMediaOpened(Windows.Media.Playback.MediaPlayer sender, object args)
        {
            if (playerAvailable == null) return;
            
			// This goes through the Position setter's 500 ms threshold; the direct assignment
			// below sets 0 unconditionally.
			Position = 0;

            NotifyPropertyChanged(nameof(Duration));

            lock (playerAvailable)
            {
                playerAvailable.Position = TimeSpan.FromSeconds(0);
                DispatcherQueue?.TryEnqueue(() => PropertyChanged?.Invoke(this, new(nameof(Position))));
                // Starts playback only for loads requested with playOnLoad that have not wrapped
                // around the queue.
                if (playAfterLoad)
                    playerAvailable.Play();
            }
        }

		private void PlayerMediaFailed(Windows.Media.Playback.MediaPlayer sender, Windows.Media.Playback.MediaPlayerFailedEventArgs args)
		{
            lock (locker)
            {
                // A failed source moves on to the next queued track if there is one; only at the
                // end of the queue is the failure reported.
                if (trackListNextTo < tracklist.Count) { Load(); return; }

                var track = currentTrack;
                if (track != null)
                {
                    TrackLoadFailed?.Invoke(this, track);
                    LoadedTrack = null;
                }
            }
        }

		/// <summary>
		/// Rewinds and pauses the finished track, then loads the next one. At the end of the queue
		/// Load wraps to the start with playAfterLoad cleared, so the first usable track is loaded
		/// but not played.
		/// </summary>
		private void PlayerMediaEnded(Windows.Media.Playback.MediaPlayer sender, object args)
		{
            if (playerAvailable == null) return;
            
            Position = 0;

            lock (locker)
            {
                if (playerAvailable.CanPause) playerAvailable.Pause();
                playerAvailable.Position = TimeSpan.FromSeconds(0);
                DispatcherQueue?.TryEnqueue(() => PropertyChanged?.Invoke(this, new(nameof(Position))));
                Load();
            }
        }

		private void PlayerCurrentStateChanged(Windows.Media.Playback.MediaPlayer sender, object args)
		{
			if (playerAvailable == null) return;
			
			// Opening and Buffering both map to Buffering; Stopped, Closed and any other state map
			// to Stopped.
			switch (playerAvailable.CurrentState)
			{
                case Windows.Media.Playback.MediaPlayerState.Opening:
                case Windows.Media.Playback.MediaPlayerState.Buffering:
					PlaybackState = MusicPlaybackState.Buffering; break;

				case Windows.Media.Playback.MediaPlayerState.Playing:
					PlaybackState = MusicPlaybackState.Playing; break;

				case Windows.Media.Playback.MediaPlayerState.Paused:
					PlaybackState = MusicPlaybackState.Paused; break;

				case Windows.Media.Playback.MediaPlayerState.Stopped:
				case Windows.Media.Playback.MediaPlayerState.Closed:
				default:
					PlaybackState = MusicPlaybackState.Stopped; break;
            }
        }

        private void PlayerIsMutedChanged(Windows.Media.Playback.MediaPlayer sender, object args)
        {
            NotifyPropertyChanged(nameof(IsMuted));
        }

        private void PlayerVolumeChanged(Windows.Media.Playback.MediaPlayer sender, object args)
        {
            NotifyPropertyChanged(nameof(Volume));
        }

        /// <summary>
        /// Raises PropertyChanged on the dispatcher thread, and exceptions from enqueuing are
        /// swallowed; without a DispatcherQueue nothing is raised.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
		{
			try
			{
				DispatcherQueue?.TryEnqueue(() => PropertyChanged?.Invoke(this, new(propertyName)));
			}
			catch (Exception) { }
		}
	}
}
