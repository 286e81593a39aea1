using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using was.droidtransfer.features;
using was.droidtransfer.features.messaging;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace droidtransfer.features.messaging.export.exporting;

/// <summary>
/// Exports the audio part of one message, either as inline base64 or as a saved file with a
/// reference line; any other content type writes nothing.
/// </summary>
internal static class MessageExporter
{
	public static async Task ExportMessageAsync(IMessageContent content, StreamWriter writer, MessagingExportOptions options, CancellationToken cancellationToken = default)
	{
		if (MessageContentTypeResolver.dli(content) != MessageContentType.Audio)
		{
			return;
		}
		if (!ExportOptionsChecks.epl(options))
		{
			// When not embedding, a missing or absent target folder writes a placeholder before
			// the audio is even read.
			if (string.IsNullOrEmpty(ExportOptionsPath.eqb(options)) || !Directory.Exists(ExportOptionsPath.eqb(options)))
			{
				await adc.ewp(writer);
				return;
			}
		}
		if (ExportFormatResolver.eth(options) != 0)
		{
			await ade.ewr(writer);
			return;
		}
		byte[] array = (await ContactReader.dls(content, 2, cancellationToken)) as byte[];
		if (array == null || array.Length == 0)
		{
			await adc.ewp(writer);
			return;
		}
		cancellationToken.ThrowIfCancellationRequested();
		// Recomputed from the MIME type so the same extension check serves both the embed and save
		// branches.
		bool flag = StringResources.LookupString(19365).Contains(FileSystemUtilities.GetExtensionForMimeType(ContentFileNames.dma(content)));
		if (ExportOptionsChecks.epl(options))
		{
			if (!flag)
			{
				await ade.ewr(writer);
				return;
			}
			using (MemoryStream memoryStream = new MemoryStream(array))
			{
				using (IRandomAccessStream input = memoryStream.AsRandomAccessStream())
				{
					if (input == null)
					{
						await adc.ewp(writer);
						return;
					}
					cancellationToken.ThrowIfCancellationRequested();
					await writer.WriteAsync(StringResources.LookupString(18520) + ContentFileNames.dma(content) + StringResources.LookupString(18432));
					// Streams the audio in 81920-byte chunks so the whole base64 text is never
					// built as one string.
					await was.droidtransfer.features.extensions.StreamWriterExtensions.WriteBase64StreamInChunksAsync(writer, input, 81920, cancellationToken);
					await writer.WriteAsync(StringResources.LookupString(18443));
				}
			}
		}
		else
		{
			if (ExportOptionsPath.eqb(options) == null)
			{
				await adc.ewp(writer);
				return;
			}
			// The folder may have been removed since the earlier check, so it is recreated here; a
			// creation failure becomes a placeholder instead of aborting the export.
			if (!Directory.Exists(ExportOptionsPath.eqb(options)))
			{
				bool failed = false;
				try
				{
					Directory.CreateDirectory(ExportOptionsPath.eqb(options));
				}
				catch (Exception)
				{
					failed = true;
				}
				if (failed)
				{
					await adc.ewp(writer);
					return;
				}
			}
			string text = string.Concat(FileNameGenerator.ewt(ExportBaseNames.erx(options)), FileSystemUtilities.GetExtensionForMimeType(ContentFileNames.dma(content)));
			string fss = Path.Combine(ExportOptionsPath.eqb(options), text);
			// The file is written before the extension check, so an unsupported type still leaves
			// its file on disk.
			await File.WriteAllBytesAsync(fss, array, cancellationToken);
			cancellationToken.ThrowIfCancellationRequested();

			if (!flag)
			{
				await ade.ewr(writer);
				return;
			}

			// The reference is relative: the folder's last name plus the file name.
			await was.droidtransfer.features.extensions.StreamWriterExtensions.WriteLineFormatAsync(writer, StringResources.LookupString(18641), new object[1] { $"{Path.GetFileNameWithoutExtension(ExportOptionsPath.eqb(options))}{Path.DirectorySeparatorChar}{Path.GetFileName(fss)}" });
		}
		cancellationToken.ThrowIfCancellationRequested();
		await writer.FlushAsync();
	}
}
