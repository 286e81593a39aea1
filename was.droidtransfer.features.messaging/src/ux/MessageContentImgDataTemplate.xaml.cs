/*
 * Turns a placeholder border for a message's video into an inline player on first press. The press
 * handler looks for the clip on disk, or fetches it through the content object. It does this
 * either as raw bytes written to a file or, for newer helper versions, as a download to a prepared
 * path, with status text shown while the download runs. It then swaps the border in its parent
 * grid for a VideoFileViewerControl with a context menu and a hover overlay of two buttons. Menu
 * items and buttons carry the content in Tag, and their clicks raise the save or preview event
 * with this dictionary as sender.
 */
using System;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.UI;
using was.android.communication.client;
using was.droidtransfer;
using was.droidtransfer.features.data;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.controls;

namespace was.droidtransfer.features.messaging.ux
{
    /// <summary>
    /// Video Content - Message Content handles this.
    /// </summary>
    public partial class MessageContentVideoCTLDataTemplate : ResourceDictionary
    {        
        /// <summary>
        /// Raised with the message content when the user asks to save the video from the menu item
        /// or overlay button; ReadFileIconCTL_OnClick raises it too.
        /// </summary>
        public event EventHandler<IMessageContent> OnRequestSaveVideoFromMessageContent;
        /// <summary>
        /// Raised with the message content when the user asks for a preview, from either the menu
        /// item or the overlay button.
        /// </summary>
        public event EventHandler<IMessageContent> OnRequestPreviewVideoInMessageContent;

        public MessageContentVideoCTLDataTemplate()
        {
            // Loads the XAML markup paired with this partial class.
            this.InitializeComponent();
        }

