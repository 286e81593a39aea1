// The resource class the code reads as SortOptionLabels; its .resx beside it holds only the keys the code
// reads, each value the plain words of its key.
namespace was.droidtransfer.features.music
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    internal static class SortOptionLabels
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("was.droidtransfer.features.music.Properties.SortOptionLabels", typeof(SortOptionLabels).Assembly);

        internal static string SongSortOption1 => ResourceManager.GetString("SongSortOption1", resourceCulture);

        internal static string SongSortOption2 => ResourceManager.GetString("SongSortOption2", resourceCulture);

        internal static string SongSortOption3 => ResourceManager.GetString("SongSortOption3", resourceCulture);

        internal static string SongSortOption4 => ResourceManager.GetString("SongSortOption4", resourceCulture);

        internal static string SongSortOption5 => ResourceManager.GetString("SongSortOption5", resourceCulture);

        internal static string SongSortOption6 => ResourceManager.GetString("SongSortOption6", resourceCulture);

        internal static string AlbumSortOption1 => ResourceManager.GetString("AlbumSortOption1", resourceCulture);

        internal static string AlbumSortOption2 => ResourceManager.GetString("AlbumSortOption2", resourceCulture);

        internal static string AlbumSortOption3 => ResourceManager.GetString("AlbumSortOption3", resourceCulture);

        internal static string AlbumSortOption4 => ResourceManager.GetString("AlbumSortOption4", resourceCulture);

        internal static string CmdAutomatic => ResourceManager.GetString("CmdAutomatic", resourceCulture);

        internal static string CmdChooseSort => ResourceManager.GetString("CmdChooseSort", resourceCulture);
    }
}
