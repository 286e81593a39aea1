/*
 * Shows a device's albums in a grid, either as a flat list or grouped by artist, year, genre or
 * first letter, and turns the current selection into tracks for copying or playback. ShowAlbums
 * replaces ViewSource.Source with an ObservableCollection of either Album or AlbumGroup. The copy
 * and playback paths check which of these types Source holds so they can fall back to every album
 * when nothing is selected. Artwork is loaded lazily in a second container phase, and the
 * container Tag is used to confirm the container still shows the same album. Invoking an album by
 * double tap or Enter prepares a connected animation, records SelectedAlbum and navigates to the
 * detail page; a later Back navigation uses SelectedAlbum to play the return animation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;
using Windows.System;

namespace was.droidtransfer.features.music;

/// <summary>
/// Page showing the music album list
/// </summary>
internal sealed partial class AlbumsPage : MusicContentPage, INotifyPropertyChanged
{
    #region Properties

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Collection view source data model used for UI binding
    /// </summary>
    public Microsoft.UI.Xaml.Data.CollectionViewSource ViewSource
    {
        get => _viewSource;
        set => _viewSource = value;
    }
    /// <summary>
    /// Starts grouped, but ShowAlbums overwrites IsSourceGrouped on every call to match the kind of
    /// collection it assigns.
    /// </summary>
    private Microsoft.UI.Xaml.Data.CollectionViewSource _viewSource = new()
    {
        IsSourceGrouped = true
    };

    /// <summary>
    /// Album used for touch UI backed by intent
    /// </summary>
    public Album? SelectedAlbum { get; private set; }

    /// <summary>
    /// Gets or sets the frame intended for forward navigation for the touch UI containing the list of albums
    /// </summary>
    public Frame? ContentFrame { get; internal set; }

    /// <summary>
    /// Albums holding only remote tracks do not count, so a grid full of remote-only albums still
    /// reports empty; a null or unrecognised Source also yields true.
    /// </summary>
    public bool IsEmpty {
        get {
            if (ViewSource.Source is IEnumerable<Album> source)
                return !source.Any(x => !x.ContainsOnlyRemoteTracks);
            if (ViewSource.Source is IEnumerable<AlbumGroup> groupedSource)
                return !groupedSource.Any(x => x.Any(a => !a.ContainsOnlyRemoteTracks));
            return true;
        }
    }

    #endregion Properties

    #region Constructor

    public AlbumsPage()
    {
        // The page is its own DataContext, so markup bindings to ViewSource and IsEmpty resolve
        // against these properties.
        DataContext = this;
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // Only a return to this page has an animation registered by OnItemInvoked to finish; every
        // other navigation mode exits here.
        if(e.NavigationMode != NavigationMode.Back)
            return;

        // Set up a shared element transition for back navigation
        var currentStackSelected = SelectedAlbum;

        if(currentStackSelected == null)
            return;

        var animation = ConnectedAnimationService.GetForCurrentView()
            .GetAnimation(Const.CONNECTED_ANIMATION_KEY_ALBUM);

        if(animation == null)
            return;

        // ContainerFromItem gives null when the album's container is not realized, for example
        // after it was virtualized away, and the animation is then left unstarted.
        var gridViewItem = AlbumsGridView.ContainerFromItem(currentStackSelected) as GridViewItem;

        if (gridViewItem == null)
            return;
        
        var stackPanel = gridViewItem.ContentTemplateRoot as StackPanel;

        if (stackPanel == null)
            return;

        // The first child of the item template must be the Border that OnItemInvoked registered
        // with PrepareToAnimate, so both ends of the animation use the same element.
        if (stackPanel.Children.FirstOrDefault() is not Border image)
            return;

        animation.TryStart(image);
    }

    #endregion Constructor

    #region Public Methods
    
    /// <summary>
    /// Fills the grid with the specified albums
    /// </summary>
    /// <param name="albums">The albums to show</param>
    /// <param name="sort">If set, groups the UI by criteria</param>
    public void ShowAlbums(IEnumerable<was.droidtransfer.features.music.data.Album> albums, EAlbumSort? sort = null)
    {
        ViewSource.Source = null;
        // With a sort, albums become AlbumGroup entries from GetSortedAlbums; without one, they
        // form a flat list. IsSourceGrouped is set afterwards to match.
        ViewSource.Source = sort.HasValue ? (object)new ObservableCollection<AlbumGroup>(GetSortedAlbums(albums, sort.Value)) : new ObservableCollection<Album>(albums);
        ViewSource.IsSourceGrouped = sort.HasValue;

        // The ViewSource setter raises nothing, so both notifications are sent here; IsEmpty is
        // derived from Source and must be re-read by its bindings.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ViewSource)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEmpty)));

        // This checks all albums, including remote-only ones, so the grid can be visible while
        // IsEmpty is true.
        if (albums.Any())
        {
            NoMusicGrid.Visibility = Visibility.Collapsed;
            AlbumsGridView.Visibility = Visibility.Visible;
        }
        else 
            ShowNoMusicText();
    }
    
    // This function is used for 'grouped view'
    static IEnumerable<AlbumGroup> GetSortedAlbums(IEnumerable<was.droidtransfer.features.music.data.Album> albums, EAlbumSort sort)
    {
        // Keys are strings except in the default case. For Year they compare as text in descending
        // order, so "2021" comes before "1999" and the unknown-year label sorts by its text. The
        // default key is the upper-cased first character of Name: "abbey" and "Animals" both land
        // under 'A', a null Name falls under ' ' and an empty Name falls under '\0'.
        switch(sort) {
            case EAlbumSort.Artist:
                return albums.GroupBy(x => x.AlbumArtist ?? Strings.Resources.Unknown).OrderBy(x => x.Key).Select(x => new AlbumGroup(x));
            case EAlbumSort.Year:
                return albums.GroupBy(x => x.Year > 0 ? x.Year.ToString() : Strings.Resources.UnknownYear).OrderByDescending(x => x.Key).Select(x => new AlbumGroup(x));
            case EAlbumSort.Genre:
                return albums.GroupBy(x => x.Genre ?? Strings.Resources.Unknown).OrderBy(x => x.Key).Select(x => new AlbumGroup(x));
            default:
                return albums.GroupBy(x => char.ToUpper((x.Name ?? " ").FirstOrDefault())).OrderBy(x => x.Key).Select(x => new AlbumGroup(x));
        }
    }

    void ShowNoMusicText()
    {
        // Picks the message from which names are present: model and friendly name use the NAMED
        // format (friendly name first, then model), only a model uses MODELED, only a friendly
        // name uses PRODUCT, and neither uses the plain text.
        NoMusicTextBlock.Text =
            !string.IsNullOrWhiteSpace(PhoneModelName) ? (!string.IsNullOrWhiteSpace(PhoneFriendlyName) ? string.Format(Strings.Resources.MUSIC_NONE_AVAILABLE_NAMED, PhoneFriendlyName, PhoneModelName) : string.Format(Strings.Resources.MUSIC_NONE_AVAILABLE_MODELED, PhoneModelName)) :
            !string.IsNullOrWhiteSpace(PhoneFriendlyName) ? string.Format(Strings.Resources.MUSIC_NONE_AVAILABLE_PRODUCT, PhoneFriendlyName) :
            Strings.Resources.MUSIC_NONE_AVAILABLE;
        AlbumsGridView.Visibility = Visibility.Collapsed;
        NoMusicGrid.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Uses the same album scope as GetContainersForCopying. When context is set or items are
    /// selected, only the selected albums count, so a context request with nothing selected returns
    /// false. Otherwise every album in the grouped or flat Source counts, and the result is true if
    /// any of them has a local track.
    /// </summary>
    public override bool HasContainersForCopying(bool context = false) => (context || AlbumsGridView.SelectedItems.Count > 0 ? AlbumsGridView.SelectedItems.OfType<Album>() : ViewSource.Source is IEnumerable<AlbumGroup> src ? src.SelectMany(x => x) : 
        ViewSource.Source is IEnumerable<Album> albums ? albums : []).Any(x => !x.ContainsOnlyRemoteTracks);

    public override async Task<IEnumerable<MusicExportContainer>> GetContainersForCopying(bool context = false)
    {
        // When context is set or items are selected, only the selection is used; otherwise all
        // shown albums are flattened out of the groups.
        var albums = context || AlbumsGridView.SelectedItems.Count > 0 ? AlbumsGridView.SelectedItems.OfType<Album>() :
            ViewSource.Source is IEnumerable<AlbumGroup> src ? src.SelectMany(x => x) :
            ViewSource.Source is IEnumerable<Album> flat ? flat : [];

        if(!albums.Any())
            return [];

        var tracks = new List<TrackDetail>();

        // Albums load one after another; only tracks with IsAbleToPerformOperations are kept, and
        // all of them go into a single export container.
        foreach(var album in albums) {
            if(album.ContainsOnlyRemoteTracks || album.id == null)
                continue;

            var trax = await MusicLibrary.LoadAlbumTracksAsync(album.id);

            if(trax != null)
                tracks.AddRange(trax.Where(x => x.IsAbleToPerformOperations));
        }

        // When no album gave a usable track, the user sees the incompatibility dialog and the
        // caller receives an empty sequence instead of an empty container.
        if(tracks.Count == 0) {
            NoMusicDialog.Title = Strings.Resources.COPY_DIALOG_TITLE;
            NoMusicDialogBodyTextBlock.Text = Strings.Resources.PLAY_INCOMPATIBLE_REASON;
            await ContentDialogManager.TryShowAsync(NoMusicDialog);
            return [];
        }

        return [new MusicExportContainer(tracks)];
    }

    public override (IEnumerable<TrackDetail> Tracks, int SelectedIndex) GetTracksForPlayback()
    {
        // The first selected album, if any, sets where playback starts within the combined track
        // list.
        return GetTracksAndInitialIndexForPlayingWithFirstInSelection(AlbumsGridView.SelectedItem as Album);
    }

    (IEnumerable<TrackDetail>, int) GetTracksAndInitialIndexForPlayingWithFirstInSelection(Album? selectedToPlayFirst)
    {
        // Set selected albumtracks to play in order and their index [first] to start playing.
        var selectedAlbums = AlbumsGridView.SelectedItems.OfType<Album>();

        List<Album>? albums;
        // With no selection, every shown album is played, taken from whichever collection type
        // Source holds.
        if(!selectedAlbums.Any()) {
            if(ViewSource.Source is IEnumerable<AlbumGroup> grouped)
                albums = [.. grouped.SelectMany(x => x)];
            else if(ViewSource.Source is IEnumerable<Album> flat)
                albums = [.. flat];
            else
                albums = null;
        } else
            albums = [.. selectedAlbums];

        if(albums == null)
            return ([], 0);

        List<TrackDetail> tracksAll = [];
        int index = 0;

        foreach(var alby in albums) {
            if(alby.id == null)
                continue;

            // Result waits for each load to finish so that the method can stay synchronous.
            var tracks = MusicLibrary.LoadAlbumTracksAsync(alby.id).Result;

            if(tracks == null || tracks.Count == 0)
                continue;

            // Unplayable tracks are removed from the loaded list itself, so an album with none
            // left is skipped like an empty one.
            tracks.RemoveAll(x => !x.IsAbleToPerformOperations);

            if(tracks.Count == 0)
                continue;

            // The start index is the number of tracks gathered before the chosen album. For
            // example, with A holding 3 playable tracks and B holding 5, choosing B gives 3. If
            // the chosen album is first or has no playable tracks, the index stays 0.
            if(index == 0 && alby == selectedToPlayFirst)
                index = tracksAll.Count;

            tracksAll.AddRange(tracks);
        }

        if(tracksAll.Count == 0) {
            NoMusicDialog.Title = Strings.Resources.NO_MUSIC_CAN_BE_PLAYED_BACK;
            NoMusicDialogBodyTextBlock.Text = Strings.Resources.PLAY_INCOMPATIBLE_REASON;
            // The dialog is not awaited; the caller still receives the empty list with index 0.
            _ = ContentDialogManager.TryShowAsync(NoMusicDialog);
        }

        return (tracksAll, index);
    }

    #endregion Public Methods

    #region UI Event Handling

    void AlbumsGridView_ContainerContentChanging(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        // A recycled container may still show the previous album's cover, so the image is hidden
        // and cleared and the placeholder icon comes back.
        if(args.InRecycleQueue) {
            var stackPanel = (StackPanel)args.ItemContainer.ContentTemplateRoot;

            var image = (Image)stackPanel.FindName("image");
            image.Visibility = Visibility.Collapsed;
            image.Source = null;

            ((FontIcon)stackPanel.FindName("imageAlt")).Visibility = Visibility.Visible;
        }

        if(args.Phase == 0) {
            // Recording the album here lets UpdateImage check after its await that the container
            // was not reused for another album.
            args.ItemContainer.Tag = args.Item as Album;  // Later used to check that the container still shows the same album

            // Asks for a further callback in the next phase, where UpdateImage loads artwork;
            // Handled tells the list that this phase's work is done.
            args.RegisterUpdateCallback(UpdateImage);
            args.Handled = true;
        }
    }

    async void UpdateImage(ListViewBase sender, ContainerContentChangingEventArgs args)
    {
        var item = args.Item as Album;

        if(item?.id is long id) {
            BitmapImage? image;

            // Artwork is looked up by the album's representative track id when it has one, and by
            // the album id otherwise; nothing is loaded outside phase 1.
            if(args.Phase == 1 && args.ItemContainer.Tag == item) {
                image = await MusicLibrary.LoadArtworkAsync(item.TrackDatabaseIdForRepresentativeArtwork is long trackId ? trackId : id);

                if(image == null)
                    return;
            } else
                return;
            
            // The load can outlast the container's assignment, so the Tag is checked again before
            // the artwork is shown.
            if(args.ItemContainer.Tag == item) {  // Still the same album
                var stackPanel = (StackPanel)args.ItemContainer.ContentTemplateRoot;

                ((FontIcon)stackPanel.FindName("imageAlt")).Visibility = Visibility.Collapsed;

                var innerImage = (Image)stackPanel.FindName("image");
                innerImage.Source = image;
                innerImage.Visibility = Visibility.Visible;
            }
        }
    }

    void GridView_DoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        // Raised by an item's StackPanel, whose DataContext is the album it shows.
        if(sender is not StackPanel sp)
            return;
        
        var dc = sp.DataContext;

        if(dc is Album album) {
            OnItemInvoked(album);
            e.Handled = true;
        }
    }

    void ContentPage_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Enter counts only when the focused element that raised the event is a grid item
        // container.
        if(e.Key != VirtualKey.Enter || e.OriginalSource is not GridViewItem item)
            return;

        var dc = AlbumsGridView.ItemFromContainer(item);

        if(dc is Album album) {
            OnItemInvoked(album);
            e.Handled = true;
        }
    }

    #endregion UI Event Handling

    #region Navigation

    /// <summary>
    /// Backing method providing UI and navigation events concerning click/tap/invoke/... a list item.
    /// </summary>
    /// <param name="album">Album entry that the event triggered</param>
    void OnItemInvoked(Album album)
    {
        // When the container is not realized, no animation is prepared, but navigation still
        // happens below.
        var img = AlbumsGridView.ContainerFromItem(album) as GridViewItem;
        var panel = img?.ContentTemplateRoot as StackPanel;

        var uiel = panel?.Children.FirstOrDefault();

        if(uiel is Border highlight) {
            var animation = ConnectedAnimationService.GetForCurrentView();
            animation.PrepareToAnimate(Const.CONNECTED_ANIMATION_KEY_ALBUM, highlight);
        }

        SelectedAlbum = album;

        // The frame given in ContentFrame wins; otherwise the page navigates its own hosting
        // Frame.
        var frame = ContentFrame ?? base.Frame;

        // Using parent frame in `seperate` (touch) UI
        frame?.NavigateToType(typeof(MusicContentAlbumDetailPage), album, new FrameNavigationOptions
        {
            IsNavigationStackEnabled = true
        });
    }

    // Style template items via code behind because that apparently doesn't work
    void OnItemPointerEntered(object sender, PointerRoutedEventArgs e)
    {
        if(sender is not Border border)
            return;

        if(border.FindName("PlayOverlay") is not Border overlay)
            return;
            
        // The play overlay appears only for albums that have local tracks, matching the checks in
        // OnPlayButtonTapped.
        if(overlay.DataContext is Album album && !album.ContainsOnlyRemoteTracks)
            overlay.Visibility = Visibility.Visible;
    }

    void OnItemPointerExited(object sender, PointerRoutedEventArgs e)
    {
        if(sender is not Border border)
            return;

        if(border.FindName("PlayOverlay") is Border overlay)
            overlay.Visibility = Visibility.Collapsed;
    }

    async void OnPlayButtonTapped(object sender, TappedRoutedEventArgs e)
    {
        if(sender is not Border border)
            return;

        if(border.DataContext is not Album album || album.ContainsOnlyRemoteTracks || album.id == null)
            return;

        var tracks = await MusicLibrary.LoadAlbumTracksAsync(album.id);
        
        if(tracks == null) 
            return;

        // All returns true for an empty list, so an album without tracks also shows the dialog.
        // Otherwise the loaded list is passed to Play without filtering, starting at its first
        // track.
        if(tracks.All(t => t.IsAbleToPerformOperations == false)) {
            NoMusicDialog.Title = Strings.Resources.NO_MUSIC_CAN_BE_PLAYED_BACK;
            NoMusicDialogBodyTextBlock.Text = Strings.Resources.PLAY_INCOMPATIBLE_REASON;
            await ContentDialogManager.TryShowAsync(NoMusicDialog);
            return;
        }

        MusicPlayback.Play(tracks, 0);
    }

    #endregion Navigation

    #region Flyout Event Handling

    void FlyoutMenue_OnOpening(object sender, object e)
    {
		if(sender is not MenuFlyout flyout)
			return;

        if (flyout.Target is not StackPanel panel || panel.DataContext is not Album album)
            return;

        // Right-clicking an album outside the selection makes it the only selected item, so the
        // flyout actions, which read the selection, act on it; a right-click inside a
        // multi-selection keeps that selection.
        if (!AlbumsGridView.SelectedItems.Contains(album))
            AlbumsGridView.SelectedItem = album;
    }

    void FlyoutMenuItem_ClickQueueAction(object sender, RoutedEventArgs e)
    {
        RequestPlayback();
    }

    void FlyoutMenuItem_ClickPlayNext(object sender, RoutedEventArgs e)
    {
        // PlayNext and Append take the tracks from the selection, or from all albums when nothing
        // is selected, and ignore the start index.
        MusicPlayback.PlayNext(GetTracksForPlayback().Tracks);
    }

    void FlyoutMenuItem_ClickAppendQueue(object sender, RoutedEventArgs e)
    {
        MusicPlayback.Append(GetTracksForPlayback().Tracks);
    }
    #endregion Flyout Event Handling
}
