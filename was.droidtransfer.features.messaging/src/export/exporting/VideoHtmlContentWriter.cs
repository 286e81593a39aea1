/*
 * Writes one message's video content into an HTML export as one of three forms: a still thumbnail
 * image for PDF output, an inline base64 video when media is embedded, or a saved file plus a
 * relative link line otherwise. Each form has two fetch paths chosen by the connected helper
 * version: below 5.11 the whole content is fetched as bytes, otherwise the content or thumbnail is
 * downloaded directly. Any missing data or failed download writes a "preview not available" line
 * through WriteUnavailableAsync and returns early, skipping the final flush. Non-video content
 * writes nothing.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using Windows.Storage;
using Windows.Storage.FileProperties;

namespace was.droidtransfer.features.messaging.export.exporting;

internal static class VideoHtmlContentWriter
{
    /// <summary>
    /// Checks run in a fixed order: content type, then the media folder precondition, then PDF
    /// format ahead of EmbedMedia, so PDF output gets an image even when embedding is on.
    /// </summary>
    public static async Task ExportContentAsync(IMessageContent content, StreamWriter html, MessagingExportOptions options,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Returning without writing lets callers pass any content type here.
        if (content.ContentType != MessageContentType.Video)
        {
            return;
        }

        // When media is not embedded, a media folder must already exist; otherwise only the
        // placeholder is written, even for PDF output.
        if (!options.EmbedMedia)
        {
            if (string.IsNullOrEmpty(options.MediaExportPath) || !Directory.Exists(options.MediaExportPath))
            {
                await WriteUnavailableAsync(html);
                return;
            }
        }

        if (options.Format == MessagingExportFormat.PDF)
        {
            // Older helpers give no thumbnail call, so the whole video is fetched and Windows
            // builds the thumbnail from a local copy.
            if (AndroidClient.HelperVersion < 5.11)
            {
                var data = await content.GetContentAsync(2, cancellationToken);
                if (data is byte[] rawData && rawData.Length > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // OpenIfExists reuses one temp folder across calls; ReplaceExisting overwrites
                    // a leftover file with the same name.
                    var folder = await ApplicationData.Current.TemporaryFolder.CreateFolderAsync("dtblkdsfjaskdljfkl", CreationCollisionOption.OpenIfExists);
                    var tempFile = await folder.CreateFileAsync(content.FileName, CreationCollisionOption.ReplaceExisting);

                    try
                    {
                        // The thumbnail API needs a real file, so the bytes are written to disk
                        // first.
                        await FileIO.WriteBytesAsync(tempFile, rawData);

                        cancellationToken.ThrowIfCancellationRequested();

                        // Requests a 400-pixel video-style thumbnail; the early return inside try
                        // still reaches the finally block, so the temp file is deleted.
                        using (var thumbnail = await tempFile.GetThumbnailAsync(ThumbnailMode.VideosView, 400, ThumbnailOptions.UseCurrentScale))
                        {
                            if (thumbnail == null)
                            {
                                await WriteUnavailableAsync(html);
                                return;
                            }

                            cancellationToken.ThrowIfCancellationRequested();

                            // The data URI is written in pieces, with the MIME type HTML-encoded
                            // so it cannot break out of the src attribute.
                            await html.WriteAsync("<img src=\"data:image/");
                            await html.WriteAsync(WebUtility.HtmlEncode(content.MimeType));
                            await html.WriteAsync(";base64,");

                            // Base64 is streamed in chunks rather than built as one string for the
                            // whole image.
                            await html.WriteBase64StreamInChunksAsync(thumbnail, cancellationToken: cancellationToken);

                            await html.WriteAsync("\"/>");
                        }
                    }
                    finally
                    {
                        // Runs on success, early return or cancellation, so no copy of the video
                        // is left in the temp folder.
                        await tempFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                    }
                }
                else
                {
                    await WriteUnavailableAsync(html);
                    return;
                }
            }
            else
            {
                // Newer helpers return ready-made thumbnail bytes at the same 400 size; null or
                // zero length means no preview.
                var thumbnail = await content.DownloadThumbnailAsync(400, cancellationToken);
                if (thumbnail != null && thumbnail.Length > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    using var mem = new MemoryStream(thumbnail);

                    // Surrounding markup comes from string resources; only the file name is
                    // inserted, HTML-encoded.
                    await html.WriteAsync(StringResources.GetString(19528));

                    await html.WriteBase64StreamInChunksAsync(mem.AsRandomAccessStream(), cancellationToken: cancellationToken);

                    await html.WriteAsync(StringResources.GetString(19684));
                    await html.WriteAsync(StringResources.GetString(19783) + WebUtility.HtmlEncode(content.FileName) + StringResources.GetString(19759));
                }
                else
                {
                    await WriteUnavailableAsync(html);
                    return;
                }
            }
        }
        else if (options.EmbedMedia)
        {
            // Embedding puts the entire video into a data URI, so the output grows by about a
            // third more than the video's own size.
            if (AndroidClient.HelperVersion < 5.11)
            {
                var data = await content.GetContentAsync(2, cancellationToken);
                if (data is byte[] rawData && rawData.Length > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Both streams are disposed when the method exits, after the base64 writing
                    // has finished.
                    using var mem = new MemoryStream(rawData);
                    using var stream = mem.AsRandomAccessStream();

                    if (stream == null)
                    {
                        await WriteUnavailableAsync(html);
                        return;
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    await html.WriteAsync("<video controls src=\"data:");
                    await html.WriteAsync(WebUtility.HtmlEncode(content.MimeType));
                    await html.WriteAsync(";base64,");

                    await html.WriteBase64StreamInChunksAsync(stream, cancellationToken: cancellationToken);

                    await html.WriteAsync("\" style=\"width: 40%;\"></video>");
                }
                else
                {
                    await WriteUnavailableAsync(html);
                    return;
                }
            }
            else
            {
                // Newer helpers download to a path, so a temp file is created first and removed in
                // the finally block whatever the outcome.
                var folder = await ApplicationData.Current.TemporaryFolder.CreateFolderAsync("dtblkdsfjaskdljfkl", CreationCollisionOption.OpenIfExists);
                var tempFile = await folder.CreateFileAsync(content.FileName, CreationCollisionOption.ReplaceExisting);

                try
                {
                    // A false result from the download counts as missing content and writes the
                    // placeholder.
                    if (!await content.DownloadToFileAsync(tempFile.Path, cancellationToken))
                    {
                        await WriteUnavailableAsync(html);
                        return;
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // The file is opened read-only and its contents are streamed into the video
                    // element's data URI.
                    using (var fileStream = await tempFile.OpenAsync(FileAccessMode.Read))
                    {
                        if (fileStream == null)
                        {
                            await WriteUnavailableAsync(html);
                            return;
                        }

                        cancellationToken.ThrowIfCancellationRequested();

                        await html.WriteAsync("<video controls src=\"data:");
                        await html.WriteAsync(WebUtility.HtmlEncode(content.MimeType));
                        await html.WriteAsync(";base64,");

                        await html.WriteBase64StreamInChunksAsync(fileStream, cancellationToken: cancellationToken);

                        await html.WriteAsync("\" style=\"width: 40%;\"></video>");
                    }
                }
                finally
                {
                    await tempFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
                }
            }
        }
        else if (options.MediaExportPath is null)
        {
            await WriteUnavailableAsync(html);
            return;
        }
        else
        {
            // Directory creation errors are turned into the placeholder instead of aborting the
            // whole export.
            if (!File.Exists(options.MediaExportPath))
            {
                try
                {
                    Directory.CreateDirectory(options.MediaExportPath);
                }
                catch (Exception)
                {
                    await WriteUnavailableAsync(html);
                    return;
                }
            }

            // The name joins the generator's output with the extension mapped from the MIME type,
            // e.g. "X" plus "Y" gives "XY".
            var filename = $"{options.AttachmentNameGenerator.Generate()}{FileSystemUtilities.GetExtensionForMimeType(content.MimeType)}";
            var path = Path.Combine(options.MediaExportPath, filename);

            if (AndroidClient.HelperVersion < 5.11)
            {
                var data = await content.GetContentAsync(2, cancellationToken);
                if (data is byte[] rawData && rawData.Length > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Written straight to the final path; a file already at that path is
                    // overwritten.
                    await File.WriteAllBytesAsync(path, rawData, cancellationToken);

                    cancellationToken.ThrowIfCancellationRequested();
                }
                else
                {
                    await WriteUnavailableAsync(html);
                    return;
                }
            }
            else
            {
                if (!await content.DownloadToFileAsync(path, cancellationToken))
                {
                    await WriteUnavailableAsync(html);
                    return;
                }
            }

            // The link is relative to the export's parent folder: for folder "C:\out\media" and
            // file "abc.mp4" it becomes "media\abc.mp4".
            await html.WriteLineFormatAsync(
                StringResources.GetString(14938),
                $"{Path.GetFileNameWithoutExtension(options.MediaExportPath)}{Path.DirectorySeparatorChar}{Path.GetFileName(path)}");
        }

        // Only paths that wrote real content reach the flush; every placeholder branch returns
        // before this point.
        cancellationToken.ThrowIfCancellationRequested();

        await html.FlushAsync(cancellationToken);
    }

    /// <summary>
    /// Shared by all failure branches so every missing video looks the same, using a resource
    /// format filled with the localized not-available text.
    /// </summary>
    internal static Task WriteUnavailableAsync(StreamWriter html)
    {
        return html.WriteLineFormatAsync(StringResources.GetString(14995), was.resources.text.MessageFilePreviewNotAvailable);
    }
}
