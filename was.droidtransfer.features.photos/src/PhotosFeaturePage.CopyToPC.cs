/*
 * Copies photos from the connected Android device to a folder on the PC, and turns files dropped
 * onto the page into upload items. CopyPhotosAsync checks that file operations are available and
 * that the trial allowance covers the request, groups the photos into per-album batches, and
 * passes them to OnCopyToPCAsync. OnCopyToPCAsync picks a destination, creates a
 * PhotosExportWorker under loadLock and stores it in photoSession, so only one export runs at a
 * time. The worker calls back into OnCopyProgress, which updates copyProgressController, and into
 * OnCopyCompleted, which resets the progress UI, can show a completion dialog and logs the
 * outcome. OnDrop collects supported media files from dropped files and folders.
 */
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.export;
using was.droidtransfer.features.photos.upload;
using was.droidtransfer.features.settings;
using was.azure.applicationinsights;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.Storage.Search;
using static was.android.communication.client.AndroidClient;

namespace was.droidtransfer.features.photos;

public sealed partial class PhotosFeaturePage : FeaturePage, IFeaturePage
{
	/// <summary>
	/// With an empty batch list, or with a client that is null or not connected, no export runs,
	/// but the progress UI is still reset and the command bar laid out again.
	/// </summary>
	private async Task OnCopyToPCAsync(List<PhotosExportBatch> items)
	{
		if (items.Count == 0 || AndroidClient is not { IsConnected: true } androidClient)
		{
			copyProgressController.Reset();
			
			await ForceRelayoutAsync(commandBar, 400, true);
			commandBar?.UpdateLayout();

			return;
		}

        string? destinationFolderPath;

        // When the setting requires a choice on every save, a folder picker opens at the Desktop.
        // A null path from either branch ends the copy the same way an empty list does.
        if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
        {
            destinationFolderPath = await GetDestinationFolderPath("PhotosFeaturePageDestFolderPicker", PickerLocationId.Desktop);
        }
        else
        {
            destinationFolderPath = SettingsCopyToPCPage.SavePath;
        }

        if (destinationFolderPath == null)
        {
			copyProgressController.Reset();

            await ForceRelayoutAsync(commandBar, 400, true);
            commandBar?.UpdateLayout();

			return;
		}

        // loadLock covers both the check for a running session and the storing of the new worker.
        // Two overlapping calls therefore cannot both start an export, and the later one returns
        // without doing anything.
        await loadLock.WaitAsync();

		PhotosExportWorker exportWorker;
		try
		{
			if (photoSession != null)
			{
				return;
			}

			// Both handlers are attached before ExportAsync runs, so the first progress event
			// reaches the page.
			exportWorker = new PhotosExportWorker(photosReader, items);
			exportWorker.OnStartCopyingItem += OnCopyProgress;
			exportWorker.OnAllItemsCopied += OnCopyCompleted;
			photoSession = exportWorker;
        }
		catch (OperationCanceledException)
		{
			return;
		}
		finally
		{
			loadLock.Release();
		}

		// IsWorking mirrors whether a session exists, and the finally block below computes it
		// again after the session is cleared.
		IsWorking = photoSession != null;

		try
		{
			try
			{
				if (androidClient.IsConnected)
				{
					// Deletes are enabled on the device only for the length of the export. The
					// finally block sends the matching false after success, failure or
					// cancellation, as long as the device is still connected.
					await androidClient.SendAsync(new(StringTable.GetString(13433), "enable_deletes", true));
				}
				
				androidClient.OnDeviceConnectionLostEvent += OnDeviceConnectionLost;

				// Overwrite and HEIC settings are read once per export, so changes made during a
				// copy apply only to the next copy.
				var options = new PhotosExportOptions();
				options.AllowsOverwrite = SettingsCopyToPCPage.OverwriteExistingFiles;
				options.HeicSaveMode = PhotosSettingsPage.HeicSaveMode;

				await exportWorker.ExportAsync(destinationFolderPath, options);
			}
	        catch (OperationCanceledException) { }
			catch (Exception e)
			{
				ApplicationInsights.TrackException(e);
			}
		}
		finally
		{
			photoSession = null;
			IsWorking = photoSession != null;

			if (androidClient.IsConnected)
			{
				await androidClient.SendAsync(new(StringTable.GetString(13433), "enable_deletes", false));
			}
		}
	}

