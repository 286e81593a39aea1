/*
 * Deletes the music tracks selected on the current content page from the connected Android device,
 * exports selected music to a folder on the PC, and loads sorted albums and artists for the album
 * and artist pages. Deletion and export share the importSource field, guarded by navigationLock,
 * so only one of them runs at a time. Each operation checks and claims importSource inside the
 * lock and then calls OnListCompleted. Deletion hands the tracks to a TrackRemover whose events
 * report back to the page. Export switches the device into single-file transfer mode before it
 * copies and switches it back in a finally block.
 */
using System;
using System.ComponentModel;
using System.Runtime.ExceptionServices;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading.Tasks;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Dispatching;

using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;

using was.droidtransfer.features.utilities;
using was.droidtransfer.features.data;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.options;
using was.droidtransfer.features.music.removal;

using Windows.Foundation;
using Windows.Storage.Pickers;
using Windows.Storage;

namespace was.droidtransfer.features.music;

public sealed partial class MusicFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
{
    /// <summary>
    /// Every guard returns without a message: file operations unavailable, the wrong content page,
    /// no client, no tracks, a refused dialog, or another operation already running.
    /// </summary>
    private async Task DeleteTracks()
    {
        if (!AreFileOperationsAvailable)
            return;

        var contentPage = this.contentFrame.Content as MusicContentPage;
        if (contentPage == null)
            return;

        var androidClient = this.AndroidClient;
        if (androidClient == null)
            return;

        var exportContainers = await contentPage.GetContainersForCopying(true);
        // Flattens the containers into one list, so containers holding 3 and 2 tracks give 5
        // tracks.
        var tracks = exportContainers.SelectMany(c => c).ToList();

        if (tracks.Count == 0)
            return;

        // isInitialized is set whether the user accepts, declines, or the dialog is suppressed by
        // DoNotShowAgain, so this prompt runs at most once per page instance.
        if (AndroidClient.AndroidVersion >= 31 && !this.isInitialized)
        {
            var requestPermissions = !this.requestFullFilesPermissionsDialog.DoNotShowAgain;

            if (requestPermissions)
            {
                // Only a Primary result counts as consent; any other result skips the permission
                // request.
                requestPermissions = await ContentDialogManager.TryShowAsync(this.requestFullFilesPermissionsDialog,
                    ContentDialogPlacement.Popup, false, default) == ContentDialogResult.Primary;
            }

            if (requestPermissions)
                await RequestFullFilesPermissionsContentDialog.RequestFullFilesPermissionsAsync(this.AndroidClient);

            this.isInitialized = true;
        }

        if (await ContentDialogManager.TryShowAsync(this.confirmDeleteDialog, ContentDialogPlacement.Popup, false, default) != ContentDialogResult.Primary)
            return;

        // paths is evaluated lazily, so Any() and RequestPermission each enumerate it again;
        // tracks with a null or empty Path are left out.
        var paths = tracks.Where(t => !string.IsNullOrEmpty(t.Path)).Select(t => t.Path);

        // External storage permission is requested only when at least one track has a path;
        // if the request is refused, nothing is deleted.
        if (paths.Any())
        {
            if (!await ExternalStorageUtilities.RequestPermission(androidClient, paths,
                this.externalPermissionsRequiredDialog, this.externalPermissionsRequestedDialog))
                return;
        }

        TrackRemover removal;
        object tpdlock = this.navigationLock;

        // importSource is checked again under the lock because other operations may claim it
        // during the awaits above. If one has, the deletion is dropped silently after the user has
        // already confirmed.
        lock (tpdlock)
        {
            if (this.importSource != null)
                return;

            removal = new TrackRemover();
            removal.ProgressChanged += this.OnSyncProgressCompleted;
            removal.ItemProgressChanged += this.OnSyncProgressChanged;
            removal.RemovalFinished += this.OnTrackSelectionChanged;
            this.importSource = removal;

            OnListCompleted();
        }

        try
        {
            // The result of enabling external storage is not checked; removal continues either
            // way.
            await ExternalStorageUtilities.TryEnableExternalStorge(androidClient, this.sdCardDetectedDialog, this.externalPermissionsRequestedDialog);

            foreach (var track in tracks)
            {
                // Every track is flagged before removal begins, so the flags are already set even
                // if RemoveTracksAsync does not get through them all.
                track.IsMarkedForRemoval = true;
                MusicLibrary.favoriteTrackIds.Add(track.DatabaseId);
            }

            // This method never clears importSource itself after removal.
            await removal.RemoveTracksAsync(tracks, androidClient);
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            // Failures are logged; cancellation is swallowed without a log entry. RemoveTracksAsync
            // catches its own errors, so a throw came before it: the page ends the removal here.
            ApplicationInsights.TrackException(e);
            // Calls the same handler that RemovalFinished is wired to, passing an empty
            // StringSequenceHolder.
            OnTrackSelectionChanged(removal, new StringSequenceHolder());
        }
    }

