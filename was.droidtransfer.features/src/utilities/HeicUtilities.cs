using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace was.droidtransfer.features.utilities;

/// <summary>
/// Converts HEIC pictures to JPEG with the Windows imaging codecs, for exports that can't keep
/// HEIC (messaging HTML export, photos export).
/// </summary>
public static class HeicUtilities
{
    /// <summary>
    /// Decodes the HEIC stream and encodes it as JPEG into a new in-memory stream, positioned at
    /// its start; null when the picture can't be decoded or encoded.
    /// </summary>
    public static async Task<IRandomAccessStream?> HeicToJpgStreamConvertAsync(IRandomAccessStream heicStream)
    {
        InMemoryRandomAccessStream? jpgStream = null;
        try
        {
            var decoder = await BitmapDecoder.CreateAsync(heicStream);
            using var bitmap = await decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied);

            jpgStream = new InMemoryRandomAccessStream();
            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, jpgStream);
            encoder.SetSoftwareBitmap(bitmap);
            await encoder.FlushAsync();

            jpgStream.Seek(0);
            return jpgStream;
        }
        catch (Exception)
        {
            jpgStream?.Dispose();
            return null;
        }
    }

    /// <summary>
    /// Writes a JPEG copy of the HEIC file to the given path, or beside it with a .jpg extension
    /// when none is given; returns the JPEG's path, or null when the conversion failed.
    /// </summary>
    public static async Task<string?> HeicToJpgConvertAsync(string heicFilePath, string? jpgFilePath)
    {
        jpgFilePath ??= Path.ChangeExtension(heicFilePath, ".jpg");
        try
        {
            using var heicFile = File.OpenRead(heicFilePath);
            using var jpgStream = await HeicToJpgStreamConvertAsync(heicFile.AsRandomAccessStream());
            if (jpgStream == null)
            {
                return null;
            }

            using (var jpgFile = File.Create(jpgFilePath))
            {
                await jpgStream.AsStreamForRead().CopyToAsync(jpgFile);
            }

            return jpgFilePath;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