	private async Task CopyPhotosAsync(IEnumerable<PhotosItem> photos, bool copyAsSingle)
	{
		if (!AreFileOperationsAvailable)
		{
			return;
		}

		// Unlicensed users may copy only while the allowance covers every selected photo. For
		// example, with 8 photos and 5 tokens left, the dialog shows the limit message with 5.
		// With 0 left, the dialog shows no message.
		if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13788), photos.Count()))
		{
			var allowance = TokenAllowance.GetAllowanceForKey(StringTable.GetString(13788));
			await ShowTrialModeDialogAsync(allowance > 0 ? string.Format(TrialModeMediaCopyLimitReachedFormat, allowance) : null);
			return;
		}

		// One batch per album, each in its own sub-folder unless the photos are copied as one set.
		var batches = PhotosExportWorker.GroupItemsByAlbum(photos, !copyAsSingle);
		await OnCopyToPCAsync(batches);
	}

	/// <summary>
	/// Detaching both handlers means this worker cannot call back into the page after it finishes.
	/// </summary>
	private async void OnCopyCompleted(object? sender, CopyEventArgs e)
	{
		var exportWorker = sender as PhotosExportWorker;
		if (exportWorker != null)
		{
			exportWorker.OnStartCopyingItem -= OnCopyProgress;
			exportWorker.OnAllItemsCopied -= OnCopyCompleted;
		}

		copyProgressController.Reset();
		
        await ForceRelayoutAsync(commandBar, 400, true);
		commandBar?.UpdateLayout();

        // The dialog and the rating request happen only while the device is still connected.
        if (AndroidClient?.IsConnected == true)
        {
            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
            {
                var dialog = new CopyCompleteContentDialog(XamlRoot, false)
                {
                    DestinationSaveLocation = e.DestinationPath
                };

                if (exportWorker != null)
                {
                    var export = exportWorker.GetStatusMessage();
                    if (export is { } value)
                    {
                        var message = CreateCopyCompleteMessage(value.Item1, value.Item2);
                        if (message != null)
                        {
                            dialog.CopyCompleteMessage = message;
                        }
                    }
                }

                await ContentDialogManager.TryShowAsync(dialog);
            }

			// A rating is requested only after an uncancelled run with at least one success and no
			// failures. For example, 12 successes and 0 failures qualifies, but 12 successes and 1
			// failure does not.
			if (e.CopyStatus != ECopyStatus.Cancelled && exportWorker != null && exportWorker.SuccessCount > 0 && exportWorker.FailureCount == 0)
			{
				await StoreRatings.RequestUserRatingAsync();
			}
        }

		// Enum.GetName returns null for an unnamed status value, and the table string is logged in
		// that case.
		ApplicationInsights.TrackTrace("feature_photos_export_finished", SeverityLevel.Information, new()
		{
			{ "status", Enum.GetName(typeof(ECopyStatus), e.CopyStatus) ?? StringTable.GetString(13419) }
		});
	}

	private async void OnCopyProgress(object? sender, CopyEventArgs e)
	{
        // The command bar is laid out again only when the progress controller moves from collapsed
        // to visible. Later items update only the value, maximum and title.
        var shouldRelayout = copyProgressController.Visibility == Visibility.Collapsed;

        copyProgressController.Visibility = Visibility.Visible;
		copyProgressController.ProgressMaximumValue = e.MaximumItemIndex;
		copyProgressController.ProgressValue = e.ItemIndex;
		copyProgressController.ProgressString = e.Title;

        await ForceRelayoutAsync(commandBar, -1, shouldRelayout);

		// Update allowance.
		TokenAllowance.DecrementCountForKey(StringTable.GetString(13778), 1);
	}

    private async void OnDrop(object sender, DragEventArgs e)
    {
        // Only drops that carry storage items are handled, and an empty drop is ignored.
        if (!e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            return;
        }

        var items = await e.DataView.GetStorageItemsAsync();
        if (items.Count == 0)
        {
            return;
        }

        ApplicationInsights.TrackEvent("feature_photos_import_started");

        // A trial drop is checked against an allowance of one, whatever the number of files
        // dropped.
        if (!DetermineLicenseValid() && !TokenAllowance.IsAllowedForKey(StringTable.GetString(13588), 1))
        {
            await ShowTrialModeDialogAsync(null);
            return;
        }

        string? uploadFolderName = null;

        // Uploads go into a folder named after the album only when exactly one item of album type
        // is selected. Otherwise uploadFolderName stays null.
        if (albumList.SelectedItems.Count == 1 &&
            albumList.SelectedItem is PhotosAlbum album &&
            album.AlbumType == PhotosAlbumType.Album)
        {
            uploadFolderName = album.Title;
        }

        var uploadItems = new List<UploadItem>();

        foreach (var storageItem in items)
        {
            // A single file must be available and have a supported extension. A folder is queried
            // for media extensions in name order, and the results are filtered again. Other items
            // are skipped without notice.
            if (storageItem is StorageFile file && 
                file.IsAvailable && 
                MediaTypeHelper.IsSupportedMediaExtension(file.FileType))
            {
                uploadItems.Add(new UploadItem(file.Path, uploadFolderName));
            }
            else if (storageItem is StorageFolder storageFolder)
            {
                var options = new QueryOptions(CommonFileQuery.OrderByName, MediaTypeHelper.AllMediaExtensions);

                var files = await storageFolder.CreateFileQueryWithOptions(options).GetFilesAsync();
                if (files.Count > 0)
                {
                    uploadItems.AddRange(
                        files.Where(f => MediaTypeHelper.IsSupportedMediaExtension(f.FileType)).Select(f => new UploadItem(f.Path, uploadFolderName)));
                }
            }
        }

        // This call also runs when uploadItems is empty, for example after a drop of only
        // unsupported files.
        await HandleCopySelectedToCacheAsync(uploadItems);
    }
}
