// The resource class the photos code reads as Resources (album titles, labels, progress and dialog texts);
// its .resx beside it holds only the keys the code reads, each value the plain words of its key.
namespace was.droidtransfer.features.photos.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.photos.Properties.Resources", typeof(Resources).Assembly);

        internal static string photos_album_title_all_photos => ResourceManager.GetString("photos_album_title_all_photos", resourceCulture);

        internal static string photos_album_title_recently_added => ResourceManager.GetString("photos_album_title_recently_added", resourceCulture);

        internal static string photos_album_title_images => ResourceManager.GetString("photos_album_title_images", resourceCulture);

        internal static string photos_album_title_video => ResourceManager.GetString("photos_album_title_video", resourceCulture);

        internal static string photos_album_title_raw => ResourceManager.GetString("photos_album_title_raw", resourceCulture);

        internal static string LibraryAllPhotos => ResourceManager.GetString("LibraryAllPhotos", resourceCulture);

        internal static string LibraryUserCreatedPhotos => ResourceManager.GetString("LibraryUserCreatedPhotos", resourceCulture);

        internal static string LibraryImages => ResourceManager.GetString("LibraryImages", resourceCulture);

        internal static string LibraryVideos => ResourceManager.GetString("LibraryVideos", resourceCulture);

        internal static string LibraryRecentlyAssignedPhotos => ResourceManager.GetString("LibraryRecentlyAssignedPhotos", resourceCulture);

        internal static string LibraryRaw => ResourceManager.GetString("LibraryRaw", resourceCulture);

        internal static string Album => ResourceManager.GetString("Album", resourceCulture);

        internal static string Image => ResourceManager.GetString("Image", resourceCulture);

        internal static string Images => ResourceManager.GetString("Images", resourceCulture);

        internal static string Video => ResourceManager.GetString("Video", resourceCulture);

        internal static string Videos => ResourceManager.GetString("Videos", resourceCulture);

        internal static string ImagesAndVideos => ResourceManager.GetString("ImagesAndVideos", resourceCulture);

        internal static string TextForceMediaDatabaseUpdate => ResourceManager.GetString("TextForceMediaDatabaseUpdate", resourceCulture);

        internal static string DirectoryUnknown => ResourceManager.GetString("DirectoryUnknown", resourceCulture);

        internal static string FileUnknown => ResourceManager.GetString("FileUnknown", resourceCulture);

        internal static string AlbumAdding => ResourceManager.GetString("AlbumAdding", resourceCulture);

        internal static string AlbumsLoading => ResourceManager.GetString("AlbumsLoading", resourceCulture);

        internal static string CopyPreparingText => ResourceManager.GetString("CopyPreparingText", resourceCulture);

        internal static string PhotosPageTitle => ResourceManager.GetString("PhotosPageTitle", resourceCulture);

        internal static string AmountItemizationFormat => ResourceManager.GetString("AmountItemizationFormat", resourceCulture);

        internal static string DeleteCopiedItemsButtonText => ResourceManager.GetString("DeleteCopiedItemsButtonText", resourceCulture);

        internal static string DropImagesToUploadCaption => ResourceManager.GetString("DropImagesToUploadCaption", resourceCulture);

        internal static string DropImagesToUploadCaptionFormat => ResourceManager.GetString("DropImagesToUploadCaptionFormat", resourceCulture);

        internal static string ChooseExportFolderQuestion => ResourceManager.GetString("ChooseExportFolderQuestion", resourceCulture);

        internal static string ShowNewPhotosQuestion => ResourceManager.GetString("ShowNewPhotosQuestion", resourceCulture);

        internal static string Yes => ResourceManager.GetString("Yes", resourceCulture);

        internal static string No => ResourceManager.GetString("No", resourceCulture);
    }
}
