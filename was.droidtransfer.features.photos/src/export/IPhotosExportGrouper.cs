/*
 * Groups photo items, passed any number at once, into the export groups exposed by Groups, and is
 * observable through property-change notifications.
 */
using System.Collections.Generic;
using System.ComponentModel;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.export;

public interface IPhotosExportGrouper : INotifyPropertyChanged
{
    IEnumerable<PhotosExportGroup> Groups { get; }

    void Group(params PhotosItem[] items);

    void Clear();
}
