/*
 * Wraps one IMessageContent and runs its three downloads (content object, thumbnail bytes, copy to
 * a path) on one shared cancellation source. Each download records whether it produced data in a
 * flag that HasContent combines with the content's own IsDataAvailable. Reset cancels pending
 * downloads and installs a fresh source so later calls can run. Dispose cancels and releases the
 * source without replacing it. Cancellation reaches callers as null or false, not as an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace was.droidtransfer.features.messaging.data
{
    /// <summary>
    /// Handles downloading message attachment data on demand
    /// </summary>
    internal class MessageContentLoader : IDisposable
    {
        private readonly IMessageContent _content;
        private bool _disposed;
        private bool _attachmentAvailable;
        private CancellationTokenSource _downloadCancellation;

        public MessageContentLoader(IMessageContent content)
        {
            _content = content;
            _downloadCancellation = new CancellationTokenSource();
        }

        public IMessageContent Content => _content;

        public bool IsDisposed => _disposed;

        public bool HasContent
        {
            // The setter only changes the flag, so setting false cannot hide data the content
            // itself reports as available.
            get => _content.IsDataAvailable || _attachmentAvailable;
            set => _attachmentAvailable = value;
        }

        public async Task<object?> LoadContentAsync()
        {
            try
            {
                var data = await _content.GetContentAsync(2, _downloadCancellation.Token);
                _attachmentAvailable = data != null;
                return data;
            }
            catch (ObjectDisposedException)
            {
                // A disposed source and a cancelled download both return null, the same result as
                // a download that yields no data.
                return null;
            }
            catch (OperationCanceledException)
            {
                return null;
            }
        }

        public async Task<byte[]?> ReadBytesAsync(int maxBytes)
        {
            try
            {
                var thumbnailData = await _content.DownloadThumbnailAsync(maxBytes, _downloadCancellation.Token);
                // An empty array counts as unavailable, while LoadContentAsync treats any non-null
                // result as available.
                _attachmentAvailable = thumbnailData != null && thumbnailData.Length > 0;
                return thumbnailData;
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is caught here; an ObjectDisposedException propagates to the
                // caller.
                return null;
            }
        }

        public async Task<bool> ExistsAsync(string path)
        {
            try
            {
                var isAvailable = await _content.DownloadToFileAsync(path, _downloadCancellation.Token);
                _attachmentAvailable = isAvailable;
                return isAvailable;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
        }

        public void Reset()
        {
            if (!_downloadCancellation.IsCancellationRequested)
            {
                // Cancelling before disposing lets downloads still holding the old token see the
                // cancellation.
                _downloadCancellation.Cancel();
            }
            _downloadCancellation.Dispose();
            _downloadCancellation = new CancellationTokenSource();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                if (!_downloadCancellation.IsCancellationRequested)
                {
                    _downloadCancellation.Cancel();
                }
                _downloadCancellation.Dispose();
            }
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
