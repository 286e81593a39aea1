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
using was.winui.trace;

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
        /// Entries are compared against lower-cased extensions that include the dot, so they must
        /// be lower case to match.
        /// </summary>
        private readonly string[] _supportedExtensions = {
            StringTable.flb(28148), StringTable.flb(20496), StringTable.flb(20953), StringTable.flb(20913),
            StringTable.flb(21650), StringTable.flb(21550), StringTable.flb(21547), StringTable.flb(21536)
        };

        #endregion

        #region Constructor

        public ITunesTrackSync(AndroidClient androidClient, ProgressNotifier progressNotifier, Microsoft.UI.Dispatching.DispatcherQueue uiDispatcher = null)
            : base(androidClient, progressNotifier, uiDispatcher)
        {
            // One wrapper is created per instance and shared by every library update made by this
            // object.
            _iTunesWrapper = new ITunesWrapper();
            Holder264.ije(_iTunesWrapper);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determine tracks to sync from iTunes/ITL library
        /// </summary>
        public override async Task<MusicSyncOperationResult> DetermineTracksToSyncAsync(
            IList<AudioMediaEntry> androidTracks)
        {
            return await ExecuteWithLoggingAsync(async (cancelToken) =>
            {
                OnOperationStarted(MusicSyncOperationType.DeterminingTracksToSync);
                // The list is cleared before any early return, so an unavailable source leaves it
                // empty rather than holding a previous result.
                tracksToSync.Clear();

                if (!StorageAvailability.gmi())
                {
                    return MusicSyncOperationResult.SyncSourceNotAvailable;
                }

                cancelToken.ThrowIfCancellationRequested();

                // Create Android library lookup dictionary for efficient song relationship detection
                var androidTracksLookup = new Dictionary<string, ITunesTrackAdapter>();

                foreach (var androidTrack in androidTracks)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    // Only include tracks that Android actually has locally
                    if (!string.IsNullOrWhiteSpace(androidTrack.DataPath))
                    {
                        var fileExtension = Path.GetExtension(androidTrack.DataPath)?.ToLower();
                        // Android tracks are filtered by WindowsMusicSearch.SupportedExtensions,
                        // while iTunes tracks use _supportedExtensions. The two lists are
                        // independent.
                        if (fileExtension != null && WindowsMusicSearch.SupportedExtensions.Contains(fileExtension))
                        {
                            var key = StringNormalization.CreateLibraryKey(androidTrack.Title, androidTrack.Album, androidTrack.Artist);
                            // When Android has several tracks with the same normalized key, the
                            // first one wins and later ones are dropped.
                            if (!androidTracksLookup.ContainsKey(key))
                            {
                                androidTracksLookup[key] = ITunesTrackAdapter.FromAndroidTrack(androidTrack);
                            }
                        }
                    }
                }

                _progressNotifier?.OnProgress(this, 0, 0, Holder020.hqk(), Holder274.ijy(), 0, 0);

                // Get iTunes library path and parse ITL file
                var iTunesLibraryPath = GetITunesLibraryPath();
                if (iTunesLibraryPath == null)
                {
                    return MusicSyncOperationResult.SyncSourceNotAvailable;
                }

                // The reader is disposed when the lambda exits, including on the early return and
                // on cancellation.
                using var itlReader = new ITLReader(iTunesLibraryPath);
                if (!await itlReader.InitializeAsync(cancelToken) || itlReader.Library == null)
                {
                    return MusicSyncOperationResult.SyncSourceNotAvailable;
                }

                foreach (var itlTrack in FilterSupportedTracks(itlReader.Library))
                {
                    if (string.IsNullOrWhiteSpace(itlTrack.Name))
                        continue;

                    var normalizedKey = StringNormalization.CreateLibraryKey(itlTrack.Name, itlTrack.Album, itlTrack.Artist);

                    // Primary: Check if normalized key exists in Android library
                    if (androidTracksLookup.ContainsKey(normalizedKey))
                    {
                        // A later iTunes track whose key matches an earlier iTunes-only entry is
                        // attached to that entry rather than added as a second one.
                        androidTracksLookup[normalizedKey].SetITunesTrack(itlTrack);
                    }
                    else
                    {
                        // Alternative lookup for Album Artist
                        if (!string.IsNullOrWhiteSpace(itlTrack.AlbumArtist) && itlTrack.AlbumArtist != itlTrack.Artist)
                        {
                            // The second key puts AlbumArtist in the middle position. On a hit the
                            // iTunes track joins that Android entry and is not added as
                            // iTunes-only.
                            var altKey = StringNormalization.CreateLibraryKey(itlTrack.Name, itlTrack.AlbumArtist, itlTrack.Artist);
                            if (androidTracksLookup.ContainsKey(altKey))
                            {
                                androidTracksLookup[altKey].SetITunesTrack(itlTrack);
                                continue;
                            }
                        }

                        // Track is only on iTunes
                        androidTracksLookup[normalizedKey] = ITunesTrackAdapter.FromITunesTrack(itlTrack);
                    }
                }

                // Convert the collected tracks back to sync entries
                tracksToSync.AddRange(androidTracksLookup.Values
                    .Where(track => !track.IsExcluded)
                    .Select(track => track.ToMediaEntry())
                    .OfType<MusicTrack>());

                return MusicSyncOperationResult.Success;
            });
        }

        /// <summary>
        /// Sync tracks between Android and iTunes source
        /// </summary>
        public override async Task<MusicSyncOperationResult> SyncTracksAsync(IEnumerable<MusicTrack> tracksToSync = null)
        {
            return await ExecuteWithLoggingAsync(async (cancelToken) =>
            {
                OnOperationStarted(MusicSyncOperationType.SyncingTracks);

                var _androidClient = GetOrCreateAndroidClient();

                await _androidClient.SendAsync(new AndroidRequest(StringTable.flb(28112), new object[]
                {
                    StringTable.flb(28015), true
                }));

                // The try starts after the opening request. If that request throws, the closing
                // request with false is never sent. Once inside the try, the finally always sends
                // it, including on cancellation or error.
                try
                {
                    // The list is copied first because each successful track is removed from
                    // this.tracksToSync, and enumerating that list directly while it shrinks would
                    // throw.
                    var tracksList = (tracksToSync ?? this.tracksToSync).ToList();
                    var processedTracks = 0;
                    foreach (var media in tracksList)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        // Track detailed iTunes sync progress
                        processedTracks++;
                        // The counter is incremented before reporting, so the first track reads 1
                        // of N and the last reads N of N.
                        _progressNotifier?.OnProgress(this, 0, 0, string.Format(Holder204.ieo(), processedTracks, tracksList.Count), media.ToString(), processedTracks, tracksList.Count);

                        // A nullable flag counts as problematic only when it is true. For a null
                        // or false flag the track is uploaded to the phone.
                        if (media.IsProblematicTrack == true)
                        {
                            await DownloadAndroidCloudToSource(media, _androidClient, cancelToken);
                        }
                        else
                        {
                            // This call takes no cancellation token, so cancellation is only
                            // observed between tracks.
                            await SyncSourceTrackToAndroid(media, _androidClient);
                        }
                    }
                }
                finally
                {
                    await _androidClient.SendAsync(new AndroidRequest(StringTable.flb(28112), new object[]
                    {
                        StringTable.flb(28015), false
                    }));
                }

                return MusicSyncOperationResult.Success;
            });
        }

        /// <summary>
        /// Sync tracks from Android to the iTunes source
        /// </summary>
        public override async Task<MusicSyncOperationResult> SyncAndroidTracksToSourceAsync(IEnumerable<MusicTrack> tracksToSync = null)
        {
            return await ExecuteWithLoggingAsync(async (cancelToken) =>
            {
                OnOperationStarted(MusicSyncOperationType.SyncingToSource);

                var _androidClient = GetOrCreateAndroidClient();

                await _androidClient.SendAsync(new AndroidRequest(StringTable.flb(28089), new object[]
                {
                    StringTable.flb(28059), true
                }));

                try
                {
                    var tracksList = (tracksToSync ?? Holder208.iew(this)).ToList();
                    var processedTracks = 0;
                    foreach (var track in tracksList)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        processedTracks++;
                        _progressNotifier?.OnProgress(this, 0, 0, string.Format(Holder283.ikq(), processedTracks, tracksList.Count), track.ToString(), processedTracks, tracksList.Count);

                        await DownloadAndroidCloudToSource(track, _androidClient, cancelToken);
                    }
                }
                finally
                {
                    await _androidClient.SendAsync(new AndroidRequest(StringTable.flb(28089), new object[]
                    {
                        StringTable.flb(28059), false
                    }));
                }

                return MusicSyncOperationResult.Success;
            });
        }

        /// <summary>
        /// Sync tracks from source to Android (general phone synchronization)
        /// </summary>
        public override async Task<MusicSyncOperationResult> SyncSourceTracksToAndroidAsync(IEnumerable<MusicTrack> tracksToSync = null)
        {
            return await ExecuteWithLoggingAsync(async (cancelToken) =>
            {
                OnOperationStarted(MusicSyncOperationType.SyncingToDevice);

                var _androidClient = GetOrCreateAndroidClient();

                await _androidClient.SendAsync(new AndroidRequest(StringTable.flb(28145), new object[]
                {
                    StringTable.flb(20584), true
                }));

                try
                {
                    var tracksList = (tracksToSync ?? Holder119.hya(this)).ToList();
                    var processedTracks = 0;
                    foreach (var track in tracksList)
                    {
                        cancelToken.ThrowIfCancellationRequested();
                        
                        // Track detailed iTunes source sync progress  
                        processedTracks++;
                        _progressNotifier?.OnProgress(this, 0, 0, string.Format(Holder210.ifa(), processedTracks, tracksList.Count), track.ToString(), processedTracks, tracksList.Count);

                        await SyncSourceTrackToAndroid(track, _androidClient);
                    }
                }
                finally
                {
                    await _androidClient.SendAsync(new AndroidRequest(StringTable.flb(28145), new object[]
                    {
                        StringTable.flb(20584), false
                    }));
                }

                return MusicSyncOperationResult.Success;
            });
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the iTunes library path from the configuration with a fallback to the default library file
        /// </summary>
        private static string GetITunesLibraryPath()
        {
            // Any exception here returns null, which the caller reports as SyncSourceNotAvailable.
            try
            {
                var dbPath = AppConfig.ITunesDatabasePath;
                if (!string.IsNullOrWhiteSpace(dbPath) && File.Exists(dbPath))
                    return dbPath;

                var musicFolderPath = Holder266.iji();
                if (musicFolderPath == null)
                    return dbPath;

                var iTunesPath = Path.Combine(musicFolderPath, StringTable.flb(21565));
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
            // Videos, podcasts, and tracks whose location is blank or missing on disk are
            // excluded. Every remaining track costs one File.Exists check.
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
            // Entries that are not audio are skipped silently and stay in the pending list.
            var audioEntry = Holder216.ifm(track) as AudioMediaEntry;
            if (audioEntry == null) return;

            // Blank tags become null here, so the fallbacks in GenerateFilePath apply. The folder
            // uses the album artist, or the track artist when there is none, while iTunes is given
            // the track artist.
            var safeTitle = !string.IsNullOrWhiteSpace(track.Title) ? track.Title : null;
            var safeArtistName = !string.IsNullOrWhiteSpace(track.Artist) ? track.Artist : null;
            var safeAlbumName = !string.IsNullOrWhiteSpace(track.Album) ? track.Album : null;
            var safeAlbumArtist = !string.IsNullOrWhiteSpace(track.AlbumArtist) ? track.AlbumArtist : null;

            // Generate iTunes destination path
            var filePath = GenerateFilePath(track, safeTitle, safeAlbumArtist ?? safeArtistName, safeAlbumName);
            if (filePath == null) return;

            // Stream directly to destination
            var streamSuccess = await was.android.communication.client.Streaming.MediaNetworkStream.StreamFromClient(audioEntry, filePath, androidClient);
            if (!streamSuccess) return;

            // Update iTunes library
            var updateSuccess = await _iTunesWrapper.UpdateiTunesLibrary(filePath, safeTitle, safeArtistName, safeAlbumName, cancelToken);
            if (!updateSuccess) return;

            // The track leaves the pending list only after both the stream and the iTunes library
            // update succeed. Any earlier return keeps it for a later run.
            tracksToSync.Remove(track);
            Holder218.ifq(this);
        }

        /// <summary>
        /// Builds a unique destination path inside the iTunes media folder
        /// </summary>
        private static string GenerateFilePath(MusicTrack track, string title, string artist, string album)
        {
            try
            {
                // The value later used as the file extension must be non-blank, otherwise no path
                // is produced and the track is skipped.
                if (string.IsNullOrWhiteSpace(Holder190.idm(track)))
                    return null;

                if (string.IsNullOrWhiteSpace(title))
                    title = Holder192.idq();

                // This checks IsNullOrEmpty rather than IsNullOrWhiteSpace. The caller already
                // turns whitespace-only tags into null, so both behave the same for that caller.
                if (string.IsNullOrEmpty(artist))
                    artist = ArtistFallbacks.glu();

                if (string.IsNullOrWhiteSpace(album))
                    album = Holder012.hpu();

                var musicFolderPath = Holder266.iji();
                // When the music folder is missing, the user's My Music folder is used as the base
                // instead.
                var folderPath = musicFolderPath != null && Directory.Exists(musicFolderPath)
                    ? Path.Combine(musicFolderPath, StringTable.flb(21510))
                    : Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                // The folder order is base, fixed subfolder, album, then artist. This is the
                // reverse of the artist/album order used on the phone.
                folderPath = Path.Combine(folderPath, StringTable.flb(21521),
                    FileSystemUtilities.RemoveIllegalChars(album),
                    FileSystemUtilities.RemoveIllegalChars(artist));

                // Create also builds missing parent folders and does nothing if the folder already
                // exists.
                new DirectoryInfo(folderPath).Create();

                var extension = Holder190.idm(track);
                var trackNumber = Holder121.hye(track);
                // For track 3 the name is "3", then the separator, then the title and the
                // extension. For track 0 it is just the title and the extension.
                var prefix = trackNumber != 0 ? $"{trackNumber}{StringTable.flb(21984)}" : "";

                // The file name is resolved against the destination folder, so any existing files
                // there are taken into account.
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
            // Tracks with no readable local file are skipped and remain in the pending list.
            if (string.IsNullOrWhiteSpace(track.DataPath) || !File.Exists(track.DataPath))
                return;

            var album = FileSystemUtilities.GetSafeFileName(!string.IsNullOrWhiteSpace(track.Album) ? track.Album : Holder012.hpu());
            // The phone folder prefers AlbumArtist, then Artist, then the fallback artist name.
            // Both names pass through GetSafeFileName.
            var artist = FileSystemUtilities.GetSafeFileName(!string.IsNullOrWhiteSpace(track.AlbumArtist)
                ? track.AlbumArtist
                : !string.IsNullOrWhiteSpace(track.Artist) ? track.Artist : ArtistFallbacks.glu());
            // The local file name is kept unchanged on the phone.
            var fileName = Path.GetFileName(track.DataPath);
            var androidPath = Path.Combine(StringTable.flb(28049), StringTable.flb(28005), artist, album, fileName);

            var uploadSuccess = await was.android.communication.client.Streaming.FileNetworkStream.UploadToClient(
                track.DataPath, androidPath, androidClient);
            if (!uploadSuccess)
                return;

            // Removal happens only after the upload succeeds, so skipped or failed tracks stay
            // pending.
            tracksToSync.Remove(track);
            Holder218.ifq(this);
        }

        #endregion
    }
}
