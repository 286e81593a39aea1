/*
 * Writes the file name of a document attachment as one line of text output, and does nothing for
 * any other content type. Both methods check for cancellation, write the name, then flush. One
 * places the name into resource text, and the other writes the name alone.
 */
using Windows.Storage.Streams;
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.messaging.export.exporting;

internal static class DocumentLineWriter
{
    public static async Task WriteDocumentLineAsync(this IMessageContent messageContent, StreamWriter sw, CancellationToken ct = default)
    {
        if ( messageContent.ContentType == MessageContentType.Document )
        {
            ct.ThrowIfCancellationRequested();            
            // Split('/').Last() keeps only the part after the final slash, so "a/b/report.pdf"
            // gives "report.pdf". A name with no slash is kept whole.
            await sw.WriteLineFormatAsync(StringResources.GetString(18845), messageContent.FileName.Split('/').Last());
            await sw.FlushAsync(ct);
        }
    }

    public static async Task WriteDocumentNameAsync(this IMessageContent messageContent, StreamWriter sw, CancellationToken ct = default)
    {
        if ( messageContent.ContentType == MessageContentType.Document )
        {
            ct.ThrowIfCancellationRequested();
            await sw.WriteLineAsync(messageContent.FileName.Split('/').Last());
            await sw.FlushAsync(ct);
        }
    }
}
