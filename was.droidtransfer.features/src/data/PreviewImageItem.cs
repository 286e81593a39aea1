/*
 * Wraps an already-loaded BitmapImage as a preview item. GetImageSourceAsync hands back that
 * bitmap unless cancellation was requested first. It reports no path, never a video, and Unload
 * has nothing to release.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Media.Imaging;

namespace was.droidtransfer.features.data;

class PreviewImageItem : IPreviewImage
{
    public DateTime? FileDate { get; set; }
    public string FileName { get; set; }
    public string? FilePath => null;
    public long? FileSize { get; set; }
    public string? ErrorText { get; set; }
    public bool IsVideo => false;

    readonly BitmapImage bmp;

    public PreviewImageItem(BitmapImage bmp)
    {
        this.bmp = bmp;

    }
    
    public async Task<object?> GetImageSourceAsync(CancellationToken token)
    {
        // The token is checked only once; a cancelled request gets null instead of the bitmap.
        if (token.IsCancellationRequested)
            return null;

        return await Task.FromResult(bmp);
    }

    public void Unload()
    {
    }
}
