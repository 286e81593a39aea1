/*
 * Wraps one PhotosItem for the export list, passing through its name and video flag and holding a
 * per-item export selection. A change to the selection raises this item's PropertyChanged and then
 * the static SelectionChanged, so one listener can follow selection across all items.
 */
using System;
using System.ComponentModel;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.export
{
    public class PhotosExportGroupItem : INotifyPropertyChanged, IComparable<PhotosExportGroupItem>
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Static, so one subscription hears changes from every instance; the sender is the item
        /// that changed.
        /// </summary>
        public static event EventHandler SelectionChanged;
        
        private readonly PhotosItem _photosItem;
        
        private bool _isSelectedForExport;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PhotosExportGroupItem(PhotosItem photosItem)
        {
            _photosItem = photosItem;
        }

        public string Name => _photosItem.Name;

        public PhotosItem PhotosItem => _photosItem;

        public bool IsSelectedForExport
        {
            get => _isSelectedForExport;
            set
            {
                // Setting the current value returns here, so neither event fires for a non-change.
                if (_isSelectedForExport == value)
                {
                    return;
                }
                _isSelectedForExport = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectedForExport)));
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool IsVideo => _photosItem.IsVideo;

        /// <summary>
        /// Compare by name ignoring case, defaulting to date.
        /// </summary>
        public int CompareTo(PhotosExportGroupItem other)
        {
            if (other == null)
            {
                return 1;
            }
            
            // Arguments are swapped and case is ignored, so names sort descending: for this "a"
            // and other "B" the result is positive and "B" comes first.
            int compare = String.Compare(other.Name, Name, true);
            if (compare == 0)
            {
                // Same name: dates are also compared in reverse, so the newer item sorts first.
                return other.PhotosItem.Date.CompareTo(PhotosItem.Date);
            }
            return compare;
        }
    }
}
