#pragma warning disable 1591

namespace was.droidtransfer.features.music
{
    public sealed partial class MusicContentArtistDetailPage : global::was.droidtransfer.features.music.MusicContentPage, global::System.ComponentModel.INotifyPropertyChanged
    {

        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private global::was.droidtransfer.features.music.data.Artist _Artist;

        public global::was.droidtransfer.features.music.data.Artist Artist
        {
            get
            {
                return this._Artist;
            }
            set
            {
                if( this._Artist != value )
                {
                    this._Artist = value;
                    global::System.ComponentModel.PropertyChangedEventHandler raiseEvent = PropertyChanged;
                    if (raiseEvent != null)
                    {
                        raiseEvent(this, new global::System.ComponentModel.PropertyChangedEventArgs("Artist"));
                    }
                }
            }
        }

        private global::was.droidtransfer.features.music.data.EAlbumSort _AlbumSort;

        public global::was.droidtransfer.features.music.data.EAlbumSort AlbumSort
        {
            get
            {
                return this._AlbumSort;
            }
            set
            {
                if( this._AlbumSort != value )
                {
                    this._AlbumSort = value;
                    this.ReloadArtistAlbumsAsync();
                    global::System.ComponentModel.PropertyChangedEventHandler raiseEvent = PropertyChanged;
                    if (raiseEvent != null)
                    {
                        raiseEvent(this, new global::System.ComponentModel.PropertyChangedEventArgs("AlbumSort"));
                    }
                }
            }
        }

        /// <summary>
        /// MusicContentArtistDetailPage
        /// </summary>
        public MusicContentArtistDetailPage()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        protected override void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            AlbumList.ContentFrame = Frame;
            AlbumList.PropertyChanged += AlbumList_PropertyChanged;

            if (e.NavigationMode == global::Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
            {
                global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimation animation = global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimationService.GetForCurrentView().GetAnimation("BackConnectedAnimation");
                if (animation == null)
                {
                    return;
                }
                global::was.droidtransfer.features.music.data.Album lastSelectedAlbum = AlbumList.SelectedAlbum;
                if (lastSelectedAlbum == null)
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Controls.GridViewItem item = ((global::Microsoft.UI.Xaml.Controls.GridView)AlbumList.FindName("AlbumGrid")).ContainerFromItem(lastSelectedAlbum) as global::Microsoft.UI.Xaml.Controls.GridViewItem;
                if (item == null)
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Controls.StackPanel element_3 = item.ContentTemplateRoot as global::Microsoft.UI.Xaml.Controls.StackPanel;
                if (element_3 == null)
                {
                    return;
                }
                global::Microsoft.UI.Xaml.Controls.Border element_4 = System.Linq.Enumerable.FirstOrDefault(element_3.Children) as global::Microsoft.UI.Xaml.Controls.Border;
                if (element_4 == null)
                {
                    return;
                }
                animation.TryStart(element_4);
                return;
            }
            global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimation animation_2 = global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimationService.GetForCurrentView().GetAnimation("FrontConnectedAnimation");
            if (animation_2 != null)
            {
                animation_2.TryStart(ArtistProfileImageBorder);
            }
            ArtistProfileImage.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            ArtistProfileImage.Source = null;
            ProgressRing.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            if (e.Parameter is global::was.droidtransfer.features.music.data.Artist artist)
            {
                Artist = artist;
                NavigateToItunesArtistButton.Visibility = (Artist.ItunesArtistViewUrl != null) ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed;
            }
            else
            {
                Artist = null;
            }
            ReloadArtist();
            ReloadArtistAlbumsAsync();
        }

        protected override void OnNavigatingFrom(global::Microsoft.UI.Xaml.Navigation.NavigatingCancelEventArgs e)
        {
            AlbumList.PropertyChanged -= AlbumList_PropertyChanged;

            if (e.NavigationMode == global::Microsoft.UI.Xaml.Navigation.NavigationMode.Back)
            {
                global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimationService.GetForCurrentView().PrepareToAnimate("BackConnectedAnimation", ArtistProfileImageBorder);
            }
            if (e.SourcePageType != typeof(global::was.droidtransfer.features.music.MusicContentAlbumDetailPage))
            {
                NavigationCacheMode = global::Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Disabled;
            }
            base.OnNavigatingFrom(e);
        }

        private async void ReloadArtist()
        {
            global::was.droidtransfer.features.music.data.Artist artist = Artist;
            if (artist == null)
            {
                return;
            }
            var imageSource = await global::was.droidtransfer.features.music.data.MusicLibrary.LoadArtistArtworkAsync(artist);
            if (imageSource != null)
            {
                ProgressRing.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                ArtistProfileImage.Source = imageSource;
                ArtistProfileImage.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            }
        }

