/*
 * Code-behind for a XAML resource dictionary whose image template displays message attachments.
 * Each Image keeps a MessageContentLoader in its Tag: on load it decodes the loader's bytes into
 * the Source, and data-context changes or unloading dispose or replace that loader. Save and
 * preview clicks from menu items and buttons are not acted on here but raised as events carrying
 * the IMessageContent. Pointer handlers show and hide an options panel, and a border's slide-in
 * storyboard is cached in its Tag, started or resumed on load and stopped on unload.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System;
using was.droidtransfer.features.converters;
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.ux;

public partial class MessageContentImageDataTemplate : ResourceDictionary
{
    public event EventHandler<IMessageContent>? OnRequestSaveImageFromMessageContent;
    public event EventHandler<IMessageContent>? OnRequestPreviewImageInMessageContent;

    public MessageContentImageDataTemplate()
    {
      this.InitializeComponent();
    }

    private async void Image_Loaded(object sender, RoutedEventArgs e)
    {
        // Loaded can arrive before DataContextChanged has created a loader, so one is made here
        // from the current content.
        if (sender is Image loadedImage && loadedImage.Tag == null && loadedImage.DataContext is IMessageContent loadedContent)
        {
            loadedImage.Tag = new MessageContentLoader(loadedContent);
        }
        if (sender is Image image && image.Tag is MessageContentLoader imageRef)
        {
            // GIFs skip the thumbnail read and go straight to the full content; the test ignores
            // case, so "clip.GIF" also matches.
            bool shouldExtractThumbnail = !imageRef.Content.FileName.EndsWith(".gif", StringComparison.InvariantCultureIgnoreCase);
            byte[]? thumbnailData = shouldExtractThumbnail ? await imageRef.ReadBytesAsync(800) : null;
            // A null or empty thumbnail falls back to the whole content; if that is empty too the
            // Image keeps no Source.
            if (thumbnailData == null || thumbnailData.Length == 0)
            {
                if (await imageRef.LoadContentAsync() is byte[] imageData && imageData != null && imageData.Length > 0)
                {
                    thumbnailData = imageData;
                }
                else
                {
                    return;
                }
            }
            
            // After the awaits, the Image may have been given new content and a new loader, so the
            // Source is set only if the Tag still holds the loader that was read.
            if (new ByteArrayToBitmapImageConverter().Convert(thumbnailData, typeof(ImageSource), null, null) is ImageSource source && source != null && image.Tag == imageRef)
            {
                image.Source = source;
            }
        }
    }

    private void ImageItem_DataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args)
    {
        if (sender is not Image img)
            return;

        if (img.DataContext is IMessageContent dataContent)
        {
            if (img.Tag is MessageContentLoader imgRef)
            {
                // The same content instance keeps its loader and current Source, so nothing is
                // reloaded.
                if (ReferenceEquals(imgRef.Content, dataContent))
                {
                    return; // No change
                }

                // The old loader is disposed and the Source cleared so the previous content's
                // picture does not stay on the reused Image.
                imgRef.Dispose();
                imgRef = new MessageContentLoader(dataContent);
                img.Source = null;
                img.Tag = imgRef;
                return;
            }

            img.Source = null;
            img.Tag = new MessageContentLoader(dataContent);
        } else
        {
            // When the DataContext is no longer IMessageContent, for example null, the loader is
            // released and the Tag emptied.
            if (img.Tag is MessageContentLoader imgRef)
            {
                imgRef.Dispose();
                img.Tag = null;
            }
        }
    }

    private void Image_Unloaded(object sender, RoutedEventArgs e)
    {
        // The IsDisposed check keeps an already disposed loader from being disposed a second time.
        if (sender is Image image && image.Tag is MessageContentLoader imageRef && imageRef.IsDisposed == false)
        {
            imageRef.Dispose();
            image.Tag = null;
        }
    }

    private void MenuSaveImageAsFile_Click(object sender, RoutedEventArgs e)
    {
        // Menu items carry their content in Tag, whereas the button handlers below read it from
        // DataContext.
        if (e.OriginalSource is MenuFlyoutItem flyoutItem && flyoutItem.Tag is IMessageContent messageContent)
        {
            this.OnRequestSaveImageFromMessageContent?.Invoke(this, messageContent);
        }
    }

    private void MenuPreviewImage_Click(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is MenuFlyoutItem flyoutItem && flyoutItem.Tag is IMessageContent messageContent)
        {
            this.OnRequestPreviewImageInMessageContent?.Invoke(this, messageContent);
            return;
        }


        // Fallback for sources that are not tagged menu items: the raising element's DataContext
        // supplies the content.
        if (e.OriginalSource is FrameworkElement fe && fe.DataContext is IMessageContent dataContent)
        {
            this.OnRequestPreviewImageInMessageContent?.Invoke(this, dataContent);
        }
    }

    private void RootItem_PointerEntered(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        // FindName looks up the panel by name in the grid's namescope; if it is missing or not a
        // Border, nothing changes.
        if (sender is Grid grid && grid.FindName("OptionsPanel") is Border panel)
        {
            panel.Visibility = Visibility.Visible;
        }
    }

    private void RootItem_PointerExited(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
    {
        if (sender is Grid grid && grid.FindName("OptionsPanel") is Border panel)
        {
            panel.Visibility = Visibility.Collapsed;
        }
    }

    private void MenuSaveAsFile_Click(object sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.DataContext is IMessageContent messageContent)
        {
            this.OnRequestSaveImageFromMessageContent?.Invoke(this, messageContent);
        }
    }

    private void MenuPreviewFile_Click(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement fe && fe.DataContext is IMessageContent messageContent)
        {
            this.OnRequestPreviewImageInMessageContent?.Invoke(this, messageContent);
        }
    }

    private void RootItem_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Border panel)
            return;
        
        if (panel.Tag is Microsoft.UI.Xaml.Media.Animation.Storyboard storyboard)
        {
            // An active storyboard was paused, so it is resumed; any other state restarts it from
            // the beginning.
            if (storyboard.GetCurrentState() == Microsoft.UI.Xaml.Media.Animation.ClockState.Active)
            {
                storyboard.Resume();
            }
            else
            {
                storyboard.Begin();
            }
        }
        else
        {
            // The first load builds the animation and stores it in Tag, so later loads reuse it
            // instead of creating another.
            var gb = LoadingAnimations.CreateSlideFromBottomAnimation(panel);
            gb.Begin();
            panel.Tag = gb;
        }
    }

    private void RootItem_Unloaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Border panel)
            return;

        if (panel.Tag is not Microsoft.UI.Xaml.Media.Animation.Storyboard storyboard)
            return;
        
        // Stop is called only if the storyboard is not already stopped.
        if (storyboard.GetCurrentState() != Microsoft.UI.Xaml.Media.Animation.ClockState.Stopped)
        {
            storyboard.Stop();
        }
    }
}
