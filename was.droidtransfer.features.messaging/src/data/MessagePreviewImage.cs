/*
 * Presents an image attachment as an IPreviewImage by downloading its bytes and decoding them into
 * a WinUI BitmapImage. GetImageSourceAsync returns null and sets ErrorText when the content is not
 * an image, the download yields no usable bytes, or the stream cannot be created. Between stages
 * it checks the token and throws OperationCanceledException when cancellation is requested.
 * FileSize stays null until a download succeeds. FilePath and FileDate are always null, IsVideo is
 * always false, and Unload does nothing.
 */
using was.droidtransfer.features.data;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;

namespace was.droidtransfer.features.messaging.data
{
    /// <summary>
    /// IPreviewImage wrapper for message content images
    /// </summary>
    internal class MessagePreviewImage : IPreviewImage
    {
        private long? _fileSize;
        private string _errorText;
        private readonly IMessageContent _content;

        public DateTime? FileDate => null;
        public string FileName => _content.FileName;
        public string FilePath => null;
        public long? FileSize
        {
            get => _fileSize;
            private set => _fileSize = value;
        }
        public bool IsVideo => false;
        public string ErrorText
        {
            get => _errorText;
            private set => _errorText = value;
        }

        public IMessageContent Content => _content;

        public MessagePreviewImage(IMessageContent content)
        {
            _content = content;
        }

        public async Task<object> GetImageSourceAsync(CancellationToken cancellationToken)
        {
            if (_content.ContentType != MessageContentType.Image)
            {
                _errorText = "Content is not an image";
                return null;
            }

            // Download the image data
            object dataObj = _content.FileName.EndsWith("mms.smil", StringComparison.OrdinalIgnoreCase) ||
                _content.FileName.EndsWith("mms.smil", StringComparison.OrdinalIgnoreCase)
                ? await _content.DownloadThumbnailAsync(2048, cancellationToken)
                : await _content.GetContentAsync(2, cancellationToken);

            // Anything other than a non-empty byte array fails here, including a null from either
            // download or a non-array object from GetContentAsync.
            if (dataObj is not byte[] data || data.Length == 0)
            {
                _errorText = "Failed to download image data";
                return null;
            }

            cancellationToken.ThrowIfCancellationRequested();

            // Create a memory stream from the image data
            using var memoryStream = new MemoryStream(data);
            // This is set before decoding, so FileSize keeps the byte count even if decoding later
            // fails or is cancelled.
            _fileSize = memoryStream.Length;

            using var randomAccessStream = memoryStream.AsRandomAccessStream();
            if (randomAccessStream == null)
            {
                _errorText = "Failed to create stream from image data";
                return null;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var bitmapImage = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage();
            // Both AsTask and WaitAsync receive the token, so cancellation ends the wait even if
            // the decode itself keeps running.
            await bitmapImage.SetSourceAsync(randomAccessStream).AsTask(cancellationToken).WaitAsync(cancellationToken);

            cancellationToken.ThrowIfCancellationRequested();

            return bitmapImage;
        }

        public void Unload()
        {
        }
    }
}
