#pragma warning disable 1591

using System.Linq;

namespace was.droidtransfer.features.music
{
    public sealed partial class MusicContentArtistsPage : global::was.droidtransfer.features.music.MusicContentPage, global::System.ComponentModel.INotifyPropertyChanged
    {
        private global::was.droidtransfer.features.music.data.Artist destinationItem;

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public global::Microsoft.UI.Xaml.Data.CollectionViewSource ArtistGroups
        {
            get
            {
                return this._artistGroups;
            }

            set
            {
                this._artistGroups = value;
            }
        }

        private global::Microsoft.UI.Xaml.Data.CollectionViewSource _artistGroups = new global::Microsoft.UI.Xaml.Data.CollectionViewSource() { IsSourceGrouped = true };

        public MusicContentArtistsPage()
        {
            DataContext = this;
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            if (e.NavigationMode == global::Microsoft.UI.Xaml.Navigation.NavigationMode.Back && this.destinationItem is global::was.droidtransfer.features.music.data.Artist destinationArtist)
            {
                var connectedAnimation = global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimationService.GetForCurrentView().GetAnimation("artistImage");
                if (connectedAnimation != null)
                {
                    if (this.artistsGridView.ContainerFromItem(destinationArtist) is global::Microsoft.UI.Xaml.Controls.GridViewItem container &&
                        container.ContentTemplateRoot is global::Microsoft.UI.Xaml.Controls.StackPanel stackPanel &&
                        stackPanel.Children.FirstOrDefault() is global::Microsoft.UI.Xaml.Controls.Border border)
                    {
                        connectedAnimation.TryStart(border);
                    }
                }
            }
        }
        public void DisplayArtists(global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.Artist> artists)
        {
            this.ArtistGroups.Source = null;
            this.ArtistGroups.Source = new global::System.Collections.ObjectModel.ObservableCollection<global::was.droidtransfer.features.music.data.ArtistGroup>(GetArtistGroup(artists));
            this.PropertyChanged?.Invoke(this, new global::System.ComponentModel.PropertyChangedEventArgs("ArtistsAvailable"));

            if (artists.Any())
            {
                this.Artists.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                this.artistsGridView.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                return;
            }

            this.DisplayProblem();
        }

        private static global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.ArtistGroup> GetArtistGroup(global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.Artist> e)
        {
            return e.GroupBy(g => char.ToUpper((g.Name ?? " ").FirstOrDefault())).OrderBy(g => g.Key).Select(g => new global::was.droidtransfer.features.music.data.ArtistGroup(g));
        }

        private void DisplayProblem()
        {
            if (!string.IsNullOrWhiteSpace(PhoneModelName))
            {
                if (!string.IsNullOrWhiteSpace(PhoneFriendlyName))
                {
                    this.ArtistMessageText.Text = string.Format(global::StringTable.ct.h(5140221485585189053, 7875810992606679781), PhoneFriendlyName, PhoneModelName);
                }
                else
                {
                    this.ArtistMessageText.Text = string.Format(global::StringTable.ct.h(3602914897897814461, -721966882642921463), PhoneModelName);
                }
            }
            else if (!string.IsNullOrWhiteSpace(PhoneFriendlyName))
            {
                this.ArtistMessageText.Text = string.Format(global::StringTable.ct.h(6271599666349567883, 6456576667433221431), PhoneFriendlyName);
            }
            else
            {
                this.ArtistMessageText.Text = global::StringTable.ct.h(1210974620654111374, -6470811774350346084);
            }

            this.artistsGridView.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
            this.Artists.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
        }
        public override bool HasContainersForCopying(bool selectedOnly = false) => (selectedOnly || this.artistsGridView.SelectedItems.Count > 0 ? this.artistsGridView.SelectedItems.OfType<global::was.droidtransfer.features.music.data.Artist>() : (this.ArtistGroups.Source as global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.ArtistGroup>)?.SelectMany(g => g))?.Any() == true;

