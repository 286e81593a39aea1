using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common;
using was.android.connect.common.media;
using was.droidtransfer.features.utilities;
using was.droidtransfer.features.copying;
using Microsoft.UI.Dispatching;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.music.sync.local;

/// <summary>
///     Music sync between a local music folder and the Android device
/// </summary>
internal sealed class LocalTrackSync : MusicSyncBase
{
    private readonly string _syncDirectory;

    public string RootPath => _syncDirectory;

    public LocalTrackSync(AndroidClient client, string syncDirectory, ProgressNotifier progressNotifier,
        DispatcherQueue dispatcher = null) : base(client, progressNotifier, dispatcher)
    {
        _syncDirectory = syncDirectory;
    }

    /// <summary>
    ///     Determines which tracks from the Android library and the source library are to be synced
    /// </summary>
    public override async Task<MusicSyncOperationResult> DetermineTracksToSyncAsync(
        IList<AudioMediaEntry> androidAudioLibrary)
    {
        return await RunOperationAsync(cancellationToken =>
            DetermineTracksToSyncAsync(androidAudioLibrary, cancellationToken));
    }

    /// <summary>
    ///     Synchronizes tracks to sync between source and Android
    /// </summary>
    public override async Task<MusicSyncOperationResult> SyncTracksAsync(IEnumerable<MusicTrack> tracksToSync = null)
    {
        return await RunOperationAsync(cancellationToken =>
            SyncTracksAsync(tracksToSync, cancellationToken));
    }

    /// <summary>
    ///     Copies the selected Android tracks to the source library
    /// </summary>
    public override async Task<MusicSyncOperationResult> SyncAndroidTracksToSourceAsync(
        IEnumerable<MusicTrack> selectedTracks = null)
    {
        return await RunOperationAsync(cancellationToken =>
            SyncAndroidTracksToSourceAsync(selectedTracks, cancellationToken));
    }

    /// <summary>
    ///     Gets a destination path for a track to sync from Android to the source computer
    /// </summary>
    private string GetDestinationPath(MusicTrack track)
    {
        // Any exception while building the path, including failure to create the folder, gives
        // null instead of propagating.
        try
        {
            if (string.IsNullOrWhiteSpace(track.Extension))
                return null;

            // Base sync directory
            string baseSyncDir = RootPath;
            if (string.IsNullOrWhiteSpace(baseSyncDir))
                return null;

            // Get proper directory structure from Media Library properties only
            string artistFolder = !string.IsNullOrWhiteSpace(track.Artist)
                ? FileSystemUtilities.RemoveIllegalChars(track.Artist)
                : ArtistFallbacks.GetUnknownArtist();

            string albumFolder = !string.IsNullOrWhiteSpace(track.Album)
                ? FileSystemUtilities.RemoveIllegalChars(track.Album)
                : Properties.Resources.UnknownAlbum;

            string titleFolder = !string.IsNullOrWhiteSpace(track.Title)
                ? FileSystemUtilities.RemoveIllegalChars(track.Title)
                : Properties.Resources.UnknownTitle;

            // Create directory structure
            string targetDir = Path.Combine(baseSyncDir, artistFolder, albumFolder);

            // Create the directory
            DirectoryInfo dir = new DirectoryInfo(targetDir);
            // DirectoryInfo.Create also creates missing parent folders and does nothing if the
            // folder already exists.
            dir.Create();

            string extension = track.Extension;

            // Add track number to beginning if available
            string prefix = track.TrackNumber != 0 ? $"{track.TrackNumber} - " : "";
            // The extension is appended directly, so it is expected to include its dot. For
            // example, Track 3, Title "Intro" and Extension ".mp3" give "3 - Intro.mp3", while
            // Track 0 gives "Intro.mp3".
            string filename = prefix + titleFolder + extension;

            // Combine for final path, ensuring uniqueness
            return Path.Combine(targetDir, FileSystemUtilities.GetUniqueSafeFileName(filename, targetDir));
        }
        catch (Exception)
        {
            // If anything fails, return null
            return null;
        }
    }

