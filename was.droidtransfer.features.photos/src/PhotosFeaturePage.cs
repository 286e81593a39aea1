/*
 * Builds the photos page's whole visual tree in code: a command bar and a split view with an album
 * search box, an album list and a content area, plus an overlay holding the export page and its
 * dialogs. Page, export page and content page events are routed to handlers on this class. Album
 * search, copy progress and album reset all work on the albums that photosReader holds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.readers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage;
using was.android.communication.client;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using DirectoryNotFoundException = System.IO.DirectoryNotFoundException;

namespace was.droidtransfer.features.photos {
	public sealed partial class PhotosFeaturePage : FeaturePage, IFeaturePage, System.ComponentModel.INotifyPropertyChanged {
		#region Layout

		/// <summary>
		/// OnAlbumContainerContentChanging depends on this shape: a Grid whose first child is a
		/// TextBlock.
		/// </summary>
		private const string AlbumItemTemplate =
			"<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Grid><TextBlock/></Grid></DataTemplate>";

		/// <summary>
		/// The isInitialized guard stops a second call from rebuilding the tree and attaching every
		/// handler twice.
		/// </summary>
		public void InitializeComponent() {
			if (isInitialized)
				return;
			isInitialized = true;

			mainContentGrid = new Grid();
			mainContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			// The overlay (the new-photos export page) is shown in place of the main grid only on request.
			overlayGrid = new Grid { Visibility = Visibility.Collapsed };
			Grid.SetRowSpan(overlayGrid, 2);

			// The export page's two questions: choose the export folder first; show the new photos found.
			genericDialog = new ContentDialog { Content = Properties.Resources.ChooseExportFolderQuestion, PrimaryButtonText = Properties.Resources.Yes, CloseButtonText = Properties.Resources.No };
			secondaryDialog = new ContentDialog { Content = Properties.Resources.ShowNewPhotosQuestion, PrimaryButtonText = Properties.Resources.Yes, CloseButtonText = Properties.Resources.No };
			confirmDeleteDialog = new ConfirmDeleteMediaContentDialog();
			sdCardDetectedDialog = new SdCardDetectedContentDialog();
			externalPermissionsRequiredDialog = new ExternalPermissionsRequiredContentDialog();
			externalPermissionsRequestedDialog = new ExternalPermissionsRequestedContentDialog();
			fullFilesPermissionsDialog = new RequestFullFilesPermissionsContentDialog();

			exportPage = new PhotosExportPage();
			exportPage.FoundNewItemsForExport += (sender, args) => ShowSecondaryDialogAfterDelay();
			exportPage.HideExportPageRequested += OnLoadingCompleted;
			exportPage.DeleteItemsRequested += (sender, items) => OnItemsChanged(items);

			overlayGrid.Children.Add(genericDialog);
			overlayGrid.Children.Add(secondaryDialog);
			overlayGrid.Children.Add(confirmDeleteDialog);
			overlayGrid.Children.Add(sdCardDetectedDialog);
			overlayGrid.Children.Add(externalPermissionsRequiredDialog);
			overlayGrid.Children.Add(externalPermissionsRequestedDialog);
			overlayGrid.Children.Add(fullFilesPermissionsDialog);
			overlayGrid.Children.Add(exportPage);

			var splitView = new SplitView { AllowDrop = true, IsPaneOpen = true, DisplayMode = SplitViewDisplayMode.Inline };
			splitView.DragOver += OnDragOver;
			splitView.Drop += OnDrop;
			Grid.SetRow(splitView, 1);

			albumNameBox = new TextBox();
			albumNameBox.TextChanged += OnSearchTextChanged;

			albumList = new ListView();
			albumList.ItemTemplate = (DataTemplate)XamlReader.Load(AlbumItemTemplate);
			albumList.ContainerContentChanging += OnAlbumContainerContentChanging;
			albumList.SelectionChanged += OnAlbumSelectionChanged;
			Grid.SetRow(albumList, 1);

			var albumMenu = new MenuFlyout();
			albumMenu.Opening += OnAlbumMenuOpening;
			firstMenuItem = new MenuFlyoutItem();
			firstMenuItem.Click += OnDeleteClicked;
			deleteMenuItem = new MenuFlyoutItem();
			deleteMenuItem.Click += async (sender, args) => await HandleSelectAlbum();
			albumMenu.Items.Add(firstMenuItem);
			albumMenu.Items.Add(deleteMenuItem);
			albumList.ContextFlyout = albumMenu;

			var albumPane = new Grid();
			albumPane.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			albumPane.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			albumPane.Children.Add(albumNameBox);
			albumPane.Children.Add(albumList);

			emptyStateGrid = new Grid();

			contentPage = new PhotosContentPage();
			contentPage.CopyRequested += (sender, items) => OnMoveClick(items);
			contentPage.DeleteRequested += async (sender, items) => await DeleteItemsAsync(items);

			var contentArea = new Grid();
			contentArea.Children.Add(emptyStateGrid);
			contentArea.Children.Add(contentPage);

			splitView.Pane = albumPane;
			splitView.Content = contentArea;

			copyProgressController = new CopyProgressAppBarUserController();
			copyProgressController.OnCancelTapped += OnDataRefreshRequested;

			firstAppBarButton = new AppBarButton();
			firstAppBarButton.Click += (sender, args) => RefreshSelectedItems();
			exportButton = new AppBarButton();
			exportButton.Click += (sender, args) => ExportSelection();
			removeButton = new AppBarButton();
			fourthAppBarButton = new AppBarButton();
			fourthAppBarButton.Click += async (sender, args) => await DeleteItemsAsync(contentPage.SelectedItems.ToArray());
			fifthAppBarButton = new AppBarButton();
			fifthAppBarButton.Click += OnContentPageClick;

			var shareMenuItem = new MenuFlyoutItem();
			shareMenuItem.Click += OnUploadFilesClicked;
			var selectAllMenuItem = new MenuFlyoutItem();
			selectAllMenuItem.Click += OnUploadFolderClicked;
			var removeMenu = new MenuFlyout();
			removeMenu.Items.Add(shareMenuItem);
			removeMenu.Items.Add(selectAllMenuItem);
			removeButton.Flyout = removeMenu;

			commandBar = new CommandBar { Content = copyProgressController };
			commandBar.PrimaryCommands.Add(firstAppBarButton);
			commandBar.PrimaryCommands.Add(exportButton);
			commandBar.PrimaryCommands.Add(removeButton);
			commandBar.PrimaryCommands.Add(fourthAppBarButton);
			commandBar.PrimaryCommands.Add(fifthAppBarButton);

			mainContentGrid.Children.Add(commandBar);
			mainContentGrid.Children.Add(splitView);

			// The overlay stands beside the main grid, so collapsing the one shows the other.
			var rootGrid = new Grid();
			rootGrid.Children.Add(mainContentGrid);
			rootGrid.Children.Add(overlayGrid);

			Content = rootGrid;

			Loading += (sender, args) => {
				exportPage.AndroidClient = AndroidClient;
				albumList.ItemsSource = PhotosAlbums;
			};
			PropertyChanged += (sender, args) => {
				if (args.PropertyName == nameof(AndroidClient))
					exportPage.AndroidClient = AndroidClient;
				else if (args.PropertyName == nameof(PhotosAlbums))
					albumList.ItemsSource = PhotosAlbums;
			};
		}

		private static void OnAlbumContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args) {
			// A container of any other shape is left unchanged, and a non-album item gets an empty
			// title.
			if (args.ItemContainer.ContentTemplateRoot is Grid grid && grid.Children.Count > 0 && grid.Children[0] is TextBlock title)
				title.Text = (args.Item as PhotosAlbum)?.Title ?? string.Empty;
		}

		#endregion

		#region Functions

		private void OnCopyProgressAsync(object? sender, ProgressEventArgs args) {
			// Queued on the page's DispatcherQueue so the controls are updated on the UI thread;
			// the result of TryEnqueue is discarded.
			_ = DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
				async () => {
					copyProgressController.ProgressValue = args.Progress;
					// Only a value of exactly 100 clears IsWorking, one second later.
					if (args.Progress == 100) {
						await Task.Delay(1000);
						IsWorking = false;
					}
				});
		}

		private void OnContentPageClick(object sender, RoutedEventArgs e) {
			ApplicationInsights.TrackEvent("appbar-add");

            OnPageLoaded();
		}

		private void OnSearchTextChanged(object sender, TextChangedEventArgs e) {
			// Empty text restores every album; otherwise "cam" matches "Camera", as the match
			// ignores case.
			if (string.IsNullOrEmpty(albumNameBox.Text))
				PhotosAlbums = photosReader.Albums;
			else
				PhotosAlbums = photosReader.Albums.Where(i => i.Title.Contains(albumNameBox.Text, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The export page gets the reader before PhotosAlbums is reassigned so the list binds the
		/// reloaded albums, then the first album is selected.
		/// </summary>
		private void ResetAlbumSelection() {
			exportPage.ActiveReader = photosReader;
			PhotosAlbums = photosReader.Albums;
			albumList.SelectedIndex = 0;
		}

		#endregion
	}
}
