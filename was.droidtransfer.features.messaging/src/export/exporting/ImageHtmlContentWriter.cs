/*
 * Writes an image message into HTML output, either inline as base64 data or as a saved file that
 * is referenced by path. The image bytes come from the message content. HEIC-named images go
 * through HeicUtilities before they are used. Whenever the bytes can't be fetched, placed or
 * converted, the method writes VideoHtmlContentWriter's unavailable marker and returns early.
 * Cancellation is checked between steps, and the writer is flushed at the end.
 */
using Windows.Storage.Streams;
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.export.exporting;

internal static class ImageHtmlContentWriter
{
    public static async Task ExportMessageAsync(this IMessageContent messageContent, StreamWriter outputStreamWriter, MessagingExportOptions options,
        CancellationToken ct = default)
    {
        // A saved file needs an existing target directory, so when embedding is off and that
        // directory is absent, the placeholder is written before any content is fetched.
        if ( !options.EmbedMedia && ( string.IsNullOrEmpty(options.MediaExportPath) || !Directory.Exists(options.MediaExportPath) ) )
        {
            await VideoHtmlContentWriter.WriteUnavailableAsync(outputStreamWriter);
            return;
        }
        ct.ThrowIfCancellationRequested();
        // The as-cast turns a non-byte[] result into null, which is handled the same way as empty
        // content.
        var objectData = await messageContent.GetContentAsync(2, ct) as byte[];
        if ( objectData == null || objectData.Length == 0 )
        {
            await VideoHtmlContentWriter.WriteUnavailableAsync(outputStreamWriter);
            return;
        }
        ct.ThrowIfCancellationRequested();
        // Matching against two resource suffixes ignores case, so for example ".HEIC" and ".heic"
        // are treated alike.
        var isHeic = messageContent.FileName.EndsWith(StringResources.GetString(20349), StringComparison.OrdinalIgnoreCase) || messageContent.FileName.EndsWith(StringResources.GetString(20243), StringComparison.OrdinalIgnoreCase);
        if ( options.EmbedMedia )
        {
            // Both streams are declared outside the try block so that the finally block disposes
            // whichever ones were created, even if conversion throws.
            MemoryStream? sourceBytesStream = null;
            IRandomAccessStream? sourceRandomAccessStreamSource = null;
            try
            {
                sourceBytesStream = new MemoryStream(objectData);
                sourceRandomAccessStreamSource = isHeic ? await HeicUtilities.HeicToJpgStreamConvertAsync(sourceBytesStream.AsRandomAccessStream()) : sourceBytesStream.AsRandomAccessStream();
                if ( sourceRandomAccessStreamSource == null )
                {
                    await VideoHtmlContentWriter.WriteUnavailableAsync(outputStreamWriter);
                    return;
                }
                ct.ThrowIfCancellationRequested();
                await outputStreamWriter.WriteFormatAsync($"{StringResources.GetString(20255)}{0}{StringResources.GetString(12651)}", isHeic ? StringResources.GetString(12553) : messageContent.FileName);
                // The chosen stream, converted or original, is base64-encoded in pieces of 81920
                // bytes instead of all at once.
                await outputStreamWriter.WriteBase64StreamInChunksAsync(sourceRandomAccessStreamSource, 81920, ct);
                await outputStreamWriter.WriteAsync(StringResources.GetString(12594));
            }
            finally
            {
                sourceRandomAccessStreamSource?.Dispose();
                sourceBytesStream?.Dispose();
            }
        }
        else
        {
            if ( options.MediaExportPath == null )
            {
                await VideoHtmlContentWriter.WriteUnavailableAsync(outputStreamWriter);
                return;
            }
            // File.Exists returns false for a directory path, so this branch runs unless the path
            // is a file. CreateDirectory leaves an existing directory as it is, and any exception
            // falls back to the placeholder.
            if ( !File.Exists(options.MediaExportPath) )
            {
                try
                { 
                    Directory.CreateDirectory(options.MediaExportPath);
                }
                catch ( Exception )
                {
                    await VideoHtmlContentWriter.WriteUnavailableAsync(outputStreamWriter);
                    return;
                }
            }

            var fileName = options.AttachmentNameGenerator.Generate() + FileSystemUtilities.GetExtensionForMimeType(messageContent.MimeType);
            var destinationFile = Path.Combine(options.MediaExportPath, fileName);
            // The original bytes are written first, because the HEIC conversion works on this
            // saved file and returns a new path, or null.
            await File.WriteAllBytesAsync(destinationFile, objectData, ct);
            if ( isHeic )
            {
                ct.ThrowIfCancellationRequested();
                var isHeicConverted = await HeicUtilities.HeicToJpgConvertAsync(destinationFile, null);
                if ( isHeicConverted == null )
                {
                    await VideoHtmlContentWriter.WriteUnavailableAsync(outputStreamWriter);
                    return;
                }
                destinationFile = isHeicConverted;
            }

            ct.ThrowIfCancellationRequested();
            // The reference is the export directory's last name plus the saved file name. For
            // example, "C:\out\media" and "x.jpg" give "media\x.jpg", and a dotted directory name
            // loses its suffix.
            await outputStreamWriter.WriteLineFormatAsync(StringResources.GetString(12590), $"{Path.GetFileNameWithoutExtension(options.MediaExportPath)}{Path.DirectorySeparatorChar}{Path.GetFileName(destinationFile)}");
        }

        ct.ThrowIfCancellationRequested();
        await outputStreamWriter.FlushAsync();
    }
}
