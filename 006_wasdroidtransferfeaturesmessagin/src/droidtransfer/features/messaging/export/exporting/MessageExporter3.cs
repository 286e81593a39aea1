using Windows.Storage.Streams;
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace droidtransfer.features.messaging.export.exporting;

internal static class MessageExporter3
{
    public static async Task ExportMessageAsync(this IMessageContent messageContent, StreamWriter outputStreamWriter, MessagingExportOptions options,
        CancellationToken ct = default)
    {
        // Without base64 output the bytes must go to an existing folder; a missing or empty
        // destination gets the placeholder instead of any data.
        if ( !options.WriteBase64 && ( string.IsNullOrEmpty(options.Destination) || !Directory.Exists(options.Destination) ) )
        {
            await StreamFlushers.WriteUnknownMessageTypeValueAsync(outputStreamWriter);
            return;
        }
        ct.ThrowIfCancellationRequested();
        var objectData = await ContactReader.ReadContentDataAsync(messageContent, 2, ct) as byte[];
        // Null, non-byte-array or zero-length content is written as the placeholder, so nothing
        // empty is encoded or saved.
        if ( objectData == null || objectData.Length == 0 )
        {
            await StreamFlushers.WriteUnknownMessageTypeValueAsync(outputStreamWriter);
            return;
        }
        ct.ThrowIfCancellationRequested();
        // The name is matched case-insensitively against two looked-up suffixes; either one marks
        // the content for JPEG conversion.
        var isHeic = ContentFileNames.GetContentFileName(messageContent).EndsWith(StringResources.LookupString(20349), StringComparison.OrdinalIgnoreCase) || ContentFileNames.GetContentFileName(messageContent).EndsWith(StringResources.LookupString(20243), StringComparison.OrdinalIgnoreCase);
        if ( options.WriteBase64 )
        {
            MemoryStream? sourceBytesStream = null;
            IRandomAccessStream? sourceRandomAccessStreamSource = null;
            try
            {
                sourceBytesStream = new MemoryStream(objectData);
                // A null result from the conversion means it failed and is reported with the
                // placeholder.
                sourceRandomAccessStreamSource = isHeic ? await HeicUtilities.HeicToJpgStreamConvertAsync(sourceBytesStream.AsRandomAccessStream()) : sourceBytesStream.AsRandomAccessStream();
                if ( sourceRandomAccessStreamSource == null )
                {
                    await StreamFlushers.WriteUnknownMessageTypeValueAsync(outputStreamWriter);
                    return;
                }
                ct.ThrowIfCancellationRequested();
                // Converted HEIC data is labelled with a looked-up name rather than the original,
                // since the bytes are no longer HEIC.
                await outputStreamWriter.WriteFormatAsync($"{StringResources.LookupString(20255)}{0}{StringResources.LookupString(12651)}", isHeic ? StringResources.LookupString(12553) : ContentFileNames.GetContentFileName(messageContent));
                // The stream is encoded in 81920-byte chunks, so the whole base64 text is never
                // built in memory at once.
                await outputStreamWriter.WriteBase64StreamInChunksAsync(sourceRandomAccessStreamSource, 81920, ct);
                await outputStreamWriter.WriteAsync(StringResources.LookupString(12594));
            }
            finally
            {
                // The converted stream is disposed before the memory stream it may read from.
                sourceRandomAccessStreamSource?.Dispose();
                sourceBytesStream?.Dispose();
            }
        }
        else
        {
            if ( options.Destination == null )
            {
                await StreamFlushers.WriteUnknownMessageTypeValueAsync(outputStreamWriter);
                return;
            }
            if ( !File.Exists(options.Destination) )
            {
                try
                { 
                    // A failure to create the folder is written as the placeholder rather than
                    // thrown.
                    Directory.CreateDirectory(options.Destination);
                }
                catch ( Exception )
                {
                    await StreamFlushers.WriteUnknownMessageTypeValueAsync(outputStreamWriter);
                    return;
                }
            }

            var fileName = FileNameGenerator.GenerateFileName(ExportBaseNames.GetBaseName(options)) + FileSystemUtilities.GetExtensionForMimeType(ContentFileNames.GetContentFileName(messageContent));
            var destinationFile = Path.Combine(options.Destination, fileName);
            // The raw bytes are saved first; HEIC conversion then works from this file and returns
            // the path of the JPEG it wrote.
            await File.WriteAllBytesAsync(destinationFile, objectData, ct);
            if ( isHeic )
            {
                ct.ThrowIfCancellationRequested();
                var isHeicConverted = await HeicUtilities.HeicToJpgConvertAsync(destinationFile, null);
                if ( isHeicConverted == null )
                {
                    await StreamFlushers.WriteUnknownMessageTypeValueAsync(outputStreamWriter);
                    return;
                }
                destinationFile = isHeicConverted;
            }

            ct.ThrowIfCancellationRequested();
            // The written reference is relative: the destination's last folder name, a separator,
            // then the saved file name.
            await outputStreamWriter.WriteLineFormatAsync(StringResources.LookupString(12590), $"{Path.GetFileNameWithoutExtension(options.Destination)}{Path.DirectorySeparatorChar}{Path.GetFileName(destinationFile)}");
        }

        ct.ThrowIfCancellationRequested();
        await outputStreamWriter.FlushAsync();
    }
}
