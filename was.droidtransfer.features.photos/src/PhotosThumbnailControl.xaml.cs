/*
 * Shows one photo or video thumbnail tile, plus an optional export-selection toggle. ShowItem
 * resets the tile to a loading state for an item, then LoadThumbnailAsync reads and decodes the
 * thumbnail through the shared reader and shows the image, a video-metadata panel or a failure
 * panel. A tile can be rebound to another item while a read is pending, so the bound item is
 * checked again after each await and stale results are dropped. BindExportGroupItem sets the group
 * item before calling ShowItem with keepGroupItem true, so the reset keeps it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.readers;
using was.droidtransfer.features.photos.export;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using System.ComponentModel;

namespace was.droidtransfer.features.photos
{
    public sealed partial class PhotosThumbnailControl : Page
    {
        // field init order is important, the dependency property has to be defined first
        public static readonly DependencyProperty ExportGroupItemProperty =
            DependencyProperty.Register(nameof(ExportGroupItem), typeof(PhotosExportGroupItem), typeof(PhotosThumbnailControl),
                new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Shared by every tile; while it is null, LoadThumbnailAsync returns without loading
        /// anything.
        /// </summary>
        private static PhotosReader dataReader;
        /// <summary>
        /// Caps thumbnail reads at two at a time across all tiles; further reads wait their turn.
        /// </summary>
        private static readonly SemaphoreSlim readSemaphore = new SemaphoreSlim(2, 2);
        /// <summary>
        /// The item this tile currently shows, compared by reference after each await to detect
        /// rebinding.
        /// </summary>
        private PhotosItem boundItem;

        internal static PhotosReader ActiveReader { get => dataReader; set => dataReader = value; }

        /// <summary>
        /// Unsubscribing from the old group item stops a reused tile from following a selection it
        /// no longer shows. A null new value hides the export border.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (d is PhotosThumbnailControl itemView)
            {
                if (args.OldValue is PhotosExportGroupItem oldExportGroupItem)
                {
                    oldExportGroupItem.PropertyChanged -= itemView.ExportGroupItem_PropertyChanged;
                }
                if (args.NewValue is PhotosExportGroupItem newExportItemViewModel)
                {
                    newExportItemViewModel.PropertyChanged += itemView.ExportGroupItem_PropertyChanged;
                    // Setting IsChecked raises Checked or Unchecked, whose handlers write the same
                    // value back to the new group item.
                    itemView.ExportGroupToggleButton.IsChecked = newExportItemViewModel.IsSelectedForExport;
                    itemView.ExportGroupBorder.Visibility = Visibility.Visible;//switch visibility only after bindings were set
                }
                else
                {
                    itemView.ExportGroupBorder.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void ExportGroupItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes from the currently bound group item reach the toggle; events
            // from any other item are ignored.
            if (e.PropertyName == nameof(PhotosExportGroupItem.IsSelectedForExport)
                && sender is PhotosExportGroupItem groupItem && groupItem == this.ExportGroupItem)
            {
                ExportGroupToggleButton.IsChecked = this.ExportGroupItem.IsSelectedForExport;
            }
        }

        public PhotosExportGroupItem ExportGroupItem
        {
            get => GetValue(ExportGroupItemProperty) as PhotosExportGroupItem;
            set => SetValue(ExportGroupItemProperty, value);
        }

        public PhotosThumbnailControl()
        {
            this.InitializeComponent();
        }

        internal void BindExportGroupItem(PhotosExportGroupItem item)
        {
            this.ExportGroupItem = item;
            ShowItem(item.PhotosItem, true);
        }

        internal void ShowItem(PhotosItem item, bool keepGroupItem = false)
        {
            // Clearing the source first keeps a reused tile from showing its previous thumbnail
            // while the new one loads.
            ThumnailImage.Source = null;
            boundItem = item;
            if (!keepGroupItem)
            {
                this.ExportGroupItem = null;
            }
            LoadingGrid.Visibility = Visibility.Visible;
            VideoMetadataGrid.Visibility = Visibility.Collapsed;
            FailureGrid.Visibility = Visibility.Collapsed;
            CloudVideoIcon.Visibility = item.IsVideo ? Visibility.Visible : Visibility.Collapsed;
            CloudPhotoIcon.Visibility = !item.IsVideo ? Visibility.Visible : Visibility.Collapsed;
            // Each badge border follows its icon.
            VideoIconBorder.Visibility = CloudVideoIcon.Visibility;
            PhotoIconBorder.Visibility = CloudPhotoIcon.Visibility;
        }

        internal async Task LoadThumbnailAsync(PhotosItem item)
        {
            // The reader is read once, so the whole load uses the same instance.
            PhotosReader reader = ActiveReader;
            if (reader == null)
            {
                return;
            }
            try
            {
                // A null stream means the tile was rebound before the read started, or the reader
                // returned nothing.
                using (IRandomAccessStream thumbStream = await ReadThumbAsync(reader, item))
                {
                    if (this.boundItem == item)//was the binding changed while the read was ongoing?
                    {
                        // With the item still bound, a missing thumbnail shows the metadata panel
                        // for a video and the failure panel for a photo.
                        if (thumbStream == null)
                        {
                            LoadingGrid.Visibility = Visibility.Collapsed;
                            if (item.IsVideo)
                            {
                                VideoMetadataGrid.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                FailureGrid.Visibility = Visibility.Visible;
                            }
                            return;
                        }
                        else
                        {
                            BitmapImage thumbBitmap = new BitmapImage();
                            thumbBitmap.CreateOptions = Microsoft.UI.Xaml.Media.Imaging.BitmapCreateOptions.None;
                            // Decoding at 128 pixels wide keeps each tile's bitmap small whatever
                            // the source size.
                            thumbBitmap.DecodePixelWidth = 128;
                            await thumbBitmap.SetSourceAsync(thumbStream);

                            // Decoding also awaits, so the tile may have been rebound since the
                            // first check.
                            if (this.boundItem == item)//was the binding changed while the read was ongoing?
                            {
                                this.ThumnailImage.Source = thumbBitmap;
                                LoadingGrid.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the read or the decode ends loading with the failure panel.
                LoadingGrid.Visibility = Visibility.Collapsed;
                FailureGrid.Visibility = Visibility.Visible;
            }
        }

        private async Task<IRandomAccessStream> ReadThumbAsync(PhotosReader reader, PhotosItem item)
        {
            await readSemaphore.WaitAsync();
            try
            {
                // Checking after the wait lets tiles that were rebound while queued skip the read
                // and return null.
                return (this.boundItem == item) ? await reader.OpenThumbnailAsync(item) : null;
            }
            finally
            {
                // Releasing in finally frees the slot even when the read throws. Decoding happens
                // after release, outside the two-read limit.
                readSemaphore.Release();
            }
        }

        private void ExportGroupToggleButton_UnChecked(object sender, RoutedEventArgs e)
        {
            // With no group item bound, toggling changes nothing.
            if (ExportGroupItem != null)
            {
                ExportGroupItem.IsSelectedForExport = false;
            }
        }

        private void ExportGroupToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Writing to the group item raises its PropertyChanged, which sets the toggle back to
            // the same value.
            if (ExportGroupItem != null)
            {
                ExportGroupItem.IsSelectedForExport = true;
            }
        }
    }
}
