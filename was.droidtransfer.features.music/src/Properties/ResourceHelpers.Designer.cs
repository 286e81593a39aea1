// The resource class the code reads as ResourceHelpers; its .resx beside it holds only the keys the code
// reads, each value the plain words of its key.
namespace was.droidtransfer.features.music
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    internal static class ResourceHelpers
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.music.Properties.ResourceHelpers", typeof(ResourceHelpers).Assembly);

        internal static string ItemsData => ResourceManager.GetString("ItemsData", resourceCulture);

        internal static string NoItemsData => ResourceManager.GetString("NoItemsData", resourceCulture);

        internal static string OneItemData => ResourceManager.GetString("OneItemData", resourceCulture);

        internal static string SelectedMultipleItemsData => ResourceManager.GetString("SelectedMultipleItemsData", resourceCulture);

        internal static string SelectedNoItemsData => ResourceManager.GetString("SelectedNoItemsData", resourceCulture);

        internal static string SelectedOneItemData => ResourceManager.GetString("SelectedOneItemData", resourceCulture);

        internal static string SelectedSizeData => ResourceManager.GetString("SelectedSizeData", resourceCulture);

        internal static string BeginDataITunes => ResourceManager.GetString("BeginDataITunes", resourceCulture);

        internal static string ProgressDataITunes => ResourceManager.GetString("ProgressDataITunes", resourceCulture);

        internal static string NewItemNoDataITunes => ResourceManager.GetString("NewItemNoDataITunes", resourceCulture);

        internal static string NewItemDataITunes => ResourceManager.GetString("NewItemDataITunes", resourceCulture);

        internal static string NewItemsDataITunes => ResourceManager.GetString("NewItemsDataITunes", resourceCulture);

        internal static string ExistingItemDataITunes => ResourceManager.GetString("ExistingItemDataITunes", resourceCulture);

        internal static string ManagedItemNoDataITunes => ResourceManager.GetString("ManagedItemNoDataITunes", resourceCulture);

        internal static string ManagedItemDataITunes => ResourceManager.GetString("ManagedItemDataITunes", resourceCulture);

        internal static string ManagedItemsDataITunes => ResourceManager.GetString("ManagedItemsDataITunes", resourceCulture);

        internal static string SyncSettingsDataITunes => ResourceManager.GetString("SyncSettingsDataITunes", resourceCulture);

        internal static string BeginDataLocal => ResourceManager.GetString("BeginDataLocal", resourceCulture);

        internal static string ProgressDataLocal => ResourceManager.GetString("ProgressDataLocal", resourceCulture);

        internal static string NewItemNoDataLocal => ResourceManager.GetString("NewItemNoDataLocal", resourceCulture);

        internal static string NewItemDataLocal => ResourceManager.GetString("NewItemDataLocal", resourceCulture);

        internal static string NewItemsDataLocal => ResourceManager.GetString("NewItemsDataLocal", resourceCulture);

        internal static string ExistingItemDataLocal => ResourceManager.GetString("ExistingItemDataLocal", resourceCulture);

        internal static string ManagedItemNoDataLocal => ResourceManager.GetString("ManagedItemNoDataLocal", resourceCulture);

        internal static string ManagedItemDataLocal => ResourceManager.GetString("ManagedItemDataLocal", resourceCulture);

        internal static string ManagedItemsDataLocal => ResourceManager.GetString("ManagedItemsDataLocal", resourceCulture);

        internal static string SyncSettingsDataLocal => ResourceManager.GetString("SyncSettingsDataLocal", resourceCulture);

        internal static string GetBeginData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? BeginDataITunes : BeginDataLocal;

        internal static string GetProgressData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? ProgressDataITunes : ProgressDataLocal;

        internal static string GetNewItemNoData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? NewItemNoDataITunes : NewItemNoDataLocal;

        internal static string GetNewItemData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? NewItemDataITunes : NewItemDataLocal;

        internal static string GetNewItemsData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? NewItemsDataITunes : NewItemsDataLocal;

        internal static string GetExistingItemData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? ExistingItemDataITunes : ExistingItemDataLocal;

        internal static string GetManagedItemNoData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? ManagedItemNoDataITunes : ManagedItemNoDataLocal;

        internal static string GetManagedItemData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? ManagedItemDataITunes : ManagedItemDataLocal;

        internal static string GetManagedItemsData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? ManagedItemsDataITunes : ManagedItemsDataLocal;

        internal static string GetSyncSettingsData(global::was.droidtransfer.features.music.sync.TrackMetadata source) =>
            source.SourceTrackType == global::was.droidtransfer.features.music.sync.TrackSource.ITunes ? SyncSettingsDataITunes : SyncSettingsDataLocal;
    }
}
