/*
 * Converts a System.Drawing.Bitmap into a WinUI BitmapImage by encoding it as PNG into a memory
 * stream and setting that stream as the image source; anything else gives null.
 */
namespace was.droidtransfer.features.converters
{
    using Microsoft.UI.Xaml.Data;
    using Microsoft.UI.Xaml.Media.Imaging;
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;

    public class DrawingBitmapToImageSourceConverter : IValueConverter
    {
        // Bitmap to Microsoft.UI.Xaml.Controls.Image.Source
        // https://learn.microsoft.com/en-us/answers/questions/1719955/how-can-i-convert-a-system-drawing-bitmap-to-a-bit

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            if (value is Bitmap bitmap == false)
            {
                return null;
            }

            MemoryStream ms = new MemoryStream();
            // PNG is lossless, so the pixels reach the image unchanged.
            bitmap.Save(ms, ImageFormat.Png);
            // Save leaves the position at the end, so rewinding lets SetSource read the whole PNG.
            ms.Position = 0;

            BitmapImage bmImage = new BitmapImage();
            bmImage.SetSource(ms.AsRandomAccessStream());
            return bmImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
