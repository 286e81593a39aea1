using System;
using System.Threading;
using System.Threading.Tasks;

namespace was.droidtransfer.features.data
{
    /// <summary>
    /// Defines an interface for a preview image.
    /// </summary>
    public interface IPreviewImage
    {
        /// <summary>
        /// Gets the file date.
        /// </summary>
        DateTime? FileDate { get; }

        /// <summary>
        /// Gets the file name.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the file size.
        /// </summary>
        long? FileSize { get; }

        /// <summary>
        /// Gets a value indicating whether the file is a video.
        /// </summary>
        bool IsVideo { get; }

        /// <summary>
        /// Gets the error text.
        /// </summary>
        string ErrorText { get; }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        string FilePath { get; }

        /// <summary>
        /// Asynchronously gets the image source.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Image source.</returns>
        Task<object?> GetImageSourceAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Unloads the image.
        /// </summary>
        void Unload();
    }
}
