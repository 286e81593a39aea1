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

  public static class MessageContentExtensions {
    /// <summary>
    /// The part's data as it is written to a file: bytes as they are, text as UTF-8; null when the
    /// device has none.
    /// </summary>
    public static async Task<byte[]?> GetContentBytesAsync(this IMessageContent content, CancellationToken cancellationToken = default)
      => await content.GetContentAsync(2, cancellationToken) switch {
        byte[] data => data,
        string text => System.Text.Encoding.UTF8.GetBytes(text),
        _ => null
      };
  }
}
