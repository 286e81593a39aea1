/*
 * Shows one message attachment as a thumbnail inside a grid item, switching between loading, HEIC,
 * error and image panels. LoadContentAsync fetches the attachment bytes, turns HEIC/HEIF files
 * into a system thumbnail through a temporary file, and decodes the result into a bitmap 190
 * pixels wide. Every visual change is posted through the DispatcherQueue, so the method can
 * continue off the UI thread. Failures other than cancellation end in the error panel, and
 * UnloadContent puts the item back into its loading state.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using System.Threading.Tasks;
using was.droidtransfer.features.messaging.data;
using Windows.Storage;
using Windows.Storage.FileProperties;
using Windows.Storage.Streams;

namespace was.droidtransfer.features.messaging.ux;


public sealed partial class MessageContentImageGridItem : UserControl
{
    public MessageContentImageGridItem()
    {
        this.InitializeComponent();
    }

    public async Task LoadContentAsync(IMessageContent messageContent)
    {
        // Clears any earlier image and error before loading; this is queued ahead of the later
        // panel updates from this call.
        this.DispatcherQueue.TryEnqueue(() =>
        {
            this.gridLoading.Visibility = Visibility.Visible;
            this.gridHEIC.Visibility = Visibility.Collapsed;
            this.gridError.Visibility = Visibility.Collapsed;
            this.image.Source = null;
        });

        try
        {
            if (messageContent.ContentType == MessageContentType.Image)
            {
                bool isHeicImage = messageContent.FileName.EndsWith(".heic", StringComparison.OrdinalIgnoreCase) || messageContent.FileName.EndsWith(".heif", StringComparison.OrdinalIgnoreCase);
                if (isHeicImage)
                {
                    // The HEIC panel replaces the loading panel before the bytes are fetched and
                    // while the conversion runs.
                    this.DispatcherQueue.TryEnqueue(() =>
                    {
                        this.gridLoading.Visibility = Visibility.Collapsed;
                        this.gridHEIC.Visibility = Visibility.Visible;
                    });
                }

                // The result must be a non-empty byte array; null, any other type or zero bytes
                // shows the error panel.
                object? rawImageBytes = await messageContent.GetContentAsync(2, default);
                if (rawImageBytes is byte[] imageData && imageData.Length > 0)
                {
                    MemoryStream memoryStream = new(imageData);

                    try
                    {
                        // If the HEIC conversion returns null, the original bytes are wrapped as a
                        // stream and decoded directly instead.
                        IRandomAccessStream? windowsRuntimeStreamAsync = isHeicImage ? await _getHeicImageStreamAsync(memoryStream) : null;
                        var randomAccessStream = windowsRuntimeStreamAsync ?? memoryStream.AsRandomAccessStream();
                        using (randomAccessStream)
                        {
                            if (randomAccessStream == null)
                            {
                                this._displayError();
                                return;
                            }

                            BitmapImage bitmap = new()
                            {
                                DecodePixelWidth = 190
                            };
                            await bitmap.SetSourceAsync(randomAccessStream);
                            // Keeps the aspect ratio at the fixed width, e.g. a 4000×3000 picture
                            // gives 3000 / 4000 × 190 = 142.5, truncated to 142.
                            bitmap.DecodePixelHeight = (int)((double)bitmap.PixelHeight / (double)bitmap.PixelWidth * 190.0);
                            this.DispatcherQueue.TryEnqueue(() =>
                            {
                                this.gridLoading.Visibility = Visibility.Collapsed;
                                this.gridHEIC.Visibility = Visibility.Collapsed;
                                this.image.Source = bitmap;
                            });
                        }
                    }
                    finally
                    {
                        // Runs whether decoding succeeded or threw, so the buffer is released on
                        // every path.
                        if (memoryStream != null)
                        {
                            memoryStream.Dispose();
                        }
                    }
                }
                else
                {
                    this._displayError();
                }

                return;
            }
            else
            {
                this._displayError();
                return;
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation leaves the loading or HEIC panel as it is and shows no error.
            return;
        }
        catch (Exception)
        {
            this._displayError();
        }
    }

    /// <summary>
    /// Hides the loading and HEIC panels and shows the error panel, leaving the image source
    /// untouched.
    /// </summary>
    private void _displayError()
    {
        this.DispatcherQueue.TryEnqueue(() =>
        {
            this.gridLoading.Visibility = Visibility.Collapsed;
            this.gridHEIC.Visibility = Visibility.Collapsed;
            this.gridError.Visibility = Visibility.Visible;
        });
    }

    /// <summary>
    /// Copies the bytes into a uniquely named temporary file, asks for a thumbnail scaled to 220
    /// pixels, and deletes the file in the finally block even if the thumbnail call fails. The
    /// memory stream is read from its current position, which is the start for a newly created
    /// stream. Any failure except cancellation returns null; cancellation is rethrown to the
    /// caller.
    /// </summary>
    private static async Task<IRandomAccessStream?> _getHeicImageStreamAsync(MemoryStream memoryStream)
    {
        try
        {
            StorageFile tempFile = await ApplicationData.Current.TemporaryFolder.CreateFileAsync(Guid.NewGuid().ToString(), CreationCollisionOption.GenerateUniqueName);
            try
            {
                using (var fileStream = await tempFile.OpenStreamForWriteAsync())
                {
                    await memoryStream.CopyToAsync(fileStream);
                }
                return await tempFile.GetScaledImageAsThumbnailAsync(ThumbnailMode.SingleItem, 220, ThumbnailOptions.None);
            }
            finally
            {
                await tempFile.DeleteAsync(StorageDeleteOption.PermanentDelete);
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Restores the same state that LoadContentAsync sets at its start, so the item can be loaded
    /// again.
    /// </summary>
    public void UnloadContent()
    {
        this.DispatcherQueue.TryEnqueue(() =>
        {
            this.image.Source = null;
            this.gridLoading.Visibility = Visibility.Visible;
            this.gridHEIC.Visibility = Visibility.Collapsed;
            this.gridError.Visibility = Visibility.Collapsed;
        });
    }
}
