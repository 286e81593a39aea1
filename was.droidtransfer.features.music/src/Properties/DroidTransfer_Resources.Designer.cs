// The resource class the code reads as DroidTransfer_Resources; its .resx beside it holds only the keys the code
// reads, each value the plain words of its key.
namespace was.droidtransfer.features.music
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    internal static class DroidTransfer_Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.music.Properties.DroidTransfer_Resources", typeof(DroidTransfer_Resources).Assembly);

        internal static string AlbumCountSingular => ResourceManager.GetString("AlbumCountSingular", resourceCulture);

        internal static string AlbumCountX => ResourceManager.GetString("AlbumCountX", resourceCulture);

        internal static string AlbumPlaybackInfoSlot => ResourceManager.GetString("AlbumPlaybackInfoSlot", resourceCulture);

        internal static string ArtistPlaybackInfoSlot => ResourceManager.GetString("ArtistPlaybackInfoSlot", resourceCulture);

        internal static string DefaultIndex => ResourceManager.GetString("DefaultIndex", resourceCulture);

        internal static string DefaultYear => ResourceManager.GetString("DefaultYear", resourceCulture);

        internal static string DurationX => ResourceManager.GetString("DurationX", resourceCulture);

        internal static string EntryCountSingular => ResourceManager.GetString("EntryCountSingular", resourceCulture);

        internal static string EntryCountX => ResourceManager.GetString("EntryCountX", resourceCulture);

        internal static string UnknownArtist => ResourceManager.GetString("UnknownArtist", resourceCulture);

        internal static string UnknownGenre => ResourceManager.GetString("UnknownGenre", resourceCulture);

        internal static string UnknownVariable => ResourceManager.GetString("UnknownVariable", resourceCulture);
    }
}
