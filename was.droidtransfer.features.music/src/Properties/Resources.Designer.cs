// The resource class the code reads as Resources; its .resx beside it holds only the keys the code
// reads, each value the plain words of its key.
namespace was.droidtransfer.features.music.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    internal static class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.music.Properties.Resources", typeof(Resources).Assembly);

        internal static string CreatedByDroidTransferExtension => ResourceManager.GetString("CreatedByDroidTransferExtension", resourceCulture);

        internal static string DropCaption => ResourceManager.GetString("DropCaption", resourceCulture);

        internal static string MonthsAgo => ResourceManager.GetString("MonthsAgo", resourceCulture);

        internal static string PlaybackPosition => ResourceManager.GetString("PlaybackPosition", resourceCulture);

        internal static string RefreshingLibrary => ResourceManager.GetString("RefreshingLibrary", resourceCulture);

        internal static string ThisWeek => ResourceManager.GetString("ThisWeek", resourceCulture);

        internal static string Track => ResourceManager.GetString("Track", resourceCulture);

        internal static string Tracks => ResourceManager.GetString("Tracks", resourceCulture);

        internal static string Unknown => ResourceManager.GetString("Unknown", resourceCulture);

        internal static string UnknownAlbum => ResourceManager.GetString("UnknownAlbum", resourceCulture);

        internal static string UnknownArtist => ResourceManager.GetString("UnknownArtist", resourceCulture);

        internal static string UnknownTitle => ResourceManager.GetString("UnknownTitle", resourceCulture);

        internal static string WeeksAgo => ResourceManager.GetString("WeeksAgo", resourceCulture);
    }
}