        public override async global::System.Threading.Tasks.Task<global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.export.MusicExportContainer>> GetContainersForCopying(bool selectedOnly = false)
        {
            global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.Artist> artists;
            if (selectedOnly || this.artistsGridView.SelectedItems.Count > 0)
            {
                artists = this.artistsGridView.SelectedItems.OfType<global::was.droidtransfer.features.music.data.Artist>();
            }
            else if (this.ArtistGroups.Source is global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.ArtistGroup> allGroups)
            {
                artists = allGroups.SelectMany(g => g);
            }
            else
            {
                return global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.export.MusicExportContainer>();
            }

            if (!artists.Any())
            {
                return global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.export.MusicExportContainer>();
            }

            var allTracks = new System.Collections.Generic.List<global::was.droidtransfer.features.music.data.TrackDetail>();
            foreach (var artist in artists)
            {
                var albums = await global::was.droidtransfer.features.music.data.MusicLibrary.LoadArtistAlbumsAsync(artist).ConfigureAwait(true);
                if (albums == null)
                {
                    continue;
                }

                foreach (var album in albums)
                {
                    if (album.ContainsOnlyRemoteTracks || album.id == null)
                    {
                        continue;
                    }

                    var tracks = await global::was.droidtransfer.features.music.data.MusicLibrary.LoadAlbumTracksAsync(album.id).ConfigureAwait(true);
                    if (tracks == null)
                    {
                        continue;
                    }

                    allTracks.AddRange(tracks.Where(t => t.IsAbleToPerformOperations));
                }
            }

            if (allTracks.Count == 0)
            {
                this.NoTracksDialog.Title = Localisation.Root.t(3380530357834299359L).t;
                this.NoTracksTextBlock.Text = Localisation.Root.t(4294957229268897131L).t;
                await was.droidtransfer.features.dialogs.ContentDialogManager.TryShowAsync(this.NoTracksDialog).ConfigureAwait(true);
                return global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.export.MusicExportContainer>();
            }

            return new[] { new global::was.droidtransfer.features.music.export.MusicExportContainer(allTracks) };
        }

        public override (global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.TrackDetail> Tracks, int SelectedIndex) GetTracksForPlayback() => this.GetTracksFromArtist(this.artistsGridView.SelectedItem as global::was.droidtransfer.features.music.data.Artist);

        private (global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.TrackDetail> Tracks, int StartIndex) GetTracksFromArtist(global::was.droidtransfer.features.music.data.Artist destinationArtist)
        {
            if (global::was.droidtransfer.features.music.data.MusicLibrary.AllEntries == null)
            {
                return (global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.data.TrackDetail>(), 0);
            }

            var selectedArtists = this.artistsGridView.SelectedItems.OfType<global::was.droidtransfer.features.music.data.Artist>();
            var selectedArtistAlbums = selectedArtists.Any() ? selectedArtists : (this.ArtistGroups.Source as global::System.Collections.Generic.IEnumerable<global::was.droidtransfer.features.music.data.ArtistGroup>)?.SelectMany(c => c) ?? global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.data.Artist>();
            if (!selectedArtistAlbums.Any())
            {
                return (global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.data.TrackDetail>(), 0);
            }

            var allTracks = new global::System.Collections.Generic.List<global::was.droidtransfer.features.music.data.TrackDetail>();
            var targetStartIndex = 0;
            var startIndexFound = false;

            foreach (var artist in selectedArtistAlbums)
            {
                var albums = global::was.droidtransfer.features.music.data.MusicLibrary.LoadArtistAlbumsAsync(artist).Result;
                if (albums == null || albums.Count == 0)
                {
                    continue;
                }

                foreach (var album in albums)
                {
                    if (album.ContainsOnlyRemoteTracks || album.id == null)
                    {
                        continue;
                    }

                    var tracks = global::was.droidtransfer.features.music.data.MusicLibrary.LoadAlbumTracksAsync(album.id).Result;
                    if (tracks == null || tracks.Count == 0)
                    {
                        continue;
                    }

                    tracks.RemoveAll(t => !t.IsAbleToPerformOperations);

                    if (tracks.Count == 0)
                    {
                        continue;
                    }

                    if (!startIndexFound && destinationArtist == artist)
                    {
                        targetStartIndex = allTracks.Count;
                        startIndexFound = true;
                    }

                    allTracks.AddRange(tracks);
                }
            }

            if (allTracks.Count == 0)
            {
                this.NoTracksDialog.Title = Localisation.Root.t(7749488381287427000L).t;
                this.NoTracksTextBlock.Text = Localisation.Root.t(4294957229268897131L).t;
                was.droidtransfer.features.dialogs.ContentDialogManager.TryShowAsync(this.NoTracksDialog);
                return (global::System.Linq.Enumerable.Empty<global::was.droidtransfer.features.music.data.TrackDetail>(), 0);
            }

            return (allTracks, targetStartIndex);
        }
        private void ArtistGrid_ContainerContentChanging(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.InRecycleQueue)
            {
                var itemTemplateRootPanel = (global::Microsoft.UI.Xaml.Controls.StackPanel)args.ItemContainer.ContentTemplateRoot;
                var artistImage = (global::Microsoft.UI.Xaml.Controls.Image)itemTemplateRootPanel.FindName("ArtistImage");
                artistImage.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                artistImage.Source = null;
                ((global::Microsoft.UI.Xaml.Controls.FontIcon)itemTemplateRootPanel.FindName("BlankImage")).Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
            }

