/*
 * Hosts the music feature: a NavigationView switches an inner frame among the songs, albums and
 * artists lists and their detail pages, while a playback bar shows the loaded track, its thumbnail
 * and an expandable cover. Each frame navigation sets which sort controls are visible, loads a
 * list page on its first visit, and restores that page's genre filter and search text. The copy,
 * import and iTunes availability flags are computed from the root grid's visibility, any running
 * operation and the current content page, and OnListCompleted re-raises their change
 * notifications. UnloadFeatureData detaches event handlers and stops playback, and OnNavigatedTo
 * reloads already loaded data when the music-modified flag is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using was.droidtransfer.features.music.audio;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.droidtransfer.features.music.options;
using was.droidtransfer.features.music.sync.iTunes;
using was.droidtransfer.features.music.upload;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features.music
{

	public sealed partial class MusicFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for the explicit PropertyChanged accessors, so OnListCompleted can invoke
		/// the subscribers directly.
		/// </summary>
		private PropertyChangedEventHandler propertyChangedHandler;
		/// <summary>
		/// Records which list page types have already been loaded, so OnFrameNavigated starts a
		/// load only on a type's first arrival.
		/// </summary>
		private readonly HashSet<Type> navigatedContentTypes = new HashSet<Type>();
		private MusicReader musicReader;
		private Task<bool> loadTask;
		/// <summary>
		/// Non-null while an operation runs: file operations are then hidden, and import stays
		/// available only if the operation is a MusicUploader.
		/// </summary>
		private ICancellableOperation importSource;
		private readonly object navigationLock = new object();
		private bool isInitialized;

		public event PropertyChangedEventHandler PropertyChanged
		{
			add { propertyChangedHandler += value; }
			remove { propertyChangedHandler -= value; }
		}

		/// <summary>
		/// True only when the root grid is visible, no operation is running, and the frame shows a
		/// MusicContentPage that reports containers for copying when asked with false.
		/// </summary>
		public bool AreFileOperationsAvailable
		{
			get
			{
				if (rootGrid.Visibility == Visibility.Visible
					&& importSource == null
					&& contentFrame.Content is MusicContentPage musicContentPage)
				{
					return musicContentPage.HasContainersForCopying(false);
				}

				return false;
			}
		}

		public Visibility FileOperationsVisibility => (AreFileOperationsAvailable
			? Visibility.Visible
			: Visibility.Collapsed);

		public bool IsFileImportAvailable =>
			rootGrid.Visibility == Visibility.Visible
			&& (importSource is null || importSource is MusicUploader);

		public Visibility FileImportVisibility => (IsFileImportAvailable
			? Visibility.Visible
			: Visibility.Collapsed);

		/// <summary>
		/// Requires both file-operation availability and an installed iTunes.
		/// </summary>
		public bool AreITunesOperationsAvailable =>
			AreFileOperationsAvailable
			&& ITunesWrapper.IsInstalled;
		
		public Visibility ITunesOperationsVisibility => (AreITunesOperationsAvailable
			? Visibility.Visible
			: Visibility.Collapsed);

		public MusicPlayback MusicPlayback => MusicPlayback.Instance;

		public MusicFeaturePage()
		{
			DataContext = this;
			InitializeComponent();
			FeatureType = EDeviceFunctionality.Music;
		}

		protected override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			// The flag is reset before reloading so a repeated navigation does not reload again;
			// the reload happens only if the data had finished loading.
			if (FeatureFlags.MusicModified)
			{
				FeatureFlags.MusicModified = false;

				if (FeatureLoadStatus == EFeatureLoadStatus.Loaded)
				{
					LoadFeatureData(null);
				}
			}
		}

		public void UnloadFeatureData()
		{
			// Does nothing while unloaded or still loading, so handlers are detached only in the
			// other load states.
			if (FeatureLoadStatus == EFeatureLoadStatus.Unloaded || FeatureLoadStatus == EFeatureLoadStatus.Loading)
			{
				return;
			}

			MusicPlayback.TrackThumbnailLoaded -= OnBitmapReceived;
			MusicContentPage.RequestedPlayback -= OnAddToPlaylistRequested;
			MusicContentPage.ResetEvents();
			MusicLibrary.LibraryChanged -= OnLibraryChanged;
			// AndroidClient can be null here, so its handler is removed only when a client exists.
			if (AndroidClient != null)
			{
				AndroidClient.OnDeviceConnectionLostEvent -= OnCopyStateChanged;
			}
			MusicPlayback.Stop();

			FeatureLoadStatus = EFeatureLoadStatus.Unloaded;
		}

		private void OnListCompleted()
		{
			// Off the UI thread, ReloadPage is queued on the dispatcher and the method returns, so
			// the notifications below are raised only on the UI thread.
			if (!DispatcherQueue.HasThreadAccess)
			{
				try
				{
					DispatcherQueue.TryEnqueue(ReloadPage);
				}
				catch (OperationCanceledException)
				{
				}

				return;
			}

			// Every bound availability and visibility property is re-announced so bindings re-read
			// values that depend on the current page and operation.
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(MusicPlayback)));
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(AreFileOperationsAvailable)));
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFileImportAvailable)));
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(AreITunesOperationsAvailable)));
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(FileOperationsVisibility)));
			propertyChangedHandler?.Invoke(this, new PropertyChangedEventArgs(nameof(FileImportVisibility)));
		}

		private void OnNavigationViewSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
		{
			if (args.SelectedItem is NavigationViewItem navigationViewItem
				&& navigationViewItem.Tag is string tag)
			{
				// Tags other than these three leave the frame unchanged.
				switch (tag)
				{
					case "Songs":
						contentFrame.Navigate(typeof(MusicContentSongsPage), null, new DrillInNavigationTransitionInfo());

						return;
					case "Albums":
						contentFrame.Navigate(typeof(AlbumsPage), null, new DrillInNavigationTransitionInfo());

						return;
					case "Artists":
						contentFrame.Navigate(typeof(MusicContentArtistsPage), null, new DrillInNavigationTransitionInfo());

						return;
				}
			}
		}

		private void OnNavigationViewBackRequested(NavigationView sender, NavigationViewBackRequestedEventArgs args)
		{
			if (contentFrame.CanGoBack)
			{
				contentFrame.GoBack();
			}
		}

		private void OnAddToPlaylistRequested(object sender, EventArgs e)
		{
			// Only MusicContentPage content can supply tracks; any other content ignores the
			// request.
			if (!(contentFrame.Content is MusicContentPage musicContentPage)) return;

			var (trackDetails, primarySelectedIndex) = musicContentPage.GetTracksForPlayback();

			MusicPlayback.Play(trackDetails, primarySelectedIndex);
		}

		/// <summary>
		/// SourcePageType is the page being navigated to: songs and album detail show track sort,
		/// albums and artist detail show album sort, and the artists controls are shown for all
		/// five types.
		/// </summary>
		private void OnBackButtonNavigate(object sender, NavigatingCancelEventArgs e)
		{
			if (e.SourcePageType == typeof(MusicContentSongsPage))
			{
				SetSortOptionsVisibility(true, false, true);
			}
			else if (e.SourcePageType == typeof(AlbumsPage))
			{
				SetSortOptionsVisibility(false, true, true);
			}
			else if (e.SourcePageType == typeof(MusicContentArtistsPage))
			{
				SetSortOptionsVisibility(false, false, true);
			}
			else if (e.SourcePageType == typeof(MusicContentAlbumDetailPage))
			{
				SetSortOptionsVisibility(true, false, true);
			}
			else if (e.SourcePageType == typeof(MusicContentArtistDetailPage))
			{
				SetSortOptionsVisibility(false, true, true);
			}
		}

		private void SetSortOptionsVisibility(bool isSongsSortVisible = false, bool isAlbumsSortVisible = false, bool isArtistsSortVisible = false)
		{
			// The songs header covers both song and album sorting, e.g. (false, true, true) shows
			// the header, the album box and both artists controls but hides the songs box.
			songsHeader.Visibility = (isSongsSortVisible || isAlbumsSortVisible) ? Visibility.Visible : Visibility.Collapsed;
			songsSortBox.Visibility = isSongsSortVisible ? Visibility.Visible : Visibility.Collapsed;
			albumsSortBox.Visibility = isAlbumsSortVisible ? Visibility.Visible : Visibility.Collapsed;
			artistsHeader.Visibility = isArtistsSortVisible ? Visibility.Visible : Visibility.Collapsed;
			artistsSortBox.Visibility = isArtistsSortVisible ? Visibility.Visible : Visibility.Collapsed;
		}

		private void OnFrameNavigated(object sender, NavigationEventArgs e)
		{
			// Content that is not a MusicContentPage gets no sort, filter or notification
			// handling.
			if (!(e.Content is MusicContentPage contentPage)) return;

			// Stays true only when no initial load was started and no detail page was shown; the
			// load paths are expected to report completion themselves.
			var shouldInvokeListCompleted = true;

			if (e.Content is MusicContentSongsPage musicContentSongsPage)
			{
				// Top-level lists clear the back stack, so Back only returns from a detail page to
				// its list.
				contentFrame.BackStack.Clear();

				SetTrackSort(MusicSortSettings.TrackSort);
				// Add returns false for a type already present, so this holds only on the first
				// visit.
				if (!navigatedContentTypes.Contains(typeof(MusicContentSongsPage))
					&& navigatedContentTypes.Add(typeof(MusicContentSongsPage)))
				{
					ShowSongsPage(musicContentSongsPage);

					shouldInvokeListCompleted = false;
				}
			}
			else if (e.Content is AlbumsPage albumsPage)
			{
				contentFrame.BackStack.Clear();

				SetAlbumSort(MusicSortSettings.AlbumSort);
				if (!navigatedContentTypes.Contains(typeof(AlbumsPage))
					&& navigatedContentTypes.Add(typeof(AlbumsPage)))
				{
					SortAlbumsPage(albumsPage);

					shouldInvokeListCompleted = false;
				}
			}
			else if (e.Content is MusicContentAlbumDetailPage musicContentAlbumDetailPage)
			{
				// Detail pages carry their own sort, which is applied instead of the global
				// setting.
				SetTrackSort(musicContentAlbumDetailPage.TrackSort);
				shouldInvokeListCompleted = false;
			}
			else if (e.Content is MusicContentArtistsPage musicContentArtistsPage)
			{
				contentFrame.BackStack.Clear();

				if (!navigatedContentTypes.Contains(typeof(MusicContentArtistsPage))
					&& navigatedContentTypes.Add(typeof(MusicContentArtistsPage)))
				{
					LoadArtists(musicContentArtistsPage);

					shouldInvokeListCompleted = false;
				}
			}
			else if (e.Content is MusicContentArtistDetailPage musicContentArtistDetailPage)
			{
				SetAlbumSort(musicContentArtistDetailPage.AlbumSort);
				shouldInvokeListCompleted = false;
			}

			// Restores the filter and search text stored on the page now shown, also when arriving
			// via Back.
			ApplySearchSuggestion(contentPage.GenreFilter);
			SetSearchText(contentPage.SearchQuery);

			if (shouldInvokeListCompleted)
			{
				OnListCompleted();
			}
		}

		/// <summary>
		/// Reloads whatever the frame shows with the same calls used on first visits; with no
		/// matching page it only re-raises notifications.
		/// </summary>
		private void RefreshContent()
		{
			if (contentFrame.Content is MusicContentSongsPage musicContentSongsPage)
			{
				ShowSongsPage(musicContentSongsPage);

				return;
			}

			if (contentFrame.Content is AlbumsPage albumsPage)
			{
				SortAlbumsPage(albumsPage);

				return;
			}

			if (contentFrame.Content is MusicContentArtistsPage musicContentArtistsPage)
			{
				LoadArtists(musicContentArtistsPage);

				return;
			}

			if (contentFrame.Content is MusicContentAlbumDetailPage musicContentAlbumDetailPage)
			{
				// The reload task is discarded, so its failures are not observed here.
				_ = musicContentAlbumDetailPage.ReloadAlbumTracksAsync();

				return;
			}

			if (contentFrame.Content is MusicContentArtistDetailPage musicContentArtistDetailPage)
			{
				_ = musicContentArtistDetailPage.ReloadArtistAlbumsAsync();

				return;
			}

			OnListCompleted();
		}

		private void OnBitmapReceived(object sender, BitmapImage bitmapImage)
		{
			thumbnailImage.Source = bitmapImage;
		}

		/// <summary>
		/// Builds the album from the current track; with no track every field stays empty.
		/// </summary>
		private void OnAlbumReferenceTapped(object sender, TappedRoutedEventArgs e)
		{
			// Year is defaulted to 0 before the cast, so a null track or null year yields 0
			// instead of throwing.
			contentFrame.Navigate(typeof(MusicContentAlbumDetailPage), new Album
			{
				Name = MusicPlayback.LoadedTrack?.Album,
				AlbumArtist = MusicPlayback.LoadedTrack?.Artist,
				id = MusicPlayback.LoadedTrack?.AlbumId,
				Genre = MusicPlayback.LoadedTrack?.Genre,
				Year = (int)(MusicPlayback.LoadedTrack?.Year ?? 0)
			});
		}

		private void OnPlayPauseTapped(object sender, TappedRoutedEventArgs e)
		{
			// A null cover source means the cover is collapsed, so this field doubles as the
			// expand/collapse toggle state.
			if (coverImage.Source == null)
			{
				ExpandCoverImage();

				return;
			}

			CollapseCoverImage();
		}

		private void OnCoverImageContainerTapped(object sender, TappedRoutedEventArgs e)
		{
			CollapseCoverImage();
		}

		private void ExpandCoverImage()
		{
			// Without a thumbnail there is no image to enlarge, so the cover stays collapsed.
			if (thumbnailImage.Source == null)
			{
				return;
			}

			// The target is made visible before the animation starts so the connected animation
			// has a destination to land on.
			coverAnimationTarget.Visibility = Visibility.Visible;
			ConnectedAnimationService.GetForCurrentView().PrepareToAnimate("ExpandCoverAnimation", coverAnimationSource);

			var animation = ConnectedAnimationService.GetForCurrentView().GetAnimation("ExpandCoverAnimation");
			animation?.TryStart(coverAnimationTarget);

			// Setting the source marks the cover as expanded for the next OnPlayPauseTapped.
			coverImage.Source = thumbnailImage.Source;
		}

		private void CollapseCoverImage()
		{
			// If no animation can be prepared, the cover stays expanded and its source is kept.
			var animation = ConnectedAnimationService.GetForCurrentView().PrepareToAnimate("CollapseCoverAnimation", coverAnimationTarget);
			if (animation == null)
			{
				return;
			}

			animation.Completed += OnCollapseAnimationCompleted;
			animation.TryStart(coverAnimationSource);
		}

		private void OnCollapseAnimationCompleted(ConnectedAnimation sender, object args)
		{
			coverImage.Source = null;
			coverAnimationTarget.Visibility = Visibility.Collapsed;
			// The handler is removed after each run so repeated collapses do not stack
			// subscriptions on the animation.
			sender.Completed -= OnCollapseAnimationCompleted;
		}

		private void OnPositionSliderManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
		{
			// Playback pauses when the user starts dragging the position slider.
			MusicPlayback.Pause();
		}
	}
}
