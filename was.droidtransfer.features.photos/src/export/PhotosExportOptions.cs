using was.droidtransfer.features.data;

namespace was.droidtransfer.features.photos.export
{
    /// <summary>
    /// Contains options for an export operation.
    /// </summary>
    public class PhotosExportOptions
    {
        /// <summary>
        /// When false, files that already exist at the destination are not replaced.
        /// </summary>
        public bool AllowsOverwrite { get; set; }

        public HeicImageSaveMode HeicSaveMode { get; set; }
    }
}