            if (args.Phase == 0)
            {
                args.RegisterUpdateCallback(this.ArtistGrid_LoadArtistImage);
                args.Handled = true;
            }
        }

        private async void ArtistGrid_LoadArtistImage(global::Microsoft.UI.Xaml.Controls.ListViewBase sender, global::Microsoft.UI.Xaml.Controls.ContainerContentChangingEventArgs args)
        {
            if (args.Phase == 1)
            {
                var item = args.Item;
                if (item is global::was.droidtransfer.features.music.data.Artist e)
                {
                    if (string.IsNullOrWhiteSpace(e.Name))
                    {
                        return;
                    }

                    var imageStreamSource = await global::was.droidtransfer.features.music.data.MusicLibrary.LoadArtistArtworkAsync(e).ConfigureAwait(true);
                    if (imageStreamSource != null)
                    {
                        try
                        {
                            var imageContainer = args.ItemContainer;
                            if (imageContainer != null && imageContainer.ContentTemplateRoot is global::Microsoft.UI.Xaml.Controls.StackPanel stackPanel)
                            {
                                ((global::Microsoft.UI.Xaml.Controls.FontIcon)stackPanel.FindName("BlankImage")).Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                                var artistImage = (global::Microsoft.UI.Xaml.Controls.Image)stackPanel.FindName("ArtistImage");
                                artistImage.Source = imageStreamSource;
                                artistImage.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                            }
                        }
                        catch (global::System.NullReferenceException)
                        {
                        }
                    }
                    return;
                }
            }
        }

        private void ArtistImagePanel_DoubleTapped(object sender, global::Microsoft.UI.Xaml.Input.DoubleTappedRoutedEventArgs args)
        {
            if (sender is not global::Microsoft.UI.Xaml.Controls.StackPanel stackPanel)
            {
                return;
            }

            if (stackPanel.DataContext is global::was.droidtransfer.features.music.data.Artist destinationArtist)
            {
                this.HandlePlayRequest(destinationArtist);
                args.Handled = true;
            }
        }

