using System;
using System.Threading;
using System.Threading.Tasks;

namespace was.droidtransfer.features.messaging.data {
  /// <summary>
  /// One part of a message (text, picture, video, audio, contact card or document). Its data is
  /// fetched from the device on demand.
  /// </summary>
  public interface IMessageContent {
    MessageContentType ContentType { get; }
    /// <summary>
    /// Position of the part within its message.
    /// </summary>
    int Index { get; }
    string FileName { get; }
    string MimeType { get; }
    DateTime Timestamp { get; }
    long ContentLength { get; }
    /// <summary>
    /// Inline content (text) is read as a value, never copied to a file.
    /// </summary>
    bool IsInlineContent { get; }
    bool IsDataAvailable { get; }
    bool HasPreview { get; }

    /// <summary>
    /// The part's data: a string for text and contact cards, the bytes for anything else; null
    /// when the device has none.
    /// </summary>
    Task<object?> GetContentAsync(int level, CancellationToken cancellationToken = default);
    Task<byte[]?> DownloadThumbnailAsync(int maxSize, CancellationToken cancellationToken = default);
    Task<bool> DownloadToFileAsync(string path, CancellationToken cancellationToken = default);
  }
}
