/*
 * Sorts photo items into export groups keyed by a date string at year, month or day granularity,
 * or puts them all under one no-date header. PhotosExportDateGrouper keeps a dictionary from key
 * to group; Group appends items to existing or new groups and raises PropertyChanged for Groups.
 * Setting DateGroupingType to a new value pulls every item out of the current groups, clears the
 * table and runs them back through Group under the new key rule. PhotosExportBatch only pairs a
 * sequence of items with an optional name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.export
{
    internal class PhotosExportBatch
    {
        private readonly string name;
        private readonly IEnumerable<PhotosItem> items;

        public string Name => this.name;

        public IEnumerable<PhotosItem> Items => this.items;

        public PhotosExportBatch(IEnumerable<PhotosItem> items, string name = null)
        {
            this.name = name;
            this.items = items;
        }
    }

    public class PhotosExportDateGrouper : IPhotosExportGrouper, INotifyPropertyChanged
    {
        private readonly Dictionary<string, PhotosExportGroup> groupTable = new Dictionary<string, PhotosExportGroup>();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ordering is recomputed on each read and follows each group's Date, newest first.
        /// </summary>
        public IEnumerable<PhotosExportGroup> Groups => this.groupTable.Values.OrderByDescending(i => i.Date);

        private PhotosExportDateGroupingType dateGroupingType;

        public PhotosExportDateGroupingType DateGroupingType
        {
            get { return this.dateGroupingType; }
            set
            {
                if (this.dateGroupingType == value)
                {
                    return;
                }

                this.dateGroupingType = value;
                // ToArray is needed before the Clear below: a lazy query over the cleared table
                // would yield no items and the photos would be lost.
                var items = this.groupTable.Values.SelectMany(i => i.Items).Select(i => i.PhotosItem).ToArray();
                this.groupTable.Clear();
                this.Group(items);
                // Group has already raised a Groups change, unless there were no items to regroup.
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateGroupingType)));
            }
        }

        public PhotosExportDateGrouper(PhotosExportDateGroupingType dateGroupingType =
            PhotosExportDateGroupingType.None)
        {
            this.dateGroupingType = dateGroupingType;
        }

        public void Group(params PhotosItem[] items)
        {
            // An empty call returns without raising PropertyChanged.
            if (items.Length == 0)
            {
                return;
            }

            foreach (var item in items)
            {
                string grp;
                switch (this.dateGroupingType)
                {
                    case PhotosExportDateGroupingType.None:
                        grp = PhotosExportGroup.NO_DATETIME_HEADER;
                        break;
                    case PhotosExportDateGroupingType.Year:
                        // A Date equal to default(DateTime) counts as missing and goes to the
                        // no-date group.
                        grp = item.Date != default(DateTime) ? item.Date.Year.ToString() : PhotosExportGroup.NO_DATETIME_HEADER;
                        break;
                    case PhotosExportDateGroupingType.Month:
                        // Month is zero-padded, so month 3 of year 2021 gives "2021", SEPERATOR,
                        // "03".
                        grp = item.Date != default(DateTime) ? $"{item.Date.Year}{PhotosExportGroup.SEPERATOR}{item.Date.Month:00}" : PhotosExportGroup.NO_DATETIME_HEADER;
                        break;
                    case PhotosExportDateGroupingType.Day:
                        grp = item.Date != default(DateTime) ? $"{item.Date.Year}{PhotosExportGroup.SEPERATOR}{item.Date.Month:00}{PhotosExportGroup.SEPERATOR}{item.Date.Day:00}" : PhotosExportGroup.NO_DATETIME_HEADER;
                        break;
                    default:
                        grp = PhotosExportGroup.NO_DATETIME_HEADER;
                        break;
                }

                // Items whose keys match share one group; adding the same item twice puts two
                // entries in that group.
                if (!this.groupTable.TryGetValue(grp, out PhotosExportGroup gr))
                {
                    gr = new PhotosExportGroup(grp);
                    this.groupTable[grp] = gr;
                }

                gr.Items.Add(new PhotosExportGroupItem(item));
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Groups)));
        }

        public void Clear()
        {
            // Listeners are told about the empty Groups, as they are after Group.
            this.groupTable.Clear();
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Groups)));
        }
    }
}
