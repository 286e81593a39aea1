/*
 * Shows a phone's music tracks in a ListView, either flat or grouped, and links the rows to
 * playback and export. DisplayTracks fills the TrackData view source and raises change notices,
 * using GetTrackGroups when a grouping is requested. Each realized row is styled in
 * TrackListView_OnContainerContentChanging, which sets alternating backgrounds, a play glyph taken
 * from MusicPlayback and an export-status glyph taken from MusicExportHistory. Playback events are
 * queued onto the UI dispatcher, and GetIndexContainer finds the row whose icon must change. The
 * base page's copy and playback requests read the selection or the whole source and drop tracks
 * whose IsAbleToPerformOperations is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.UI;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.music.audio;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.export;

namespace was.droidtransfer.features.music {
  public sealed partial class MusicContentSongsPage : MusicContentPage, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Source holds an ObservableCollection of TrackGroup when grouped, an ObservableCollection of
    /// TrackDetail when flat, or null, so every reader below tests both shapes.
    /// </summary>
    private Microsoft.UI.Xaml.Data.CollectionViewSource TrackDataBackingField = new Microsoft.UI.Xaml.Data.CollectionViewSource();
    public Microsoft.UI.Xaml.Data.CollectionViewSource TrackData {
      get => TrackDataBackingField;
      set => TrackDataBackingField = value;
    }
    /// <summary>
    /// Recomputed on each read, and true also when Source is null or holds no tracks; DisplayTracks
    /// raises the change notice after replacing the source.
    /// </summary>
    public bool AreAllTracksUnavailable {
      get {
        if (TrackData.Source is IEnumerable<TrackGroup> groups)
          return !groups.SelectMany(g => g).Any(t => t.IsAbleToPerformOperations);
        if (TrackData.Source is IEnumerable<TrackDetail> s)
          return !s.Any(t => t.IsAbleToPerformOperations);
        return true;
      }
    }
    
    /// <summary>
    /// Not readonly because Color_OnActualThemeChanged replaces them; being static, a replacement
    /// affects every instance of the page.
    /// </summary>
    private static SolidColorBrush OddBackgroundBrush;
    private static SolidColorBrush EvenBackgroundBrush;

    /// <summary>
    /// Set once in the static constructor and not rebuilt on a theme change.
    /// </summary>
    private static readonly Brush SuccessTextBrush;
    private static readonly Brush FailureTextBrush;

    /// <summary>
    /// Read only when a row is realized, so rows already on screen keep their old track-number
    /// visibility until they are re-realized.
    /// </summary>
    private bool ShowTrackNumbers;

    /// <summary>
    /// When a resource is not of the expected type, the code falls back to an empty brush for odd
    /// rows, and to opaque colors for even rows and for the success and failure text.
    /// </summary>
    static MusicContentSongsPage() {
      OddBackgroundBrush = (Application.Current.Resources["LayerFillColorAltBrush"]
                             as SolidColorBrush) ?? new SolidColorBrush();
      EvenBackgroundBrush = Application.Current.RequestedTheme == ApplicationTheme.Light
        ? new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))
        : new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
      // The as-cast to a nullable Color gives null for any value that is not a Color, which
      // selects the opaque fallback.
      Color? successColor = Application.Current.Resources["SystemFillColorSuccess"] as Color?;
      SuccessTextBrush = new SolidColorBrush(successColor ?? Color.FromArgb(255, 0, 0, 0));
      FailureTextBrush = new SolidColorBrush(Application.Current.Resources["SystemFillColorCritical"] is Color failureColor
                                               ? failureColor
                                               : Color.FromArgb(255, 221, 0, 0));
    }
    
    /// <summary>
    /// DataContext is set before InitializeComponent so that XAML bindings resolve against this
    /// page's own properties, such as TrackData and AreAllTracksUnavailable.
    /// </summary>
    public MusicContentSongsPage() {
      this.DataContext = this;
      InitializeComponent();
      RegisterEvents();
    }

    /// <summary>
    /// Removes the playback and export handlers when the object is finalized.
    /// </summary>
    ~MusicContentSongsPage() => UnregisterEvents();

    /// <summary>
    /// Each call adds the handlers again, so calling it twice without UnregisterEvents makes every
    /// handler run twice.
    /// </summary>
    public void RegisterEvents() {
      MusicPlayback.TrackUnloaded += Events_OnPlaybackTrackFinished;
      MusicPlayback.TrackLoaded += Events_OnPlaybackStarted;
      MusicPlayback.PropertyChanged += Events_OnPropertyChange;
      MusicExportHistory.StatusUpdated += Events_OnExportStatusChange;
    }

    public void UnregisterEvents() {
      MusicExportHistory.StatusUpdated -= Events_OnExportStatusChange;
      MusicPlayback.PropertyChanged -= Events_OnPropertyChange;
      MusicPlayback.TrackLoaded -= Events_OnPlaybackStarted;
      MusicPlayback.TrackUnloaded -= Events_OnPlaybackTrackFinished;
    }

    /// <summary>
    /// The tracks argument is enumerated more than once, by the collection or grouping and again by
    /// Any, so it should be an enumerable that can be read repeatedly.
    /// </summary>
    public void DisplayTracks(IEnumerable<TrackDetail> tracks, ETrackSort? groupMode = null,
                              bool showTrackNumbers = false) {
      ShowTrackNumbers = showTrackNumbers;
      // The old view is dropped before the new collection is attached, which forces the list to
      // rebuild even when the same collection shape is used again.
      TrackData.Source = null;
      TrackData.Source = groupMode is not null
        ? new ObservableCollection<TrackGroup>(GetTrackGroups(tracks, (ETrackSort)groupMode))
        : new ObservableCollection<TrackDetail>(tracks);
      // Grouping is on exactly when groupMode has a value, matching the collection type chosen
      // above.
      TrackData.IsSourceGrouped = groupMode is ETrackSort;
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TrackData"));
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AreAllTracksUnavailable"));
      // Emptiness is judged on the input tracks, so a non-empty list of only unavailable tracks
      // still shows the list rather than the empty-library message.
      if (tracks.Any()) {
        ListGrid.Visibility = Visibility.Collapsed;
        TrackListView.Visibility = Visibility.Visible;
      }
      else {
        ShowNoTracks();
      }
    }

    /// <summary>
    /// Null fields are grouped under a fixed label. Every mode except Year sorts its keys ascending
    /// with the default string comparer. Year keys are strings sorted descending, so years 1999,
    /// 2005 and 0 give the groups "Unknown", "2005", "1999".
    /// </summary>
    private static IEnumerable<TrackGroup> GetTrackGroups(IEnumerable<TrackDetail> tracks, ETrackSort sort) {
      IEnumerable<TrackGroup> groups;
      switch (sort) {
        case ETrackSort.Artist:
          groups = tracks.GroupBy(t => (t.Artist ?? "Unknown artist"))
                .OrderBy(a => a.Key)
                .Select(p1 => new TrackGroup(p1));
          break;
        case ETrackSort.Album:
          groups = tracks.GroupBy(t => (t.Album ?? "Unknown album"))
                .OrderBy(a => a.Key)
                .Select(p1 => new TrackGroup(p1));
          break;
        case ETrackSort.Year:
          groups = tracks.GroupBy(t => (t.Year > 0 ? t.Year.ToString() : "Unknown"))
                .OrderByDescending(a => a.Key)
                .Select(p1 => new TrackGroup(p1));
          break;
        case ETrackSort.Genre:
          groups = tracks.GroupBy(t => (t.Genre ?? "Unknown genre"))
                .OrderBy(a => a.Key)
                .Select(p1 => new TrackGroup(p1));
          break;
        case ETrackSort.Duration:
          // Duration gives one group whose key is the total length, with each track's Duration
          // read as milliseconds; for example, two tracks of 180000 and 240000 sum to seven
          // minutes.
          groups = new TrackGroup[] { new TrackGroup(TimeSpan.FromMilliseconds(tracks.Sum(t => (double)t.Duration)), tracks) };
          break;
        default:
          // The default mode groups by the upper-cased first character of the name, and a null or
          // empty name falls under a space key, which sorts ahead of letters.
          groups = tracks.GroupBy(t => char.ToUpper(t.TrackName?.FirstOrDefault() ?? ' '))
                .OrderBy(a => a.Key)
                .Select(p1 => new TrackGroup(p1));
          break;
      }

      return groups;
    }

    /// <summary>
    /// The message depends on which of the two names are non-blank. When both are set, the model
    /// name fills the first slot and the friendly name is appended at the end.
    /// </summary>
    private void ShowNoTracks() {
      if (!string.IsNullOrWhiteSpace(PhoneFriendlyName)) {
        if (!string.IsNullOrWhiteSpace(PhoneModelName)) {
          NoTracksText.Text = string.Format("The media library on your {0} is empty, or" +
                                            " DroidExplorer was denied permission to access the audio tracks on the" +
                                            " device. {1}",
                                            PhoneModelName, PhoneFriendlyName);
        }
        else
          NoTracksText.Text = string.Format("The media library on your {0} is empty, or DroidExplorer was denied" +
                                            " permission to access the audio tracks on the device. \ud83d\uded1",
                                            PhoneFriendlyName);
      }
      else if (!string.IsNullOrWhiteSpace(PhoneModelName)) {
        NoTracksText.Text = string.Format("The media library on your {0} is empty, or DroidExplorer was denied" +
                                          " permission to access the audio tracks on the device. \ud83d\uded1",
                                          PhoneModelName);
      }
      else {
        NoTracksText.Text = "The media library on your phone is empty, or DroidExplorer was denied permission to" +
                            " access the audio tracks on the device. \ud83d\uded1";
      }

      TrackListView.Visibility = Visibility.Collapsed;
      ListGrid.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// The brushes follow the application's requested theme. Re-assigning the same source makes the
    /// list re-realize its rows, so ContainerContentChanging applies the new brushes.
    /// </summary>
    private void Color_OnActualThemeChanged(FrameworkElement sender, object args) {
      OddBackgroundBrush = (Application.Current.Resources["LayerFillColorAltBrush"]
                             as SolidColorBrush) ?? new SolidColorBrush();
      EvenBackgroundBrush = Application.Current.RequestedTheme == ApplicationTheme.Light
        ? new SolidColorBrush(Color.FromArgb(255, 255, 255, 255))
        : new SolidColorBrush(Color.FromArgb(255, 0, 0, 0));
      object oldSource = TrackData.Source;
      TrackData.Source = null;
      TrackData.Source = oldSource;
    }

    /// <summary>
    /// Any selection returns true whatever selectedOnly is. Availability is not checked, so true
    /// can be followed by an empty result from GetContainersForCopying.
    /// </summary>
    public override bool HasContainersForCopying(bool selectedOnly = false) {
      if (TrackListView.SelectedItems is not null && TrackListView.SelectedItems.Any())
        return true;
      if (!selectedOnly) {
        return TrackData.Source is IEnumerable<TrackGroup> groupedSource
               && groupedSource.Any(i => i.Any())
               || TrackData.Source is IEnumerable<TrackDetail> source
               && source.Any();
      }
      else {
        return false;
      }
    }

    /// <summary>
    /// A non-empty selection wins even when selectedOnly is false. When selectedOnly is true and
    /// nothing is selected, the list is empty and the result is empty. The work is synchronous and
    /// wrapped in completed tasks.
    /// </summary>
    public override Task<IEnumerable<MusicExportContainer>> GetContainersForCopying(bool selectedOnly = false) {
      List<TrackDetail> exportingTracks;
      if (selectedOnly || TrackListView.SelectedItems.Count > 0)
        exportingTracks = new List<TrackDetail>(TrackListView.SelectedItems.OfType<TrackDetail>());
      else if (TrackData.Source is IEnumerable<TrackGroup> groupedSource)
        exportingTracks = new List<TrackDetail>(groupedSource.SelectMany(g => g));
      else if (TrackData.Source is IEnumerable<TrackDetail> source)
        exportingTracks = new List<TrackDetail>(source);
      else
        return Task.FromResult(Enumerable.Empty<MusicExportContainer>());

      if (exportingTracks.Count == 0) {
        return Task.FromResult(Enumerable.Empty<MusicExportContainer>());
      }

      // Drops every track whose IsAbleToPerformOperations is false, both selected tracks and
      // tracks from the full list.
      exportingTracks.RemoveAll(t => !t.IsAbleToPerformOperations);

      if (exportingTracks.Count == 0) {
        // The dialog is raised only for the whole-list case, and it is not awaited, so the empty
        // result is returned at once.
        if (!selectedOnly) {
          NoTracksToExportDialog.Title = "Nothing to export";
          NoTracksToExportDialogText.Text = "The selected tracks are currently being exported. To export selected" +
                                            "tracks, please wait and try again later.";
          ContentDialogManager.TryShowAsync(NoTracksToExportDialog);
        }

        return Task.FromResult(Enumerable.Empty<MusicExportContainer>());
      }

      // All chosen tracks go into one container, not one container per track.
      return Task.FromResult((new[] { new MusicExportContainer(exportingTracks) }).AsEnumerable());
    }

    /// <summary>
    /// Passes no track, so the start index comes from the selection or defaults to zero.
    /// </summary>
    public override (IEnumerable<TrackDetail> Tracks, int SelectedIndex) GetTracksForPlayback() {
      return GetTracksForPlayback(null);
    }

    // Returns all non-export-excluded tracks for playback, which excludes group headers
    // If a track is specified, also returns the index of that track in the full track list
    // Otherwise, returns the index of the first selected track or zero if none are selected
    private (IEnumerable<TrackDetail>, int) GetTracksForPlayback(TrackDetail track) {
      // Groups are flattened in display order, so indices count across groups. With groups A
      // holding a1 and a2 and B holding b1, b1 gets index 2, provided all three are available.
      IEnumerable<TrackDetail> source = TrackData.Source is IEnumerable<TrackGroup> groups
        ? groups.SelectMany(g => g)
        : TrackData.Source as IEnumerable<TrackDetail> ?? Enumerable.Empty<TrackDetail>();
      List<TrackDetail> list = source.Where(t => t.IsAbleToPerformOperations).ToList();
      if (list.Count == 0) {
        NoTracksToExportDialog.Title = "Music unavailable";
        NoTracksToExportDialogText.Text = "The selected tracks are currently being exported. To export selected" +
                                          "tracks, please wait and try again later.";
        ContentDialogManager.TryShowAsync(NoTracksToExportDialog);
        // With nothing playable, the dialog is shown without awaiting it and an empty list with
        // index 0 is returned.
        return ([], 0);
      }

      // Both row handlers pass only tracks taken from a row's DataContext and already checked as
      // available, so the track is present in the filtered list.
      if (track is not null)
        return (list, list.IndexOf(track));
      else {
        // Selected but unavailable tracks are skipped when choosing the start track.
        TrackDetail t = TrackListView.SelectedItems.OfType<TrackDetail>()
          .FirstOrDefault(t => t.IsAbleToPerformOperations);
        if (t is not null)
          return (list, list.IndexOf(t));
        else {
          // We'll just start at the first song
          return (list, 0);
        }
      }
    }

    /// <summary>
    /// Containers are recycled, so each visual property is set on every call rather than only when
    /// it differs from its default. Any exception from the casts or lookups is swallowed, and the
    /// row is left as it was.
    /// </summary>
    private void TrackListView_OnContainerContentChanging(ListViewBase sender,
                                                          ContainerContentChangingEventArgs args) {
      try {
        Border child = (Border)args.ItemContainer.ContentTemplateRoot;
        // Even ItemIndex values get OddBackgroundBrush and no border, while odd values get
        // EvenBackgroundBrush and a half-pixel border. For example, index 0 gets no border and
        // index 3 gets the 0.5 border. tbPlayTrack_OnPointerExited reads that border back to
        // restore the background.
        switch (args.ItemIndex % 2) {
          case 0:
            child.Background = OddBackgroundBrush;
            child.BorderThickness = new Thickness(0);
            break;
          default:
            child.Background = EvenBackgroundBrush;
            child.BorderThickness = new Thickness(.5);
            break;
        }

        Grid container = (Grid)child.Child;
        TextBlock trackNum = (TextBlock)container.FindName("TrackNum");

        trackNum.Visibility = ShowTrackNumbers ? Visibility.Visible : Visibility.Collapsed;
        TrackDetail item = (TrackDetail)args.Item;
        FontIcon playIcon = (FontIcon)container.FindName("PlayIcon");
        // The loaded track is matched by DatabaseId rather than by reference, so a different
        // TrackDetail instance for the same track still gets the loaded-track glyph.
        TrackDetail track = MusicPlayback.LoadedTrack;
        // Make sure to explictly overwrite tool tip when not used, or it can persist from a previous item
        if (track is not null && item.DatabaseId == track.DatabaseId) {
          playIcon.Glyph = MusicPlayback.PlaybackState != MusicPlaybackState.Paused ? "\ue39b" : "\ue77c";
          ToolTipService.SetToolTip(playIcon, null);
        }
        else if (!item.IsAbleToPerformOperations) {
          playIcon.Glyph = "\ue8d6";
          ToolTipService.SetToolTip(playIcon,
                                    "This track is not available for playback or export as its location was not" +
                                    " found on your computer.");
        }
        else {
          playIcon.Glyph = "";
          ToolTipService.SetToolTip(playIcon, null); // Make sure to explictly overwrite tool tip when not used
        }

        FontIcon iTunesExportStatusIcon = (FontIcon)container.FindName("ITunesExportStatusIcon");
        (Brush background, string glyph) = MusicExportHistory.GetExportStatus(item) switch {
          EMusicExportStatus.ExportFailed => (FailureTextBrush, "\ue865"),
          EMusicExportStatus.ExportedLocal => (SuccessTextBrush, "\ue73e"),
          EMusicExportStatus.ExportedITunes => (SuccessTextBrush, "\ue73e"),
          _ => (SuccessTextBrush, "")
        };
        iTunesExportStatusIcon.Foreground = background;
        iTunesExportStatusIcon.Glyph = glyph;
        ToolTipService.SetToolTip(iTunesExportStatusIcon, MusicExportHistory.GetExportStatus(item) switch {
          EMusicExportStatus.ExportFailed => "The export to iTunes failed.",
          EMusicExportStatus.ExportedLocal => "The track was exported to {ExportPath}.",
          EMusicExportStatus.ExportedITunes => "The track was exported to {ExportPath}.",
          _ => null
        });
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Reference lookup is tried first. The id lookup covers event arguments that are a different
    /// instance with the same DatabaseId. Null means the row is not realized or the track is not in
    /// the source.
    /// </summary>
    private ListViewItem GetIndexContainer(TrackDetail track) {
      ListViewItem container = TrackListView.ContainerFromItem(track) as ListViewItem;
      if (container is null) {
        return GetIndexContainer(track.DatabaseId);
      }
      return container;
    }

    /// <summary>
    /// A collection of TrackGroup does not match the first test, so grouped sources fall through to
    /// the flattened search.
    /// </summary>
    private ListViewItem GetIndexContainer(long databaseId) {
      if (TrackData.Source is IEnumerable<TrackDetail> l) {
        TrackDetail track = l.FirstOrDefault(t => t.DatabaseId == databaseId);
        if (track is not null)
          return TrackListView.ContainerFromItem(track) as ListViewItem;
      }
      else if (TrackData.Source is IEnumerable<TrackGroup> sl) {
        TrackDetail track = sl.SelectMany(i => i).FirstOrDefault(t => t.DatabaseId == databaseId);
        if (track is not null)
          return TrackListView.ContainerFromItem(track) as ListViewItem;
      }

      return null;
    }

    /// <summary>
    /// Double-tapping the loaded track toggles pause and resume. Double-tapping any other track
    /// plays the whole available list, starting at that track.
    /// </summary>
    private void TrackListView_OnDoubleTapped(object sender, DoubleTappedRoutedEventArgs args) {
      if ((args.OriginalSource as FrameworkElement)?.DataContext is not TrackDetail track)
        return;
      if (!track.IsAbleToPerformOperations)
        return;

      TrackDetail curTrack = MusicPlayback.LoadedTrack;
      if (curTrack is not null && track.DatabaseId == curTrack.DatabaseId) {
        if (MusicPlayback.PlaybackState == MusicPlaybackState.Paused) {
          MusicPlayback.Resume();
        }
        else {
          MusicPlayback.Pause();
        }
      }
      else {
        (IEnumerable<TrackDetail> t, int i) = GetTracksForPlayback(track);
        MusicPlayback.Play(t, i);
      }
    }

    /// <summary>
    /// The hover background is always OddBackgroundBrush. Only available rows get a hover glyph,
    /// and that glyph depends on whether this row's track is the one currently playing.
    /// </summary>
    private void tbPlayTrack_OnPointerEntered(object sender, PointerRoutedEventArgs e) {
      if (sender is not Border originalSource)
        return;

      originalSource.Background = OddBackgroundBrush;
      TrackDetail track = originalSource.DataContext as TrackDetail;
      if (track is null)
        return;
      if (!track.IsAbleToPerformOperations)
        return;

      FontIcon child = (FontIcon)((Grid)originalSource.Child).FindName("PlayIcon");
      TrackDetail currentTrack = MusicPlayback.LoadedTrack;
      child.Glyph = currentTrack is not null
                    && track.DatabaseId == currentTrack.DatabaseId
                    && MusicPlayback.PlaybackState == MusicPlaybackState.Playing ? "\ue62e" : "\ue768";
    }

    private void tbPlayTrack_OnPointerExited(object sender, PointerRoutedEventArgs e) {
      if (sender is not Border originalSource)
        return;

      // A non-zero top border marks an odd-index row, following the rule set in
      // ContainerContentChanging, so that row returns to EvenBackgroundBrush and the rest return
      // to OddBackgroundBrush.
      originalSource.Background =
        originalSource.BorderThickness.Top != 0 ? EvenBackgroundBrush : OddBackgroundBrush;
      TrackDetail track = originalSource.DataContext as TrackDetail;
      if (track is null)
        return;
      if (!track.IsAbleToPerformOperations)
        return;

      FontIcon child = (FontIcon)((Grid)originalSource.Child).FindName("PlayIcon");
      TrackDetail currentTrack = MusicPlayback.LoadedTrack;
      // Unloaded tracks lose their glyph, and the loaded track shows one glyph when paused and
      // another in every other state.
      child.Glyph = currentTrack is not null && track.DatabaseId == currentTrack.DatabaseId
        ? MusicPlayback.PlaybackState == MusicPlaybackState.Paused ? "\uebe6" : "\uebf2"
        : "";
    }

    /// <summary>
    /// The glyph is set right away on tap, before any playback event arrives; the playback event
    /// handlers may overwrite it later.
    /// </summary>
    private void tbPlayTrack_OnTapped(object sender, TappedRoutedEventArgs e) {
      if (sender is not FontIcon originalSource)
        return;

      if (originalSource.DataContext is not TrackDetail track)
        return;
      if (!track.IsAbleToPerformOperations)
        return;

      TrackDetail curTrack = MusicPlayback.LoadedTrack;
      if (curTrack is not null && track.DatabaseId == curTrack.DatabaseId) {
        if (MusicPlayback.PlaybackState == MusicPlaybackState.Paused) {
          MusicPlayback.Resume();
          originalSource.Glyph = "\ue34a";
        }
        else {
          MusicPlayback.Pause();
          originalSource.Glyph = "\ue34c";
        }
      }
      else {
        originalSource.Glyph = "\ue34a";
        (IEnumerable<TrackDetail> t, int i) = GetTracksForPlayback(track);
        MusicPlayback.Play(t, i);
      }
    }

    /// <summary>
    /// Right-clicking a row outside the selection replaces the selection with that row. The
    /// playback item offers pause only while playing and only when the loaded track is among the
    /// selected rows.
    /// </summary>
    private void FlyoutMenu_Opening(object sender, object e) {
      if (sender is not MenuFlyout mf)
        return;
      if ((mf.Target as Border)?.DataContext is not TrackDetail track)
        return;

      if (!TrackListView.SelectedItems.Contains(track)) {
        TrackListView.SelectedItem = track; // Change the selection if they didn't right-click over the selection
      }

      if (mf.Items.FirstOrDefault(i => i.Name == "TrackFlyoutPlaybackItem") is not MenuFlyoutItem playbackControlItem)
        return;
      if (MusicPlayback.PlaybackState == MusicPlaybackState.Playing) {
        TrackDetail oldTrack = MusicPlayback.LoadedTrack;
        if (oldTrack is not null && TrackListView.SelectedItems.OfType<TrackDetail>()
                                                 .Any(t => t.DatabaseId == oldTrack.DatabaseId)) {
          // TrackFlyoutPlaybackItem_OnClick chooses its action by comparing against this exact
          // text, so both strings must change together.
          playbackControlItem.Text = "Pause current track";
          ((FontIcon)playbackControlItem.Icon).Glyph = "\ue768";
          return;
        }
      }

      playbackControlItem.Text = "Play selected track(s)";
      ((FontIcon)playbackControlItem.Icon).Glyph = "\ue768";
    }

    private void TrackFlyoutPlaybackItem_OnClick(object sender, RoutedEventArgs e) {
      if (sender is not MenuFlyoutItem item)
        return;

      // Any text other than the pause text plays the selection.
      if (item.Text == "Pause current track") {
        MusicPlayback.Pause();
      }
      else {
        PlaySelectedTracks();
      }
    }

    /// <summary>
    /// Stays false: the list is filled in one step by DisplayTracks.
    /// </summary>
    public bool IsLoadingContainerChildren { get; private set; }

    /// <summary>
    /// Plays the available selected tracks in selection order, and does nothing when none are
    /// available.
    /// </summary>
    private void PlaySelectedTracks() {
      List<TrackDetail> selected = TrackListView.SelectedItems.OfType<TrackDetail>().Where(t => t.IsAbleToPerformOperations).ToList();
      if (selected.Count > 0)
        MusicPlayback.Play(selected);
    }

    /// <summary>
    /// When nothing is playable, GetTracksForPlayback shows its dialog and Play still receives an
    /// empty list.
    /// </summary>
    private void TracksPlayAll_OnClick() => MusicPlayback.Play(GetTracksForPlayback(null).Item1);

    /// <summary>
    /// OrderBy draws one random key per track, and ToList fixes the shuffled order before playback.
    /// </summary>
    private void TracksShuffleAll_OnClick() => MusicPlayback.Play(GetTracksForPlayback(null).Item1.OrderBy(_ => Random.Shared.Next()).ToList());

    private void TracksPlayAll_OnClick(object sender, RoutedEventArgs e) => TracksPlayAll_OnClick();

    private void TracksShuffleAll_OnClick(object sender, RoutedEventArgs e) => TracksShuffleAll_OnClick();

    /// <summary>
    /// The handler can be raised away from the UI thread, so the icon change is queued onto the
    /// page's dispatcher. If the row is not realized, nothing changes, and it is styled afresh when
    /// it is realized.
    /// </summary>
    private void Events_OnPlaybackTrackFinished(object sender, TrackDetail track) {
      DispatcherQueueHandler updateIcon = () => {
                                   if (GetIndexContainer(track) is { } t) {
                                     ((FontIcon)((Grid)((Border)t.ContentTemplateRoot).Child).FindName("PlayIcon")).Glyph =
                                       string.Empty; // Remove icon if not playing
                                   }
                                 };
      try {
        DispatcherQueue.TryEnqueue(updateIcon);
      }
      catch (TaskCanceledException) { }
    }

    /// <summary>
    /// A row showing the pointer-entered glyph for an idle track switches to the pointer-entered
    /// glyph for a playing track. Any other glyph, except that playing-hover glyph, becomes the
    /// glyph that pointer-exited uses for a loaded, non-paused track.
    /// </summary>
    private void Events_OnPlaybackStarted(object sender, TrackDetail track) {
      DispatcherQueueHandler updateIcon = () => {
                                   if (GetIndexContainer(track) is { } t) {
                                     FontIcon icon = (FontIcon)((Grid)((Border)t.ContentTemplateRoot).Child).FindName("PlayIcon");
                                     if (icon.Glyph != "\ue62e")
                                       icon.Glyph = icon.Glyph == "\ue768" ? "\ue62e" : "\uebf2";
                                   }
                                 };
      try {
        DispatcherQueue.TryEnqueue(updateIcon);
      }
      catch (TaskCanceledException) { }
    }

    /// <summary>
    /// Only PlaybackState changes are handled. The track is captured when the event fires, while
    /// the state is read later, when the queued UpdateIcon runs on the UI thread.
    /// </summary>
    private void Events_OnPropertyChange(object sender, PropertyChangedEventArgs args) {
      void UpdateHighlightIcon() {
        if (MusicPlayback.LoadedTrack is not { } newTrack) return;

        // Use try/catch to just fail silently for errors due to rapid changes in data source
        try {
          DispatcherQueue.TryEnqueue(UpdateIcon);
        }
        catch (TaskCanceledException) { }

        return;

        // Cannot do this from the non-UI thread
        void UpdateIcon() {
          if (GetIndexContainer(newTrack) is not { } container) 
            return;
          
          FontIcon icon = (FontIcon)((Grid)((Border)container.ContentTemplateRoot).Child).FindName("PlayIcon");
          // Stopped clears the glyph, and Paused and every other state map to the same glyphs that
          // tbPlayTrack_OnPointerExited uses.
          icon.Glyph = MusicPlayback.PlaybackState switch {
            MusicPlaybackState.Stopped => "",
            MusicPlaybackState.Paused => "\uebe6",
            _ => "\uebf2"
          };
        }
      }

      if (args.PropertyName == nameof(MusicPlayback.PlaybackState))
        UpdateHighlightIcon();
    }

    private void Events_OnExportStatusChange(object sender, (long, EMusicExportStatus) args) {
      // no-op
    }
  }
}
