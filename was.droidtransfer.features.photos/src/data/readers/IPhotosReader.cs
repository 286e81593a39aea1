/*
 * Reads albums, then the items of a given album, and loads an item's thumbnail or file data as
 * nullable streams; export writes an item to a directory and reports success.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using was.droidtransfer.features.photos.export;

namespace was.droidtransfer.features.photos.data.readers;

interface IPhotosReader
{
    /// <summary>
    /// Only the two read methods take a cancellation token, and it defaults to none.
    /// </summary>
    Task<IEnumerable<PhotosAlbum>> ReadAlbumsAsync(CancellationToken cancellationToken = default);
    Task<IEnumerable<PhotosItem>> ReadItemsAsync(PhotosAlbum album, CancellationToken cancellationToken = default);
    Task<IRandomAccessStream?> GetThumbnailAsync(PhotosItem item);
    Task<IRandomAccessStream?> GetCachedThumbnailAsync(PhotosItem item);
    Task<IRandomAccessStream?> GetFileDataAsync(PhotosItem item);
    Task<bool> ExportFileDataAsync(PhotosItem item, string destinationDirectoryPath, PhotosExportOptions options);
}
