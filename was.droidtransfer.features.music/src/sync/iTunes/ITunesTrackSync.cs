/*
 * Compares the Android library with the iTunes library and moves tracks in either direction
 * between them. DetermineTracksToSync builds a dictionary keyed by normalized title, album and
 * artist: Android tracks go in first, then tracks read from the ITL file are matched against them,
 * and entries not marked as having both sources are placed in tracksToSync. Each of the three sync
 * methods sends a request with a flag set to true to the device, works through a copied track list
 * one by one with progress updates, and sends the same request with false in a finally block. The
 * per-track helpers either stream a device file into the iTunes media folder and add it to the
 * library, or upload a local file to the device, and drop the track from tracksToSync only when
 * the transfer succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.media;
using was.droidtransfer.features.music.sync.iTunes.itlreader;
using was.droidtransfer.features.music.sync.local;
using was.droidtransfer.features.utilities;
using was.droidtransfer.features.copying;

namespace was.droidtransfer.features.music.sync.iTunes
{
    /// <summary>
    /// iTunes integration for local music source
    /// </summary>
    internal sealed class ITunesTrackSync : MusicSyncBase
    {
        #region Fields

        private readonly ITunesWrapper _iTunesWrapper;
        /// <summary>
        /// Extensions accepted for tracks read from the ITL file; they are compared with
        /// Path.GetExtension(...).ToLower(), so an entry only matches in that lowercase,
        /// dot-prefixed form.
        /// </summary>
        private readonly string[] _supportedExtensions = {
            StringTable.Lookup(28148), StringTable.Lookup(20496), StringTable.Lookup(20953), StringTable.Lookup(20913),
            StringTable.Lookup(21650), StringTable.Lookup(21550), StringTable.Lookup(21547), StringTable.Lookup(21536)
        };

        #endregion

        #region Constructor

        public ITunesTrackSync(AndroidClient androidClient, ProgressNotifier progressNotifier, Microsoft.UI.Dispatching.DispatcherQueue uiDispatcher = null)
            : base(androidClient, progressNotifier, uiDispatcher)
        {
            // The program's one wrapper is shared by every library update made by this object.
            _iTunesWrapper = ITunesWrapper.Instance;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determine tracks to sync from iTunes/ITL library
        /// </summary>
        public override async Task<MusicSyncOperationResult> DetermineTracksToSyncAsync(
            IList<AudioMediaEntry> androidTracks)
        {
            // The whole scan runs inside RunOperationAsync, which supplies the cancellation token
            // checked between steps.
            return await RunOperationAsync(async (cancelToken) =>
            {
                CurrentOperation = MusicSyncOperationType.DeterminingTracksToSync;
                // Results from an earlier scan are discarded before the availability checks, so a
                // scan that returns LibraryUnavailable leaves tracksToSync empty.
                tracksToSync.Clear();

                if (!ITunesWrapper.IsInstalled)
                {
                    return MusicSyncOperationResult.LibraryUnavailable;
                }

                cancelToken.ThrowIfCancellationRequested();

                // Create Android library lookup dictionary for efficient song relationship detection
                var androidTracksLookup = new Dictionary<string, ITunesTrackAdapter>();

                // When two Android tracks produce the same normalized key, only the first one seen
                // gets an adapter, and later duplicates are ignored.
                foreach (var androidTrack in androidTracks)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    // Only include tracks that Android actually has locally
                    if (!string.IsNullOrWhiteSpace(androidTrack.DataPath))
                    {
                        var fileExtension = Path.GetExtension(androidTrack.DataPath)?.ToLower();
                        // Android tracks are filtered with WindowsMusicSearch.SupportedExtensions,
                        // while iTunes tracks are filtered with _supportedExtensions in
                        // FilterSupportedTracks.
                        if (fileExtension != null && WindowsMusicSearch.SupportedExtensions.Contains(fileExtension))
                        {
                            var key = StringNormalization.CreateLibraryKey(androidTrack.Title, androidTrack.Album, androidTrack.Artist);
                            if (!androidTracksLookup.ContainsKey(key))
                            {
                                androidTracksLookup[key] = new ITunesTrackAdapter(androidTrack);
                            }
                        }
                    }
                }

                // Progress is shown with both counts at 0 because the number of iTunes tracks is
                // not known until the ITL file has been read.
                ShowProgress(Holder020.hqk(), Holder274.ijy(), 0, 0);

                // Get iTunes library path and parse ITL file
                var iTunesLibraryPath = GetITunesLibraryPath();
                if (iTunesLibraryPath == null)
                {
                    return MusicSyncOperationResult.LibraryUnavailable;
                }

                using var itlReader = new ITLReader(iTunesLibraryPath);
                // A failed initialization and a missing Library both count as an unavailable
                // library, and the using declaration disposes the reader when the lambda returns.
                if (!await itlReader.InitializeAsync(cancelToken) || itlReader.Library == null)
                {
                    return MusicSyncOperationResult.LibraryUnavailable;
                }

                // FilterSupportedTracks is lazy, so its file-existence checks run as this loop
                // pulls each track.
                foreach (var itlTrack in FilterSupportedTracks(itlReader.Library))
                {
                    if (string.IsNullOrWhiteSpace(itlTrack.Title))
                        continue;

                    var normalizedKey = StringNormalization.CreateLibraryKey(itlTrack.Title, itlTrack.Album, itlTrack.Artist);

                    // Primary: Check if normalized key exists in Android library
                    if (androidTracksLookup.ContainsKey(normalizedKey))
                    {
                        // iTunes-only adapters are stored in the same dictionary, so a later
                        // iTunes track with an equal key also reaches this call, on that adapter,
                        // and does not add a new entry.
                        androidTracksLookup[normalizedKey].SetFirstSource(itlTrack);
                    }
                    else
                    {
                        // Alternative lookup for Album Artist
                        if (!string.IsNullOrWhiteSpace(itlTrack.AlbumArtist) && itlTrack.AlbumArtist != itlTrack.Artist)
                        {
                            // The second key puts AlbumArtist in the artist position. On a hit the
                            // iTunes track joins that Android entry and is not added as
                            // iTunes-only.
                            var altKey = StringNormalization.CreateLibraryKey(itlTrack.Title, itlTrack.Album, itlTrack.AlbumArtist);
                            if (androidTracksLookup.ContainsKey(altKey))
                            {
                                androidTracksLookup[altKey].SetFirstSource(itlTrack);
                                continue;
                            }
                        }

                        // Track is only on iTunes
                        androidTracksLookup[normalizedKey] = new ITunesTrackAdapter(itlTrack);
                    }
                }

                // Convert the collected tracks back to sync entries
                tracksToSync.AddRange(androidTracksLookup.Values
                    .Where(track => !track.HasBothSources)
                    .Select(track => track.PrimaryTrack)
                    .OfType<MusicTrack>());

                // tracksToSync now holds the PrimaryTrack of each dictionary entry whose
                // HasBothSources is false. These are the Android tracks without an iTunes match
                // and the iTunes tracks without an Android match.
                return MusicSyncOperationResult.Completed;
            });
        }

        /// <summary>
        /// Sync tracks between Android and iTunes source
        /// </summary>
        public override async Task<MusicSyncOperationResult> SyncTracksAsync(IEnumerable<MusicTrack> tracksToSync = null)
        {
            return await RunOperationAsync(async (cancelToken) =>
            {
                CurrentOperation = MusicSyncOperationType.SyncingTracks;

                // The same client instance is used for the opening request, the loop and the
                // closing request in finally.
                var _androidClient = AndroidClient;

                // The flag is set to true before any track is sent. The finally block sets it back
                // to false even when a track fails or cancellation is thrown.
                await _androidClient.SendAsync(new AndroidRequest(StringTable.Lookup(28112), new object[]
                {
                    StringTable.Lookup(28015), true
                }));

                try
                {
                    // The list is copied because the helpers remove each synced track from
                    // tracksToSync while this loop is running. Passing null syncs the result of
                    // the last DetermineTracksToSync call.
                    var tracksList = (tracksToSync ?? this.tracksToSync).ToList();
                    var processedTracks = 0;
                    foreach (var media in tracksList)
                    {
                        // Cancellation is only checked between tracks, and
                        // SyncSourceTrackToAndroid gets no token, so an upload already in progress
                        // runs to the end.
                        cancelToken.ThrowIfCancellationRequested();

                        // Track detailed iTunes sync progress
                        processedTracks++;
                        ShowProgress(string.Format(Holder204.ieo(), processedTracks, tracksList.Count), media.ToString(), processedTracks, tracksList.Count);

                        // IsProblematicTrack is nullable. Only a true value sends the track to the
                        // device-to-iTunes path, and false or null upload it to the device.
                        if (media.IsProblematicTrack == true)
                        {
                            await DownloadAndroidCloudToSource(media, _androidClient, cancelToken);
                        }
                        else
                        {
                            await SyncSourceTrackToAndroid(media, _androidClient);
                        }
                    }
                }
                finally
                {
                    await _androidClient.SendAsync(new AndroidRequest(StringTable.Lookup(28112), new object[]
                    {
                        StringTable.Lookup(28015), false
                    }));
                }

                return MusicSyncOperationResult.Completed;
            });
        }

        /// <summary>
        /// Sync tracks from Android to the iTunes source
        /// </summary>
        public override async Task<MusicSyncOperationResult> SyncAndroidTracksToSourceAsync(IEnumerable<MusicTrack> tracksToSync = null)
        {
            return await RunOperationAsync(async (cancelToken) =>
            {
                CurrentOperation = MusicSyncOperationType.SyncingToSource;

                var _androidClient = AndroidClient;

                await _androidClient.SendAsync(new AndroidRequest(StringTable.Lookup(28089), new object[]
                {
                    StringTable.Lookup(28059), true
                }));

                try
                {
                    // With no argument, the tracks come from AndroidTracksToSync, and each one is
                    // copied from the device into the iTunes library.
                    var tracksList = (tracksToSync ?? AndroidTracksToSync).ToList();
                    var processedTracks = 0;
                    foreach (var track in tracksList)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        processedTracks++;
                        ShowProgress(string.Format(Holder283.ikq(), processedTracks, tracksList.Count), track.ToString(), processedTracks, tracksList.Count);

                        // A track that fails at any step is skipped silently, and the loop moves
                        // on to the next one.
                        await DownloadAndroidCloudToSource(track, _androidClient, cancelToken);
                    }
                }
                finally
                {
                    await _androidClient.SendAsync(new AndroidRequest(StringTable.Lookup(28089), new object[]
                    {
                        StringTable.Lookup(28059), false
                    }));
                }

                return MusicSyncOperationResult.Completed;
            });
        }

        /// <summary>
        /// Sync tracks from source to Android (general phone synchronization)
        /// </summary>
        public override async Task<MusicSyncOperationResult> SyncSourceTracksToAndroidAsync(IEnumerable<MusicTrack> tracksToSync = null)
        {
            return await RunOperationAsync(async (cancelToken) =>
            {
                CurrentOperation = MusicSyncOperationType.SyncingToDevice;

                var _androidClient = AndroidClient;

                await _androidClient.SendAsync(new AndroidRequest(StringTable.Lookup(28145), new object[]
                {
                    StringTable.Lookup(20584), true
                }));

                try
                {
                    // With no argument, the tracks come from SourceTracksToSync, and each one is
                    // uploaded from this computer to the device.
                    var tracksList = (tracksToSync ?? SourceTracksToSync).ToList();
                    var processedTracks = 0;
                    foreach (var track in tracksList)
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        
                        // Track detailed iTunes source sync progress  
                        processedTracks++;
                        ShowProgress(string.Format(Holder210.ifa(), processedTracks, tracksList.Count), track.ToString(), processedTracks, tracksList.Count);

                        await SyncSourceTrackToAndroid(track, _androidClient);
                    }
                }
                finally
                {
                    await _androidClient.SendAsync(new AndroidRequest(StringTable.Lookup(28145), new object[]
                    {
                        StringTable.Lookup(20584), false
                    }));
                }

                return MusicSyncOperationResult.Completed;
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the iTunes library path from the configuration with a fallback to the default library file
        /// </summary>
        private static string GetITunesLibraryPath()
        {
            // Checks, in order: the configured ITL path if that file exists, then a fixed file
            // name inside LibraryPath. Any exception yields null, and the caller treats null as
            // LibraryUnavailable.
            try
            {
                var dbPath = ITunesWrapper.ITLFilePath;
                if (!string.IsNullOrWhiteSpace(dbPath) && File.Exists(dbPath))
                    return dbPath;

                var musicFolderPath = ITunesWrapper.LibraryPath;
                // With no library folder, the configured value is returned unchanged, whether or
                // not it names an existing file.
                if (musicFolderPath == null)
                    return dbPath;

                var iTunesPath = Path.Combine(musicFolderPath, StringTable.Lookup(21565));
                if (File.Exists(iTunesPath))
                    return iTunesPath;

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// Filters ITL tracks to only supported audio formats
        /// </summary>
        private IEnumerable<ITLTrack> FilterSupportedTracks(IEnumerable<ITLTrack> tracks)
        {
            // Keeps only non-video, non-podcast tracks whose location is a non-empty path to an
            // existing file with a listed extension. A location with no extension gives an empty
            // string, and that string is checked against the list like any other.
            return tracks.Where(track => 
                !itlreader.Helpers.ITLTrackHelper.isVideoTrack(track) && 
                !itlreader.Helpers.ITLTrackHelper.isPodcastTrack(track) &&
                !string.IsNullOrWhiteSpace(itlreader.Helpers.ITLTrackHelper.getLocation(track)) &&
                File.Exists(itlreader.Helpers.ITLTrackHelper.getLocation(track)) &&
                _supportedExtensions.Contains(Path.GetExtension(itlreader.Helpers.ITLTrackHelper.getLocation(track)).ToLower()));
        }

        /// <summary>
        /// Stream an Android track into the iTunes library
        /// </summary>
        private async Task DownloadAndroidCloudToSource(MusicTrack track, AndroidClient androidClient, CancellationToken cancelToken)
        {
            // Tracks without an AudioMediaEntry tag have nothing to stream from and are skipped
            // without an event.
            var audioEntry = track.Tag as AudioMediaEntry;
            if (audioEntry == null) return;

            // Blank fields become null so that the ?? fallback below and the defaults in
            // GenerateFilePath apply to them.
            var safeTitle = !string.IsNullOrWhiteSpace(track.Title) ? track.Title : null;
            var safeArtistName = !string.IsNullOrWhiteSpace(track.Artist) ? track.Artist : null;
            var safeAlbumName = !string.IsNullOrWhiteSpace(track.Album) ? track.Album : null;
            var safeAlbumArtist = !string.IsNullOrWhiteSpace(track.AlbumArtist) ? track.AlbumArtist : null;

            // Generate iTunes destination path
            var filePath = GenerateFilePath(track, safeTitle, safeAlbumArtist ?? safeArtistName, safeAlbumName);
            if (filePath == null) return;

            // Stream directly to destination
            var streamSuccess = await was.android.communication.client.Streaming.MediaNetworkStream.StreamFromClient(audioEntry, filePath, androidClient);
            // The library is only updated after the file has been fully streamed to filePath.
            if (!streamSuccess) return;

            // Update iTunes library
            var updateSuccess = await _iTunesWrapper.AddTrackAsync(filePath, safeTitle, safeArtistName, safeAlbumName, cancelToken);
            if (!updateSuccess) return;

            // The track leaves tracksToSync, and DidSyncTrack is raised, only when both the stream
            // and the library add succeed.
            tracksToSync.Remove(track);
            RaiseDidSyncTrack();
        }

        /// <summary>
        /// Builds a unique destination path inside the iTunes media folder
        /// </summary>
        private static string GenerateFilePath(MusicTrack track, string title, string artist, string album)
        {
            // Any exception while building the path or creating the folder yields null, and the
            // caller then skips the track.
            try
            {
                // The extension is appended to the name as is, so a track without one gets no path
                // at all.
                if (string.IsNullOrWhiteSpace(track.Extension))
                    return null;

                if (string.IsNullOrWhiteSpace(title))
                    title = Holder192.idq();

                // Artist is tested with IsNullOrEmpty, unlike the other fields. The caller has
                // already turned whitespace-only values into null, so both tests treat blanks the
                // same.
                if (string.IsNullOrEmpty(artist))
                    artist = ArtistFallbacks.GetUnknownArtist();

                if (string.IsNullOrWhiteSpace(album))
                    album = Holder012.hpu();

                var musicFolderPath = ITunesWrapper.LibraryPath;
                // The media root is a fixed subfolder of LibraryPath when that directory exists,
                // and otherwise the user's My Music folder.
                var folderPath = musicFolderPath != null && Directory.Exists(musicFolderPath)
                    ? Path.Combine(musicFolderPath, StringTable.Lookup(21510))
                    : Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                // Below a further fixed subfolder, album comes before artist, and each name has
                // illegal characters removed.
                folderPath = Path.Combine(folderPath, StringTable.Lookup(21521),
                    FileSystemUtilities.RemoveIllegalChars(album),
                    FileSystemUtilities.RemoveIllegalChars(artist));

                // DirectoryInfo.Create also creates missing parent folders and does nothing when
                // the folder already exists.
                new DirectoryInfo(folderPath).Create();

                var extension = track.Extension;
                var trackNumber = track.TrackNumber;
                // A track numbered 0 gets no prefix. For example, track 3 titled "Intro" with
                // extension ".mp3" becomes "3", then the separator from the lookup, then
                // "Intro.mp3".
                var prefix = trackNumber != 0 ? $"{trackNumber}{StringTable.Lookup(21984)}" : "";

                // GetUniqueSafeFileName is given the target folder, so it can choose a name that
                // does not collide with files already there.
                return Path.Combine(folderPath, FileSystemUtilities.GetUniqueSafeFileName(prefix + title + extension, folderPath));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sync source track to Android device (for general phone sync)
        /// </summary>
        private async Task SyncSourceTrackToAndroid(MusicTrack track, AndroidClient androidClient)
        {
            // Tracks whose local file is missing are skipped silently and stay in tracksToSync.
            if (string.IsNullOrWhiteSpace(track.FilePath) || !File.Exists(track.FilePath))
                return;

            var album = FileSystemUtilities.GetSafeFileName(!string.IsNullOrWhiteSpace(track.Album) ? track.Album : Holder012.hpu());
            // For the device folder, the album artist is preferred, then the artist, then the
            // unknown-artist fallback.
            var artist = FileSystemUtilities.GetSafeFileName(!string.IsNullOrWhiteSpace(track.AlbumArtist)
                ? track.AlbumArtist
                : !string.IsNullOrWhiteSpace(track.Artist) ? track.Artist : ArtistFallbacks.GetUnknownArtist());
            var fileName = Path.GetFileName(track.FilePath);
            // On the device, artist comes before album, the reverse of the folder order used by
            // GenerateFilePath. The local file name is kept unchanged.
            var androidPath = Path.Combine(StringTable.Lookup(28049), StringTable.Lookup(28005), artist, album, fileName);

            var uploadSuccess = await was.android.communication.client.Streaming.FileNetworkStream.UploadToClient(
                track.FilePath, androidPath, androidClient);
            if (!uploadSuccess)
                return;

            // As with downloads, only a successful upload removes the track and raises
            // DidSyncTrack.
            tracksToSync.Remove(track);
            RaiseDidSyncTrack();
        }

        #endregion
    }
}
