/*
 * Exports photo and video items read through a PhotosReader into folders on disk, working through
 * queued batches that each hold items and an optional subfolder name. The static factories build
 * batch lists: one batch, one per album name, or one per album read from the reader. The
 * constructor queues the batches and totals their items. ExportAsync drains the queue, writing
 * each item directly or converting HEIC to JPG as the options say, and tallies results into
 * counters and a success list. It raises a start event per item, which may cancel, and one
 * completion event at the end; GetStatusMessage then turns the counters into text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.readers;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.photos.export;

/// <summary>
/// Combines the base worker's queue, progress and success/failure counts with its own per-type
/// tallies; all of these are reset at the start of each ExportAsync, except the queue and
/// TotalItemCount, which are set only in the constructor.
/// </summary>
internal class PhotosExportWorker : CollectionOperationWorker<PhotosExportBatch>, ICancelableOperation
{
    #region Properties

    /// <summary>
    /// Used during export both to open HEIC originals for in-memory conversion and to export items
    /// straight to a path.
    /// </summary>
    private readonly PhotosReader _photosReader;
    /// <summary>
    /// Per-type tallies, zeroed at the start of ExportAsync. A HEIC item saved in SaveBoth mode is
    /// tallied only by the outcome of its JPG conversion.
    /// </summary>
    private int _photosCopied;
    private int _videosCopied;
    private int _photosFailed;
    private int _videosFailed;
    /// <summary>
    /// Items whose file was written, in export order. In SaveBoth mode an item is added once its
    /// original is saved, before its JPG conversion is known.
    /// </summary>
    private readonly List<PhotosItem> _successfulItems;
    
    public PhotosReader Reader => _photosReader;

    /// <summary>
    /// A read-only view over the live list, so it reflects the latest ExportAsync run, including a
    /// later run's clearing.
    /// </summary>
    public IReadOnlyList<PhotosItem> Items => _successfulItems.AsReadOnly();

    public int PhotosCopied
    {
        get => _photosCopied;
        private set => _photosCopied = value;
    }
    
    public int VideosCopied
    {
        get => _videosCopied;
        private set => _videosCopied = value;
    }
    
    public int PhotosFailed
    {
        get => _photosFailed;
        private set => _photosFailed = value;
    }

    public int VideosFailed
    {
        get => _videosFailed;
        private set => _videosFailed = value;
    }

    #endregion

    /// <summary>
    /// The batches are enumerated twice, once to fill the queue and once to count. TotalItemCount
    /// is the sum over all batches; batches of 3 and 5 items give 8.
    /// </summary>
    public PhotosExportWorker(PhotosReader photosReader, IEnumerable<PhotosExportBatch> items)
    {
        _successfulItems = new List<PhotosItem>();
        _photosReader = photosReader;
        ItemQueue = new Queue<PhotosExportBatch>(items);
        TotalItemCount = items.Sum(i => i.Items.Count());
        NumberOfItemsCopied = 0;
    }
    
    /// <summary>
    /// Returns an empty list for no items, so nothing is queued and no folder is created.
    /// </summary>
    public static List<PhotosExportBatch> CreateSingleItemList(IEnumerable<PhotosItem> items, string destinationPath)
    {
        if (!items.Any())
            return [];

        return [new PhotosExportBatch(items, destinationPath)];
    }
    
    /// <summary>
    /// Makes one batch per distinct AlbumName, in order of first appearance: items in albums A, B,
    /// A give A(2) then B(1). Without subfolders every batch has a null name and writes to the
    /// destination root.
    /// </summary>
    public static List<PhotosExportBatch> GroupItemsByAlbum(IEnumerable<PhotosItem> items, bool createSubFolders)
    {
        return items.GroupBy(i => i.AlbumName)
            .Select(g => new PhotosExportBatch(g, createSubFolders ? g.Key : null))
            .ToList();
    }

    /// <summary>
    /// Reads albums one after another without a cancellation token, skips albums that return no
    /// items and names each folder after the album title, so two albums with the same title share a
    /// folder.
    /// </summary>
    public static async Task<List<PhotosExportBatch>> GetAlbumItemsAsync(PhotosReader photosReader, 
        IEnumerable<PhotosAlbum> albums, bool createSubFolders)
    {
        List<PhotosExportBatch> readSources = [];
        
        foreach (var album in albums)
        {
            var items = await photosReader.ReadAlbumItemsAsync(album, default);

            if (items.Any())
                readSources.Add(new PhotosExportBatch(items, createSubFolders ? album.Title : null));
        }

        return readSources;
    }

    /// <summary>
    /// Even if nothing runs, the completion event always fires once at the end.
    /// </summary>
    public async Task ExportAsync(string? destinationPath, PhotosExportOptions exportOptions)
    {
        // Reset data in preparation of copying commencement
        SuccessCount = 0;
        FailureCount = 0;
        PhotosCopied = 0;
        VideosCopied = 0;
        PhotosFailed = 0;
        VideosFailed = 0;
        DestinationPath = destinationPath;
        // A null or blank destination sets the cancel flag, so the loop never starts and the
        // completion event reports Cancelled.
        RequestCancelOperation = string.IsNullOrWhiteSpace(destinationPath);
        // Any single failure sets Fail, but processing goes on; the status becomes OK at the end
        // only if it is still Ongoing.
        var copyStatus = ECopyStatus.Ongoing;

        // Only successful items copies will be added to this collection
        _successfulItems.Clear();

        try
        {
            // Copy
            while (!RequestCancelOperation
                   && ItemQueue is not null && ItemQueue.TryDequeue(out var item))
            {
                // Guards one batch: an exception here logs, marks Fail and skips the rest of that
                // batch's items, then the loop moves on to the next batch.
                try
                {
                    // Establish save folder path based on whether a folder path has been assigned
                    var folder = item.Name is not null
                        ? Path.Combine(destinationPath!, item.Name)
                        : destinationPath!;

                    // Ensure the target directory exists
                    if (!Directory.Exists(folder) && !Directory.CreateDirectory(folder).Exists)
                    {
                        // A folder that cannot be made ends the whole export; the remaining
                        // batches are neither attempted nor counted as failures.
                        copyStatus = ECopyStatus.Fail;
                        break;
                    }

                    // Cancellation is checked before each item, and the same flag also stops the
                    // outer queue loop.
                    foreach (var photosItem in item.Items)
                    {
                        // Break out of the inner loop if cancellation has been requested
                        if (RequestCancelOperation == true)
                            break;

                        // Incremented before the copy starts, so it is the 1-based position of the
                        // item being started, not a count of successes: the third item reports
                        // ItemIndex 3 of TotalItemCount.
                        NumberOfItemsCopied++;

                        var eventArgs = new CopyEventArgs(destinationPath)
                        {
                            Title = photosItem.Name,
                            ItemIndex = NumberOfItemsCopied,
                            MaximumItemIndex = TotalItemCount
                        };

                        // Notify that an item has started copying
                        OnCopyItemStart(this, eventArgs);

                        // Stop copying if a cancellation has been requested in the CopyItemStart event
                        if (eventArgs.ShouldCancel)
                        {
                            // An item cancelled here has advanced NumberOfItemsCopied but is
                            // counted as neither a success nor a failure.
                            RequestCancelOperation = true;
                            break;
                        }

                        string savePath;
                        try
                        {
                            //  Derive save path
                            savePath = FileSystemUtilities.GetSafeSavePath(folder, photosItem.Name,
                                exportOptions.AllowsOverwrite);
                        }
                        catch (Exception)
                        {
                            // A save path that cannot be derived counts as one failure of the
                            // item's type, and the item is skipped.
                            FailureCount++;
                            // The discarded conditional only chooses which counter gets
                            // incremented.
                            _ = photosItem.IsVideo
                                ? VideosFailed++
                                : PhotosFailed++;
                            copyStatus = ECopyStatus.Fail;
                            continue;
                        }

                        //  Handle HEIC saving
                        if (photosItem.IsHEIC && exportOptions.HeicSaveMode == HeicImageSaveMode.SaveJpg)
                        {
                            // In SaveJpg mode the original is never written to disk; only the
                            // converted copy is. A null task and a null awaited stream are both
                            // treated as failures.
                            var stream = Reader.OpenOriginalAsync(photosItem);
                            if (stream is null)
                            {
                                FailureCount++;
                                PhotosFailed++;
                                copyStatus = ECopyStatus.Fail;
                                continue;
                            }

                            // Disposed when this HEIC branch ends, including when a later check
                            // continues to the next item.
                            using var memStream = await stream;

                            // Declared outside the try so the finally block can dispose it on
                            // every exit path, including continue.
                            IRandomAccessStream? jpgStream = null;
                            try
                            {
                                if (memStream is null)
                                {
                                    FailureCount++;
                                    PhotosFailed++;
                                    copyStatus = ECopyStatus.Fail;
                                    continue;
                                }

                                jpgStream = await HeicUtilities.HeicToJpgStreamConvertAsync(memStream);
                                if (jpgStream is null)
                                {
                                    FailureCount++;
                                    PhotosFailed++;
                                    copyStatus = ECopyStatus.Fail;
                                    continue;
                                }

                                // Ensure filename is sufficiently unique so as not to overwrite existing files with other extensions
                                var filepath = exportOptions.AllowsOverwrite
                                    ? Path.ChangeExtension(savePath, StringTable.GetString(10722))
                                    : Path.Combine(folder,
                                        FileSystemUtilities.GetUniqueSafeFileName(
                                            Path.GetFileName(Path.ChangeExtension(savePath, StringTable.GetString(10722))),
                                            folder));

                                // With overwrite allowed, only the extension from the string table
                                // is swapped and FileMode.Create replaces any existing file.
                                // Otherwise GetUniqueSafeFileName supplies a name in the folder,
                                // built from the swapped one.
                                using var fileStream =
                                    new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096,
                                        true);
                                using var stream1 = jpgStream.AsStreamForRead();
                                {
                                    // Rewinds so the copy starts at the first byte wherever the
                                    // conversion left the stream's position.
                                    stream1.Seek(0, SeekOrigin.Begin);
                                    await stream1.CopyToAsync(fileStream);
                                    await fileStream.FlushAsync();
                                }

                                // Success is judged by whether the file exists after the write.
                                if (File.Exists(filepath))
                                {
                                    _successfulItems.Add(photosItem);
                                    SuccessCount++;
                                    PhotosCopied++;
                                    // DateTime.MinValue is treated as no date, so the file keeps
                                    // its default creation time.
                                    if (photosItem.Date != DateTime.MinValue)
                                        FileSystemUtilities.SetCreationDate(filepath, photosItem.Date);
                                }
                                else
                                {
                                    FailureCount++;
                                    PhotosFailed++;
                                    copyStatus = ECopyStatus.Fail;
                                }
                            }
                            finally
                            {
                                jpgStream?.Dispose();
                            }
                        }
                        else if (await Reader.ExportItemAsync(photosItem, savePath, exportOptions)
                                 && File.Exists(savePath))
                        {
                            // Continue on successful save of regular photo
                            _successfulItems.Add(photosItem);

                            //  Handle conversion of HEIC to JPG
                            if (photosItem.IsHEIC && exportOptions.HeicSaveMode == HeicImageSaveMode.SaveBoth)
                            {
                                // Ensure filename is sufficiently unique so as not to overwrite existing files with other extensions
                                var filepath = exportOptions.AllowsOverwrite
                                    ? Path.ChangeExtension(savePath, StringTable.GetString(10722))
                                    : Path.Combine(folder,
                                        FileSystemUtilities.GetUniqueSafeFileName(
                                            Path.GetFileName(Path.ChangeExtension(savePath, StringTable.GetString(10722))),
                                            folder));

                                // Remove existing if file path exists
                                if (File.Exists(filepath))
                                    File.Delete(filepath);
                                
                                // Converts from the HEIC just saved at savePath. Any file already
                                // at the target was deleted just before, so its existence
                                // afterwards reflects this conversion alone.
                                await HeicUtilities.HeicToJpgConvertAsync(savePath, filepath);
                                if (File.Exists(filepath))
                                {
                                    // Only the JPG outcome is counted here; the original already
                                    // entered the success list without being counted.
                                    SuccessCount++;
                                    PhotosCopied++;
                                    if (photosItem.Date != DateTime.MinValue)
                                        FileSystemUtilities.SetCreationDate(filepath, photosItem.Date);
                                }
                                else
                                {
                                    FailureCount++;
                                    PhotosFailed++;
                                    copyStatus = ECopyStatus.Fail;
                                }
                            }
                            else
                            {
                                // The plain export path also covers HEIC items in modes other than
                                // SaveJpg and SaveBoth; these are counted as photos or videos by
                                // IsVideo.
                                SuccessCount++;
                                if (photosItem.IsVideo)
                                    VideosCopied++;
                                else
                                    PhotosCopied++;
                            }
                        }
                        else
                        {
                            // Reached when ExportItemAsync reports false or the file is missing
                            // afterwards.
                            FailureCount++;
                            if (photosItem.IsVideo)
                                VideosFailed++;
                            else
                                PhotosFailed++;
                            copyStatus = ECopyStatus.Fail;
                        }
                    }
                }
                catch (IOException e)
                {
                    // IOException and other exceptions are handled the same way: logged, marked
                    // Fail, then the next batch is tried.
                    ApplicationInsights.TrackException(e);
                    copyStatus = ECopyStatus.Fail;
                }
                catch (Exception e)
                {
                    ApplicationInsights.TrackException(e);
                    copyStatus = ECopyStatus.Fail;
                }
            }
        }
        catch (Exception e)
        {
            // Catches anything thrown outside the per-batch guard, such as during dequeuing; the
            // export then ends.
            ApplicationInsights.TrackException(e);
            copyStatus = ECopyStatus.Fail;
        }

        // Set copying to complete
        if (copyStatus == ECopyStatus.Ongoing)
            copyStatus = ECopyStatus.OK;
        // Forced to the total so progress shows as complete even after a cancel or a failure.
        NumberOfItemsCopied = TotalItemCount;
        // Cancelled takes precedence over both Fail and OK, which covers the blank-destination
        // case.
        OnAllCopyingComplete(this,
            new CopyEventArgs(destinationPath) { CopyStatus = RequestCancelOperation == true ? ECopyStatus.Cancelled : copyStatus, DestinationPath = destinationPath });
    }

    /// <summary>
    ///     Generate tallies of the copied and failed photos and videos
    /// </summary>
    /// <returns>Message for the copied items and message for the failed items</returns>
    public (string?, string?)? GetStatusMessage()
    {
        // Returns null when nothing was tallied, for example when the destination was blank or the
        // queue was empty.
        if (PhotosCopied == 0 && VideosCopied == 0 && PhotosFailed == 0 && VideosFailed == 0)
            return null;

        // String-table pieces shared by both messages: the line break around each message, the
        // number format and the separator between count and noun.
        var lineBreak = StringTable.GetString(10975);
        var countFormat = StringTable.GetString(10983);
        var separator = StringTable.GetString(11000);

        string? infoMessage = null;
        
        //  Photos or videos only or both
        if (PhotosCopied > 0)
        {
            // Each count takes the singular resource at exactly 1 and the plural otherwise. With 1
            // photo and 3 videos, the singular image text and plural video text are merged through
            // the ImagesAndVideos format.
            var photosText = $"{PhotosCopied.ToString(countFormat)}{separator}{(PhotosCopied == 1 ? Properties.Resources.Image : Properties.Resources.Images)}";
            if (VideosCopied > 0)
            {
                var videosText = $"{VideosCopied.ToString(countFormat)}{separator}{(VideosCopied == 1 ? Properties.Resources.Video : Properties.Resources.Videos)}";
                infoMessage = lineBreak + string.Format(Properties.Resources.ImagesAndVideos, photosText, videosText) + lineBreak;
            }
            else
            {
                infoMessage = $"{lineBreak}{photosText}{lineBreak}";
            }
        }
        else if (VideosCopied > 0)
        {
            // Videos only, wrapped in line breaks like the other cases.
            infoMessage = $"{lineBreak}{VideosCopied.ToString(countFormat)}{separator}{(VideosCopied == 1 ? Properties.Resources.Video : Properties.Resources.Videos)}{lineBreak}";
        }

        // Add information about failures
        string? failMessage = null;
        // Builds the failure text the same way, from the failure counters.
        if (PhotosFailed > 0)
        {
            var photosText = $"{PhotosFailed.ToString(countFormat)}{separator}{(PhotosFailed == 1 ? Properties.Resources.Image : Properties.Resources.Images)}";
            if (VideosFailed > 0)
            {
                var videosText = $"{VideosFailed.ToString(countFormat)}{separator}{(VideosFailed == 1 ? Properties.Resources.Video : Properties.Resources.Videos)}";
                failMessage = lineBreak + string.Format(Properties.Resources.ImagesAndVideos, photosText, videosText) + lineBreak;
            }
            else
            {
                failMessage = $"{lineBreak}{photosText}{lineBreak}";
            }
        }
        else if (VideosFailed > 0)
        {
            failMessage = $"{lineBreak}{VideosFailed.ToString(countFormat)}{separator}{(VideosFailed == 1 ? Properties.Resources.Video : Properties.Resources.Videos)}{lineBreak}";
        }

        // Either element can be null; with failures only, the result is (null, failMessage).
        return (infoMessage, failMessage);
    }
}