        private void RefreshAlbumSort()
        {
            if (!AlbumList.ViewSource.IsSourceGrouped)
            {
                SortButton.IsEnabled = false;
                SortButtonIcon.Glyph = "\uE8F9";
                SortButtonTextBlock.Text = SortOptionLabels.CmdAutomatic;
            }
            else
            {
                SortButton.IsEnabled = true;
                SortButtonIcon.Glyph = "\uE8CB";
                SortButtonTextBlock.Text = SortOptionLabels.CmdChooseSort;
            }
        }

        public async global::System.Threading.Tasks.Task ReloadArtistAlbumsAsync()
        {
            var artistAlbums = await GetArtistAlbumsAsync();
            AlbumList.ShowAlbums(artistAlbums, AlbumSort);

        }

        private async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.Album>> GetArtistAlbumsAsync()
        {
            global::was.droidtransfer.features.music.MusicContentArtistDetailPage.AlbumFilter filter = new();
            global::was.droidtransfer.features.music.data.Artist artist = _Artist;
            var list = artist != null ? await global::was.droidtransfer.features.music.data.MusicLibrary.LoadArtistAlbumsAsync(artist) : null;
            if (list == null)
            {
                return global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.data.Album>();
            }
            filter.TitleFilter = GenreFilter;
            if (filter.TitleFilter != null)
            {
                list.RemoveAll(new global::System.Predicate<global::was.droidtransfer.features.music.data.Album>(filter.MismatchesTitle));
            }
            filter.SearchQuery = SearchQuery;
            if (filter.SearchQuery != null)
            {
                list.RemoveAll(new global::System.Predicate<global::was.droidtransfer.features.music.data.Album>(filter.MismatchesSearchQuery));
            }
            list.Sort(new global::was.droidtransfer.features.music.data.AlbumComparer(AlbumSort));
            return list;
        }

        private void AlbumList_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AlbumsPage.ViewSource))
            {
                RefreshAlbumSort();
            }
        }

        protected override async void OnGenreFilterChanged()
        {
            AlbumList.GenreFilter = GenreFilter;
            await ReloadArtistAlbumsAsync();
        }

        protected override async void OnSearchQueryChanged()
        {
            AlbumList.SearchQuery = SearchQuery;
            await ReloadArtistAlbumsAsync();
        }

        public override bool HasContainersForCopying(bool selectedOnly = false)
        {
            return AlbumList.HasContainersForCopying(selectedOnly);
        }

        public override global::System.Threading.Tasks.Task<global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.export.MusicExportContainer>> GetContainersForCopying(bool selectedOnly = false)
        {
            return AlbumList.GetContainersForCopying(selectedOnly);
        }

        public override (global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.TrackDetail>, int) GetTracksForPlayback()
        {
            return AlbumList.GetTracksForPlayback();
        }

        private void ArtistProfileImageBorder_PointerEntered(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (AlbumList.ViewSource.IsSourceGrouped)
            {
                AlbumListIconShadow.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            }
        }

        private void ArtistProfileImageBorder_PointerExited(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            AlbumListIconShadow.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        private void AlbumListIconShadow_Tapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            OpenPlayerPage();
        }

        private void SortButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The album sort choices, in EAlbumSort order as the feature page's album sort box lists them.
            var flyout = new global::Microsoft.UI.Xaml.Controls.MenuFlyout();
            string[] labels = { SortOptionLabels.AlbumSortOption1, SortOptionLabels.AlbumSortOption2, SortOptionLabels.AlbumSortOption3, SortOptionLabels.AlbumSortOption4 };
            for (int i = 0; i < labels.Length; i++)
            {
                var item = new global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem { Text = labels[i] };
                var sort = (global::was.droidtransfer.features.music.data.EAlbumSort)i;
                item.Click += (s, args) => AlbumSort = sort;
                flyout.Items.Add(item);
            }
            flyout.ShowAt(SortButton);
        }

        private void OpenPlayerPage()
        {
            MusicPlayback.Play(GetTracksForPlayback().Item1, 0);
        }

        private async void NavigateToArtist_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            global::was.droidtransfer.features.music.data.Artist artist = Artist;
            string itunesArtistViewUrl = artist != null ? artist.ItunesArtistViewUrl : null;
            if (itunesArtistViewUrl == null)
            {
                return;
            }

            await global::Windows.System.Launcher.LaunchUriAsync(new global::System.Uri("music:" + Artist?.ItunesArtistViewUrl));
        }

        internal sealed class AlbumFilter
        {
            internal bool MismatchesTitle(global::was.droidtransfer.features.music.data.Album song)
            {
                return !string.Equals(TitleFilter, song.Genre, global::System.StringComparison.OrdinalIgnoreCase);
            }

            public string TitleFilter;

            internal bool MismatchesSearchQuery(global::was.droidtransfer.features.music.data.Album song)
            {
                return song.Name == null || !song.Name.Contains(SearchQuery, global::System.StringComparison.OrdinalIgnoreCase);
            }

            public string SearchQuery;
        }
    }
}

#pragma warning restore 1591