    /// <summary>
    ///     Sends the source music tracks to Android
    /// </summary>
    public override async Task<MusicSyncOperationResult> SyncSourceTracksToAndroidAsync(
        IEnumerable<MusicTrack> sourceTracks = null)
    {
        return await RunOperationAsync(cancellationToken =>
            SyncSourceTracksToAndroidAsync(sourceTracks, cancellationToken));
    }

    /// <summary>
    ///     Determines which tracks from the Android library and the source library are to be synced with cancellation support
    /// </summary>
    private async Task<MusicSyncOperationResult> DetermineTracksToSyncAsync(
        IList<AudioMediaEntry> androidAudioLibrary,
        CancellationToken cancellationToken)
    {
        CurrentOperation = MusicSyncOperationType.DeterminingTracksToSync;

        // First, clear existing tracks to sync
        tracksToSync.Clear();

        // Create a dictionary to store tracks for faster matching
        var androidTracksByHash = new Dictionary<string, LocalTrackBuilder>();
        foreach (var track in androidAudioLibrary)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Create a simple hash from title+album+artist
            if (!string.IsNullOrWhiteSpace(track.DataPath))
            {
                // Check if it's a music file by extension
                string extension = Path.GetExtension(track.DataPath)?.ToLower();
                // Android entries with an unsupported extension never get a hash. A local file
                // with the same tags then becomes its own entry.
                if (extension != null && WindowsMusicSearch.SupportedExtensions.Contains(extension))
                {
                    string hash = StringNormalization.CreateLibraryKey(track.Title, track.Album, track.Artist);
                    // The first Android entry for each hash is kept, and later duplicates are
                    // dropped.
                    if (!androidTracksByHash.ContainsKey(hash))
                    {
                        androidTracksByHash[hash] = new LocalTrackBuilder(track);
                    }
                }
            }
        }

        // Get the music library from source
        string musicLibraryPath = RootPath;
        // On this early return tracksToSync has already been cleared, so a failed lookup leaves
        // the sync list empty.
        if (string.IsNullOrWhiteSpace(musicLibraryPath) || !Directory.Exists(musicLibraryPath))
        {
            return MusicSyncOperationResult.UnknownFailure;
        }
        
        // Progress is reported as 0 of 0 while the local library is being searched.
        ShowProgress(Strings.Resources.ProgressSearchingThisMac, Strings.Resources.ProgressConnecting, 0, 0);
        
        // Add source files to sync list, retrying once after a failure
        bool retryNeeded = false;

        // The loop runs at most twice. The first failure sets retryNeeded and waits 100 ms before
        // trying again. A second failure records the exception and returns Failed, and a
        // successful search leaves through the break.
        do
        {
            try
            {
                await WindowsMusicSearch.GetMusicTracksAsync(
                    musicLibraryPath,
                    (WindowsMusicItem matchedFile) => 
                    {
                        // Create consistent hash and single entry
                        if (string.IsNullOrWhiteSpace(matchedFile.Album) && 
                            string.IsNullOrWhiteSpace(matchedFile.Artist) &&
                            string.IsNullOrWhiteSpace(matchedFile.Title))
                        {
                            // Files with no album, artist or title are left out of the sync list.
                            return;
                        }
                        
                        string hash = StringNormalization.CreateLibraryKey(matchedFile.Title, matchedFile.Album, matchedFile.Artist);
                        
                        // A local file whose title, album and artist match an Android track does
                        // not add a second entry. The Android entry is kept and only its artwork
                        // is updated, so a track found on both sides appears once.
                        if (androidTracksByHash.ContainsKey(hash))
                        {
                            // We already have this track, just update album art from the file tags if available
                            androidTracksByHash[hash].SetFirstSource(matchedFile);
                        }
                        else
                        {
                            // Add track with album art from file tags if available
                            androidTracksByHash[hash] = new LocalTrackBuilder(matchedFile);
                        }
                    },
                    cancellationToken);
                break;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown here so it is never counted as the one allowed failure
                // or retried.
                throw;
            }
            catch (Exception ex)
            {
                if (retryNeeded)
                {
                    ApplicationInsights.TrackException(ex);
                    return MusicSyncOperationResult.UnknownFailure;
                }

                retryNeeded = true;
                // If cancellation happens during this wait, the exception is thrown from inside
                // the catch block and leaves the method without another attempt.
                await Task.Delay(100, cancellationToken);
            }
        }
        while (retryNeeded);
        
