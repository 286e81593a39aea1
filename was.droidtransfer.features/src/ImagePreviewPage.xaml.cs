/*
 * Previews a list of items one at a time inside a WinUI page: images go into a scroll viewer, and
 * videos are handed to a video preview control. Callers fill the list through the
 * SetPreviewImageSource(s)Async overloads, which replace it and show the first entry; the Previous
 * and Next buttons move through it via DisplaySelected. Each selection cancels the earlier load
 * under loadingImageLock and takes a fresh token, so work from an earlier selection checks that
 * token and stops. Video paths are fetched on a background task and applied through the
 * DispatcherQueue. ButtonToggleResolution_Click sizes the image either to fit the viewport or to
 * its pixel size, and InitializeColors swaps implicit styles to recolor text and icons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using was.droidtransfer.features.controls;
using was.droidtransfer.features.data;
using Windows.Storage.Streams;
using Windows.UI;

using Colors = Microsoft.UI.Colors;
using ristext = was.resources.text;

namespace was.droidtransfer.features
{
	public sealed partial class ImagePreviewPage : Page, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The client is held statically on ClientFilePreviewImage, so setting it here affects
		/// every page instance and every preview later built from a client file.
		/// </summary>
		public static was.android.communication.client.AndroidClient AndroidClient
		{
			get => ClientFilePreviewImage.AndroidClient;
			set => ClientFilePreviewImage.AndroidClient = value;
		}

		/// <summary>
		/// Bound through the page's own DataContext; the setter raises PropertyChanged only when
		/// the reference actually changes.
		/// </summary>
		private IPreviewImage displayedPreviewImage;
		public IPreviewImage DisplayedPreviewImage
		{
			get => displayedPreviewImage;
			set
			{
				if (displayedPreviewImage == value)
					return;

				displayedPreviewImage = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayedPreviewImage)));
			}
		}

		/// <summary>
		/// Set by InitializeColors so that bindings can follow the current text and icon color.
		/// </summary>
		private Color themeTextColor;
		public Color ThemeTextColor
		{
			get => themeTextColor;
			set
			{
				if (themeTextColor == value)
					return;

				themeTextColor = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThemeTextColor)));
			}
		}

		/// <summary>
		/// ImageHeight and ImageWidth publish the pixel size of the shown bitmap; they are only
		/// updated at the end of ButtonToggleResolution_Click.
		/// </summary>
		private int imageHeight = 0;
		public int ImageHeight
		{
			get => imageHeight;
			set
			{
				if (imageHeight == value)
					return;

				imageHeight = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageHeight)));
			}
		}

		private int imageWidth = 0;
		public int ImageWidth
		{
			get => imageWidth;
			set
			{
				if (imageWidth == value)
					return;

				imageWidth = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageWidth)));
			}
		}

		/// <summary>
		/// images is walked by selectedIndex. lastImageChanged lets LoadMediaFileAsync notice that
		/// another selection or Close happened during its fetch. selectedImage is set only after a
		/// video preview succeeds and gates SetInfoText. The lock guards swapping the token source.
		/// </summary>
		private readonly List<IPreviewImage> images = new List<IPreviewImage>();
		private int selectedIndex;
		private DateTime lastImageChanged;
		private IPreviewImage selectedImage;
		private readonly object loadingImageLock = new object();
		private CancellationTokenSource loadingImageCancellationTokenSource;

		public ImagePreviewPage()
		{
			// The DataContext is set before InitializeComponent so the XAML bindings resolve
			// against this page's properties from the start.
			this.DataContext = this;
			InitializeComponent();
			InitializeColors(Colors.White);
			// Re-applies the fit or pixel sizing whenever the page is resized.
			this.SizeChanged += ImagePreviewPageSizeChanged;
		}

		private void ImagePreviewPageSizeChanged(object sender, SizeChangedEventArgs e)
		{
			ButtonToggleResolution_Click();
		}

		/// <summary>
		/// Updating lastImageChanged makes any video fetch still running see a mismatch and delete
		/// its file instead of showing it. selectedImage is left as it was, so SetInfoText forwards
		/// a null text if a video had been shown.
		/// </summary>
		public void Close()
		{
			lock (loadingImageLock)
			{
				CancelLoadingImage();
			}

			this.Visibility = Visibility.Collapsed;
			image.Source = null;
			images.Clear();
			lastImageChanged = DateTime.UtcNow;
			DisplayedPreviewImage = null;
			buttonPrevious.Visibility = Visibility.Collapsed;
			buttonNext.Visibility = Visibility.Collapsed;
			SetInfoText();
		}

		/// <summary>
		/// When no image has been selected, this does nothing.
		/// </summary>
		private void SetInfoText(string text = null)
		{
			IPreviewImage previewImage = selectedImage;

			if (previewImage == null)
				return;

			videoPreview.SetInfoText(text);
		}

		public async Task SetPreviewImageSourceAsync(IClientFile clientFile)
		{
			// The single-item overloads wrap their argument in a one-element array and reuse the
			// list versions.
			await SetPreviewImageSourcesAsync(new IClientFile[] { clientFile });
		}

		public async Task SetPreviewImageSourceAsync(BitmapImage bitmapImage)
		{
			await SetPreviewImageSourcesAsync(new PreviewImageItem[] { new PreviewImageItem(bitmapImage) });
		}

		public async Task SetPreviewImageSourcesAsync(IEnumerable<IClientFile> clientFiles)
		{
			// For empty input the list ends up empty and DisplaySelected(0) returns at once, so
			// the page is neither shown nor cleared.
			images.Clear();
			images.AddRange(clientFiles.Select(i => new ClientFilePreviewImage(i)));
			await DisplaySelected(0);
		}

		public async Task SetPreviewImageSourcesAsync(IEnumerable<IPreviewImage> previewImages)
		{
			images.Clear();
			images.AddRange(previewImages);
			await DisplaySelected(0);
		}

		private async Task DisplaySelected(int nextSelectedIndex = 0)
		{
			// An out-of-range index changes nothing. This makes Previous at index 0 and Next at
			// the last index no-ops.
			if (nextSelectedIndex < 0 || nextSelectedIndex >= images.Count)
				return;

			CancellationToken cancellationToken;

			lock (loadingImageLock)
			{
				// The caller is inside the lock, as CancelLoadingImage requires. It runs while
				// DisplayedPreviewImage is still the previous item, so progress handlers come off
				// the old item.
				CancelLoadingImage();
				loadingImageCancellationTokenSource = new CancellationTokenSource();
				cancellationToken = loadingImageCancellationTokenSource.Token;
			}

			lastImageChanged = DateTime.UtcNow;
			selectedIndex = nextSelectedIndex;
			IPreviewImage previewImage = images[nextSelectedIndex];
			DisplayedPreviewImage = previewImage;
			image.Source = null;

			// Runs on the UI thread through the dispatcher. It rechecks the token because the
			// selection may have changed before it runs.
			void showInformation()
			{
				if (cancellationToken.IsCancellationRequested)
					return;

				imageFileLoadingPanel.Visibility = Visibility.Collapsed;
				imageFileLoadingInformation.Text = previewImage.ErrorText ?? ristext.MessageFilePreviewNotAvailable;
				imageFileLoadingInformation.Visibility = Visibility.Visible;
			}

			imageFileLoadingInformation.Visibility = Visibility.Collapsed;
			videoPreview.Visibility = Visibility.Collapsed;
			scrollViewer.Visibility = Visibility.Visible;
			UpdateNavigationButtons();
			imageFileLoadingProgress.Visibility = Visibility.Collapsed;
			imageFileLoadingProgress.Text = String.Empty;
			imageFileLoadingPanel.Visibility = Visibility.Visible;
			// For a video this passes its ErrorText. SetInfoText only acts once some video has
			// been loaded before and has set selectedImage.
			SetInfoText(previewImage.IsVideo ? previewImage.ErrorText : null);

			if (cancellationToken.IsCancellationRequested)
				return;

			if (this.Visibility == Visibility.Collapsed)
				this.Visibility = Visibility.Visible;

			try
			{
				if (previewImage.IsVideo)
				{
					// Videos are fetched on a background task and this method returns at once. The
					// loading panel stays up until showPreview or showInformation runs.
					toggleButtonShowImageAsSourceResolution.Visibility = Visibility.Collapsed;
					_ = Task.Run(() => LoadMediaFileAsync(previewImage, cancellationToken), cancellationToken);
					return;
				}

				toggleButtonShowImageAsSourceResolution.Visibility = Visibility.Visible;

				// The type of the result decides the handling: a stream, a ready BitmapImage, or a
				// string taken as a URI. A null result shows the not-available message.
				object media = await previewImage.GetImageSourceAsync(cancellationToken);

				if (media == null)
				{
					if (cancellationToken.IsCancellationRequested)
						return;

					this.DispatcherQueue.TryEnqueue(showInformation);
					return;
				}

				if (cancellationToken.IsCancellationRequested)
					return;

				if (media is IRandomAccessStream stream)
				{
					var streamImage = new BitmapImage();
					// WaitAsync lets a cancellation end the wait even if decoding has not
					// finished.
					await streamImage.SetSourceAsync(stream).AsTask().WaitAsync(cancellationToken);
					image.Source = streamImage;
					// The toggle is checked, meaning fit to viewport, when the image is larger
					// than the viewport in either direction. For example, 4000x3000 in a 1200x800
					// viewport is fitted, while 600x400 is shown at pixel size.
					toggleButtonShowImageAsSourceResolution.IsChecked = streamImage.PixelHeight > scrollViewer.ViewportHeight || streamImage.PixelWidth > scrollViewer.ViewportWidth;
				}
				else if (media is BitmapImage bitmapImage)
				{
					// A ready BitmapImage is always shown fitted, after a cancellable 10 ms delay.
					await Task.Delay(10, cancellationToken);
					scrollViewer.HorizontalScrollMode = ScrollMode.Disabled;
					scrollViewer.VerticalScrollMode = ScrollMode.Disabled;
					image.Stretch = Stretch.Uniform;
					image.Source = bitmapImage;
					toggleButtonShowImageAsSourceResolution.IsChecked = true;
				}
				else if (media is string uri)
				{
					var uriImage = new BitmapImage();
					uriImage.UriSource = new Uri(uri);
					image.Source = uriImage;
					toggleButtonShowImageAsSourceResolution.IsChecked = uriImage.PixelHeight > scrollViewer.ViewportHeight || uriImage.PixelWidth > scrollViewer.ViewportWidth;
				}
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch (COMException)
			{
				if (!cancellationToken.IsCancellationRequested)
					this.DispatcherQueue.TryEnqueue(showInformation);

				return;
			}
			catch (Exception)
			{
				if (!cancellationToken.IsCancellationRequested)
					this.DispatcherQueue.TryEnqueue(showInformation);

				return;
			}

			if (cancellationToken.IsCancellationRequested)
				return;

			// The image is sized only after its source is set, because the sizing reads the
			// bitmap's pixel size.
			ButtonToggleResolution_Click();
			imageFileLoadingPanel.Visibility = Visibility.Collapsed;
		}

		private async Task LoadMediaFileAsync(IPreviewImage previewImage, CancellationToken cancellationToken)
		{
			string filePath = null;

			void showInformation()
			{
				if (cancellationToken.IsCancellationRequested)
					return;

				imageFileLoadingPanel.Visibility = Visibility.Collapsed;
				imageFileLoadingInformation.Text = previewImage.ErrorText ?? ristext.MessageFilePreviewNotAvailable;
				imageFileLoadingInformation.Visibility = Visibility.Visible;
			}

			void showPreview()
			{
				if (cancellationToken.IsCancellationRequested || this.Visibility == Visibility.Collapsed)
					return;

				videoPreview.Visibility = Visibility.Visible;
				videoPreview.FilePath = filePath;
				scrollViewer.Visibility = Visibility.Collapsed;
				imageFileLoadingPanel.Visibility = Visibility.Collapsed;
			}

			DateTime imageChanged = DateTime.UtcNow;
			// The timestamp is taken after DisplaySelected set its own, so it only changes again
			// if a later selection or Close happens during the fetch.
			lastImageChanged = imageChanged;

			var reportProgress = previewImage as IReportProgress;

			if (reportProgress != null)
				reportProgress.Progressed += ReportFileProgress;

			// Any result that is not a string counts as failure.
			filePath = await previewImage.GetImageSourceAsync(cancellationToken) as string;

			if (filePath == null)
			{
				if (reportProgress != null)
					reportProgress.Progressed -= ReportFileProgress;

				if (cancellationToken.IsCancellationRequested)
					return;

				this.DispatcherQueue.TryEnqueue(showInformation);
				return;
			}

			if (reportProgress != null)
				reportProgress.Progressed -= ReportFileProgress;

			if (lastImageChanged != imageChanged)
			{
				// A stale download is deleted rather than shown. Errors while deleting are
				// ignored.
				try
				{
					File.Delete(filePath);
				}
				catch (Exception)
				{
				}

				return;
			}

			if (cancellationToken.IsCancellationRequested)
				return;

			// Setting this enables SetInfoText for later selections.
			selectedImage = previewImage;
			this.DispatcherQueue.TryEnqueue(showPreview);
		}

		private void ReportFileProgress(object sender, ProgressEventArgs e)
		{
			// Progress may be raised off the UI thread, so the text update is queued on the
			// control's dispatcher.
			imageFileLoadingProgress.DispatcherQueue?.TryEnqueue(() =>
			{
				imageFileLoadingProgress.Text = ristext.Downloading + " ... " + e.Status;
				imageFileLoadingProgress.Visibility = Visibility.Visible;
			});
		}

		private void CancelLoadingImage()
		{
			// Callers hold loadingImageLock. The source is cancelled once and then dropped, so a
			// later call does nothing until a new source is made.
			CancellationTokenSource cancellationTokenSource = loadingImageCancellationTokenSource;

			if (cancellationTokenSource != null)
			{
				if (!cancellationTokenSource.IsCancellationRequested)
					cancellationTokenSource.Cancel();

				loadingImageCancellationTokenSource = null;
			}

			if (DisplayedPreviewImage is IReportProgress reportProgress)
				reportProgress.Progressed -= ReportFileProgress;
		}

		private void UpdateNavigationButtons()
		{
			// With 3 items, index 0 shows only Next, index 2 shows only Previous, and index 1
			// shows both.
			buttonPrevious.Visibility = selectedIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
			buttonNext.Visibility = selectedIndex < images.Count - 1 ? Visibility.Visible : Visibility.Collapsed;
		}

		private async void ButtonPrevious_Click(object sender, RoutedEventArgs e)
		{
			await DisplaySelected(selectedIndex - 1);
		}

		private async void ButtonNext_Click(object sender, RoutedEventArgs e)
		{
			await DisplaySelected(selectedIndex + 1);
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void FlyoutForeground_Opening(object sender, object args)
		{
			// The foreground flyout is suppressed while a video is shown or selected.
			if (videoPreview.Visibility == Visibility.Visible || (DisplayedPreviewImage?.IsVideo ?? false))
				flyoutForeground.Hide();
		}

		private void FlyoutForeground_Click(object sender, RoutedEventArgs e)
		{
			// The control's Tag picks the action and unknown tags are ignored. The first two tags
			// only set the toggle's checked state. The others set the border background and
			// recolor text and icons.
			if (sender is Control control && control.Tag is string item)
				switch (item)
				{
					case "flyout_foreground_none":
						toggleButtonShowImageAsSourceResolution.IsChecked = true;
						return;

					case "flyout_foreground_transparent_black":
						toggleButtonShowImageAsSourceResolution.IsChecked = false;
						return;

					case "flyout_foreground_transparent_gray":
						border.Background = new SolidColorBrush(Colors.Black);
						InitializeColors(Colors.White);
						return;

					case "flyout_foreground_transparent_white":
						border.Background = new SolidColorBrush(Colors.Gray);
						InitializeColors(Colors.White);
						return;

					case "flyout_foreground_opaque":
						InitializeColors(Colors.Black);
						border.Background = new SolidColorBrush(Colors.White);
						return;
				}
		}

		/// <summary>
		/// Both zoom items just re-run the sizing with the toggle's current state.
		/// </summary>
		private void flyoutItemZoomIn_Click(object sender, RoutedEventArgs e)
		{
			ButtonToggleResolution_Click();
		}

		private void flyoutItemZoomOut_Click(object sender, RoutedEventArgs e)
		{
			ButtonToggleResolution_Click();
		}

		private void ButtonToggleResolution_Click()
		{
			// Does nothing unless the image source is a BitmapImage, so the video case and an
			// empty image are skipped.
			if (image == null || (!(image.Source is BitmapImage source)))
				return;

			if (toggleButtonShowImageAsSourceResolution.IsChecked == true)
			{
				float scale;

				// In fit mode the longer side fills the viewport. Portrait 3000x4000 with viewport
				// height 800 gives scale 0.75, height 800 and width 600. Landscape 4000x3000 with
				// viewport width 1200 gives height 900. When the viewport height is 0, the
				// portrait branch falls back to the page's actual size.
				if (source.PixelHeight >= source.PixelWidth)
				{
					scale = (float)source.PixelWidth / (float)source.PixelHeight;
					image.Height = scrollViewer.ViewportHeight != 0 ? scrollViewer.ViewportHeight : this.ActualHeight;
					image.Width = scale * (scrollViewer.ViewportHeight != 0 ? scrollViewer.ViewportHeight : this.ActualWidth);
				}
				else
				{
					scale = (float)source.PixelHeight / (float)source.PixelWidth;
					image.Width = (scrollViewer.ViewportWidth);
					image.Height = scale * scrollViewer.ViewportWidth;
				}

				image.Stretch = Stretch.Uniform;
				scrollViewer.HorizontalScrollMode = ScrollMode.Disabled;
				scrollViewer.VerticalScrollMode = ScrollMode.Disabled;
				zoomToViewport.IsChecked = true;
			}
			else
			{
				// In pixel mode the image keeps its exact pixel size and the scroll viewer scrolls
				// it.
				image.Width = source?.PixelWidth ?? 0;
				image.Height = source?.PixelHeight ?? 0;
				image.Stretch = Stretch.None;
				scrollViewer.HorizontalScrollMode = ScrollMode.Enabled;
				scrollViewer.VerticalScrollMode = ScrollMode.Enabled;
				zoomToImageResolution.IsChecked = true;
			}

			ImageWidth = source?.PixelWidth ?? 0;
			ImageHeight = source?.PixelHeight ?? 0;
		}

		private void InitializeColors(Color color)
		{
			// Implicit styles keyed by type are replaced, not edited. Removing the old entry first
			// keeps Add from meeting an existing key. The same pattern repeats for FontIcon and
			// SymbolIcon.
			if (this.Resources.ContainsKey(typeof(TextBlock)))
				this.Resources.Remove(typeof(TextBlock));

			var textBlockStyle = new Style(typeof(TextBlock));
			textBlockStyle?.Setters.Add(new Setter(TextBlock.ForegroundProperty, new SolidColorBrush(color)));
			textBlockStyle?.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center));
			textBlockStyle?.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness { Left = 0, Top = 2, Right = 0, Bottom = 0 }));
			this.Resources.Add(typeof(TextBlock), textBlockStyle);

			if (this.Resources.ContainsKey(typeof(FontIcon)))
				this.Resources.Remove(typeof(FontIcon));

			var fontIconStyle = new Style(typeof(FontIcon));
			fontIconStyle?.Setters.Add(new Setter(IconElement.ForegroundProperty, new SolidColorBrush(color)));
			this.Resources.Add(typeof(FontIcon), fontIconStyle);

			if (this.Resources.ContainsKey(typeof(SymbolIcon)))
				this.Resources.Remove(typeof(SymbolIcon));

			var symbolIconStyle = new Style(typeof(SymbolIcon));
			symbolIconStyle?.Setters.Add(new Setter(IconElement.ForegroundProperty, new SolidColorBrush(color)));
			this.Resources.Add(typeof(SymbolIcon), symbolIconStyle);

			ThemeTextColor = color;
		}
	}
}
