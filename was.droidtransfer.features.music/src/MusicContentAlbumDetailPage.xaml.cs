/*
 * Shows one album's tracks. Navigation passes in the album, and the page resets the cover to a
 * placeholder and loads the artwork in the background. It fills the embedded songs list control
 * with the album's tracks after filtering them by genre and search text and sorting them by
 * TrackSort. A change to the genre filter, the search query or the sort order each starts a
 * reload. While the page is shown, it listens to the list control so it can toggle the play-all
 * button during loading, and it stops listening when it is left. Copy and playback queries are
 * passed on to the list control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features.music;

public sealed partial class MusicContentAlbumDetailPage : MusicContentPage, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Backing field for Album. The setter notifies only when a different reference is assigned.
    /// </summary>
    private Album album;

    public Album Album
    {
        get => album;
        set
        {
            if (album == value)
            {
                return;
            }

            album = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Album)));
        }
    }

    /// <summary>
    /// Assigning a different sort starts a reload that is not awaited, so PropertyChanged fires
    /// before the list is refreshed. Assigning the same value does nothing.
    /// </summary>
    public ETrackSort TrackSort
    {
        get => trackSort;
        set
        {
            if (trackSort == value)
            {
                return;
            }

            trackSort = value;
            _ = ReloadAlbumTracksAsync();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TrackSort)));
        }
    }

    /// <summary>
    /// A newly created page sorts in album order.
    /// </summary>
    private ETrackSort trackSort = ETrackSort.Album;

    public MusicContentAlbumDetailPage()
    {
        // Set before InitializeComponent so the bindings in the markup use this page as their
        // source.
        DataContext = this;
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // The handler is removed again in OnNavigatingFrom, so each visit subscribes exactly once.
        MusicContentSongsListControl.PropertyChanged += PropagatePropertyChanged;

        // GetAnimation returns null when no animation was prepared under this key, so the start is
        // skipped.
        ConnectedAnimation animation = ConnectedAnimationService.GetForCurrentView().GetAnimation("BackToAlbums");
        animation?.TryStart(cover);

        // The placeholder is shown until SetCover finds artwork, so the cover from an earlier
        // album is not displayed.
        cover_Image.Visibility = Visibility.Collapsed;
        cover_Image.Source = null;
        noCover_Icon.Visibility = Visibility.Visible;

        // A parameter that is not an Album gives null. In that case SetCover returns early and the
        // track list is loaded empty.
        Album = e.Parameter as Album;

        // SetCover is async void and is not awaited, so the artwork and the tracks load at the
        // same time.
        SetCover();
        _ = ReloadAlbumTracksAsync();
    }

    protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
    {
        if (e.NavigationMode == NavigationMode.Back)
        {
            // The animation is prepared only on back navigation, so a page that asks for
            // "BackToAlbums" can continue it from the cover.
            ConnectedAnimationService.GetForCurrentView().PrepareToAnimate("BackToAlbums", cover);
        }

        MusicContentSongsListControl.PropertyChanged -= PropagatePropertyChanged;

        NavigationCacheMode = NavigationCacheMode.Disabled; // else subsequent navigations to this type won't create a new instance and thus won't update
        base.OnNavigatingFrom(e);
    }

    private void PropagatePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only changes to the loading state affect the button.
        if (e.PropertyName == nameof(MusicContentSongsPage.IsLoadingContainerChildren))
        {
            UpdatePlayAllButton();
        }
    }

    private async void SetCover()
    {
        // Album is read once so that both ids come from the same object across the await.
        Album currentAlbum = Album;
        if (currentAlbum?.id is not long albumId)
        {
            return;
        }

        // The representative track's id is preferred. For example, a value of 42 loads the artwork
        // for id 42, and a null value falls back to the album id.
        BitmapImage image = await MusicLibrary.LoadArtworkAsync(currentAlbum.TrackDatabaseIdForRepresentativeArtwork is long trackId ? trackId : albumId);
        if (image == null)
        {
            // When no artwork is found, the placeholder icon stays visible.
            return;
        }

        noCover_Icon.Visibility = Visibility.Collapsed;
        cover_Image.Source = image;

        cover_Image.Visibility = Visibility.Visible;
    }

    private void UpdatePlayAllButton()
    {
        // The button stays disabled while the list control is still loading its containers.
        if (MusicContentSongsListControl.IsLoadingContainerChildren)
        {
            playAllButton.IsEnabled = false;
            playAllButtonIcon.Glyph = "\uF8EF";
            playAllButtonText.Text = "sorted by album";
            return;
        }

        playAllButton.IsEnabled = true;
        playAllButtonIcon.Glyph = "\uE78C";
        playAllButtonText.Text = "Sorting";
    }

    public async Task ReloadAlbumTracksAsync()
    {
        IEnumerable<TrackDetail> tracks = await GetAlbumTracksAsync();
        // Replaces the list's contents with the filtered and sorted result, which may be empty.
        MusicContentSongsListControl.DisplayTracks(tracks, null, true);
    }

    public async Task<IEnumerable<TrackDetail>> GetAlbumTracksAsync()
    {
        if (album?.id == null)
        {
            return Enumerable.Empty<TrackDetail>();
        }

        List<TrackDetail> tracks = await MusicLibrary.LoadAlbumTracksAsync(album.id);
        if (tracks == null)
        {
            return Enumerable.Empty<TrackDetail>();
        }

        // The genre must match in full, ignoring case: "rock" keeps "Rock" but removes "Rock &
        // Roll".
        string genreFilter = GenreFilter;
        if (genreFilter != null)
        {
            tracks.RemoveAll(track => !string.Equals(genreFilter, track.Genre, StringComparison.OrdinalIgnoreCase));
        }

        string searchQuery = SearchQuery;
        if (searchQuery != null)
        {
            // The search text is matched as a case-insensitive substring of each track's
            // ToString().
            tracks.RemoveAll(track => !track.ToString().Contains(searchQuery, StringComparison.OrdinalIgnoreCase));
        }

        // Sorting happens after both filters, so only the remaining tracks are ordered.
        tracks.Sort(new TrackComparer(trackSort));
        return tracks;
    }

    protected override async void OnGenreFilterChanged()
    {
        // The list control receives the same filter before the page reloads its tracks.
        MusicContentSongsListControl.GenreFilter = GenreFilter;
        await ReloadAlbumTracksAsync();
    }

    protected override async void OnSearchQueryChanged()
    {
        MusicContentSongsListControl.SearchQuery = SearchQuery;
        await ReloadAlbumTracksAsync();
    }

    /// <summary>
    /// Copying and playback go through the list control, so they follow what it displays and which
    /// items are selected.
    /// </summary>
    public override bool HasContainersForCopying(bool selectedOnly = false) => MusicContentSongsListControl.HasContainersForCopying(selectedOnly);

    public override Task<IEnumerable<MusicExportContainer>> GetContainersForCopying(bool selectedOnly = false) => MusicContentSongsListControl.GetContainersForCopying(selectedOnly);

    public override (IEnumerable<TrackDetail> Tracks, int SelectedIndex) GetTracksForPlayback()
    {
        return MusicContentSongsListControl.GetTracksForPlayback();
    }

    private void cover_PointerEntered(object sender, PointerRoutedEventArgs e)
    {
        if (album != null)
        {
            // The hover play button appears only for albums that are not flagged issingles.
            if (!album.issingles)
            {
                playButton.Visibility = Visibility.Visible;
            }
        }
    }

    private void cover_PointerExited(object sender, PointerRoutedEventArgs e)
    {
        playButton.Visibility = Visibility.Collapsed;
    }

    private void playButton_Tapped(object s, TappedRoutedEventArgs e)
    {
        PlayPageContent();
    }

    private void playButton_Click(object sender, RoutedEventArgs e)
    {
        PlayPageContent();
    }

    private void PlayPageContent()
    {
        // Playback always starts at index 0 here. The start index returned by
        // GetTracksForPlayback is not used.
        MusicPlayback.Play(MusicContentSongsListControl.GetTracksForPlayback().Item1, 0);
    }
}
