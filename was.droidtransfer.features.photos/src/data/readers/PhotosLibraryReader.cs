/*
 * Reads a connected Android device's photo and video library through an AndroidClient and builds
 * in-memory albums with a list of items per album. It also serves thumbnails and file contents for
 * those items. ReadAlbumsAsync must run first: it rebuilds the albums list and the
 * itemsByAlbumIndex map, and ReadItemsAsync and the empty-album filter read that map afterwards.
 * Thumbnails are looked up in a temporary-folder cache before the device is asked, and fetched
 * ones are written back to it. Export tries streaming first and falls back to requesting the whole
 * file as bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;
using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common;
using was.android.connect.common.files;
using was.android.connect.common.media;
using was.azure.applicationinsights;
using was.droidtransfer.features.photos.export;
using was.droidtransfer.features.utilities;
using static was.droidtransfer.features.photos.commands.AndroidCommand;

namespace was.droidtransfer.features.photos.data.readers;

internal sealed class PhotosLibraryReader(AndroidClient androidClient) : IPhotosReader
{
    private readonly AndroidClient androidClient = androidClient;
    /// <summary>
    /// Each album's Id is albums.Count at the moment it is added, so Ids match list positions only
    /// until RemoveAll drops empty albums.
    /// </summary>
    private readonly List<PhotosAlbum> albums = [];
    /// <summary>
    /// Keyed by album Id, not by position in albums.
    /// </summary>
    private readonly Dictionary<int, List<PhotosItem>> itemsByAlbumIndex = [];

    public async Task<IEnumerable<PhotosAlbum>> ReadAlbumsAsync(CancellationToken cancellationToken = default)
    {
        // Clearing both collections makes every call a full rebuild, so results from an earlier
        // call are discarded.
        albums.Clear();
        itemsByAlbumIndex.Clear();

        var request = new AndroidRequest(GetAllPhotos);
        var response = await androidClient.SendAsync(request, new RequestMode(RequestLevel.RequestMaximum, TimeSpan.FromMinutes(10)));
        if (response is null)
        {
            ApplicationInsights.TrackTrace("Failed received album", SeverityLevel.Error, new Dictionary<string, string> { [nameof(GetAllPhotos)] = GetAllPhotos });
            // Failure returns null rather than an empty sequence. Cancellation also returns null,
            // but the token is only checked after each request completes and is never passed to
            // SendAsync.
            return null;
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        // Maps each library type to its album Id. The five built-in albums get Ids 0 to 4 in this
        // order, so the all-photos album is always Id 0, which IsEmptyAlbum relies on.
        var parentAlbums = new Dictionary<PhotosLibraryType, int>();
        AddAlbum(PhotosLibraryType.Main, Properties.Resources.photos_album_title_all_photos, parentAlbums);
        AddAlbum(PhotosLibraryType.RecentlyAdded, Properties.Resources.photos_album_title_recently_added, parentAlbums);
        AddAlbum(PhotosLibraryType.Images, Properties.Resources.photos_album_title_images, parentAlbums);
        AddAlbum(PhotosLibraryType.Video, Properties.Resources.photos_album_title_video, parentAlbums);
        AddAlbum(PhotosLibraryType.Raw, Properties.Resources.photos_album_title_raw, parentAlbums);

        // The cutoff is midnight of the day 30 days ago, and items dated strictly after it count
        // as recent. An item dated in the last minute of that day still qualifies.
        DateTime recentThreshold = DateTime.UtcNow - TimeSpan.FromDays(30);
        DateTime recentThresholdDate = recentThreshold.Date;
        // Keyed by bucket id when one is present, otherwise by album name.
        var albumsByAlbumName = new Dictionary<string, int>();

        if (response.responseObject is List<PhotoMediaEntry> photoEntries)
        {
            // Entries are added newest first by DateAdded, so every album list holds photos in
            // that order, followed by videos in the same order.
            foreach (var entry in photoEntries.OrderByDescending(e => e.DateAdded))
            {
                PhotosItem item = new(entry);
                AddItemToAlbums(item, entry.BucketId, parentAlbums, recentThresholdDate, albumsByAlbumName);
            }
        }

        request = new AndroidRequest(GetAllVideos);

        response = await androidClient.SendAsync(request, new RequestMode(RequestLevel.RequestMaximum, TimeSpan.FromMinutes(10)));

        if (cancellationToken.IsCancellationRequested)
        {
            return null;
        }

        // A failed video request does not abort the read. It is skipped, and albums built from
        // photos alone are returned.
        if (response?.responseObject is List<VideoMediaEntry> videoEntries)
        {
            foreach (var entry in videoEntries.OrderByDescending(e => e.DateAdded))
            {
                PhotosItem item = new(entry);
                AddItemToAlbums(item, entry.BucketId, parentAlbums, recentThresholdDate, albumsByAlbumName);
            }
        }

        // remove empty albums
        albums.RemoveAll(IsEmptyAlbum);

        // return sorted albums
        return
            from album in albums
            orderby album.AlbumType, album.LibraryType, album.Title.ToLowerInvariant()
            select album;
    }

    private void AddAlbum(PhotosLibraryType type, string name, Dictionary<PhotosLibraryType, int> parentAlbums)
    {
        // The Id comes from the current list size, so Ids are unique and increase within one
        // ReadAlbumsAsync call.
        PhotosAlbum album = new(albums.Count, name, PhotosAlbumType.Library, type);
        albums.Add(album);
        parentAlbums.Add(type, album.Id);
    }

    private void AddItemToAlbums(
        PhotosItem item,
        string bucketId,
        Dictionary<PhotosLibraryType, int> parentAlbums,
        DateTime recentThresholdDate,
        Dictionary<string, int> albumsByAlbumName
    )
    {
        // Every item joins the main album. Videos then join Video. Other items join Images, and
        // Raw as well when IsRAW. Recent items also join RecentlyAdded, and finally the item's
        // named album.
        AddItemToAlbum(item, parentAlbums[PhotosLibraryType.Main]);

        if (item.IsVideo)  // video
        {
            AddItemToAlbum(item, parentAlbums[PhotosLibraryType.Video]);
        }
        else  // image
        {
            AddItemToAlbum(item, parentAlbums[PhotosLibraryType.Images]);

            if (item.IsRAW)
            {
                AddItemToAlbum(item, parentAlbums[PhotosLibraryType.Raw]);
            }
        }

        if (item.Date > recentThresholdDate)
        {
            AddItemToAlbum(item, parentAlbums[PhotosLibraryType.RecentlyAdded]);
        }

        if (!string.IsNullOrWhiteSpace(item.AlbumName))
        {
            // Keying by bucketId keeps two device folders that share a display name as separate
            // albums. The album title still comes from item.AlbumName. An item with a blank
            // AlbumName joins no named album, even if it has a bucketId.
            string albumName = bucketId ?? string.Empty;
            if (string.IsNullOrWhiteSpace(albumName))
            {
                albumName = item.AlbumName;
            }

            // The first item seen for a key creates the album, so its AlbumName becomes the title
            // for that key.
            if (!albumsByAlbumName.TryGetValue(albumName, out int albumIndex))
            {
                PhotosAlbum album = new(albums.Count, item.AlbumName, PhotosAlbumType.Album, PhotosLibraryType.Undefined);
                albums.Add(album);
                albumsByAlbumName.Add(albumName, album.Id);
                albumIndex = album.Id;
            }

            AddItemToAlbum(item, albumIndex);
        }
    }

    private void AddItemToAlbum(PhotosItem item, int albumIndex)
    {
        // Lists are created on first use, so an album with no items has no entry at all.
        if (!itemsByAlbumIndex.TryGetValue(albumIndex, out List<PhotosItem> itemsByAlbum))
        {
            itemsByAlbum = [];
            itemsByAlbumIndex.Add(albumIndex, itemsByAlbum);
        }
        itemsByAlbum.Add(item);
    }

    public Task<IEnumerable<PhotosItem>> ReadItemsAsync(PhotosAlbum item, CancellationToken cancellationToken = default)
    {
        // An unknown album Id yields a completed task with null, not an empty sequence. A known Id
        // yields the stored list itself, not a copy.
        if (!itemsByAlbumIndex.TryGetValue(item.Id, out var photos))
        {
            return Task.FromResult(default(IEnumerable<PhotosItem>));
        }

        return Task.FromResult(photos.AsEnumerable());
    }

    public async Task<IRandomAccessStream> GetThumbnailAsync(PhotosItem item)
    {
        IRandomAccessStream cachedThumbnail = await GetCachedThumbnailInternalAsync(item);
        if (cachedThumbnail is not null)
        {
            return cachedThumbnail;
        }

        // Videos and images use different thumbnail commands, and the image request carries an
        // extra argument.
        var request = item.IsVideo
            ? new AndroidRequest(GetVideoThumbnail, item.Id, item.Date)
            : new AndroidRequest(GetImageThumbnail, item.Id, item.Date, 128);
        var response = await androidClient.SendAsync(request, new RequestMode(timeout: TimeSpan.FromSeconds(30)));
        // A missing response, a non-byte payload or an empty array all return null, and nothing is
        // cached.
        if (response?.responseObject is not byte[] thumbnailData || thumbnailData.Length == 0)
        {
            return null;
        }

        await SaveThumbnailToCacheAsync(item, thumbnailData);

        // The caller gets a fresh stream over the same bytes that were just cached.
        return new MemoryStream(thumbnailData).AsRandomAccessStream();
    }

    public async Task<IRandomAccessStream> GetCachedThumbnailAsync(PhotosItem item)
    {
        return await GetCachedThumbnailInternalAsync(item);
    }

    private static async Task<IRandomAccessStream> GetCachedThumbnailInternalAsync(PhotosItem item)
    {
        var localFolder = ApplicationData.Current.TemporaryFolder;
        var thumbnailFolder = await localFolder.CreateFolderAsync("PhotosThumbnailCache", CreationCollisionOption.OpenIfExists);
        // The name combines Id and DateModified, so a changed modification date produces a
        // different name and a cache miss.
        var fileName = $"{item.Id}_{item.DateModified}.jpg";

        var file = await thumbnailFolder.TryGetItemAsync(fileName) as StorageFile;
        if (file is null)
        {
            return null;
        }

        var fileProperties = await file.GetBasicPropertiesAsync();
        // A zero-length file counts as a miss. The thumbnail is then fetched again, and
        // ReplaceExisting overwrites that file.
        if (fileProperties.Size == 0)
        {
            return null;
        }

        return await file.OpenAsync(FileAccessMode.Read).AsTask().ConfigureAwait(false);
    }

    private static async Task SaveThumbnailToCacheAsync(PhotosItem item, byte[] thumbnailData)
    {
        var localFolder = ApplicationData.Current.TemporaryFolder;
        var thumbnailFolder = await localFolder.CreateFolderAsync("PhotosThumbnailCache", CreationCollisionOption.OpenIfExists);
        var fileName = $"{item.Id}_{item.DateModified}.jpg";

        var file = await thumbnailFolder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
        // The write runs in a continuation. Awaiting it waits until the bytes are written and the
        // stream is disposed.
        await file.OpenStreamForWriteAsync().ContinueWith(task =>
        {
            using var stream = task.Result;
            stream.Write(thumbnailData);
        });
    }

    public async Task<IRandomAccessStream> GetFileDataAsync(PhotosItem item)
    {
        var command = item.IsVideo ? GetVideoData : GetImageData;

        var request = new AndroidRequest(command, item.Id, item.Date);
        // The whole file arrives in memory as one byte array, with a one-minute timeout.
        var response = await androidClient.SendAsync(request, new RequestMode(timeout: TimeSpan.FromMinutes(1)));
        if (response?.responseObject is not byte[] data || data.Length == 0)
        {
            return null;
        }

        return new MemoryStream(data).AsRandomAccessStream();
    }

    public async Task<bool> ExportFileDataAsync(PhotosItem item, string path, PhotosExportOptions options)
    {
        // streaming first
        var isCompleted = await FileNetworkStream.StreamFromClient(new FileSummary { Path = item.DataPath, IsFile = true }, path, androidClient);
        if (!isCompleted)
        {
            try
            {
                // Partial output from the failed stream is removed before the fallback writes. If
                // removal throws, the export gives up with false.
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            catch (Exception)
            {
                return false;
            }

            // fallback to slower method
            var command = item.IsVideo ? GetVideoData : GetImageData;

            var request = new AndroidRequest(command, item.Id, item.Date);
            var response = await androidClient.SendAsync(request, new RequestMode(timeout: TimeSpan.FromMinutes(1)));

            byte[] data = response?.responseObject as byte[];
            if (data is null || data.Length == 0)
            {
                return false;
            }

            await System.IO.File.WriteAllBytesAsync(path, data);
            // The fallback is checked by confirming the file exists and is not empty. An empty
            // file is deleted, a failed delete is ignored, and the result is false.
            if (!System.IO.File.Exists(path))
            {
                return false;
            }

            FileInfo fileInfo = new(path);
            if (fileInfo.Length == 0)
            {
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (Exception)
                {
                }
                return false;
            }
        }

        // Both the streamed and the fallback paths reach here, and the creation date is set only
        // when the item has a known date.
        if (item.Date != DateTime.MinValue)
        {
            FileSystemUtilities.SetCreationDate(path, item.Date);
        }

        return true;
    }

    private bool IsEmptyAlbum(PhotosAlbum album)
    {
        // Id 0, the all-photos album, is kept even when empty. Any other album is removed if it
        // has no list or an empty one.
        return album.Id != 0 && (!itemsByAlbumIndex.TryGetValue(album.Id, out var photos) || photos.Count == 0);
    }
}
