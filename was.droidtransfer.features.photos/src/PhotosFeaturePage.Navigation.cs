/*
 * Loads the phone's photo albums into the photos page and handles what happens when the page is
 * navigated to. StartLoadingStuffAsync moves FeatureLoadStatus through Loading to Loaded,
 * EmptyData or Error, and hands the album reader to the content page and the thumbnail control.
 * OnNavigatedTo reloads albums when PhotosModified is set. It may also queue
 * ShowSecondaryDialogAfterDelay. The isLoading field links these two: the delayed dialog sets it
 * when the page has left the visual tree, and the next navigation clears it and queues the dialog
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos
{
    public sealed partial class PhotosFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
    {
        private async void ShowSecondaryDialogAfterDelay()
        {
            await Task.Delay(1250);

            // With no Parent the page is no longer in the visual tree, so the dialog is skipped;
            // setting isLoading lets the next OnNavigatedTo queue this method again.
            if (Parent == null)
            {
                isLoading = true;
                return;
            }

            // Only a Primary result swaps the main grid for the overlay. Because OnNavigatedTo
            // checks the overlay's visibility, the dialog is not queued again once the overlay
            // shows.
            if (await ContentDialogManager.TryShowAsync(secondaryDialog, ContentDialogPlacement.Popup, false, default) == ContentDialogResult.Primary)
            {
                mainContentGrid.Visibility = Visibility.Collapsed;
                overlayGrid.Visibility = Visibility.Visible;
            }
        }

        private async void StartLoadingStuffAsync()
        {
            // Clearing the Photos errors first stops a failure from an earlier attempt from
            // staying visible during this one.
            DataLoadErrors.Clear(EDeviceFunctionality.Photos);

            FeatureLoadStatus = EFeatureLoadStatus.Loading;

            var androidClient = AndroidClient;
            var dispatcherQueue = DispatcherQueue;

            // AndroidClient and DispatcherQueue are read once into locals so that later awaits see
            // the same instances; if either is missing the page goes straight to Error.
            if (androidClient == null || dispatcherQueue == null)
            {
                ApplicationInsights.TrackTrace(StringTable.GetString(14282), SeverityLevel.Error,
                    new Dictionary<string, string> { [StringTable.GetString(14152)] = StringTable.GetString(14148) });

                // The message text is chosen by rereading the AndroidClient property, not the
                // local: the first string if it is null, otherwise the second, and a shared suffix
                // is added either way.
                DataLoadErrors.SetError(EDeviceFunctionality.Photos,
                        (AndroidClient == null ? StringTable.GetString(13953) :
                        StringTable.GetString(14193)) + StringTable.GetString(13982)
                    , false);

                FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }

            try
            {
                // If a temporary folder with this name exists, it is permanently deleted. A
                // failure here is only logged, so loading still goes on.
                if (await ApplicationData.Current.TemporaryFolder.TryGetItemAsync(StringTable.GetString(13995)) is StorageFolder folder)
                {
                    await folder.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
            }
            catch (Exception ex)
            {
                was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
            }

            try
            {
                try
                {
                    // This request is sent with true here, and the finally block sends it with
                    // false. The pair brackets the album load on every path, including early
                    // returns, cancellation and errors.
                    await androidClient.SendAsync(new AndroidRequest(StringTable.GetString(13987), [StringTable.GetString(14031), true]));
                    // A failed load ends in Error and an empty album list in EmptyData. In both
                    // cases the handler and reader wiring below is skipped.
                    if (!await photosReader.LoadAlbumsAsync(androidClient, default))
                    {
                        FeatureLoadStatus = EFeatureLoadStatus.Error;
                        return;
                    }

                    if (photosReader.Albums.Count == 0)
                    {
                        FeatureLoadStatus = EFeatureLoadStatus.EmptyData;
                        return;
                    }

                    androidClient.OnDeviceConnectionLostEvent += OnDeviceConnectionLost;
                    ImagePreviewPage.AndroidClient = androidClient;

                    contentPage.Reader = photosReader;
                    PhotosThumbnailControl.ActiveReader = photosReader;
                    // ResetAlbumSelection is queued on the captured dispatcher rather than called
                    // directly, so it runs later on that queue.
                    dispatcherQueue.TryEnqueue(ResetAlbumSelection);

                    FeatureLoadStatus = EFeatureLoadStatus.Loaded;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation leaves FeatureLoadStatus at Loading and sets no error, though
                    // the finally request still runs.
                    return;
                }
                catch (Exception ex)
                {
                    was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
                    FeatureLoadStatus = EFeatureLoadStatus.Error;
                }
            }
            finally
            {
                await androidClient.SendAsync(new AndroidRequest(StringTable.GetString(13987), [StringTable.GetString(14031), false]));
            }
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            Background = (Brush)Application.Current.Resources[StringTable.GetString(13831)];

            if (FeatureFlags.PhotosModified)
            {
                FeatureFlags.PhotosModified = false;
                // The flag is cleared even when the page is not yet Loaded. In that case no reload
                // follows.
                if (FeatureLoadStatus == EFeatureLoadStatus.Loaded)
                {
                    await RelayoutPhotosAsync();
                }
            }

            // isLoading is true only after ShowSecondaryDialogAfterDelay found the page detached.
            // Otherwise navigation stops here.
            if (!isLoading)
            {
                return;
            }

            isLoading = false;

            // The deferred dialog is shown only while the overlay is hidden; ArgumentException and COMException
            // from enqueueing are ignored.
            if (overlayGrid.Visibility != Visibility.Visible)
            {
                try
                {
                    secondaryDialog.DispatcherQueue.TryEnqueue(ShowSecondaryDialogAfterDelay);
                }
                catch (System.ArgumentException)
                {
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }
                catch (Exception ex)
                {
                    was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
                }
            }
        }

        /// <summary>
        /// Reads the albums from the phone again, after an upload, a removal or a change made by another
        /// feature, and selects the album selected before (matched by Id), else the first one.
        /// </summary>
        private async Task RelayoutPhotosAsync()
        {
            // The current selection is captured before the reload so it can be matched against the
            // new albums.
            var selectedAlbum = albumList.SelectedItems.OfType<PhotosAlbum>().FirstOrDefault();
            if (AndroidClient == null || !await photosReader.LoadAlbumsAsync(AndroidClient))
                return;

            BindAlbums(photosReader.Albums);
            // If an album with Id 5 was selected and the reload still contains Id 5, that album is
            // selected again. If not, the first album is selected, and with no albums the
            // selection becomes null.
            albumList.SelectedItem = photosReader.Albums.FirstOrDefault(a => a.Id == selectedAlbum?.Id) ?? photosReader.Albums.FirstOrDefault();
        }
    }
}
