namespace was.droidtransfer.features
{
    /// <summary>
    /// Process-wide flags that anyone can set or clear; nothing here resets them.
    /// </summary>
    public static class FeatureFlags
    {
        public static bool FilesModified { get; set; } = false;
        public static bool MusicModified { get; set; } = false;
        public static bool PhotosModified { get; set; } = false;
    }
}
