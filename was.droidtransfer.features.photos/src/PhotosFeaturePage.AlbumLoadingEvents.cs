/*
 * Partial handlers for the photos page that show album operation progress and keep the connected
 * Android client informed as albums are loaded, added, removed or cleared. Each start or progress
 * handler makes a shared progress controller visible, copies the event's target and progress into
 * it, sets a label and then relays out the command bar. The cleared and completed handlers instead
 * refresh the photos, drop the photo session, reset the controller and log a telemetry trace.
 * Requests go to the client only while AndroidClient is set.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Automation.Text;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Interop;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Storage.Pickers;
using WinRT;
using WinRT.Interop;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos
{
    public sealed partial class PhotosFeaturePage : FeaturePage

    {
        private async void OnDismissHiddenFoldersInfoBarRequestClicked(InfoBar w, object e)
        {
            // Polls once a second until the page has a Parent; if it never gets one, the handler
            // never proceeds.
            while (Parent == null)
                await Task.Delay(1000);

            isLoading = true;

            try
            {
                // When the overlay is already showing, no dialog is shown.
                if (overlayGrid.Visibility != Visibility.Visible)
                {
                    var result = await ContentDialogManager.TryShowAsync(secondaryDialog);
                    if (result == ContentDialogResult.Primary)
                    {
                        // Only a primary-button result swaps the main content for the overlay; any
                        // other result leaves both grids unchanged.
                        mainContentGrid.Visibility = Visibility.Collapsed;
                        overlayGrid.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are sent to telemetry instead of being rethrown, because an exception
                // escaping an async void handler cannot be caught by whoever raised the event.
                ApplicationInsights.TrackException(ex);
            }
        }

        /// <summary>
        /// Runs the same teardown as OnAlbumsLoadingCompleted and differs only in the trace message
        /// it logs.
        /// </summary>
        private async void OnAlbumsCleared(StringList data)
        {
            // The photo relayout is awaited before the session is cleared and the property-change
            // notifications are raised, so bindings refresh against a null photoSession.
            await RelayoutPhotosAsync();
            photoSession = null;
            RaiseAllPropertiesChanged();
            copyProgressController.Reset();

            // A synchronous UpdateLayout follows the awaited relayout, so the command bar is
            // measured again after the controller reset.
            await ForceRelayoutAsync(commandBar, 400, true);
            commandBar?.UpdateLayout();

            // Sends retain_state false, whereas the loading-started handler sends true for the
            // same request name.
            if (AndroidClient != null)
                await AndroidClient.SendAsync(new AndroidRequest(
                    "reset_albums",
                    "retain_state", false));

            // The Info value joins the items with ", ", so items "A" and "B" give "A, B".
            ApplicationInsights.TrackTrace("Clearing Albums",
                SeverityLevel.Information,
                new Dictionary<string, string>
                {
                    ["Info"] = string.Join(", ", data.Items)
                });
        }


        private async void OnAlbumsLoadingStarted(object? sender, ProgressEventArgs e)
        {
            // Records whether the controller was collapsed before this event, so the flag passed
            // to ForceRelayoutAsync is true only when this event makes it appear.
            bool visibility = copyProgressController.Visibility == Visibility.Collapsed;

            copyProgressController.Visibility = Visibility.Visible;
            // With a Target of 10 and a Progress of 3, the controller shows three of ten steps.
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = Properties.Resources.AlbumsLoading;
            await ForceRelayoutAsync(commandBar, -1, visibility);

            if (AndroidClient != null)
                await AndroidClient.SendAsync(new AndroidRequest(
                    "reset_albums",
                    "retain_state", true));
        }

        private async void OnProgressChanged(object? sender, ProgressEventArgs e)
        {
            bool visibility = copyProgressController.Visibility == Visibility.Collapsed;

            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            // A null Status gives an empty label rather than a null string.
            copyProgressController.ProgressString = e.Status ?? string.Empty;
            await ForceRelayoutAsync(commandBar, -1, visibility);

            // Marks files as modified on every progress event, not only when the work finishes.
            FeatureFlags.FilesModified = true;
        }

        private async void OnAlbumAddingStarted(object? sender, ProgressEventArgs e)
        {
            bool visibility = copyProgressController.Visibility == Visibility.Collapsed;

            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = Properties.Resources.AlbumAdding;
            await ForceRelayoutAsync(commandBar, -1, visibility);

            // Sends state true for album saving; none of these handlers sends false.
            if (AndroidClient != null)
                await AndroidClient.SendAsync(new AndroidRequest(
                    "async_album_saving",
                    "state", true));
        }
        private async void OnAlbumRemovalStarted(object? sender, ProgressEventArgs e)
        {
            bool visibility = copyProgressController.Visibility == Visibility.Collapsed;

            copyProgressController.Visibility = Visibility.Visible;
            copyProgressController.ProgressMaximumValue = e.Target;
            copyProgressController.ProgressValue = e.Progress;
            copyProgressController.ProgressString = e.Status ?? string.Empty;
            await ForceRelayoutAsync(commandBar, -1, visibility);

            FeatureFlags.FilesModified = true;
            // Decrements by one the count stored under a key read from the string table, once for
            // each removal-started event.
            TokenAllowance.DecrementCountForKey(StringTable.GetString(13411), 1);
        }

        private async void OnAlbumsLoadingCompleted(StringList data)
        {
            await RelayoutPhotosAsync();
            photoSession = null;
            RaiseAllPropertiesChanged();
            copyProgressController.Reset();

            // Uses the same relayout arguments as the cleared handler before forcing a synchronous
            // layout.
            await ForceRelayoutAsync(commandBar, 400, true);
            commandBar?.UpdateLayout();

            if (AndroidClient != null)
                await AndroidClient.SendAsync(new AndroidRequest(
                    "reset_albums",
                    "retain_state", false));

            ApplicationInsights.TrackTrace("Loading Galleries",
                SeverityLevel.Information,
                new Dictionary<string, string>
                {
                    ["Info"] = string.Join(", ", data.Items)
                });
        }
    }
}
