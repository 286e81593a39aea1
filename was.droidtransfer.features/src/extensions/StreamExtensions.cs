/*
 * Converts streams to Base64 text, and can shrink an image to fit given bounds before converting
 * it. The plain encoder reads the whole stream into one buffer, unless a one-time reading of free
 * memory shows the stream is too large. The image encoder decodes the picture and works out one
 * scale factor. It then re-encodes the picture into an in-memory stream and sends that stream back
 * through the plain encoder. The `IInputStream` overloads wrap the stream for reading and hand it
 * to the `Stream` versions.
 */
using System.Diagnostics;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using was.azure.applicationinsights;
using static was.droidtransfer.features.utilities.ApplicationInsightsUtilities;
using IInputStream = Windows.Storage.Streams.IInputStream;

namespace was.droidtransfer.features.extensions;

public static class StreamExtensions
{
    /// <summary>
    /// Shared by every call; it is read once and then closed.
    /// </summary>
    private static PerformanceCounter performanceCounter = new PerformanceCounter("Memory", "Available MBytes");
    /// <summary>
    /// Free memory in megabytes; zero means it has not been read yet.
    /// </summary>
    private static float lAvailableMemory = 0f;

    public async static Task<string?> Base64EncodeStreamAsync(this Stream stream)
    {
        if (stream.Length == 0)
        {
            return null;
        }

        try
        {
            // The first call reads the counter and keeps the result, so later calls reuse that
            // first value.
            if (lAvailableMemory == 0)
            {
                lAvailableMemory = performanceCounter.NextValue();
                performanceCounter.Close();
            }

            // Stream length is in bytes and the counter is in megabytes, so the counter is
            // converted to bytes; streams larger than half the available memory are skipped.
            if (stream.Length > lAvailableMemory * 1024d * 1024d * 0.5)
            {
                //Insufficient memory available
                return null;
            }
        }
        catch (Exception)
        {
            // Ignored
        }

        var bytes = new byte[stream.Length];

        // Rewinding makes a stream that was just written, such as the encoder output, be read from
        // its start when it supports seeking.
        if (stream.CanSeek)
        {
            if (stream.Position != 0)
            {
                stream.Position = 0;
            }
        }

        // With throwOnEndOfStream false, this reads until the buffer is full or the stream ends;
        // only a read of zero bytes gives null.
        var readCount = await stream.ReadAtLeastAsync(bytes, bytes.Length, false, CancellationToken.None);
        if (readCount == 0)
        {
            return null;
        }

        return Convert.ToBase64String(bytes);
    }

    public async static Task<string?> Base64EncodeStreamAsync(this IInputStream stream)
    {
        return await stream.AsStreamForRead().Base64EncodeStreamAsync();
    }


    public async static Task<string?> Base64EncodeImageStreamAsync(this Stream stream, double maxWidth = Double.PositiveInfinity, double maxHeight = Double.PositiveInfinity)
    {
        if (stream.Length == 0)
        {
            return null;
        }

        try
        {
            // A non-positive limit, or no limit at all, skips decoding, so the original bytes are
            // encoded unchanged.
            if (maxWidth <= 0 || maxHeight <= 0 || maxWidth == Double.PositiveInfinity && maxHeight == Double.PositiveInfinity)
            {
                return await stream.Base64EncodeStreamAsync();
            }

            var bitmapDecoder = await BitmapDecoder.CreateAsync(stream.AsRandomAccessStream());
            // Both limits share one factor, which keeps the aspect ratio. For example, 4000x3000
            // with limits of 1000 and 1000 gives 0.25 by width and 0.333 by height, so 0.25 is
            // kept, for 1000x750. An image inside both limits keeps 1 but is still re-encoded.
            var scale = 1d;
            if (maxWidth != Double.PositiveInfinity && bitmapDecoder.PixelWidth > maxWidth)
            {
                scale = maxWidth / bitmapDecoder.PixelWidth;
            }

            if (maxHeight != Double.PositiveInfinity && bitmapDecoder.PixelHeight > maxHeight)
            {
                scale = Math.Min(maxHeight / bitmapDecoder.PixelHeight, scale);
            }

            using (var inMemoryRandomAccessStream = new InMemoryRandomAccessStream())
            {
                // The text before the first '-' in the decoder's name picks the output format, so
                // the image keeps its type; any unlisted name is written as PNG.
                var bitmapEncoder = await BitmapEncoder.CreateAsync(bitmapDecoder.DecoderInformation.FriendlyName.Split('-')[0] switch
                                                                    {
                                                                        "PNG"  => BitmapEncoder.PngEncoderId,
                                                                        "JPG"  => BitmapEncoder.JpegEncoderId,
                                                                        "JPEG" => BitmapEncoder.JpegEncoderId,
                                                                        "GIF"  => BitmapEncoder.GifEncoderId,
                                                                        "BMP"  => BitmapEncoder.BmpEncoderId,
                                                                        "TIFF" => BitmapEncoder.TiffEncoderId,
                                                                        "HEIF" => BitmapEncoder.HeifEncoderId,
                                                                        _      => BitmapEncoder.PngEncoderId
                                                                    }, inMemoryRandomAccessStream);
                bitmapEncoder.SetSoftwareBitmap(await bitmapDecoder.GetSoftwareBitmapAsync());
                bitmapEncoder.BitmapTransform.InterpolationMode = BitmapInterpolationMode.Linear;
                // Floor drops fractions, so the scaled size never exceeds the limit.
                bitmapEncoder.BitmapTransform.ScaledWidth = (uint)Math.Floor(bitmapDecoder.PixelWidth * scale);
                bitmapEncoder.BitmapTransform.ScaledHeight = (uint)Math.Floor(bitmapDecoder.PixelHeight * scale);
                // The encoded image is only in the memory stream after this flush, so it must come
                // before the read below.
                await bitmapEncoder.FlushAsync();
                return await inMemoryRandomAccessStream.Base64EncodeStreamAsync();
            }
        }
        catch (InsufficientMemoryException ex)
        {
            // Memory failures record the stream size and limits. Every failure ends in the null
            // return below.
            TrackException(ex, new Dictionary<string, string>
                               {
                                   { "streamSize", stream.Length.ToString() }, { "maxWidth", maxWidth.ToString() }, { "maxHeight", maxHeight.ToString() }
                               }, TimeSpan.FromMinutes(1));
            //Insufficient memory available
        }
        catch (OutOfMemoryException ex)
        {
            TrackException(ex, null, TimeSpan.FromMinutes(10));
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex);
        }

        return null;
    }
    public async static Task<string?> Base64EncodeImageStreamAsync(this IInputStream? stream, double maxWidth = Double.PositiveInfinity, double maxHeight = Double.PositiveInfinity)
    {
        // A null stream, or a null from the conversion, gives null without trying to decode.
        var readStream = stream?.AsStreamForRead();
        if (readStream == null)
        {
            return null;
        }

        return await readStream.Base64EncodeImageStreamAsync(maxWidth, maxHeight);
    }
}