        /// <summary>
        /// Needs a Border whose DataContext is IMessageContent and whose parent is a Grid;
        /// otherwise nothing happens. Failure paths write to the first TextBlock inside the
        /// border's StackPanel child, if there is one, and return with the border left in place.
        /// </summary>
        private async void OnVideoCTL_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            var control = sender as Border;
            {
                if (control?.DataContext is IMessageContent content)
                {
                    if (control?.Parent is Grid wrapper)
                    {

                        // Detached before the first await so that further presses during the fetch
                        // do not start a second one. It is never reattached, so a return on
                        // failure leaves the border without this handler.
                        control.PointerPressed -= OnVideoCTL_PointerPressed;

                        // A non-null path means the file already exists locally, which skips every
                        // fetch step and goes straight to building the player.
                        string? fileToDisplay = await StorageFileHelper.GetExistingFilePathAsync(content.FileName);
                        if (fileToDisplay == null)
                        {
                            // Helper versions below 5.11 take the byte path; 5.11 and later
                            // download to a file, with progress when available.
                            if (AndroidClient.HelperVersion < 5.11)
                            {
                                // A null or empty result skips the write and leaves fileToDisplay
                                // null, which the check after this branch turns into the error
                                // text.
                                if ((await content.GetContentAsync(2)) is byte[] bvideoPreview && bvideoPreview.Length > 0)
                                {
                                    // Writes the bytes under the content's file name; a null
                                    // result signals that the write did not succeed.
                                    string? srawVideo = await StorageFileHelper.WriteBytesToFileAsync(bvideoPreview, content.FileName);
                                    if (srawVideo == null)
                                    {
                                        if (control.Child is StackPanel panelerr && panelerr.Children.OfType<TextBlock>().FirstOrDefault() is TextBlock err)
                                        {
                                            err.Text = "...";
                                        }
                                        return;
                                    }
                                    fileToDisplay = srawVideo;
                                }
                            }
                            else
                            {
                                // Prepares the target file and returns its path, or null when it
                                // cannot.
                                string? readPath = await StorageFileHelper.CreateFileAndGetPathAsync(content.FileName);
                                if (readPath == null)
                                {
                                    if (control.Child is StackPanel panelerr && panelerr.Children.OfType<TextBlock>().FirstOrDefault() is TextBlock err)
                                    {
                                        err.Text = "...";
                                    }
                                    return;
                                }

                                // Progress is reported only when the content also implements
                                // IReportProgress; otherwise the download runs without status
                                // updates.
                                IReportProgress? progress = content as IReportProgress;
                                ProgressEventHandler progressHandler = (object? s, ProgressEventArgs args) =>
                                {
                                    try
                                    {
                                        // The update is queued on the control's dispatcher queue
                                        // so the TextBlock is only touched on its UI thread. If
                                        // the queue is null, the update is dropped.
                                        control.DispatcherQueue?.TryEnqueue(() =>
                                        {
                                            // Shows each status string in the first TextBlock of
                                            // the border's StackPanel, the same one used for error
                                            // text.
                                            if ((control.Child as StackPanel)?.Children.OfType<TextBlock>().FirstOrDefault() is TextBlock status)
                                            {
                                                status.Text = args.Status;
                                            }
                                        });
                                    }
                                    catch (OperationCanceledException)
                                    {
                                    }
                                    catch (Exception)
                                    {
                                    }
                                };
                                if (progress != null)
                                {
                                    progress.Progressed += progressHandler;
                                }

                                bool isDownloadedFile = false;

                                try
                                {
                                    // An exception from the download is treated the same as a
                                    // false result.
                                    isDownloadedFile = await content.DownloadToFileAsync(readPath);
                                }
                                catch
                                {
                                    isDownloadedFile = false;
                                }
                                finally
                                {
                                    if (progress != null)
                                    {
                                        // Unsubscribed in finally, so the content keeps no
                                        // reference to this handler after either success or
                                        // failure.
                                        progress.Progressed -= progressHandler;
                                    }
                                }

                                if (!isDownloadedFile)
                                {
                                    if (control.Child is StackPanel error && error.Children.OfType<TextBlock>().FirstOrDefault() is TextBlock err)
                                    {
                                        err.Text = "...";
                                    }
                                    return;
                                }

                                fileToDisplay = readPath;
                            }
                        }

                        // Can only be null here from the byte path, when the content returned no
                        // bytes.
                        if (fileToDisplay == null)
                        {
                            if (control.Child is StackPanel panelerr && panelerr.Children.OfType<TextBlock>().FirstOrDefault() is TextBlock err)
                            {
                                err.Text = "...";
                            }
                            return;
                        }

                        // The placeholder is removed before the player and overlay are added, so
                        // the overlay ends up as the grid's last child, which the hover handlers
                        // rely on.
                        wrapper.Children.Remove(control);

                        // Starts playing from the local file as soon as it is placed, with compact
                        // controls.
                        VideoFileViewerControl frame = new VideoFileViewerControl() { AutoPlay = true, AreControlsCompact = true, FilePath = fileToDisplay };

                        // Context menu on the player offering save and preview; each item's Tag
                        // holds the content that the click handlers read back.
                        var menu = new MenuFlyout();

                        var _menuSaveVideo = new MenuFlyoutItem()
                        {
                            Text = Messages.MessagingSaveVideo,
                            Tag = content,
                            Icon = new FontIcon()
                            {
                                Glyph = Glyphs.VIDEO
                            }
                        };
                        _menuSaveVideo.Click += ReadFileIconCTL_OnRequestSaveVideoFromMessageContent;
                        menu.Items.Add(_menuSaveVideo);
                        var _menuShowWindow = new MenuFlyoutItem()
                        {
                            Text = Messages.MessagingPreviewVideo,
                            Tag = content,
                            Icon = new FontIcon()
                            {
                                Glyph = Glyphs.FULLSCREEN
                            }
                        };
                        _menuShowWindow.Click += ReadFileIconCTL_OnRequestPreviewVideoInMessageContent;
                        menu.Items.Add(_menuShowWindow);

                        frame.ContextFlyout = menu;

                        wrapper.Children.Add(frame);

                        // Overlay in the top right corner holding the save and preview buttons.
                        // Its background comes from the Overlay application resource, which must
                        // hold a Color or the cast throws.
                        Border border = new Border()
                        {
                            HorizontalAlignment = HorizontalAlignment.Right,
                            VerticalAlignment = VerticalAlignment.Top,
                            Background = new SolidColorBrush((Color)Application.Current.Resources["Overlay"]),
                            Padding = new Microsoft.UI.Xaml.Thickness(3),
                            Margin = new Microsoft.UI.Xaml.Thickness(5),
                            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(6),
                        };
                        StackPanel button_wrapper = new StackPanel() { Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal };
                        // The left button is rounded only on its left corners and the right button
                        // only on its right, so together with the separator they read as one
                        // segmented control.
                        Button _btnReadImage = new Button()
                        {
                            BorderThickness = new Microsoft.UI.Xaml.Thickness(0),
                            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(4, 0, 0, 4),
                            Foreground = new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["HighlightBright"]),
                            Tag = content,
                            Content = new FontIcon()
                            {
                                Glyph = Glyphs.VIDEO
                            }
                        };
                        ToolTip _tipReadImage = new ToolTip()
                        {
                            Content = Messages.MessagingSaveVideo
                        };
                        // Uses the same handler as the save menu item, which reads the content
                        // from Tag.
                        _btnReadImage.Click += ReadFileIconCTL_OnRequestSaveVideoFromMessageContent;
                        ToolTipService.SetToolTip(_btnReadImage, _tipReadImage);
                        AppBarSeparator sep = new AppBarSeparator();
                        Button _btnCollapseImage = new Button()
                        {
                            BorderThickness = new Microsoft.UI.Xaml.Thickness(0),
                            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                            CornerRadius = new Microsoft.UI.Xaml.CornerRadius(0, 4, 4, 0),
                            Foreground = new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["HighlightBright"]),
                            Tag = content,
                            Content = new FontIcon()
                            {
                                Glyph = Glyphs.FULLSCREEN
                            }
                        };
                        ToolTip _tipCollapseImage = new ToolTip()
                        {
                            Content = Messages.MessagingPreviewVideo
                        };
                        _btnCollapseImage.Click += ReadFileIconCTL_OnRequestPreviewVideoInMessageContent;
                        ToolTipService.SetToolTip(_btnCollapseImage, _tipCollapseImage);

                        button_wrapper.Children.Add(_btnReadImage);
                        button_wrapper.Children.Add(sep);
                        button_wrapper.Children.Add(_btnCollapseImage);

                        border.Child = button_wrapper;

                        wrapper.Children.Add(border);
                        // Hover toggles the grid's last child, the overlay just added. The overlay
                        // stays visible until the pointer first leaves the grid.
                        wrapper.PointerEntered += OnVideoCTL_PointerEntered;
                        wrapper.PointerExited += OnVideoCTL_PointerExited;
                    }

                }

            }
        }

        /// <summary>
        /// Reads the content back from the Tag of whichever menu item or button was clicked and
        /// raises the preview event with this dictionary as sender. A sender without an
        /// IMessageContent tag is ignored.
        /// </summary>
        private void ReadFileIconCTL_OnRequestPreviewVideoInMessageContent(object sender, RoutedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control != null)
            {
                var content = control.Tag as IMessageContent;
                if (content != null)
                {
                    OnRequestPreviewVideoInMessageContent?.Invoke(this, content);
                }
            }
        }

        /// <summary>
        /// Same pattern as the preview handler, but raises the save event.
        /// </summary>
        private void ReadFileIconCTL_OnRequestSaveVideoFromMessageContent(object sender, RoutedEventArgs e)
        {
            var control = sender as FrameworkElement;
            if (control != null)
            {
                var content = control.Tag as IMessageContent;
                if (content != null)
                {
                    OnRequestSaveVideoFromMessageContent?.Invoke(this, content);
                }
            }
        }

        /// <summary>
        /// Shows the overlay when the pointer enters the grid; does nothing if the last child is
        /// not a Border.
        /// </summary>
        private void OnVideoCTL_PointerEntered(object sender, PointerRoutedEventArgs e)
        {
            var wrapper = sender as Grid;
            if (wrapper != null)
            {
                if (wrapper.Children.LastOrDefault() is Border border)
                {
                    border.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Collapses the overlay when the pointer leaves the grid, leaving only the player visible.
        /// </summary>
        private void OnVideoCTL_PointerExited(object sender, PointerRoutedEventArgs e)
        {
            var wrapper = sender as Grid;
            if (wrapper != null)
            {
                if (wrapper.Children.LastOrDefault() is Border border)
                {
                    border.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Unlike the Tag-based handlers, takes the content from the button's DataContext, then
        /// raises the save event.
        /// </summary>
        private void ReadFileIconCTL_OnClick(object sender, RoutedEventArgs e)
        {
            var control = sender as Button;
            if (control != null)
            {
                var content = control.DataContext as IMessageContent;
                if (content != null)
                {
                    OnRequestSaveVideoFromMessageContent?.Invoke(this, content);
                }
            }
        }
    }
}
