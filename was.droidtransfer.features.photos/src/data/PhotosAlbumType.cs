/*
 * Marks whether a photos collection is a library or an album.
 */
namespace was.droidtransfer.features.photos.data;

public enum PhotosAlbumType
{
    Library,
    Album,
}
