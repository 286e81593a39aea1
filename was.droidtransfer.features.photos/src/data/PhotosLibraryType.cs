/*
 * Photo library kinds, with Undefined as the default zero value.
 */
namespace was.droidtransfer.features.photos.data;

public enum PhotosLibraryType
{
    Undefined,
    Main,
    RecentlyAdded,
    Images,
    Video,
    Raw
}
