/*
 * Turns input on a device folder tree and an entries grid into navigation, selection, view-mode
 * and drag-and-drop feedback. Taps, arrow keys and right taps on tree items pass the folder in the
 * element's DataContext to NavigateToFolder. RefreshEntries brings DisplayedEntries in line with
 * the current folder's children, then raises property-change notifications that the grid-click and
 * ItemsSource handlers also raise. The drag-over handlers refuse drops with a caption while
 * activeOperation is set; otherwise they offer a copy into the hovered folder or the current
 * folder. Grid clicks keep lastClickedEntry and lastClickTime between calls to detect double
 * clicks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using was.azure.applicationinsights;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.Properties;

namespace was.droidtransfer.features.files;

public sealed partial class FilesFeaturePage : FeaturePage, INotifyPropertyChanged, IFeaturePage
{
    /// <summary>
    /// Expands each root node that has a realized container and is collapsed. While
    /// GetCurrentFolder returns null, each newly expanded root is also navigated to; once a folder
    /// is current, the remaining roots are only expanded.
    /// </summary>
    private void ExpandRootFolders(object sender, RoutedEventArgs e)
    {
        foreach (TreeViewNode item in folderTree.RootNodes)
        {
            // Roots without a realized TreeViewItem, or already expanded, are skipped entirely,
            // including the navigation step.
            if (folderTree.ContainerFromNode(item) is not TreeViewItem treeViewItem || treeViewItem.IsExpanded) continue;
            treeViewItem.IsExpanded = true;
            if (GetCurrentFolder() is not null) continue;
            DeviceFolder folder = folderTree.ItemFromContainer(treeViewItem) as DeviceFolder;
            if (folder is null) continue;
            NavigateToFolder(folder);
        }
    }

    private void OnFolderKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Only Up and Down navigate; the folder comes from the DataContext of the element that
        // raised the key event.
        if (e.Key is not (VirtualKey.Up or VirtualKey.Down)) return;
        FrameworkElement item = e.OriginalSource as FrameworkElement;
        if (item is not null)
        {
            DeviceFolder folder = item.DataContext as DeviceFolder;
            if (folder is not null)
                NavigateToFolder(folder);
        }
    }

    private void OnFolderTapped(object sender, TappedRoutedEventArgs e)
    {
        if (e.OriginalSource is not FrameworkElement item) return;
        DeviceFolder folder = item.DataContext as DeviceFolder;
        if (folder is null) return;

        NavigateToFolder(folder);
        // only expand if item has subfolders
        if (!folder.Children.OfType<DeviceFolder>().Any()) return;
        if (folderTree.ContainerFromItem(folder) is not TreeViewItem treeViewItem) return;
        if (treeViewItem.IsExpanded) return;
        TreeViewNode node = folderTree.NodeFromContainer(treeViewItem);
        if (node is null) return;
        // Expansion needs the tap to land right of a depth-based threshold of 72 plus 16 per
        // level, so a depth 2 node needs X above 104 relative to the item. A tap at or left of it
        // only navigates.
        if (e.GetPosition(treeViewItem).X > 72 + node.Depth * 16) treeViewItem.IsExpanded = true;
    }

    private void OnFolderRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        // Right clicking an item won't select it => focus it when using right click
        if (e.OriginalSource is not FrameworkElement item) return;
        DeviceFolder folder = item.DataContext as DeviceFolder;
        if (folder is not null) NavigateToFolder(folder);
    }

    /// <summary>
    /// Double tapping toggles expansion without navigating.
    /// </summary>
    private void OnFolderDoubleTapped(object sender, DoubleTappedRoutedEventArgs e)
    {
        FrameworkElement item = e.OriginalSource as FrameworkElement;
        if (item is null) return;
        DeviceFolder folder = item.DataContext as DeviceFolder;
        if (folder is null) return;
        TreeViewItem treeViewItem = folderTree.ContainerFromItem(folder) as TreeViewItem;
        if (treeViewItem is not null) treeViewItem.IsExpanded = !treeViewItem.IsExpanded;
    }

    private void OnTreeDragOver(object sender, DragEventArgs e)
    {
        // Set first, so both refusal paths below also stop the event from bubbling.
        e.Handled = true;
        if (activeOperation is not null)
        {
            e.AcceptedOperation = DataPackageOperation.None;
            e.DragUIOverride.Caption = Strings.LocalizedText14;
            e.DragUIOverride.IsCaptionVisible = true;
            return;
        }

        // The sender is expected to be the hovered TreeViewItem; any other sender yields no
        // folder, and the drop is refused.
        TreeViewItem item = sender as TreeViewItem;
        DeviceFolder folder = item is not null ? item.DataContext as DeviceFolder : null;
        if (folder is null)
        {
            e.AcceptedOperation = DataPackageOperation.None;
            e.DragUIOverride.IsCaptionVisible = false;
            return;
        }

        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.Caption = string.Format(Strings.LocalizedText01, folder.Name);
        e.DragUIOverride.IsCaptionVisible = true;
        e.Handled = true;
    }

    private void OnTreeDragLeave(object sender, DragEventArgs e)
    {
        // On leave, the accepted operation returns to Copy and the caption and glyph are hidden.
        e.AcceptedOperation = DataPackageOperation.Copy;
        e.DragUIOverride.IsCaptionVisible = false;
        e.DragUIOverride.IsGlyphVisible = false;
    }

    private void RaiseAllPropertiesChanged()
    {
        // Returns before building any event args when nothing is subscribed; otherwise raises four
        // notifications whose names come from StringResources.
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged == null) return;
        propertyChanged(this, new PropertyChangedEventArgs(StringResources.GetString(17663)));
        propertyChanged(this, new PropertyChangedEventArgs(StringResources.GetString(18197)));
        propertyChanged(this, new PropertyChangedEventArgs(StringResources.GetString(18211)));
        propertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringResources.GetString(18225)));
    }

    private void OnGridPropertyChanged(DependencyObject source, DependencyProperty dp)
    {
        // A new ItemsSource on a GridView refreshes every property covered by
        // RaiseAllPropertiesChanged.
        if (source is GridView && dp == ItemsControl.ItemsSourceProperty)
        {
            RaiseAllPropertiesChanged();
        }
    }

    /// <summary>
    /// With resetCollection true, DisplayedEntries is replaced by a new collection; otherwise the
    /// existing collection is edited in place. The ShowHiddenFiles setting chooses between Children
    /// and VisibleChildren. With no current folder, only the notifications are raised.
    /// </summary>
    private void RefreshEntries(bool resetCollection = false)
    {
        DeviceFolder currentFolder = GetCurrentFolder();
        if (currentFolder is not null)
        {
            if (resetCollection)
            {
                DisplayedEntries = FilesSettingsPage.ShowHiddenFiles
                    ? new ObservableCollection<IDeviceEntry>(currentFolder.Children)
                    : new ObservableCollection<IDeviceEntry>(currentFolder.VisibleChildren);
            }
            else
            {
                // native is the target content and order taken from the folder; entries is the
                // live collection shown by the grid.
                List<IDeviceEntry> native = FilesSettingsPage.ShowHiddenFiles ? currentFolder.Children.ToList() : currentFolder.VisibleChildren.ToList();
                ObservableCollection<IDeviceEntry> entries = DisplayedEntries;
                // The union holds each item from either list once. Sorting it with ForUIDisplay
                // processes items in display order, so the insert and move indices taken from
                // native are applied front to back.
                List<IDeviceEntry> managed = native.Union(entries).ToList();
                managed.Sort(DeviceEntryComparer.ForUIDisplay);
                managed.ForEach(item =>
                {
                    if (!entries.Contains(item))
                    {
                        // Example: with native [A, B, C] and entries [A, C], B is missing and is
                        // inserted at native index 1, which gives [A, B, C].
                        entries.Insert(native.IndexOf(item), item);
                    }
                    else if (!native.Contains(item))
                    {
                        // Entries no longer in the folder's list are removed.
                        entries.Remove(item);
                    }
                    else
                    {
                        // Items present in both lists are moved only when their position differs
                        // from their index in native.
                        int targetIndex = native.IndexOf(item);

                        if (entries.IndexOf(item) != targetIndex)
                            entries.Move(entries.IndexOf(item), targetIndex);
                    }
                });
            }
        }
        // Raised whether or not a folder is current, ahead of the four shared notifications.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringResources.GetString(18271)));
        RaiseAllPropertiesChanged();
    }

    private void OnEntryClicked(object sender, ItemClickEventArgs e)
    {
        // Only folder clicks are handled; clicks on other entry types are ignored.
        if (e.ClickedItem is not DeviceFolder folder) return;

        bool doubleClick = folder == this.lastClickedEntry;
        // A second click on the same folder within 500 ms navigates. Example: clicks at t and
        // t+300 ms navigate, while a second click at t+600 ms counts as a new first click and
        // restarts the timer.
        if (doubleClick && (DateTime.UtcNow - lastClickTime).TotalMilliseconds <= 500)
        {
            NavigateToFolder(folder);
            return;
        }

        lastClickedEntry = folder;
        lastClickTime = DateTime.UtcNow;
        RaiseAllPropertiesChanged();
    }

    private void OnEntryRightTapped(object sender, RightTappedRoutedEventArgs e)
    {
        //Right clicking an item won't select it => focus it when using right click
        if (e.OriginalSource is not FrameworkElement item) return;
        IDeviceEntry entry = item.DataContext as IDeviceEntry;
        if (entry is null) return;
        // An entry already in a multi-selection keeps that selection; otherwise the selection is
        // replaced by the right-tapped entry.
        if (!entriesGrid.SelectedItems.Contains(entry)) entriesGrid.SelectedItem = entry;
    }

    private void OnViewModeClicked(object sender, RoutedEventArgs e)
    {
        // The event is tracked before the sender is checked, so clicks ignored below are still
        // recorded.
        ApplicationInsights.TrackEvent(StringResources.GetString(18353), null);

        if (sender is not ToggleMenuFlyoutItem item) return;
        if (item.Tag is not string tag) return;
        // The Tag carries the FilesItemViewMode number as text; a non-numeric value or one outside
        // the enum leaves the mode unchanged.
        if (!int.TryParse(tag, out int itemViewMode)) return;
        if (!Enum.IsDefined(typeof(FilesItemViewMode), itemViewMode)) return;

        ViewMode = (FilesItemViewMode)itemViewMode;
    }

    /// <summary>
    /// Looks up the page resource keyed for each mode and applies it as the grid's item template. A
    /// mode with no case leaves the template as it is, and a resource that isn't a DataTemplate
    /// sets it to null.
    /// </summary>
    private void ApplyViewMode(FilesItemViewMode itemViewMode)
    {
        switch (itemViewMode)
        {
            case FilesItemViewMode.Tile:
                entriesGrid.ItemTemplate = Resources[StringResources.GetString(19827)] as DataTemplate;
                break;

            case FilesItemViewMode.List:
                entriesGrid.ItemTemplate = Resources[StringResources.GetString(19865)] as DataTemplate;
                break;

            case FilesItemViewMode.SmallSizedIcon:
                entriesGrid.ItemTemplate = Resources[StringResources.GetString(19903)] as DataTemplate;
                break;

            case FilesItemViewMode.MediumSizedIcon:
                entriesGrid.ItemTemplate = Resources[StringResources.GetString(19931)] as DataTemplate;
                break;

            case FilesItemViewMode.LargeSizedIcon:
                entriesGrid.ItemTemplate = Resources[StringResources.GetString(19958)] as DataTemplate;
                break;
        }
    }

    private void OnGridDragOver(object sender, DragEventArgs e)
    {
        // Drops on the grid target the current folder rather than the item under the pointer, and
        // Handled is never set here.
        if (activeOperation is not null)
        {
            e.AcceptedOperation = DataPackageOperation.None;
            e.DragUIOverride.Caption = Strings.LocalizedText14;
            e.DragUIOverride.IsCaptionVisible = true;
        }
        else
        {
            DeviceFolder folder = GetCurrentFolder();
            if (folder is null)
            {
                e.AcceptedOperation = DataPackageOperation.None;
                e.DragUIOverride.IsCaptionVisible = false;
                return;
            }

            e.AcceptedOperation = DataPackageOperation.Copy;
            e.DragUIOverride.Caption = string.Format(Strings.LocalizedText01, folder.Name);
            e.DragUIOverride.IsCaptionVisible = true;
        }
    }

    private void OnFolderDragOver(object sender, DragEventArgs e)
    {
        if (activeOperation is not null)
        {
            e.AcceptedOperation = DataPackageOperation.None;
            e.DragUIOverride.Caption = Strings.LocalizedText14;
            e.DragUIOverride.IsCaptionVisible = true;
            e.Handled = true;
        }
        else
        {
            // The folder comes from the sender's DataContext. When there is no folder, Handled
            // stays unset, unlike the busy and accept paths.
            FrameworkElement item = (sender as FrameworkElement);
            DeviceFolder folder = item is not null ? item.DataContext as DeviceFolder : null;
            if (folder is null)
            {
                e.AcceptedOperation = DataPackageOperation.None;
                e.DragUIOverride.IsCaptionVisible = false;
                return;
            }

            e.AcceptedOperation = DataPackageOperation.Copy;
            e.DragUIOverride.Caption = string.Format(Strings.LocalizedText01, folder.Name);
            e.DragUIOverride.IsCaptionVisible = true;
            e.Handled = true;
        }
    }
}