        private void ArtistGrid_PreviewKeyDown(object sender, global::Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
        {
            if (e.Key == global::Windows.System.VirtualKey.Enter &&
                e.OriginalSource is global::Microsoft.UI.Xaml.Controls.GridViewItem gridViewItem &&
                this.artistsGridView.ItemFromContainer(gridViewItem) is global::was.droidtransfer.features.music.data.Artist destinationArtist)
            {
                this.HandlePlayRequest(destinationArtist);
                e.Handled = true;
            }
        }

        private void HandlePlayRequest(global::was.droidtransfer.features.music.data.Artist destinationItem)
        {
            var imagePanel = this.artistsGridView.ContainerFromItem(destinationItem) is global::Microsoft.UI.Xaml.Controls.GridViewItem container && container.ContentTemplateRoot is global::Microsoft.UI.Xaml.Controls.StackPanel stackPanel
                ? stackPanel.Children.FirstOrDefault()
                : null;

            if (imagePanel is global::Microsoft.UI.Xaml.Controls.Border border)
            {
                global::Microsoft.UI.Xaml.Media.Animation.ConnectedAnimationService.GetForCurrentView().PrepareToAnimate("artistImage", border);
            }

            this.destinationItem = destinationItem;

            this.Frame.NavigateToType(typeof(MusicContentArtistDetailPage), destinationItem, new global::Microsoft.UI.Xaml.Navigation.FrameNavigationOptions()
            {
                IsNavigationStackEnabled = true
            });
        }

        private void ArtistImagePanel_PointerEntered(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (sender is global::Microsoft.UI.Xaml.Controls.Border border)
            {
                global::Microsoft.UI.Xaml.Controls.Border border2 = border.FindName("DoubleTapText") as global::Microsoft.UI.Xaml.Controls.Border;
                if (border2 != null)
                {
                    border2.Visibility = global::Microsoft.UI.Xaml.Visibility.Visible;
                    return;
                }
            }
        }
        private void ArtistImagePanel_PointerExited(object sender, global::Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            if (sender is global::Microsoft.UI.Xaml.Controls.Border border)
            {
                global::Microsoft.UI.Xaml.Controls.Border border2 = border.FindName("DoubleTapArrow") as global::Microsoft.UI.Xaml.Controls.Border;
                if (border2 != null)
                {
                    border2.Visibility = global::Microsoft.UI.Xaml.Visibility.Collapsed;
                    return;
                }
            }
        }
        private async void ArtistImagePanel_Tapped(object sender, global::Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            var destinationArtist = (sender as global::Microsoft.UI.Xaml.Controls.Border)?.DataContext as global::was.droidtransfer.features.music.data.Artist;
            if (destinationArtist != null)
            {
                var albums = await global::was.droidtransfer.features.music.data.MusicLibrary.LoadArtistAlbumsAsync(destinationArtist).ConfigureAwait(true);
                if (albums == null)
                {
                    return;
                }

                var allTracks = new System.Collections.Generic.List<global::was.droidtransfer.features.music.data.TrackDetail>();
                foreach (var album in albums)
                {
                    if (album.id == null)
                    {
                        continue;
                    }

                    var tracks = await global::was.droidtransfer.features.music.data.MusicLibrary.LoadAlbumTracksAsync(album.id).ConfigureAwait(true);
                    if (tracks == null)
                    {
                        continue;
                    }

                    allTracks.AddRange(tracks.Where(t => t.IsAbleToPerformOperations));
                }

                if (allTracks.Count == 0)
                {
                    this.NoTracksDialog.Title = Localisation.Root.t(7749488381287427000L).t;
                    this.NoTracksTextBlock.Text = Localisation.Root.t(4294957229268897131L).t;
                    await was.droidtransfer.features.dialogs.ContentDialogManager.TryShowAsync(this.NoTracksDialog).ConfigureAwait(true);
                    return;
                }

                MusicPlayback.Play(allTracks, 0);
            }
        }

        private void AvailableArtist_OpenMusicContent_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            if (this.artistsGridView.SelectedItem is global::was.droidtransfer.features.music.data.Artist artist)
            {
                this.HandlePlayRequest(artist);
            }
        }

        private async void HelpButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            await global::Windows.System.Launcher.LaunchUriAsync(new global::System.Uri("https://support.example/help"));
        }
        private void ArtistGrid_RightTapped(object sender, object e)
        {
            if (sender is not global::Microsoft.UI.Xaml.Controls.MenuFlyout flyout)
            {
                return;
            }

            if (flyout.Target is not global::Microsoft.UI.Xaml.Controls.StackPanel stackPanel || stackPanel.DataContext is not global::was.droidtransfer.features.music.data.Artist artist)
            {
                return;
            }

            if (!this.artistsGridView.SelectedItems.Contains(artist))
            {
                this.artistsGridView.SelectedItem = artist;
            }
        }

        private void PlayerAddToPlaylistButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            MusicPlayback.Append(this.GetTracksForPlayback().Tracks);
        }

        private void PlayingContentPlayButton_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            this.RequestPlayback();
        }
    }
}

#pragma warning restore 1591
