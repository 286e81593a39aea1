/*
 * Two photos-page handlers that work with the connected Android device. HandleSelectAlbum shows a
 * full progress bar, reloads the albums between two device requests that differ only in a
 * true/false flag, rebinds the list and restores the earlier selection.
 * HandleCopySelectedToCacheAsync checks the licence or trial allowance, claims the shared
 * photoSession for the uploader under loadLock, prepares external storage and then enqueues the
 * selected items.
 */
using was.azure.applicationinsights;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.upload;
using was.droidtransfer.features.utilities;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Popups;
using was.android.communication.client;
using was.android.connect.common;
using was.droidtransfer.features;

namespace was.droidtransfer.features.photos
{
    public sealed partial class PhotosFeaturePage : FeaturePage
    {
        private async Task HandleSelectAlbum()
        {
            // Read before the controller is made visible, then passed to ForceRelayoutAsync.
            var wasCollapsed = copyProgressController.Visibility == Visibility.Collapsed;
            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = 1;
            copyProgressController.ProgressValue = 1;
            copyProgressController.ProgressString = Properties.Resources.TextForceMediaDatabaseUpdate;
            await ForceRelayoutAsync(commandBar, -1, wasCollapsed);
            // The selection is read before the reload because BindAlbums rebinds the list; it is
            // matched afterwards by Id rather than by reference.
            var selectedAlbum = albumList.SelectedItems.OfType<PhotosAlbum>().FirstOrDefault();
            if (AndroidClient != default)
            {
                try
                {
                    await AndroidClient.SendAsync(new AndroidRequest(StringTable.GetString(13057), new object[] { StringTable.GetString(13101), true }));
                    var result = await photosReader.LoadAlbumsAsync(AndroidClient);
                    if (result)
                    {
                        BindAlbums(photosReader.Albums);
                        if (selectedAlbum != null)
                            albumList.SelectedItem = photosReader.Albums.FirstOrDefault(a => a.Id == selectedAlbum.Id);
                    }
                }
                catch (Exception ex)
                {
                    ApplicationInsights.TrackException(ex);
                }
                finally
                {
                    // Sent in finally, so the false request follows the true one even when loading
                    // throws. AndroidClient is read again here, so this goes to whatever client is
                    // current then.
                    await AndroidClient.SendAsync(new AndroidRequest(StringTable.GetString(13057), new object[] { StringTable.GetString(13101), false }));
                }
            }
            // Runs whether or not a client existed, undoing the progress state set at the start.
            copyProgressController.Reset();
            await ForceRelayoutAsync(commandBar, 400, true);
            commandBar?.UpdateLayout();
        }

        private async Task HandleCopySelectedToCacheAsync(IEnumerable<UploadItem> selectedItems)
        {
            var count = selectedItems.Count();
            // Only unlicensed users are limited. If IsAllowedForKey rejects the count and
            // GetAllowanceForKey returns 3, the dialog gets a message formatted with 3; a returned
            // 0 passes null instead.
            if (count > 0 && !DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13067), count))
            {
                var max = TokenAllowance.GetAllowanceForKey(StringTable.GetString(13067));
                await ShowTrialModeDialogAsync(max > 0 ? string.Format(TrialModeMediaCopyLimitReachedFormat, max) : default);
            }
            else if (count > 0)
            {
                // The client is copied to a local so that storage setup and enqueuing use the same
                // instance.
                var androidClient = AndroidClient;
                if (androidClient == default || (photoSession != default && !(photoSession is PhotoUploader)))
                    return;
                await loadLock.WaitAsync();
                try
                {
                    try
                    {
                        // Checked again after acquiring loadLock, because another session may have
                        // been set while this call was waiting.
                        if (photoSession != default && !(photoSession is PhotoUploader))
                            return;
                        photoSession = uploader;
                        RaiseAllPropertiesChanged();
                        await ExternalStorageUtilities.TryEnableExternalStorge(androidClient, sdCardDetectedDialog, externalPermissionsRequestedDialog);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation returns without enqueuing, and the outer finally still
                        // releases the lock. Other exceptions are only logged, and enqueuing goes
                        // ahead.
                        return;
                    }
                    catch (Exception ex)
                    {
                        ApplicationInsights.TrackException(ex);
                    }
                }
                finally
                {
                    loadLock.Release();
                }
                try
                {
                    // Runs after loadLock is released, so other waiters on the lock are not held
                    // up during the upload. Cancellation is ignored here.
                    await uploader.EnqueueItemsAsync(selectedItems, androidClient);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    ApplicationInsights.TrackException(ex);
                }
            }
        }
    }
}
