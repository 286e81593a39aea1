/*
 * Replaces a placeholder in a message's image template with the loaded image the first time the
 * placeholder is pressed, then adds save and preview controls to it. The pressed Border's
 * DataContext supplies the message content, and its parent Grid is the host the new elements go
 * into. The image, its context menu and an overlay of buttons all carry that content in their Tag.
 * Their click handlers read the Tag and pass the content to the page through the two public
 * events. The page does the actual save or preview work.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Linq;

namespace was.droidtransfer.features.messaging.ux
{
	public partial class MessageContentImageCTLDataTemplate : ResourceDictionary
	{
		/// <summary>
		/// Raised with the content to save, from the save menu item, the save button, or a Button
		/// whose DataContext is the content.
		/// </summary>
		public event EventHandler<data.IMessageContent> OnRequestSaveImageFromMessageContent;

		/// <summary>
		/// Raised with the content to preview, on double-tapping the image or from the second menu
		/// item and button.
		/// </summary>
		public event EventHandler<data.IMessageContent> OnRequestPreviewImageInMessageContent;

		public MessageContentImageCTLDataTemplate()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Needs sender to be a Border whose DataContext is an IMessageContent and whose Parent is
		/// a Grid; otherwise the press is ignored and the handler stays attached.
		/// </summary>
		private async void ImageContentBorder_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
		{
			if (sender is not Border border)
				return;

			var content = border.DataContext as data.IMessageContent;
			if (content is null)
				return;

			Grid parentGrid = border.Parent as Grid;
			if (parentGrid is not Grid grid)
				return;

			// Detached before the await, so pressing again while the bytes load does not start a
			// second load. After a failed load it is not reattached, so later presses do nothing.
			border.PointerPressed -= this.ImageContentBorder_PointerPressed;

			var content_bytes = await content.GetContentAsync(2);
			// Null or zero-length content leaves the placeholder in place and sets the first
			// TextBlock in its StackPanel child to "...".
			if (content_bytes is not byte[] bytes || bytes.Length == 0)
			{
				if (border.Child is StackPanel loading_panel)
				{
					var loading_label = loading_panel.Children.OfType<TextBlock>().FirstOrDefault();

					if (loading_label is not null)
						loading_label.Text = "...";
				}

				return;
			}

			// If the converter returns anything other than a BitmapImage, the placeholder stays
			// and shows the same "..." text as when no bytes arrive.
			if (new was.droidtransfer.features.converters.ByteArrayToBitmapImageConverter().Convert(bytes, typeof(Microsoft.UI.Xaml.Media.Imaging.BitmapImage), string.Empty, string.Empty) is not Microsoft.UI.Xaml.Media.Imaging.BitmapImage image)
			{
				if (border.Child is StackPanel loading_panel)
				{
					var loading_label = loading_panel.Children.OfType<TextBlock>().FirstOrDefault();

					if (loading_label is not null)
						loading_label.Text = "...";
				}

				return; 
			}

			// The placeholder is removed only after the image is known to be valid, so a failure
			// never leaves the grid empty.
			grid.Children.Remove(border);

			var image_box = new Image()
			{
				Source = image,
				Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform
			};

			image_box.DoubleTapped += (object s, Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs e) =>
			{
				this.OnRequestPreviewImageInMessageContent?.Invoke(this, content);
			};

			var flyout = new MenuFlyout();

			var save_flyout_item = new MenuFlyoutItem()
			{
				Text = Messages.MessagingSaveImage,
				Tag = content,
				Icon = new FontIcon() { Glyph = "\uE723" }
			};

			save_flyout_item.Click += this.MenuFlyOutItemSaveTaggedImage_Click;
			flyout.Items.Add(save_flyout_item);


			var copy_flyout_item = new MenuFlyoutItem()
			{
				Text = Messages.MessagingPreviewImage,
				Tag = content,
				Icon = new FontIcon() { Glyph = "\uE8C8" }
			};

			copy_flyout_item.Click += this.MenuFlyOutItemCopyImageToClipboard_Click;
			flyout.Items.Add(copy_flyout_item);

			image_box.ContextFlyout = flyout;

			grid.Children.Add(image_box);

			var action_container = new Border()
			{
				HorizontalAlignment = HorizontalAlignment.Right,
				VerticalAlignment = VerticalAlignment.Top,
				Background = new Microsoft.UI.Xaml.Media.SolidColorBrush((Windows.UI.Color)Application.Current.Resources["SystemAccentColorDark3"]),
				Padding = new Thickness(3),
				Margin = new Thickness(5),
				CornerRadius = new CornerRadius(6)
			};

			var inner_panel = new StackPanel()
			{
				Orientation = Microsoft.UI.Xaml.Controls.Orientation.Horizontal
			};

			var save_button = new Button()
			{
				BorderThickness = new Thickness(0),
				Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
				CornerRadius = new CornerRadius(4, 0, 0, 4),
				Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush((Windows.UI.Color)Application.Current.Resources["TextFillColorPrimary"]),
				Tag = content,
				Content = new FontIcon() { Glyph = "\uE723" }
			};

			var save_tooltip = new ToolTip()
			{
				Content = Messages.MessagingSaveImage,
			};

			save_button.Click += this.MenuFlyOutItemSaveTaggedImage_Click;
			ToolTipService.SetToolTip(save_button, save_tooltip);

			var seperator = new AppBarSeparator();

			var copy_button = new Button()
			{
				BorderThickness = new Thickness(0),
				Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
				CornerRadius = new CornerRadius(0, 4, 4, 0),
				Foreground = new Microsoft.UI.Xaml.Media.SolidColorBrush((Windows.UI.Color)Application.Current.Resources["TextFillColorPrimary"]),
				Tag = content,
				Content = new FontIcon() { Glyph = "\uE8C8" }
			};

			var copy_tooltip = new ToolTip()
			{
				Content = Messages.MessagingPreviewImage,
			};

			copy_button.Click += this.MenuFlyOutItemCopyImageToClipboard_Click;
			ToolTipService.SetToolTip(copy_button, copy_tooltip);

			inner_panel.Children.Add(save_button);
			inner_panel.Children.Add(seperator);
			inner_panel.Children.Add(copy_button);

			action_container.Child = inner_panel;
			// Added after image_box so it is the grid's last child. The enter and exit handlers
			// find it through LastOrDefault, so adding another child after it would break the show
			// and hide logic. It starts out visible and is first hidden on PointerExited.
			grid.Children.Add(action_container);

			// Shows the overlay only if the grid's last child is a Border, which is the case once
			// the image has loaded.
			grid.PointerEntered += (object s, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e) =>
			{
				if (s is not Grid g)
					return;

				if (g.Children.LastOrDefault() is not Border container)
					return;

				container.Visibility = Visibility.Visible;
			};

			grid.PointerExited += this.ImageContentBorder_PointerExited;
		}

		/// <summary>
		/// Collapses the overlay Border that PointerEntered shows, using the same last-child
		/// lookup.
		/// </summary>
		private void ImageContentBorder_PointerExited(object s, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
		{
			if (s is not Grid grid)
				return;

			if (grid.Children.LastOrDefault() is not Border container)
				return;

			container.Visibility = Visibility.Collapsed;
		}

		private void MenuFlyOutItemSaveImageToFile_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;
			if (button == null)
				return;

			var xItem = button.DataContext as data.IMessageContent;
			if (xItem == null)
				return;

			this.OnRequestSaveImageFromMessageContent?.Invoke(this, xItem);
		}

		/// <summary>
		/// Shared by the save menu item and the save button. Any FrameworkElement sender works,
		/// because the content is read from Tag rather than DataContext.
		/// </summary>
		private void MenuFlyOutItemSaveTaggedImage_Click(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element == null)
				return;

			var xItem = element.Tag as data.IMessageContent;
			if (xItem == null)
				return;

			this.OnRequestSaveImageFromMessageContent?.Invoke(this, xItem);
		}

		/// <summary>
		/// Shared by the second menu item and button. It raises the preview event, not a save.
		/// </summary>
		private void MenuFlyOutItemCopyImageToClipboard_Click(object sender, RoutedEventArgs e)
		{
			var element = sender as FrameworkElement;
			if (element == null)
				return;

			var xItem = element.Tag as data.IMessageContent;
			if (xItem == null)
				return;

			this.OnRequestPreviewImageInMessageContent?.Invoke(this, xItem);
		}


	}
}
