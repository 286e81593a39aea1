/*
 * Wraps one message attachment as a preview image. The constructor sorts the content into image,
 * video or unsupported, and sets ErrorText for unsupported kinds or extensions.
 * GetImageSourceAsync then returns a local path: it reuses a non-empty file already at the target
 * path, or downloads the content there and relays its progress events. Unload deletes whatever
 * path was handed out. FilePath stays null until a path is returned, which tells Unload whether
 * there is anything to delete.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using was.droidtransfer.features.data;
namespace was.droidtransfer.features.messaging.data
{
    sealed class MessageFilePreviewImage : IPreviewImage, IReportProgress
    {
        public event ProgressEventHandler Progressed;
        const string UnsupportedFileTypeText /* "Unsupported file type." */ = "Unsupported file type.";
        /// <summary>
        /// The content to download and the path it is saved to are both fixed at construction.
        /// </summary>
        readonly IMessageContent MessageContent;
        readonly string TargetFilePath;
        public DateTime? FileDate { get; }
        public string FileName { get; }
        public string FilePath { get; private set; }
        /// <summary>
        /// Set only for image and video content; it stays null for every other kind.
        /// </summary>
        public long? FileSize { get; private set; }
        public bool IsVideo { get; }
        public string ErrorText { get; private set; }

        public MessageFilePreviewImage(IMessageContent fileContent, string targetFilePath)
        {
            MessageContent = fileContent;
            TargetFilePath = targetFilePath;

            /*
             * Get filename from message
             */
            FileName = fileContent.FileName;

            /*
             * Get file date from content
             */
            FileDate = fileContent.Timestamp;

            /*
             * Get size from content
             */
            if (fileContent.ContentType == MessageContentType.Image || fileContent.ContentType == MessageContentType.Video)
            {
                FileSize = fileContent.ContentLength;

                if (fileContent.ContentType == MessageContentType.Video)
                {
                    // A video with an unsupported extension reports IsVideo false and gets the
                    // error text, but keeps its size.
                    if (!MediaFileExtensions.IsSupportedVideoExtension(Path.GetExtension(fileContent.FileName)))
                    {
                        IsVideo = false;
                        ErrorText = UnsupportedFileTypeText /* "Unsupported file type." */;
                        return;
                    }

                    IsVideo = true;
                    return;
                }

                IsVideo = false;

                // An image with an unsupported extension keeps its size and IsVideo false, and
                // gets only the error text.
                if (!MediaFileExtensions.IsSupportedImageExtension(Path.GetExtension(fileContent.FileName)))
                {
                    ErrorText = UnsupportedFileTypeText /* "Unsupported file type." */;
                }

                return;
            }

            /*
             * Unsupported file type (not media or video)
             */
            ErrorText = UnsupportedFileTypeText /* "Unsupported file type." */;
        }

        public async Task<object> GetImageSourceAsync(CancellationToken ct)
        {
            /*
             * Cancelled before we started?
             */
            if (ct.IsCancellationRequested)
            {
                return null;
            }

            /*
             * Do we already have it locally?
             */
            if (File.Exists(TargetFilePath))
            {
                /*
                 * Empty files might occur when a download is cancelled/fails immediately
                 */
                if (new FileInfo(TargetFilePath).Length > 0)
                {
                    // A zero-length file is skipped and downloaded again, because a download that
                    // is interrupted early can leave one behind.
                    FilePath = TargetFilePath;

                    return FilePath;
                }
            }

            /*
             * Save to the provided path
             */
            IReportProgress reportProgress = MessageContent as IReportProgress;
            if (reportProgress is not null)
            {
                // The handler is attached only for the download. The finally block removes it even
                // when the download throws, so the content does not keep raising events on this
                // object.
                reportProgress.Progressed += ReportProgress_Progressed;
            }

            try
            {
                // A false result from the download yields null and leaves FilePath unchanged.
                if (!await MessageContent.DownloadToFileAsync(TargetFilePath, ct))
                {
                    return null;
                }
            }
            finally
            {
                if (reportProgress is not null)
                {
                    reportProgress.Progressed -= ReportProgress_Progressed;
                }
            }

            /*
             * Did the user cancel?
             */
            if (ct.IsCancellationRequested)
            {
                /*
                 * Destroy the output file
                 */
                try { File.Delete(TargetFilePath); } catch (Exception) { /* Ignore. */ }
                // Null tells the caller that the cancelled request produced no image. FilePath is
                // not set, so Unload skips the file that was just deleted.
                return null;
            }

            FilePath = TargetFilePath;

            /*
             * Fall through to return the url
             */
            return FilePath;
        }

        void ReportProgress_Progressed(object sender, ProgressEventArgs e)
        {
            // The event is re-raised with this object as the sender, so listeners see the preview
            // rather than the underlying content.
            Progressed?.Invoke(this, e);
        }

        public void Unload()
        {
            /*
             * Tidy up
             */
            if (FilePath != null)
            {
                if (File.Exists(FilePath))
                {
                    try
                    {
                        File.Delete(FilePath);

                        // FilePath is cleared only after a successful delete. If deleting throws,
                        // the path is kept so a later Unload can try again.
                        FilePath = null;
                    }
                    catch (Exception)
                    {
                        /* Ignore */
                    }
                }
            }
        }
    }
}
