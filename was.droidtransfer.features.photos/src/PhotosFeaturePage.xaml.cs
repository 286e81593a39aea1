/*
 * Runs the photos feature page. It sorts the albums into the album list, passes the selected
 * albums to the content page, and exposes computed availability and visibility flags that bindings
 * read through INotifyPropertyChanged. One cancelable session slot, photoSession, gates those
 * flags: file operations need it empty, while import also allows an uploader session. The upload
 * and removal operations are created once in the constructor, and their events are wired to page
 * handlers. Device disconnects and refresh requests cancel whatever session is running, and
 * drag-over accepts dropped storage items as a copy.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Windows.ApplicationModel.DataTransfer;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.data;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.readers;
using was.droidtransfer.features.photos.removal;
using was.droidtransfer.features.photos.upload;

namespace was.droidtransfer.features.photos
{
  public sealed partial class PhotosFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Holds the running operation, or null when the page is idle; the availability flags read it,
    /// and disconnect or refresh cancel through it.
    /// </summary>
    private ICancelableOperation photoSession;

    private readonly PhotoUploader uploader;

    private readonly PhotosRemovalOperation remover;

    private bool isLoading;

    private bool isRefreshing;

    private Grid mainContentGrid;

    private Grid overlayGrid;

    private ContentDialog genericDialog;

    private ContentDialog secondaryDialog;

    private ConfirmDeleteMediaContentDialog confirmDeleteDialog;

    private SdCardDetectedContentDialog sdCardDetectedDialog;

    private ExternalPermissionsRequiredContentDialog externalPermissionsRequiredDialog;

    private ExternalPermissionsRequestedContentDialog externalPermissionsRequestedDialog;

    private RequestFullFilesPermissionsContentDialog fullFilesPermissionsDialog;

    private PhotosExportPage exportPage;

    private TextBox albumNameBox;

    private ListView albumList;

    private MenuFlyoutItem firstMenuItem;

    private MenuFlyoutItem deleteMenuItem;

    private Grid emptyStateGrid;

    private PhotosContentPage contentPage;

    private CommandBar commandBar;

    private CopyProgressAppBarUserController copyProgressController;

    private AppBarButton firstAppBarButton;

    private AppBarButton exportButton;

    private AppBarButton removeButton;

    private AppBarButton fourthAppBarButton;

    private AppBarButton fifthAppBarButton;

    private readonly PhotosReader photosReader = new PhotosReader();

    /// <summary>
    /// Set once the code-built layout stands, so InitializeComponent builds it only once.
    /// </summary>
    private bool isInitialized;

    private IEnumerable<PhotosAlbum> photosAlbums;

    private bool isWorking;

    /// <summary>
    /// The albums the album list shows (all of them, or those the search matches).
    /// </summary>
    public IEnumerable<PhotosAlbum> PhotosAlbums
    {
      get => this.photosAlbums;
      set
      {
        this.photosAlbums = value;
        this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.PhotosAlbums ) ) );
      }
    }

    /// <summary>
    /// Set while a copy to the PC runs, cleared when it ends.
    /// </summary>
    public bool IsWorking
    {
      get => this.isWorking;
      set
      {
        this.isWorking = value;
        this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.IsWorking ) ) );
      }
    }

    /// <summary>
    /// True only when the main grid is shown, no session runs, and there is something to act on:
    /// selected photos, any loaded photos, or a selected album. A null SelectedItems on the album
    /// list counts as no selection.
    /// </summary>
    public bool AreFileOperationsAvailable => mainContentGrid.Visibility == Visibility.Visible &&
                                              this.photoSession == null
                                              && ( this.contentPage.SelectedItems.Any()
                                                   || this.contentPage.PhotoItems.Any()
                                                   || ( albumList.SelectedItems?.Any() ?? false ) );

    public Visibility FileOperationsVisibility => !this.AreFileOperationsAvailable
                                                    ? Visibility.Collapsed
                                                    : Visibility.Visible;

    /// <summary>
    /// Import stays available while photoSession is a PhotoUploader, so files can still be dropped
    /// during an upload, but not during any other session.
    /// </summary>
    public bool IsFileImportAvailable => mainContentGrid.Visibility == Visibility.Visible
                                               && ( this.photoSession == null
                                                    || this.photoSession is PhotoUploader );

    public Visibility FileImportVisibility => !this.IsFileImportAvailable
                                                ? Visibility.Collapsed
                                                : Visibility.Visible;

    /// <summary>
    /// Only albums of the Album type count as user albums. Libraries never enable this state.
    /// </summary>
    public bool AreUserAlbumsSelected => this.AreFileOperationsAvailable
                                       && albumList.SelectedItems.OfType<PhotosAlbum>()
                                                   .Any( photosAlbum => photosAlbum.AlbumType == PhotosAlbumType.Album );

    /// <summary>
    /// Initial and maximum count are both 1, so at most one caller holds it at a time.
    /// </summary>
    private readonly SemaphoreSlim loadLock = new SemaphoreSlim( 1, 1 );

    public PhotosFeaturePage()
    {
      // DataContext is set before InitializeComponent so the bindings it builds resolve against
      // this page's properties.
      this.DataContext = this;

      this.InitializeComponent();

      this.FeatureType = EDeviceFunctionality.Photos;

      this.uploader = new PhotoUploader();

      this.uploader.ProgressChanged += this.OnAlbumAddingStarted;

      this.uploader.ItemProgressChanged += this.OnProgressChanged;

      // The completion lambdas drop the sender and pass only the failure flag to the page
      // handlers.
      this.uploader.UploadCompleted += ( sender, failed ) => this.OnAlbumsCleared( failed );

      this.remover = new PhotosRemovalOperation();

      this.remover.Started += this.OnAlbumRemovalStarted;

      this.remover.Progressed += this.OnCopyProgressAsync;

      this.remover.Finished += ( sender, failed ) => this.OnAlbumsLoadingCompleted( failed );
    }

    public void LoadFeatureData( object dataExtract )
    {
      // The loader sets the load status (Loading, then Loaded, EmptyData or Error) and subscribes the
      // disconnect handler once the albums are loaded.
      this.StartLoadingStuffAsync();
    }

    public void UnloadFeatureData()
    {
      // Returns early on a repeat call, so the status change and the handler removal happen at
      // most once until the feature is loaded again.
      if(this.FeatureLoadStatus == EFeatureLoadStatus.Unloaded)
      {
        return;
      }

      this.FeatureLoadStatus = EFeatureLoadStatus.Unloaded;

      // Guarded because AndroidClient may be null, in which case there is nothing to unsubscribe.
      if(this.AndroidClient != null)
      {
        this.AndroidClient.OnDeviceConnectionLostEvent -= this.OnDeviceConnectionLost;
      }
    }

    private void BindAlbums( IEnumerable<PhotosAlbum> photosAlbums )
    {
      // Sorting by LibraryType and Title before grouping keeps that order inside each group, since
      // GroupBy keeps elements in arrival order. For example, Album "Zoo", Library "Camera" and
      // Album "Beach" come out as Camera, Beach, Zoo when libraries sort first. The result is a
      // deferred query that runs again each time the list enumerates it.
      IOrderedEnumerable<PhotosAlbum> sortedAlbums = photosAlbums
      .OrderBy( pa => pa.LibraryType )
      .ThenBy( pa => pa.Title );

      // The groups are ordered by AlbumType (libraries first) and laid out one after the other in
      // the album list.
      this.PhotosAlbums = sortedAlbums
                               .GroupBy( p => p.AlbumType )
                               .OrderBy( pGrouping => pGrouping.Key )
                               .SelectMany( pGrouping => pGrouping );

      // A new album set can change every computed flag, so all of them are raised.
      this.RaiseAllPropertiesChanged();
    }

    /// <summary>
    /// The computed flags have no setters that could notify, so each one is announced here for
    /// bindings to re-read. Any new computed property bound in the markup needs its own line here.
    /// </summary>
    private void RaiseAllPropertiesChanged()
    {
      this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.FileOperationsVisibility ) ) );

      this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.AreFileOperationsAvailable ) ) );

      this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.FileImportVisibility ) ) );

      this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.IsFileImportAvailable ) ) );

      this.PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( this.AreUserAlbumsSelected ) ) );
    }

    private void OnAlbumSelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      // With nothing selected, the content page keeps its previous albums and only the flags are
      // refreshed.
      if(albumList.SelectedItems.Count > 0)
      {
        // Setting the albums makes the content page load their photos.
        this.contentPage.PhotosAlbums = albumList.SelectedItems.OfType<PhotosAlbum>().ToList();
      }

      this.RaiseAllPropertiesChanged();
    }

    private void OnAlbumMenuOpening( object? sender, object e )
    {
      if(sender is not MenuFlyout menuFlyout)
      {
        return;
      }

      // The flyout only acts when it opens on a list item that holds an album; any other target is
      // ignored.
      if(!( menuFlyout.Target is ListViewItem listViewItem )
         // ReSharper disable once MergeCastWithTypeCheck
         || !( listViewItem.Content is PhotosAlbum photosAlbum ))
      {
        return;
      }

      // Opening the menu on an album outside the selection replaces the selection with that album,
      // so the menu acts on what was clicked. Opening it inside a multi-selection leaves the
      // selection intact.
      if(!albumList.SelectedItems.Contains( photosAlbum ))
      {
        albumList.SelectedItem = photosAlbum;
      }
    }

    private void OnDeviceConnectionLost( object? sender, bool e )
    {
      // This only requests cancellation; photoSession is not cleared here.
      this.photoSession?.CancelOperation();
    }

    private void OnDataRefreshRequested( object? sender, EventArgs e )
    {
      ApplicationInsights.TrackEvent( StringTable.GetString( 10030 ), null );

      // With no session running, this only records the telemetry event.
      this.photoSession?.CancelOperation();
    }

    private void OnLoadingCompleted( object sender, EventArgs e )
    {
      this.overlayGrid.Visibility = Visibility.Collapsed;

      // A visible main grid is one of the conditions that AreFileOperationsAvailable and
      // IsFileImportAvailable require.
      this.mainContentGrid.Visibility = Visibility.Visible;
    }

    private void OnDragOver( object sender, DragEventArgs e )
    {
      if(!this.IsFileImportAvailable)
      {
        return;
      }

      // Drags without files or folders leave AcceptedOperation unset, so the drop is refused.
      if(!e.DataView.Contains( StandardDataFormats.StorageItems ))
      {
        return;
      }

      e.AcceptedOperation = DataPackageOperation.Copy;

      // The album-specific caption is used only when exactly one user album is selected. Libraries
      // and multiple selections get the generic caption. For example, one selected album titled
      // "Trip" fills the format string with "Trip".
      if(this.albumList.SelectedItems.Count == 1
        && this.albumList.SelectedItem is PhotosAlbum photosAlbum
        && photosAlbum.AlbumType == PhotosAlbumType.Album)
      {
        e.DragUIOverride.Caption = String.Format( Properties.Resources.DropImagesToUploadCaptionFormat, photosAlbum.Title );
      }
      else
      {
        e.DragUIOverride.Caption = Properties.Resources.DropImagesToUploadCaption;
      }

      e.DragUIOverride.IsCaptionVisible = true;
    }
  }
}