        // Add all tracks that are not excluded to the sync list
        tracksToSync.AddRange(androidTracksByHash.Values
            .Where(track => !track.HasBothSources).Select(track => track.PrimaryTrack).OfType<MusicTrack>());

        // Excluded tracks are left out, and OfType also drops builder results that are null or not
        // a MusicTrack.
        return MusicSyncOperationResult.Completed;
    }
    
    /// <summary>
    ///     Syncs the tracks to sync between Android and source with cancellation support
    /// </summary>
    private async Task<MusicSyncOperationResult> SyncTracksAsync(
        IEnumerable<MusicTrack> selectedTracks,
        CancellationToken cancellationToken)
    {
        CurrentOperation = MusicSyncOperationType.SyncingTracks;

        var androidClient = AndroidClient;

        // Enable sync mode for better performance
        await androidClient.SendAsync(new AndroidRequest("_set_mediastorematerialsync_",
            new object[] { "start", true }));

        // The finally block sends the stop request after a completion, a cancellation or an
        // exception. The start request is sent before the try, so if sending it throws, no stop
        // request is sent.
        try
        {
            // Sync each track
            int currentTrack = 0;

            // If tracks were explicitly passed, use them, otherwise use saved sync list
            var tracks = (selectedTracks ?? tracksToSync).ToList();
            // The loop copies the tracks to a list first because each finished track is removed
            // from tracksToSync. Enumerating tracksToSync directly while it changes would
            // invalidate the enumeration.
            int totalTracks = tracks.Count;

            foreach (var track in tracks)
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentTrack++;

                // Update progress
                ShowProgress(
                    string.Format(Strings.Resources.ProgressTrackXOfY, currentTrack, totalTracks),
                    BuildTrackSummary(track), currentTrack, totalTracks);

                // The direction is chosen per track. Tracks that MediaNetworkStream reports as
                // holding a file for sync are pulled from Android, and all others are pushed from
                // the computer.
                if (track.IsFromAndroidDevice)
                {
                    // Copy from Android to source
                    await CopyTrackToSourceAsync(track, androidClient);
                }
                else
                {
                    // Send from source to Android
                    await SendFileToAndroidAsync(track, androidClient);
                }
            }

            return MusicSyncOperationResult.Completed;
        }
        finally
        {
            // Always disable sync mode when done
            await androidClient.SendAsync(new AndroidRequest("_set_mediastorematerialsync_",
                new object[] { "start", false }));
        }
    }


    /// <summary>
    ///     Sends the source music tracks to Android with cancellation support
    /// </summary>
    private async Task<MusicSyncOperationResult> SyncSourceTracksToAndroidAsync(
        IEnumerable<MusicTrack> sourceTracks,
        CancellationToken cancellationToken)
    {
        CurrentOperation = MusicSyncOperationType.SyncingToDevice;

        var androidClient = AndroidClient;

        // Enable sync mode for better performance
        await androidClient.SendAsync(new AndroidRequest("_set_mediastorematerialsync_",
            new object[] { "start", true }));

        try
        {
            // Sync each track
            int currentTrack = 0;

            // Get all music tracks from source (or use provided ones)
            var tracks = (sourceTracks ?? SourceTracksToSync).ToList();
            int totalTracks = tracks.Count;

            foreach (var track in tracks)
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentTrack++;

                // Update progress
                ShowProgress(
                    string.Format(Strings.Resources.ProgressTrackXOfY, currentTrack, totalTracks),
                    BuildTrackSummary(track), currentTrack, totalTracks);

                // Send the file directly from source to Android
                await SendFileToAndroidAsync(track, androidClient);
            }

            return MusicSyncOperationResult.Completed;
        }
        finally
        {
            // Always disable sync mode when done
            await androidClient.SendAsync(new AndroidRequest("_set_mediastorematerialsync_",
                new object[] { "start", false }));
        }
    }

    /// <summary>
    ///     Copies the selected Android tracks to source with cancellation support
    /// </summary>
    private async Task<MusicSyncOperationResult> SyncAndroidTracksToSourceAsync(
        IEnumerable<MusicTrack> selectedTracks,
        CancellationToken cancellationToken)
    {
        CurrentOperation = MusicSyncOperationType.SyncingToSource;

        var androidClient = AndroidClient;

        // Enable sync mode for better performance
        await androidClient.SendAsync(new AndroidRequest("_set_mediastorematerialsync_",
            new object[] { "start", true }));

        try
        {
            // Sync each track
            int currentTrack = 0;

            // If tracks were explicitly passed, use them, otherwise use all Android tracks from source
            var tracks = (selectedTracks ?? AndroidTracksToSync).ToList();
            int totalTracks = tracks.Count;

            foreach (var track in tracks)
            {
                cancellationToken.ThrowIfCancellationRequested();
                currentTrack++;

                // Update progress
                ShowProgress(
                    string.Format(Strings.Resources.ProgressTrackXOfY, currentTrack, totalTracks),
                    BuildTrackSummary(track), currentTrack, totalTracks);

                // Copy this track from Android to source
                await CopyTrackToSourceAsync(track, androidClient);
            }

            return MusicSyncOperationResult.Completed;
        }
        finally
        {
            // Always disable sync mode when done
            await androidClient.SendAsync(new AndroidRequest("_set_mediastorematerialsync_",
                new object[] { "start", false }));
        }
    }

    /// <summary>
    ///     Copies a track from Android to the source
    /// </summary>
    private async Task CopyTrackToSourceAsync(MusicTrack track, AndroidClient androidClient)
    {
        // Check if this is an AudioMediaEntry that needs streaming
        var audioTrack = track.Tag as AudioMediaEntry;
        // Entries that are not AudioMediaEntry are skipped and stay in the sync list.
        if (audioTrack != null)
        {
            // Verify connection is valid before proceeding
            if (!androidClient.IsConnected || androidClient.IsAppClosing)
                return;

            // Get a destination file for this track
            string destinationFile = GetDestinationPath(track);
            bool success = false;
            // A null destination means no path could be built, so the track is not streamed and
            // stays in the list.
            if (destinationFile != null)
            {
                success = await MediaNetworkStream.StreamFromClient(audioTrack, destinationFile, androidClient);
            }

            // Remove from the tracks to sync list and save the sync list
            if (success)
            {
                // Only successful copies are removed, and the list is saved after each one. A
                // cancelled or partly failed run therefore keeps the remaining tracks for the next
                // attempt.
                tracksToSync.Remove(track);
                RaiseDidSyncTrack();
            }
        }
    }

    /// <summary>
    ///     Sends a file from source to Android
    /// </summary>
    private async Task SendFileToAndroidAsync(MusicTrack track, AndroidClient androidClient)
    {
        // Tracks without a path, or whose file no longer exists, are skipped without error and
        // stay in the sync list.
        if (string.IsNullOrWhiteSpace(track.FilePath))
            return;

        if (!File.Exists(track.FilePath))
            return;

        // Get the relative path from the track's data path
        string syncDir = RootPath;
        if (string.IsNullOrWhiteSpace(syncDir))
            return;

        // The sync directory is removed from the path and the leading separator is trimmed. For
        // example, sync directory C:\Music and data path C:\Music\Artist\Album\01.mp3 give
        // Artist\Album\01.mp3.
        string relativePath = track.FilePath.Replace(syncDir, "").Trim(Path.DirectorySeparatorChar);

        // Verify connection is valid before proceeding
        if (!androidClient.IsConnected || androidClient.IsAppClosing)
            return;

        bool success = await FileNetworkStream.UploadToClient(
            track.FilePath,
            Path.Combine(PhoneFeature.SENDATOANDROIDTEXT, WindowsFeature.SAVEFROMSOURCETEXT, relativePath),
            androidClient);

        // As with copies, only successful uploads are removed from the list, and the list is saved
        // after each one.
        if (success)
        {
            // Remove from tracks to sync list and save the sync list
            tracksToSync.Remove(track);
            RaiseDidSyncTrack();
        }
    }
}
