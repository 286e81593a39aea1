namespace was.droidtransfer.features.photos.commands;

/// <summary>
/// Names of the photo requests sent to the phone's companion app: the photo and video lists, an item's
/// thumbnail and its data (PhotosLibraryReader), and the export page's switch of the request timeouts
/// (PhotosExportPage). Each request is named as its constant.
/// </summary>
internal static class AndroidCommand
{
    public const string GetAllPhotos = nameof(GetAllPhotos);
    public const string GetAllVideos = nameof(GetAllVideos);
    public const string GetImageThumbnail = nameof(GetImageThumbnail);
    public const string GetVideoThumbnail = nameof(GetVideoThumbnail);
    public const string GetImageData = nameof(GetImageData);
    public const string GetVideoData = nameof(GetVideoData);

    public const string IPC_ACTION_SET_REQUEST_TIMEOUTS_DISABLED_STATE = nameof(IPC_ACTION_SET_REQUEST_TIMEOUTS_DISABLED_STATE);
    public const string IPC_KEY_ACTION_ENABLED_STATE = nameof(IPC_KEY_ACTION_ENABLED_STATE);
}
