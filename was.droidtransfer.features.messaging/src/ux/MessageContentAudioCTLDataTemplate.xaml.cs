using was.droidtransfer.features;
using was.droidtransfer.features.controls;
using was.droidtransfer.features.messaging.data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace was.droidtransfer.features.messaging.ux
{
    /// <summary>
    /// Defines a data template for displaying audio message content.
    /// </summary>
    public partial class MessageContentAudioCTLDataTemplate : ResourceDictionary
    {
        public event EventHandler<IMessageContent>? OnRequestSaveAudioFromMessageContent;

        /// <summary>
        /// Creates a new ResourceDictionary containing the data template
        /// to display audio message content.
        /// </summary>
        public MessageContentAudioCTLDataTemplate()
        {
            this.InitializeComponent();
        }

        private async void MessageAttachmentAudioFile_OnPointerPressed(object sender, PointerRoutedEventArgs e)
        {
#if DEBUG
            Debug.WriteLine("MessageContentAudioCTLDataTemplate > MessageAttachmentAudioFile_OnPointerPressed");
#endif

            if (sender is Border border)
            {
                if (border.DataContext is IMessageContent messageContent && border.Parent is Grid parentGrid)
                {
                    border.PointerPressed -= MessageAttachmentAudioFile_OnPointerPressed;

                    String? filePath = await StorageFileHelper.GetExistingFilePathAsync(messageContent.FileName);
                    if (filePath is null)
                    {
                        filePath = await StorageFileHelper.CreateFileAndGetPathAsync(messageContent.FileName);
                        if (filePath is null)
                        {
                            if (border.Child is StackPanel stackPanel && stackPanel.Children.OfType<TextBlock>().FirstOrDefault() is { } textBlock)
                            {
                                textBlock.Text = "...";
                            }

                            return;
                        }

                        bool savedAudioClip = await messageContent.DownloadToFileAsync(filePath, default);
                        if (!savedAudioClip)
                        {
                            if (border.Child is StackPanel stackPanel && stackPanel.Children.OfType<TextBlock>().FirstOrDefault() is { } textBlock)
                            {
                                textBlock.Text = "...";
                            }

                            return;
                        }
                    }

                    parentGrid.Children.Remove(border);

                    AudioFileViewerUserControl controlUc = new AudioFileViewerUserControl
                    {
                        Height = parentGrid.Height, AutoPlay = true, FilePath = filePath
                    };

                    MenuFlyout menuFlyout = new MenuFlyout();
                    MenuFlyoutItem menuFlyoutItem = new MenuFlyoutItem
                    {
                        Text = Messages.String_FormMain_Message_Menu_Save,
                        Tag = messageContent,
                        Icon = new FontIcon { Glyph = "\uE896" },
                    };
                    menuFlyoutItem.Click += MessageContentSaveOption_OnClick;
                    menuFlyout.Items.Add(menuFlyoutItem);
                    controlUc.ContextFlyout = menuFlyout;

                    parentGrid.Children.Add(controlUc);

                    Border saveOptionOverlayBorder = new Border
                    {
                        HorizontalAlignment = HorizontalAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top,
                        Background = new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["DeviceMessageBackgroundColor"]),
                        Padding = new Thickness(3),
                        Margin = new Thickness(5),
                        CornerRadius = new CornerRadius(6),
                    };
                    StackPanel optionsStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    Button saveOptionButton = new Button
                    {

                        BorderThickness = new Thickness(0),
                        Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
                        CornerRadius = new CornerRadius(4, 0, 0, 4),
                        Foreground = new SolidColorBrush((Windows.UI.Color)Application.Current.Resources["DeviceFileColor"]),
                        Tag = messageContent,
                        Content = new FontIcon { Glyph = "\uE896" },
                    };
                    ToolTip toolTip = new ToolTip
                    {
                        Content = Messages.String_FormMain_Message_Menu_Save
                    };
                    saveOptionButton.Click += MessageContentSaveOption_OnClick;
                    ToolTipService.SetToolTip(saveOptionButton, toolTip);
                    optionsStackPanel.Children.Add(saveOptionButton);
                    saveOptionOverlayBorder.Child = optionsStackPanel;

                    parentGrid.Children.Add(saveOptionOverlayBorder);

                    parentGrid.PointerEntered += MessageContentImg_OnPointerEntered;

                    parentGrid.PointerExited += MessageContentImg_OnPointerExited;
                }
            }
        }

        private void MessageContentSaveOption_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement element && element.Tag is IMessageContent messageContent)
            {
                OnRequestSaveAudioFromMessageContent?.Invoke(this, messageContent);
            }
        }

        private void MessageContentImg_OnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Grid parentGrid && parentGrid.Children.LastOrDefault() is Border border)
            {
                border.Visibility = Visibility.Visible;
            }
        }

        private void MessageContentImg_OnPointerExited(object sender, PointerRoutedEventArgs e)
        {
            if (sender is Grid parentGrid && parentGrid.Children.LastOrDefault() is Border border)
            {
                border.Visibility = Visibility.Collapsed;
            }
        }

        private void MessageContentOptionSave_OnClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button saveOptionButton && saveOptionButton.Tag is IMessageContent messageContent)
            {
                OnRequestSaveAudioFromMessageContent?.Invoke(this, messageContent);
            }
        }
    }
}
