/*
 * Wraps a photo library reader for an Android client, caching its album list and routing every
 * item, stream and export call through it. LoadAlbumsAsync must run first, because it creates the
 * reader. Until then, reads return empty sequences, stream openers return null and export returns
 * false. Items from several albums are gathered in album order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.droidtransfer.features.photos.export;
using was.android.connect.common;
using Windows.Storage.Streams;

namespace was.droidtransfer.features.photos.data.readers;

public class PhotosReader
{
    /// <summary>
    /// Replaced on each LoadAlbumsAsync call and null before the first one, which is why every
    /// other method checks it.
    /// </summary>
    private IPhotosReader photosReader;

    /// <summary>
    /// A read-only wrapper over the cached list, so it reflects later reloads rather than a
    /// snapshot.
    /// </summary>
    public IReadOnlyList<PhotosAlbum> Albums => albums.AsReadOnly();

    private readonly List<PhotosAlbum> albums = new();

    internal async Task<bool> LoadAlbumsAsync(AndroidClient client, CancellationToken token = default)
    {
        // Cleared first so a failed load leaves no stale albums; the reader is still replaced in
        // that case.
        albums.Clear();

        photosReader = new PhotosLibraryReader(client);

        var loaded = await photosReader.ReadAlbumsAsync(token);
        if (loaded == null)
            return false;

        albums.AddRange(loaded);
        return true;
    }

    internal async Task<IEnumerable<PhotosItem>> ReadAlbumItemsAsync(PhotosAlbum album, CancellationToken token = default)
    {
        if (photosReader == null)
            return Array.Empty<PhotosItem>();

        var items = await photosReader.ReadItemsAsync(album, token);

        // A null result from the reader becomes an empty sequence, so callers can enumerate
        // without checks.
        return items ?? Array.Empty<PhotosItem>();
    }

    internal async Task<IEnumerable<PhotosItem>> ReadItemsAsync(IEnumerable<PhotosAlbum> albums, CancellationToken token = default)
    {
        if (photosReader == null)
            return Array.Empty<PhotosItem>();

        // extract items from all albums
        var result = new List<PhotosItem>();

        foreach (var album in albums)
        {
            // Checked between albums; once cancelled, items already gathered are discarded and an
            // empty result is returned.
            if (token.IsCancellationRequested)
                return Array.Empty<PhotosItem>();

            var items = await photosReader.ReadItemsAsync(album, token);
            if (items != null)
                result.AddRange(items);
        }

        return result;
    }

    internal async Task<IRandomAccessStream> OpenOriginalAsync(PhotosItem item) =>
        photosReader == null
            ? null : await photosReader.GetFileDataAsync(item);

    internal async Task<IRandomAccessStream> OpenThumbnailAsync(PhotosItem item) =>
        photosReader == null
            ? null : await photosReader.GetThumbnailAsync(item);

    internal async Task<IRandomAccessStream> OpenPreviewAsync(PhotosItem item) =>
        photosReader == null
            ? null : await photosReader.GetCachedThumbnailAsync(item);

    internal async Task<bool> ExportItemAsync(PhotosItem item, string fileName, PhotosExportOptions options) =>
        photosReader != null && await photosReader.ExportFileDataAsync(item, fileName, options);
}
