using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.messages;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.messages.data;

/// <summary>
/// One part of a device message. Its data is read from the device on first use and kept.
/// </summary>
internal class MessageContent : IMessageContent
{
	private readonly Part _part;
	private object? _data;

	/// <summary>
	/// The connection parts are read through; the reader sets it when it is created for a device.
	/// </summary>
	internal static AndroidClient? Client { get; set; }

	public MessageContentType ContentType { get; }

	/// <summary>
	/// The device numbers parts in their order within the message.
	/// </summary>
	public int Index
		=> (int)_part.PartId;

	public string FileName { get; }

	public string MimeType
		=> _part.ContentType ?? string.Empty;

	public DateTime Timestamp { get; }

	/// <summary>
	/// Known once the data has been read; 0 before.
	/// </summary>
	public long ContentLength
		=> _data switch
		{
			byte[] bytes => bytes.Length,
			string text => Encoding.UTF8.GetByteCount(text),
			_ => 0
		};

	public bool IsInlineContent
		=> ContentType == MessageContentType.Text;

	public bool IsDataAvailable
		=> _data != null;

	/// <summary>
	/// Only a picture can stand as its own preview; the device sends no other thumbnails.
	/// </summary>
	public bool HasPreview
		=> ContentType == MessageContentType.Image;

	public MessageContent(Part part, DateTime dateUtc)
	{
		_part = part;
		Timestamp = dateUtc;
		ContentType = _getContentType(part.ContentType);
		FileName = $"{ContentType}_{part.PartId}{_getExtension(part.ContentType, ContentType)}";
	}

	private static MessageContentType _getContentType(string? mimeType)
	{
		var type = mimeType?.ToLowerInvariant() ?? string.Empty;
		if (type is "text/x-vcard" or "text/vcard" or "text/directory")
			return MessageContentType.Contact;
		if (type.StartsWith("text/"))
			return MessageContentType.Text;
		if (type.StartsWith("image/"))
			return MessageContentType.Image;
		if (type.StartsWith("video/"))
			return MessageContentType.Video;
		if (type.StartsWith("audio/"))
			return MessageContentType.Audio;
		// The SMIL part only lays out the other parts, so it is no content of its own.
		if (type.StartsWith("application/") && type != "application/smil")
			return MessageContentType.Document;
		return MessageContentType.None;
	}

	private static string _getExtension(string? mimeType, MessageContentType contentType)
		=> contentType switch
		{
			MessageContentType.Text => ".txt",
			MessageContentType.Contact => ".vcf",
			_ => FileSystemUtilities.GetExtensionForMimeType(mimeType!)
		};

	/// <summary>
	/// Text parts come back as a string, any other part as its bytes. Helpers before 4.09 name the
	/// request differently, as the reader's text search does.
	/// </summary>
	public async Task<object?> GetContentAsync(int level, CancellationToken cancellationToken = default)
	{
		if (_data != null)
			return _data;

		cancellationToken.ThrowIfCancellationRequested();

		AndroidRequest androidRequest = AndroidClient.HelperVersion < 4.09 ?
			new("messages.get_part", _part.PartId) :
			new("messages.get_part_data", _part.PartId);
		var androidResponse = await Client!.SendAsync(androidRequest, new(RequestLevel.None, TimeSpan.FromMinutes(5)));

		cancellationToken.ThrowIfCancellationRequested();

		_data = androidResponse?.responseObject is string or byte[] ? androidResponse.responseObject : null;
		return _data;
	}

	public async Task<byte[]?> DownloadThumbnailAsync(int maxSize, CancellationToken cancellationToken = default)
		=> HasPreview ? await GetContentAsync(2, cancellationToken) as byte[] : null;

	public async Task<bool> DownloadToFileAsync(string path, CancellationToken cancellationToken = default)
	{
		var bytes = await this.GetContentBytesAsync(cancellationToken);
		if (bytes == null || bytes.Length == 0)
			return false;

		await File.WriteAllBytesAsync(path, bytes, cancellationToken);
		return true;
	}
}
