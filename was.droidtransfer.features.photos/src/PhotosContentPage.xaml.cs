/*
 * Shows the photos of a set of albums in a grid and turns user actions on that grid into previews,
 * copy requests and delete requests. Setting PhotosAlbums starts LoadItems, which reads the items
 * in the background through the Reader and then publishes them on the UI thread. A shared lock, a
 * per-load cancellation source and a key built from the albums make sure an older read can never
 * overwrite the results of a newer one. The grid fills its containers in two phases, so the item
 * details appear before the thumbnails load. Copy and delete are not performed here; they are
 * raised as events that carry a snapshot array of the chosen items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.readers;
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;

namespace was.droidtransfer.features.photos
{
    public sealed partial class PhotosContentPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised for IsLoading, PhotoItems, IsPreviewAvailable and SelectedItems so that bindings
        /// on this page, which is its own DataContext, read those values again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Raised only with a non-empty array: the selection, or every grid item when nothing is
        /// selected.
        /// </summary>
        public event EventHandler <IEnumerable <PhotosItem>> CopyRequested;
        /// <summary>
        /// Raised only with a non-empty array of the selected items; there is no fallback to all
        /// items.
        /// </summary>
        public event EventHandler <IEnumerable <PhotosItem>> DeleteRequested;

        /// <summary>
        /// Must be set before PhotosAlbums changes. Assigning it later does not start a load by
        /// itself.
        /// </summary>
        PhotosReader reader;

        /// <summary>
        /// Backing field for IsLoading; its setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        bool isLoading;

        /// <summary>
        /// Key of the albums currently being loaded, or null once that load has finished or failed.
        /// It is used to skip a repeated request for the same albums while their load is still
        /// running.
        /// </summary>
        string loadingKey;

        /// <summary>
        /// Cancellation source of the newest load. Every older load checks its own source, and that
        /// source is cancelled as soon as a newer load replaces it.
        /// </summary>
        CancellationTokenSource loadCancellation;

        /// <summary>
        /// Plain accessor with no side effects; LoadItems copies the value into a local so that a
        /// later change cannot affect a load already in progress.
        /// </summary>
        internal PhotosReader  Reader
        {
            get
            {
                return this.reader;
            }
            set
            {
                this.reader = value;
            }
        }

        /// <summary>
        /// Dependency property callback that runs whenever PhotosAlbums gets a new value, so each
        /// assignment of a different album set leads to LoadItems.
        /// </summary>
        private static void OnPhotosAlbumsChanged (
            DependencyObject
                d,
            DependencyPropertyChangedEventArgs
                args)
        {
            PhotosContentPage
                page =
                    d
                        as
                        PhotosContentPage;

            if (page != null)
            {
                page.LoadItems ();
            }
        }

        public IEnumerable<PhotosAlbum> PhotosAlbums
        {
            get => GetValue (PhotosAlbumsProperty) as IEnumerable<PhotosAlbum>;
            set => SetValue (PhotosAlbumsProperty, value);
        }

        public bool IsLoading
        {
            get
            {
                return this.isLoading;
            }
            set
            {
                if (this.isLoading == value)
                {
                    return;
                }
                this.isLoading = value;
                this.PropertyChanged?.Invoke (
                    this,
                    new PropertyChangedEventArgs (
                        nameof (
                            IsLoading
                        )
                    )
                );
            }
        }

        public IEnumerable<PhotosItem> PhotoItems
        {
            get;
            private set;
        }

        public IEnumerable<PhotosItem> SelectedItems => PhotosGridView
            .SelectedItems
            .OfType<PhotosItem> ()
        ;

        /// <summary>
        /// Read from the grid's current items rather than PhotoItems, so it follows what the grid
        /// actually shows; LoadItems raises its change notification next to PhotoItems.
        /// </summary>
        public bool IsPreviewAvailable => PhotosGridView.Items.Count > 0;

        /// <summary>
        /// Registered with a null default and OnPhotosAlbumsChanged as its callback; the default
        /// never triggers a load because LoadItems returns early on null.
        /// </summary>
        public static readonly DependencyProperty PhotosAlbumsProperty =
            DependencyProperty.Register (
                nameof (PhotosAlbums),
                typeof (
                    IEnumerable <PhotosAlbum>
                ),
                typeof (
                    PhotosContentPage
                ),
                new PropertyMetadata (
                    null,
                    new PropertyChangedCallback (
                        OnPhotosAlbumsChanged
                    )
                )
            );

        /// <summary>
        /// Guards loadingKey, loadCancellation, the swap between loads and the cancellation checks
        /// made by background tasks, so a check never sees a half-replaced load.
        /// </summary>
        readonly
            Object
                loadLock =
                    new Object
                    ();

        /// <summary>
        /// PhotoItems starts as an empty sequence and never null; setting the DataContext to the
        /// page lets the XAML bind directly to its properties.
        /// </summary>
        public PhotosContentPage ()
        {
            this.InitializeComponent ();
            this.PhotoItems = [];
            this.DataContext = this;
        }

        private static
            String
                GetAlbumsKey (
                    IEnumerable
                        <
                            PhotosAlbum
                        >
                    e
                )
        {
            // Builds an order-independent key for a set of albums, e.g. two albums yield
            // "1:Camera|4:Screenshots" sorted by Id.
            return
                String.Join ('|',
                    (
                     from
                            PhotosAlbum
                            album
                     in
                            e
                            .OrderBy (
                                album =>
                                    album
                                        .Id
                             )
                     select @$"{album.Id}:{album.Title}"));
        }

        /// <summary>
        /// Starts a background read of the current PhotosAlbums through the Reader and cancels any
        /// earlier read. Nothing happens when the albums or the reader are null. It also does
        /// nothing when the same albums, by Id and Title in any order, are already loading.
        /// </summary>
        private void LoadItems ()
        {
            IEnumerable
                <
                    PhotosAlbum
                > albums =
                    this.PhotosAlbums;

            if (albums == null)
            {
                return;
            }

            string albumKey =
                GetAlbumsKey (
                    albums
                );

            // Example: albums {4:Screenshots, 1:Camera} set again while that load is running give
            // the same key, so no second read starts. After the load finishes the key is null
            // again, and the same set triggers a fresh read.
            if (this.loadingKey == albumKey)
            {
                return;
            }

            PhotosReader
                reader =
                    this.reader;

            if (reader == null)
            {
                return;
            }

            // Created before taking the lock, so the cancellation source stored under the lock is
            // exactly the one the background task later checks.
            CancellationTokenSource
                cancellation =
                    new CancellationTokenSource ();

            // Everything inside this lock must stay together: record the new key, clear the
            // visible items, cancel the previous load, then install the new source. Splitting
            // these steps would let an old task pass its cancellation check during the swap.
            lock (this.loadLock)
            {
                this.loadingKey = albumKey;

                // The grid is emptied right away, so photos of the previous albums are not shown
                // while the new ones load.
                this.PhotoItems = [];

                this.PropertyChanged?.Invoke (
                    this,
                    new PropertyChangedEventArgs (
                        nameof (
                            PhotoItems
                        )
                    )
                );

                this.PropertyChanged?.Invoke (
                    this,
                    new PropertyChangedEventArgs (
                        nameof (
                            IsPreviewAvailable
                        )
                    )
                );

                // Cancelling the old source makes its task skip every later step, including the UI
                // callbacks it may already have queued.
                if (this.loadCancellation != null && !this.loadCancellation.IsCancellationRequested)
                {
                    this.loadCancellation.Cancel ();
                }

                this.loadCancellation = cancellation;
            }

            // Set on the calling thread before the task starts; it goes back to false only from a
            // queued UI callback.
            IsLoading = true;

            // Only exceptions thrown while starting the task are caught here; exceptions from the
            // reader are handled inside the task.
            try
            {
                // The task is not awaited. Passing the token to Task.Run means a load that is
                // cancelled before it gets scheduled never runs.
                _ =
                    Task
                        .Run (
                            async () =>
                            {
                                // Returns before the read if a newer LoadItems call has already
                                // replaced this load.
                                lock (this.loadLock)
                                {
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                }

                                IEnumerable
                                    <
                                        PhotosItem
                                    > items;
                                try
                                {
                                    // The albums and reader are the locals captured above, not the
                                    // page's current values, so the read matches the key recorded
                                    // for this load.
                                    items =
                                        await
                                            reader
                                                .ReadItemsAsync (
                                                    albums,
                                                    cancellation.Token
                                                );
                                }
                                catch (Exception ex)
                                {
                                    // An exception caused by cancellation is expected when a newer
                                    // load takes over, so it is not tracked.
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }

                                    ApplicationInsights
                                        .TrackException (ex);

                                    // A failed read hides the spinner and clears its key so the
                                    // same albums can be loaded again.
                                    _ =
                                        this
                                            .DispatcherQueue
                                            .TryEnqueue (
                                                () =>
                                                {
                                                    // This callback runs later on the UI thread; a newer
                                                    // load may have started in the meantime and now owns
                                                    // IsLoading.
                                                    if (cancellation.IsCancellationRequested)
                                                    {
                                                        return;
                                                    }

                                                    IsLoading = false;

                                                    lock (this.loadLock)
                                                    {
                                                        // The key is cleared only if it still belongs to
                                                        // this load, so a newer load's key stays in place.
                                                        if (this.loadingKey == albumKey)
                                                        {
                                                            this.loadingKey = null;
                                                        }
                                                    }
                                                }
                                            );
                                    return;
                                }

                                // Checked again after the read, because cancellation may have
                                // happened while it was running.
                                lock (this.loadLock)
                                {
                                    if (cancellation.IsCancellationRequested)
                                    {
                                        return;
                                    }
                                }

                                try
                                {
                                    _ =
                                        this
                                            .DispatcherQueue
                                            .TryEnqueue (
                                                () =>
                                                {
                                                    // Last check, on the UI thread; without it a slow
                                                    // older read could replace the items of a newer one.
                                                    if (cancellation.IsCancellationRequested)
                                                    {
                                                        return;
                                                    }

                                                    // Newest photos first; photos with the same
                                                    // date are ordered by name.
                                                    this.PhotoItems =
                                                        items
                                                            .OrderByDescending (
                                                                item =>
                                                                    item
                                                                        .Date
                                                             )
                                                            .ThenBy (
                                                                item =>
                                                                    item
                                                                        .Name
                                                             );

                                                    // The ordered sequence is deferred LINQ, so each
                                                    // consumer that enumerates PhotoItems runs the sort
                                                    // again over the items the reader returned.
                                                    this
                                                        .PropertyChanged?.Invoke (
                                                            this,
                                                            new PropertyChangedEventArgs (
                                                                nameof (
                                                                    PhotoItems
                                                                )
                                                            )
                                                        );

                                                    this
                                                        .PropertyChanged?.Invoke (
                                                            this,
                                                            new PropertyChangedEventArgs (
                                                                nameof (
                                                                    IsPreviewAvailable
                                                                )
                                                            )
                                                        );

                                                    // Clears the spinner and releases the key, so the
                                                    // same albums can be loaded again later.
                                                    IsLoading = false;

                                                    lock (this.loadLock)
                                                    {
                                                        if (this.loadingKey == albumKey)
                                                        {
                                                            this.loadingKey = null;
                                                        }
                                                    }
                                                }
                                            );
                                }
                                catch (OperationCanceledException)
                                {
                                }
                            },
                            cancellation.Token
                        );
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                ApplicationInsights
                    .TrackException (e);
            }
        }

        /// <summary>
        /// Acts as a toggle while the page is visible: it closes the preview if it is open, and
        /// otherwise opens it. Unlike the menu, Enter and double-tap, it falls back to all grid
        /// items when nothing is selected. It does nothing when the page is hidden.
        /// </summary>
        internal async void RefreshPreview ()
        {
            if (Visibility == Visibility.Visible)
            {
                if (PreviewPopup.Visibility != Visibility.Visible)
                {
                    // Previews the selection if any, otherwise every item; items marked for deletion
                    // are always left out, and nothing opens when none remain.
                    IEnumerable
                        <
                            PhotosItem
                        >
                        selected_items =
                            PhotosGridView.SelectedItems.Count > 0
                            ? (
                              from
                                    PhotosItem
                                    item
                              in
                                    PhotosGridView
                                    .SelectedItems
                                    .OfType<PhotosItem> ()
                              where
                                    !item.IsMarkedForDeletion
                              select
                                    item).ToArray ()
                            : PhotosGridView.Items.Count > 0
                                ? (
                                  from
                                        PhotosItem
                                        item
                                  in
                                        PhotosGridView
                                            .Items
                                            .OfType<PhotosItem> ()
                                  where
                                        !item.IsMarkedForDeletion
                                  select
                                        item).ToArray ()
                                : [];
                    // Example: three items are selected and all are marked for deletion;
                    // selected_items is then empty and the popup is not opened.
                    if (selected_items.Any ())
                    {
                        await PreviewPopup.SetPreviewImageSourcesAsync (
                            selected_items
                                .Select (
                                    file =>
                                        new ClientFilePreviewImage (
                                            file
                                        )));
                    }
                }
                else
                {
                    PreviewPopup.Close ();
                }
            }
        }

        /// <summary>
        /// Closes the popup no matter what state the page or grid is in.
        /// </summary>
        internal void ClosePreview ()
        {
            PreviewPopup.Close ();
        }

        /// <summary>
        /// Shared by the preview menu item, the Enter key and double-tap. It previews only the
        /// selected items that are not marked for deletion, and opens nothing when none remain.
        /// </summary>
        private
            async
            Task
                ShowSelectedPreviewAsync ()
        {
            PhotosItem[]
                items =
                    (
                     from
                            PhotosItem
                            item
                     in
                            PhotosGridView
                            .SelectedItems
                            .OfType<PhotosItem> ()
                     where
                            !item.IsMarkedForDeletion
                     select
                            item).ToArray ();
            if (items.Any ())
            {
                await
                    PreviewPopup.SetPreviewImageSourcesAsync (
                        items
                        .Select (
                            file =>
                                new ClientFilePreviewImage (file)
                        )
                    );
            }
        }

        private async void PreviewMenuItem_Click (Object sender, RoutedEventArgs args)
        {
            ApplicationInsights
                .TrackEvent ("PreviewButton:Click");
            await ShowSelectedPreviewAsync ();
        }

        /// <summary>
        /// Phase 0 of incremental rendering: the item is shown at once without waiting for its
        /// thumbnail. The thumbnail load is put off to a later phase through the registered
        /// callback. The item template's root must be a Grid containing a PhotosThumbnailControl
        /// named "thumbnail"; otherwise the as casts give null and the call throws.
        /// </summary>
        private void PhotosGridView_ContainerContentChanging (ListViewBase sender, ContainerContentChangingEventArgs args)
        {
            if (args.Phase != 0u)
            {
                return;
            }
            ((args.ItemContainer.ContentTemplateRoot as
                Grid).FindName ("thumbnail")
                    as PhotosThumbnailControl)
                .ShowItem (
                    (
                        PhotosItem
                    )
                    args.Item,
                    false
                );

            // Asks the grid to call OnContainerContentPhase again in a later phase for the same
            // container.
            args.RegisterUpdateCallback (OnContainerContentPhase);
            args.Handled = true;
        }

        /// <summary>
        /// Handles only phase 1, where the thumbnail loads asynchronously. No further callback is
        /// registered, so there are no later phases for the container.
        /// </summary>
        private async void OnContainerContentPhase (
            ListViewBase
                sender,
            ContainerContentChangingEventArgs
                args
        )
        {
            if (args.Phase == 1u)
            {
                await
                    ((args.ItemContainer.ContentTemplateRoot as
                        Grid).FindName ("thumbnail")
                            as PhotosThumbnailControl)

                    .LoadThumbnailAsync (
                        (
                            PhotosItem
                        )
                        args.Item
                    );
                args.Handled = true;
            }
        }

        /// <summary>
        /// Enter opens the preview and Delete raises DeleteRequested. Both are logged under the
        /// same event name and told apart only by the dictionary value.
        /// </summary>
        private async void PhotosGridView_PreviewKeyDown (Object sender, KeyRoutedEventArgs args)
        {
            if (args.Key == VirtualKey.Enter)
            {
                ApplicationInsights
                    .TrackEvent (
                        "PhotosGridView:KeyDown",
                        new Dictionary<String, String>
                        {
                            [@"Enter"] = @"Preview"
                        }
                    );
                await ShowSelectedPreviewAsync ();
            }
            else if (args.Key == VirtualKey.Delete)
            {
                ApplicationInsights
                    .TrackEvent (
                        "PhotosGridView:KeyDown",
                        new Dictionary<String, String>
                        {
                            [@"Enter"] = @"Delete"
                        }
                    );
                OnDeleteRequested ();
            }
        }

        private async void PhotosGridView_DoubleTapped (Object sender, DoubleTappedRoutedEventArgs args)
        {
            ApplicationInsights
                .TrackEvent ("PhotosGridView:DoubleTapped");
            await ShowSelectedPreviewAsync ();
        }

        /// <summary>
        /// Right-clicking an item that is not selected makes it the only selection, so the menu
        /// acts on the item under the pointer. Right-clicking an item that is already selected
        /// keeps a multi-selection intact. Targets other than a Grid bound to a PhotosItem are
        /// ignored.
        /// </summary>
        private void ItemFlyout_Opening (Object sender, Object args)
        {
            if (sender is not MenuFlyout { Target: Grid grid } ||
                grid.DataContext is not PhotosItem
                    photos_item)
            {
                return;
            }

            if (!PhotosGridView.SelectedItems.Contains (
                    photos_item))
            {
                PhotosGridView
                    .SelectedItem =
                        photos_item;
            }
        }

        private void CopyMenuItem_Click (Object sender, RoutedEventArgs args)
        {
            ApplicationInsights
                .TrackEvent ("CopyButton:Click");
            // Copies the selection, or every item when nothing is selected; unlike preview,
            // items marked for deletion are included.
            PhotosItem[]
                items =
                    PhotosGridView.SelectedItems.Count > 0
                    ? PhotosGridView
                        .SelectedItems
                        .OfType<PhotosItem> ()
                        .ToArray ()
                    : PhotosGridView.Items.Count > 0
                        ? PhotosGridView
                            .Items
                            .OfType<PhotosItem> ()
                            .ToArray ()
                        : [];
            // An empty grid with no selection raises nothing, so handlers always get at least one
            // item.
            if (items.Length != 0)
            {
                this.CopyRequested?.Invoke (
                    this,
                    items
                );
            }
        }

        private void DeleteMenuItem_Click (Object sender, RoutedEventArgs args)
        {
            ApplicationInsights
                .TrackEvent ("DeleteButton:Click");
            OnDeleteRequested ();
        }

        /// <summary>
        /// Used by the Delete menu item and the Delete key. The array is a snapshot of the
        /// selection taken now, so later selection changes do not alter what handlers receive.
        /// </summary>
        private void OnDeleteRequested ()
        {
            PhotosItem[]
                items =
                    (
                     from
                            PhotosItem
                            item
                     in
                            PhotosGridView
                                .SelectedItems
                                .OfType<PhotosItem> ()
                     select
                            item).ToArray ();
            if (items.Length != 0)
            {
                this.DeleteRequested?.Invoke (
                    this,
                    items
                );
            }
        }

        /// <summary>
        /// Setting ItemsSource to null before reassigning it forces the grid to rebuild its
        /// containers even when PhotoItems is the same sequence. Bindings on PhotoItems and
        /// SelectedItems are then told to read again.
        /// </summary>
        internal void RefreshItemsSource ()
        {
            this.PhotosGridView.ItemsSource = null;
            this.PhotosGridView.ItemsSource = PhotoItems;

            this.PropertyChanged?.Invoke (
                this,
                new PropertyChangedEventArgs (
                    nameof (
                        PhotoItems
                    )
                )
            );

            this.PropertyChanged?.Invoke (
                this,
                new PropertyChangedEventArgs (
                    nameof (
                        SelectedItems
                    )
                )
            );
        }
    }
}
