using System;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.readers;
using was.droidtransfer.features.photos.data.writers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Windows.Storage;
using was.android.communication.client;
using was.android.communication.core;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using DirectoryNotFoundException = System.IO.DirectoryNotFoundException;

namespace was.droidtransfer.features.photos {
	public sealed partial class PhotosFeaturePage : FeaturePage, IFeaturePage, System.ComponentModel.INotifyPropertyChanged {
		#region Layout

		private const string AlbumItemTemplate =
			"<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Grid><TextBlock/></Grid></DataTemplate>";

		public void InitializeComponent() {
			if (isInitialized)
				return;
			isInitialized = true;

			mainContentGrid = new Grid();
			mainContentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			mainContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			overlayGrid = new Grid();
			Grid.SetRowSpan(overlayGrid, 2);

			genericDialog = new ContentDialog();
			secondaryDialog = new ContentDialog();
			confirmDeleteDialog = new ConfirmDeleteMediaContentDialog();
			sdCardDetectedDialog = new SdCardDetectedContentDialog();
			externalPermissionsRequiredDialog = new ExternalPermissionsRequiredContentDialog();
			externalPermissionsRequestedDialog = new ExternalPermissionsRequestedContentDialog();
			fullFilesPermissionsDialog = new RequestFullFilesPermissionsContentDialog();

			exportPage = new PhotosExportPage();
			ExportEventBinder.Subscribe(exportPage, OnAlbumsChanged);
			ExportProgressBinder.Subscribe(exportPage, OnLoadingCompleted);
			ExportItemsBinder.Subscribe(exportPage, OnItemsChanged);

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
			splitView.Drop += OnDropAsync;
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
			firstMenuItem.Click += OnDeleteClick;
			deleteMenuItem = new MenuFlyoutItem();
			deleteMenuItem.Click += OnRefreshClickAsync;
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
			ContentSelectionBinder.Subscribe(contentPage, OnMoveClick);
			ContentChangeBinder.Subscribe(contentPage, OnAlbumItemsChanged);

			var contentArea = new Grid();
			contentArea.Children.Add(emptyStateGrid);
			contentArea.Children.Add(contentPage);

			splitView.Pane = albumPane;
			splitView.Content = contentArea;

			copyProgressController = new CopyProgressAppBarUserController();
			copyProgressController.OnCancelTapped += OnDataRefreshRequested;

			firstAppBarButton = new AppBarButton();
			firstAppBarButton.Click += OnRenameClick;
			exportButton = new AppBarButton();
			exportButton.Click += OnRefreshClick;
			removeButton = new AppBarButton();
			fourthAppBarButton = new AppBarButton();
			fourthAppBarButton.Click += OnNavigatingFrom;
			fifthAppBarButton = new AppBarButton();
			fifthAppBarButton.Click += OnContentPageClick;

			var shareMenuItem = new MenuFlyoutItem();
			shareMenuItem.Click += OnShareClick;
			var selectAllMenuItem = new MenuFlyoutItem();
			selectAllMenuItem.Click += OnSelectAllClick;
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
			mainContentGrid.Children.Add(overlayGrid);

			Content = mainContentGrid;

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
			// Item templates are built from XAML without bindings, so the title is pushed in here;
			// a missing album shows an empty title.
			if (args.ItemContainer.ContentTemplateRoot is Grid grid && grid.Children.Count > 0 && grid.Children[0] is TextBlock title)
				title.Text = (args.Item as PhotosAlbum)?.Name ?? string.Empty;
		}

		#endregion

		#region Functions

		/// <summary>
		/// Runs on a background progress event, so the UI update is queued onto the dispatcher; the
		/// discarded result means a failed enqueue drops that progress tick silently.
		/// </summary>
		private void OnCopyProgressAsync(object? sender, ProgressEventArgs args) {
			_ = DispatcherQueue.TryEnqueue(Microsoft.UI.Dispatching.DispatcherQueuePriority.Low,
				async () => {
					copyProgressController.CopyProgressBar.Value = args.Progress;
					// IsWorking is cleared only when progress is exactly 100; a stream that ends
					// at 99 or jumps past 100 leaves the page working.
					if (args.Progress == 100) {
						// The one-second pause keeps the full progress bar visible before the
						// working state clears.
						await Task.Delay(1000);
						IsWorking = false;
					}
				});
		}

		private void OnContentPageClick(object sender, RoutedEventArgs e) {
			ApplicationInsights.TrackEvent("appbar-add");

            PhotosExportPage.PresentPage(contentPage);
		}

		private void OnSearchTextChanged(object sender, TextChangedEventArgs e) {
			// Empty search restores the full album list; otherwise matching is case-insensitive
			// substring on Name, re-evaluated lazily each time PhotosAlbums is enumerated.
			if (string.IsNullOrEmpty(albumNameBox.Text))
				PhotosAlbums = photosReader.PhotosAlbums;
			else
				PhotosAlbums = photosReader.PhotosAlbums.Where(i => i.Name.Contains(albumNameBox.Text, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Refresh must run before PhotosAlbums is reassigned so the list binds the reloaded
		/// albums, then the first album is selected.
		/// </summary>
		private void ResetAlbumSelection() {
			AlbumListRefresher.Refresh(exportPage, photosReader);
			PhotosAlbums = photosReader.PhotosAlbums;
			albumList.SelectedIndex = 0;
		}

		#endregion
	}
}
