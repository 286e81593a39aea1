/*
 * Turns raw image bytes, given as a List<byte> or a byte[], into a BitmapImage for an image
 * binding. Convert picks the input shape and hands a byte array to ConvertByteArray, which copies
 * the bytes into an in-memory WinRT stream and sets it as the bitmap source; empty, null or other
 * values give null.
 */
namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Media.Imaging;
    using System;
    using System.Collections.Generic;

    public class ByteArrayToBitmapImageConverter : IValueConverter
    {
        public object Convert(object value, Type? targetType, object parameter, string language)
        {
            try
            {
                if (value is List<byte> byteList && byteList?.Count > 0)
                {
                    return ConvertByteArray(byteList.ToArray());
                }

                if (value is byte[] byteArray && byteArray?.Length > 0)
                {
                    return ConvertByteArray(byteArray);
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any exception during conversion is reported to Application Insights and null is
                // returned, so the binding shows no image instead of failing.
                was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
                return null;
            }
        }

        private static BitmapImage? ConvertByteArray(byte[] imageBytes)
        {
            var bitmap = new BitmapImage();
            using (var stream = new Windows.Storage.Streams.InMemoryRandomAccessStream())
            using (var writer = new Windows.Storage.Streams.DataWriter(stream))
            {
                writer.WriteBytes(imageBytes);
                // StoreAsync and FlushAsync are waited on so the bytes are in the stream before
                // it is read.
                writer.StoreAsync().AsTask().GetAwaiter().GetResult();
                writer.FlushAsync().AsTask().GetAwaiter().GetResult();
                // Detaching keeps the stream open when the writer is disposed, which happens first
                // because its using block is the inner one.
                writer.DetachStream();

                // Writing left the position at the end; rewinding lets SetSource read the image
                // from its first byte.
                stream.Seek(0);
                // The source is set synchronously, so the stream is read before it is disposed.
                bitmap.SetSource(stream);
                return bitmap;
            }
        }

        public object? ConvertBack(object? value, Type? targetType, object? parameter, string? language)
        {
            return null;
        }
    }

}
