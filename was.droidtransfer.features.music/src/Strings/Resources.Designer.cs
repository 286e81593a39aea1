// The resource class the code reads as Resources; its .resx beside it holds only the keys the code
// reads, each value the plain words of its key.
namespace was.droidtransfer.features.music.Strings
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.music.Strings.Resources", typeof(Resources).Assembly);

        internal static string ALL_PLAYLISTS_AND_GENRES => ResourceManager.GetString("ALL_PLAYLISTS_AND_GENRES", resourceCulture);

        internal static string COPY_DIALOG_TITLE => ResourceManager.GetString("COPY_DIALOG_TITLE", resourceCulture);

        internal static string MUSIC_NONE_AVAILABLE => ResourceManager.GetString("MUSIC_NONE_AVAILABLE", resourceCulture);

        internal static string MUSIC_NONE_AVAILABLE_MODELED => ResourceManager.GetString("MUSIC_NONE_AVAILABLE_MODELED", resourceCulture);

        internal static string MUSIC_NONE_AVAILABLE_NAMED => ResourceManager.GetString("MUSIC_NONE_AVAILABLE_NAMED", resourceCulture);

        internal static string MUSIC_NONE_AVAILABLE_PRODUCT => ResourceManager.GetString("MUSIC_NONE_AVAILABLE_PRODUCT", resourceCulture);

        internal static string NO_MUSIC_CAN_BE_PLAYED_BACK => ResourceManager.GetString("NO_MUSIC_CAN_BE_PLAYED_BACK", resourceCulture);

        internal static string PLAY_INCOMPATIBLE_REASON => ResourceManager.GetString("PLAY_INCOMPATIBLE_REASON", resourceCulture);

        internal static string ProgressConnecting => ResourceManager.GetString("ProgressConnecting", resourceCulture);

        internal static string ProgressSearchingThisMac => ResourceManager.GetString("ProgressSearchingThisMac", resourceCulture);

        internal static string ProgressSyncing => ResourceManager.GetString("ProgressSyncing", resourceCulture);

        internal static string ProgressTrackXOfY => ResourceManager.GetString("ProgressTrackXOfY", resourceCulture);

        internal static string SyncErrorDeviceDisconnectedMessage => ResourceManager.GetString("SyncErrorDeviceDisconnectedMessage", resourceCulture);

        internal static string SyncErrorDeviceDisconnectedTitle => ResourceManager.GetString("SyncErrorDeviceDisconnectedTitle", resourceCulture);

        internal static string SyncErrorLibraryUnavailableMessage => ResourceManager.GetString("SyncErrorLibraryUnavailableMessage", resourceCulture);

        internal static string SyncErrorLibraryUnavailableTitle => ResourceManager.GetString("SyncErrorLibraryUnavailableTitle", resourceCulture);

        internal static string SyncErrorNotEnoughSpaceMessage => ResourceManager.GetString("SyncErrorNotEnoughSpaceMessage", resourceCulture);

        internal static string SyncErrorNotEnoughSpaceTitle => ResourceManager.GetString("SyncErrorNotEnoughSpaceTitle", resourceCulture);

        internal static string SyncErrorUnexpectedMessage => ResourceManager.GetString("SyncErrorUnexpectedMessage", resourceCulture);

        internal static string SyncErrorUnexpectedTitle => ResourceManager.GetString("SyncErrorUnexpectedTitle", resourceCulture);

        internal static string SyncErrorUnknownFailureMessage => ResourceManager.GetString("SyncErrorUnknownFailureMessage", resourceCulture);

        internal static string SyncErrorUnknownFailureTitle => ResourceManager.GetString("SyncErrorUnknownFailureTitle", resourceCulture);

        internal static string SyncIconEnFileSizeLabel => ResourceManager.GetString("SyncIconEnFileSizeLabel", resourceCulture);

        internal static string SyncIconEnNoNewItems => ResourceManager.GetString("SyncIconEnNoNewItems", resourceCulture);

        internal static string SyncIconEnSyncSettings => ResourceManager.GetString("SyncIconEnSyncSettings", resourceCulture);

        internal static string TooltipDeviceData => ResourceManager.GetString("TooltipDeviceData", resourceCulture);

        internal static string TooltipITunesData => ResourceManager.GetString("TooltipITunesData", resourceCulture);

        internal static string TooltipLocalData => ResourceManager.GetString("TooltipLocalData", resourceCulture);

        internal static string Unknown => ResourceManager.GetString("Unknown", resourceCulture);

        internal static string UnknownAlbum => ResourceManager.GetString("UnknownAlbum", resourceCulture);

        internal static string UnknownArtist => ResourceManager.GetString("UnknownArtist", resourceCulture);

        internal static string UnknownYear => ResourceManager.GetString("UnknownYear", resourceCulture);

        internal static string features_music_MusicFeaturePage_no_music_selected => ResourceManager.GetString("features_music_MusicFeaturePage_no_music_selected", resourceCulture);
    }
}
