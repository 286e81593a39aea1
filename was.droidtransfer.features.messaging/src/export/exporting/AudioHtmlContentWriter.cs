/*
 * Writes one audio message into an HTML export. The audio is either inlined as Base64 inside
 * markup built from string resources, or saved as a file in the media folder with a reference
 * written to it. Any path that cannot produce audio writes the placeholder from
 * VideoHtmlContentWriter.WriteUnavailableAsync and returns.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using was.droidtransfer.features;
using was.droidtransfer.features.messaging;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.export.exporting;

internal static class AudioHtmlContentWriter
{
	public static async Task ExportMessageAsync(IMessageContent content, StreamWriter writer, MessagingExportOptions options, CancellationToken cancellationToken = default)
	{
		// Non-audio content returns without writing anything.
		if (content.ContentType != MessageContentType.Audio)
		{
			return;
		}
		// When not embedding, a missing or nonexistent media folder produces the placeholder
		// before the format is checked.
		if (!options.EmbedMedia)
		{
			if (string.IsNullOrEmpty(options.MediaExportPath) || !Directory.Exists(options.MediaExportPath))
			{
				await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
				return;
			}
		}
		if (options.Format != MessagingExportFormat.HTML)
		{
			await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
			return;
		}
		// Content that is not a byte array becomes null here and is handled like empty data.
		byte[] audioData = (await content.GetContentAsync(2, cancellationToken)) as byte[];
		if (audioData == null || audioData.Length == 0)
		{
			await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
			return;
		}
		cancellationToken.ThrowIfCancellationRequested();
		// The extension derived from the MIME type is matched as a substring of a resource string
		// to decide whether the audio can be shown.
		bool isSupportedType = StringResources.GetString(19365).Contains(FileSystemUtilities.GetExtensionForMimeType(content.MimeType));
		if (options.EmbedMedia)
		{
			if (!isSupportedType)
			{
				await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
				return;
			}
			using (MemoryStream memoryStream = new MemoryStream(audioData))
			{
				using (IRandomAccessStream input = memoryStream.AsRandomAccessStream())
				{
					if (input == null)
					{
						await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
						return;
					}
					cancellationToken.ThrowIfCancellationRequested();
					await writer.WriteAsync(StringResources.GetString(18520) + content.MimeType + StringResources.GetString(18432));
					// Base64 is written in chunks from the stream rather than as one large string.
					await was.droidtransfer.features.extensions.StreamWriterExtensions.WriteBase64StreamInChunksAsync(writer, input, 81920, cancellationToken);
					await writer.WriteAsync(StringResources.GetString(18443));
				}
			}
		}
		else
		{
			if (options.MediaExportPath == null)
			{
				await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
				return;
			}
			if (!Directory.Exists(options.MediaExportPath))
			{
				bool failed = false;
				try
				{
					Directory.CreateDirectory(options.MediaExportPath);
				}
				catch (Exception)
				{
					failed = true;
				}
				if (failed)
				{
					await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
					return;
				}
			}
			string fileName = string.Concat(options.AttachmentNameGenerator.Generate(), FileSystemUtilities.GetExtensionForMimeType(content.MimeType));
			string filePath = Path.Combine(options.MediaExportPath, fileName);
			// The file is saved before the support check, so unsupported audio still reaches disk
			// while the HTML shows the placeholder.
			await File.WriteAllBytesAsync(filePath, audioData, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();

			if (!isSupportedType)
			{
				await VideoHtmlContentWriter.WriteUnavailableAsync(writer);
				return;
			}

			// The reference is relative: the media folder's last name plus the file name. For
			// example, C:\out\media and x.mp3 give media\x.mp3.
			await was.droidtransfer.features.extensions.StreamWriterExtensions.WriteLineFormatAsync(writer, StringResources.GetString(18641), new object[1] { $"{Path.GetFileNameWithoutExtension(options.MediaExportPath)}{Path.DirectorySeparatorChar}{Path.GetFileName(filePath)}" });
		}
		cancellationToken.ThrowIfCancellationRequested();
		// Only paths that reach the end flush here. Early returns do not flush their placeholder.
		await writer.FlushAsync();
	}
}