    /// <summary>
    /// Returns an empty sequence when there is no musicReader, when the current page is not an
    /// AlbumsPage, or when the library returns null. Otherwise it uses the page's genre filter and
    /// search query.
    /// </summary>
    private async Task<IEnumerable<Album>> GetAlbums()
    {
        if (this.musicReader == null)
            return Enumerable.Empty<Album>();

        var content = this.contentFrame.Content as AlbumsPage;
        if (content == null)
            return Enumerable.Empty<Album>();

        var albums = await MusicLibrary.LoadAlbumsAsync(content.GenreFilter, content.SearchQuery);

        if (albums == null)
            return Enumerable.Empty<Album>();

        // Albums are sorted in place using the saved album sort before they are returned.
        albums.Sort(new AlbumComparer(MusicSortSettings.AlbumSort));

        return albums;
    }

    /// <summary>
    /// Works like GetAlbums but has no musicReader check, and it sorts with ArtistComparer's
    /// default order.
    /// </summary>
    private async Task<IEnumerable<Artist>> GetArtists()
    {
        var contentPage = this.contentFrame.Content as MusicContentArtistsPage;
        if (contentPage == null)
            return Enumerable.Empty<Artist>();

        var artists = await MusicLibrary.LoadArtistsAsync(contentPage.GenreFilter, contentPage.SearchQuery);

        if (artists == null)
            return Enumerable.Empty<Artist>();

        artists.Sort(new ArtistComparer());

        return artists;
    }

    private async Task ExportMediaToTransferFolder()
    {
        string outputPath;
        MusicExportWorker exportService;

        // This unlocked check is only an early exit; the binding check is repeated under the lock.
        if (this.importSource != null)
            return;

        var client = this.AndroidClient;
        if (client == null || !client.IsConnected)
            return;

        var contentPage = this.contentFrame.Content as MusicContentPage;
        if (contentPage == null)
        {
            // The trace records the type name of whatever the frame holds, or an empty string when
            // it holds nothing.
            ApplicationInsights.TrackTrace(Strings.Resources.features_music_MusicFeaturePage_no_music_selected,
                    SeverityLevel.Error,
                    new Dictionary<string, string>() { { nameof(this.contentFrame.Content), this.contentFrame.Content?.GetType().Name ?? string.Empty } });
            return;
        }
        var exportContainers = await contentPage.GetContainersForCopying(false);

        // Export stops when there are no containers or every container is empty.
        if (!exportContainers.Any() || exportContainers.All(t => t.IsEmpty))
            return;

        if (!this.DetermineLicenseValid())
        {
            // An unlicensed user is checked against the total item count, so containers of 4, 0
            // and 6 items request an allowance of 10.
            if (!TokenAllowance.IsAllowedForKey(TokenAllowanceManager.MusicCopyToPhoneLicenseKey,
                exportContainers.Sum(t => t.Count)))
            {
                var remaining = TokenAllowance.GetAllowanceForKey(TokenAllowanceManager.MusicCopyToPhoneLicenseKey);

                // The limit text is shown only while some allowance remains; at zero the dialog
                // receives null.
                var remainingText = remaining > 0 ? string.Format(this.TrialModeMediaCopyLimitReachedFormat, remaining) : null;
                await this.ShowTrialModeDialogAsync(remainingText);

                return;
            }
        }

        if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
            outputPath = await FeaturePage.GetDestinationFolderPath(suggestedStartLocation: PickerLocationId.Desktop);
        else
            outputPath = SettingsCopyToPCPage.SavePath;

        // A null path, such as from a cancelled picker, ends the export before importSource is
        // claimed.
        if (outputPath == null)
            return;

        object tpdlock = this.navigationLock;

        lock (tpdlock)
        {
            if (this.importSource != null)
                return;
            exportService = new MusicExportWorker(client, exportContainers);
            exportService.OnStartCopyingItem += this.OnCopyCompleted;
            exportService.OnAllItemsCopied += this.OnCopyOperationStopped;
            this.importSource = exportService;

            OnListCompleted();
        }

        try
        {
            try
            {
                // Single-file mode is requested only while the device is still connected; the
                // finally block switches it off again.
                if (client.IsConnected)
                {
                    await client.SendAsync(new AndroidRequest(Const.DroidTransferFsRemoteFeaturesTopic, new object[] {
                        Const.DroidTransferFsRemoteFeaturesIsSingleFileTransferParam, true
                    }));
                }

                try
                {
                    // The progress display is started through the page's dispatcher queue rather
                    // than awaited, so the export below starts without waiting for it; only the
                    // enqueue call is guarded here.
                    this.OnStartCopy(exportService, new CopyEventArgs(outputPath));
                }
                catch (OperationCanceledException) { }

                var options = new MusicExportOptions(MusicSettingsPage.ExportFileStructure);
                options.AllowsOverwrite = SettingsCopyToPCPage.OverwriteExistingFiles;
                options.ExportMusicArtwork = MusicSettingsPage.ExportMusicArtwork;

                // Runs the export on the thread pool, using options read from the settings just
                // before.
                await Task.Run(() => exportService.ExportAllAsync(outputPath, options));
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                ApplicationInsights.TrackException(e);
            }
        }
        finally
        {
            // The finally block always releases importSource and calls OnListCompleted, even after
            // a failure or cancellation, so a new operation can start. An exception from the
            // SendAsync below is not caught here.
            this.importSource = null;
            OnListCompleted();

            if (client.IsConnected)
            {
                await client.SendAsync(new AndroidRequest(Const.DroidTransferFsRemoteFeaturesTopic, new object[] {
                            Const.DroidTransferFsRemoteFeaturesIsSingleFileTransferParam, false
                        }));
            }
        }
    }
}
