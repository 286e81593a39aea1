using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using was.droidtransfer.features.data;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.export
{
    /// <inheritdoc />
    /// <remarks>This contains children that change, so I can't just override them :(</remarks>
    public class PhotosExportGroup : INotifyPropertyChanged, IComparable<PhotosExportGroup>, IGrouping<PhotosExportGroup, PhotosExportGroupItem>
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The title of the group of items without a date (and of every item when no date grouping is
        /// chosen). It is empty, so the export puts these items in the destination folder itself.
        /// </summary>
        public const string NO_DATETIME_HEADER = "";

        /// <summary>
        /// Joins year, month and day in a group title; a title is the export's sub-folder, so the
        /// folders nest as year, month, day.
        /// </summary>
        public static readonly char SEPERATOR = System.IO.Path.DirectorySeparatorChar;
        
        private readonly string _title;
        private readonly IList<PhotosExportGroupItem> _items;

        /// <summary>
        /// Constructor.
        /// </summary>
        public PhotosExportGroup(string title)
        {
            _title = title;
            // The collection is observable so that adding or removing items can hook child change
            // events and refresh Date and the tri-state selection.
            var list = new ObservableCollection<PhotosExportGroupItem>();
            list.CollectionChanged += ListOnCollectionChanged;
            _items = list;
        }

        /// <summary>
        /// Called when one of the items in the list changes.
        /// </summary>
        private void ListOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null)
            {
                // Subscribe to each added item so a single tick change updates the group's
                // tri-state box.
                foreach (PhotosExportGroupItem item in args.NewItems.OfType<PhotosExportGroupItem>())
                {
                    item.PropertyChanged += ChildItemOnPropertyChanged;
                }
            }
            if (args.OldItems != null)
            {
                // Unsubscribe removed items so they stop raising the group's selection change and
                // are not kept alive by the handler.
                foreach (PhotosExportGroupItem item in args.OldItems.OfType<PhotosExportGroupItem>())
                {
                    item.PropertyChanged -= ChildItemOnPropertyChanged;
                }
            }
            
            //Report dependent properties as changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Items)));
            // Date depends on the newest item, so any add or remove can change it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Date)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectedForExport)));
        }
        
        /// <summary>
        /// Called when one of items in the group changes is selection status.
        /// </summary>
        private void ChildItemOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(PhotosExportGroupItem.IsSelectedForExport))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectedForExport)));
            }
        }

        public string Title => _title;

        public IList<PhotosExportGroupItem> Items => _items;

        /// <summary>
        /// An empty group has no maximum, so Date falls back to default(DateTime).
        /// </summary>
        public DateTime Date => Items.MaxBy(it => it.PhotosItem.Date)?.PhotosItem.Date ?? default;

        /// <summary>
        /// Link the selection status of all items.
        /// </summary>
        public bool? IsSelectedForExport
        {
            get
            {
                // An empty group reports false, because no item is selected.
                if (!_items.Any(e => e.IsSelectedForExport))
                {
                    return false;
                }
                if (!_items.Any(e => !e.IsSelectedForExport))
                {
                    return true;
                }
                //In between.
                return null;
            }
            set
            {
                // Setting the state the group already has does nothing and raises no event.
                if (IsSelectedForExport == value)
                {
                    return;
                }
                // Null means "some" and cannot be applied to items, so it is ignored.
                if (value == null)
                {
                    return;
                }
                foreach (PhotosExportGroupItem child in Items)
                {
                    // Detach while setting so the group raises one change at the end instead of
                    // one per child.
                    child.PropertyChanged -= ChildItemOnPropertyChanged;
                    child.IsSelectedForExport = value.Value;
                    child.PropertyChanged += ChildItemOnPropertyChanged;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectedForExport)));
            }
        }


        /// <summary>
        /// The key.
        /// </summary>
        public PhotosExportGroup Key => this;

        /// <summary>
        /// Order by the most recent photo first.
        /// </summary>
        public int CompareTo(PhotosExportGroup other)
        {
            // Comparing other to this puts newer dates first, and a null other sorts before this
            // group.
            return other?.Date.CompareTo(Date) ?? 1;
        }

        /// <summary>
        /// Enumerates child items.
        /// </summary>
        /// <remarks>
        /// I order the most recent dates first in each group.
        /// Then if two items have the same date, we use the name to break the tie.
        /// </remarks>
        public IEnumerator<PhotosExportGroupItem> GetEnumerator()
        {
            // Enumeration sorts a copy on every call, so the order of Items itself is never
            // changed.
            return Items.OrderByDescending(e => e.PhotosItem.Date)
                        .ThenBy(e => e.Name)
                        .GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
