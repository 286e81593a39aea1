/*
 * Takes storage items dropped on a device folder in the folder tree, gathers their local paths and
 * passes them with that folder to CreateEntriesAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.files.data;
using Microsoft.UI.Xaml.Controls;

namespace was.droidtransfer.features.files
{
    public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, global::System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Despite its name, the folder tree item's Drop handler (OnTreeDragOver answers its
        /// drag-over): a drop starts one upload, and CreateEntriesAsync starts none while one runs.
        /// </summary>
        private async void DeviceFolders_DragOver(object sender, Microsoft.UI.Xaml.DragEventArgs e)
        {
            // Set before the first await, so it takes effect while the handler still runs
            // synchronously.
            e.Handled = true;
            if (activeOperation != null)
            {
                return;
            }
            if (sender is TreeViewItem tvi
                && tvi.DataContext is DeviceFolder folder
                && e.DataView.Contains(StandardDataFormats.StorageItems))
            {
                var items = await e.DataView.GetStorageItemsAsync();
                // An empty drop tracks no event and starts nothing.
                if (items.Count > 0)
                {
                    ApplicationInsights.TrackEvent("DeviceFolders_DragOver");
                    var files = new List<string>();
                    // Only files with IsAvailable set are taken, while folders are added
                    // unchecked; for example, two files (one unavailable) and one folder yield two
                    // paths.
                    files.AddRange(items.OfType<StorageFile>().Where(f => f.IsAvailable).Select(f => f.Path));
                    files.AddRange(items.OfType<StorageFolder>().Select(f => f.Path));
                    await CreateEntriesAsync(files, folder);
                }
            }
        }
    }
}
