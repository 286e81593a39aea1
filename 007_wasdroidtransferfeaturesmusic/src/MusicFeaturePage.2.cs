using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Search;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using System.Runtime.InteropServices.WindowsRuntime;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.removal;
using was.droidtransfer.features.preferences;
using was.droidtransfer.features.utilities;
using was.logging;
using static was.droidtransfer.features.data.MediaFileExtensions;

namespace was.droidtransfer.features.music;

public sealed partial class MusicFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
{
    private async void ImportFolder_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(ImportFolder_Click));

        // Stop with no tracking beyond the event if the page guard refuses.
        if (!PageGuard.CanProceed(this))
        {
            return;
        }

        // A licensed user always proceeds. Otherwise the trial allowance for this key is checked
        // with an amount of 1, and the picker only opens if it allows that.
        var valid = DetermineLicenseValid() || TokenAllowance.IsAllowedForKey(nameof(Properties.ApplicationInsightsKeys.AllowMusicImport), 1);

        if (!valid)
        {
            await ShowTrialModeDialogAsync(null);
            return;
        }

        var files = await PickFilePaths(AudioExtensions, PickerLocationId.Desktop);
        await FileImportService.DoImport(this, files);
    }

    private async void ImportFiles_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(ImportFiles_Click));

        if (!PageGuard.CanProceed(this))
        {
            return;
        }

        var valid = DetermineLicenseValid() || TokenAllowance.IsAllowedForKey(nameof(Properties.ApplicationInsightsKeys.AllowMusicImport), 1);

        if (!valid)
        {
            await ShowTrialModeDialogAsync(null);
            return;
        }

        var folder = await GetDestinationFolder(AudioExtensions, PickerLocationId.Desktop);
        if (folder != null)
        {
            // Deep depth includes every subfolder. Bypassing the indexer means files in folders
            // Windows has not indexed are still found, at the cost of a slower scan.
            var storageFiles = await folder.CreateFileQueryWithOptions(new QueryOptions(CommonFileQuery.OrderByName, AudioExtensions)
            {
                FolderDepth = FolderDepth.Deep,
                IndexerOption = IndexerOption.DoNotUseIndexer
            }).GetFilesAsync();

            // An empty folder does not start an import at all.
            if (storageFiles.Count != 0)
            {
                // Files whose name contains the marker text are skipped, so files tagged with it
                // are not imported again.
                var files = storageFiles.Where(f => !f.Name.Contains(Properties.Resources.CreatedByDroidTransferExtension))
                    .Select(f => f.Path);

                await FileImportService.DoImport(this, files);
            }
        }
    }

    private async void ReloadMusic_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(StringTable.Get(31953));
        await ListReloader.Reload(this);
    }

    private async void RefreshAlbums_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(StringTable.Get(27649));
        await AlbumRefreshService.Refresh(this);
    }

    private async void ExportToWindows_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(ExportToWindows_Click));

        if (AndroidClient != null)
        {
            // ToList takes a single snapshot, so the count check and the transfer use the same
            // entries.
            var musicEntries = AudioEntryProvider.GetAvailableMusicEntries()?.ToList();
            if (musicEntries != null && musicEntries.Count != 0)
            {
                var destination = await GetDestinationFolderPath(Properties.ApplicationInsightsKeys.LastMusicTransferDirectory, PickerLocationId.Desktop);
                if (destination != null)
                {
                    // External storage is enabled, with its dialogs, while the main grid is still
                    // visible and before the sync view takes over.
                    await ExternalStorageUtilities.TryEnableExternalStorge(AndroidClient, sdCardDetectedDialog, externalPermissionsRequestedDialog);

                    // Hide the music page and show the sync view, which the transfer then drives.
                    rootGrid.Visibility = Visibility.Collapsed;
                    syncPage.Visibility = Visibility.Visible;

                    await MusicListBuilder.DoTransfer(syncPage, musicEntries, AndroidClient, destination);
                }
            }
        }
    }

    private async void DownloadPlaylist_Click(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent(nameof(DownloadPlaylist_Click));

        // Downloading also requires storage to be available; otherwise the click does nothing.
        if (AndroidClient != null && StorageAvailability.IsAvailable())
        {
            var musicEntries = AudioEntryProvider.GetAvailableMusicEntries()?.ToList();
            if (musicEntries != null && musicEntries.Count != 0)
            {
                await ExternalStorageUtilities.TryEnableExternalStorge(AndroidClient, sdCardDetectedDialog, externalPermissionsRequestedDialog);

                rootGrid.Visibility = Visibility.Collapsed;
                syncPage.Visibility = Visibility.Visible;

                await MusicListLoader.DoTransfer(syncPage, musicEntries, AndroidClient);
            }
        }
    }

    private async void MusicSearch_TextChanged(AutoSuggestBox sender, AutoSuggestBoxTextChangedEventArgs args)
    {
        // Only text typed by the user starts a search; text set by code or by choosing a
        // suggestion is ignored.
        if (args.Reason == AutoSuggestionBoxTextChangeReason.UserInput)
        {
            // Wait 650 ms so that a burst of keystrokes triggers a single search instead of one
            // per key.
            await Task.Delay(650);
            // CheckCurrent is true only if the text has not changed during the delay, so only the
            // last keystroke's handler goes on to search.
            if (args.CheckCurrent())
            {
                // If the frame shows any other page, the typed text is dropped and no search runs.
                if (contentFrame.Content is MusicContentPage musicContentPage)
                {
                    SearchQueryApplier.Search(musicContentPage, sender.Text);
                    ListRefresher.RefreshLocalMusic(this);
                }
            }
        }
    }
}
