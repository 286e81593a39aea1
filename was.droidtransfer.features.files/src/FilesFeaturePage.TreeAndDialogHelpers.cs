/*
 * Code-behind helpers for the files page that react to toolbar, tree, dialog and drag-and-drop
 * events. Selection-driven actions hand the entries to MoveEntriesAsync, and drops hand local
 * paths to CreateEntriesAsync. Folders are slotted into the folder tree in display order once
 * their children have loaded. Dialog helpers reset the rename and delete dialogs before showing
 * them and turn the chosen button into a folder name or an overwrite decision. A recursive counter
 * totals files under a selection and gives up with null once isOperationCompleted is set.
 */
using System;
using System.Linq;
using global::Microsoft.UI.Xaml.Controls;
using global::Microsoft.UI.Xaml.Data;
using global::Microsoft.UI.Xaml.XamlTypeInfo;

namespace was.droidtransfer.features.files
{
    public sealed partial class FilesFeaturePage :
        FeaturePage,
        IFeaturePage,
        global::System.ComponentModel.INotifyPropertyChanged,
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// Picks its target by priority: rows selected in entriesGrid first, then folders selected
        /// in folderTree, then the displayed folder itself. Only the first non-empty source is
        /// used, so a grid selection hides any tree selection. With nothing selected and no
        /// displayed folder, nothing happens after the event is tracked.
        /// </summary>
        private async void StopAsync(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            was.azure.applicationinsights.ApplicationInsights.TrackEvent("FilesFeaturePage_StopAsync");

            if (entriesGrid.SelectedItems.Count > 0)
            {
                await MoveEntriesAsync(
                    entriesGrid.SelectedItems.OfType<was.droidtransfer.features.files.data.IDeviceEntry>().ToList());
                return;
            }

            if (folderTree.SelectedItems.Count > 0)
            {
                await MoveEntriesAsync(
                    folderTree.SelectedItems.OfType<was.droidtransfer.features.files.data.IDeviceEntry>().ToList());
                return;
            }

            if (DisplayedFolder == null)
                return;

            await MoveEntriesAsync([DisplayedFolder]);
        }

        /// <summary>
        /// Adds a folder under its parent's node in folderTree at the position set by
        /// DeviceEntryComparer.ForUIDisplay. Hidden folders are skipped. If the parent has no
        /// realized container or node, the tree is left as is.
        /// </summary>
        private async void InsertFolderIntoTreeAsync(
            global::was.droidtransfer.features.files.data.DeviceFolder? deviceFolder)
        {
            if (deviceFolder.IsHidden)
                return;

            try
            {
                // Children are loaded before any tree work, so the finally block can refresh or
                // expand using data that is already present.
                await deviceFolder.RetrieveChildrenAsync(false);
                global::was.droidtransfer.features.files.data.DeviceFolder
                        parentFolder = deviceFolder.Parent;

                if (parentFolder == null)
                    return;

                TreeViewItem
                        containerFromItem = folderTree.ContainerFromItem(parentFolder) as TreeViewItem;

                if (containerFromItem == null)
                    return;

        
                TreeViewNode treeViewNode = folderTree.NodeFromContainer(containerFromItem);

                if (treeViewNode == null)
                    return;

                // The parent is expanded first so that its child nodes exist before they are
                // scanned and inserted into.
                if (!treeViewNode.IsExpanded)
                    folderTree.Expand(treeViewNode);

                using (System.Collections.Generic.IEnumerator<TreeViewNode> enumerator =
                        treeViewNode.Children.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        was.droidtransfer.features.files.data.DeviceFolder? childFolder =
                            enumerator.Current.Content as was.droidtransfer.features.files.data.DeviceFolder;

                        // An existing node for the same folder ends the method early so it is not
                        // added twice. The finally block still runs.
                        if (childFolder != null && childFolder == deviceFolder)
                        {
                            return;
                        }
                    }
                }

                // An empty parent gets the node appended and is expanded again so the new child
                // shows.
                if (treeViewNode.Children.Count == 0)
                {
                    treeViewNode.Children.Add(new TreeViewNode()
                    {
                        Content = deviceFolder
                    });

                    folderTree.Expand(treeViewNode);

                }
                else
                {
                    for (int index = 0; index < treeViewNode.Children.Count; ++index)
                    {
                        was.droidtransfer.features.files.data.DeviceFolder? siblingFolder =
                            treeViewNode.Children[index].Content as was.droidtransfer.features.files.data.DeviceFolder;

                        // Inserts before the first sibling that sorts after the new folder. For
                        // example, with siblings [A, C], inserting B passes A (compare ≥ 0) and
                        // goes in at index 1, before C. If no sibling sorts after it, the loop
                        // falls through to the append below.
                        if (siblingFolder != null && was.droidtransfer.features.files.data.DeviceEntryComparer.ForUIDisplay.Compare(deviceFolder, siblingFolder) < 0)
                        {
                            treeViewNode.Children.Insert(index, new TreeViewNode()
                            {
                                Content = deviceFolder
                            });
                            return;
                        }
                    }


                    treeViewNode.Children.Add(new TreeViewNode()
                    {
                        Content = deviceFolder
                    });
                }

            }
            catch (global::System.OperationCanceledException)
            {
            }
            catch (global::System.Exception exception)
            {
                was.azure.applicationinsights.ApplicationInsights.TrackException(exception);
            }
            finally
            {
                // Runs on every path, including the early returns. If the folder is the one on
                // screen, its entry list is reloaded. Otherwise its tree node is expanded.
                if (DisplayedFolder == deviceFolder)
                    RefreshEntries(false);
                else
                    ExpandTreeNode(deviceFolder);

                RaiseAllPropertiesChanged();
            }
        }

        private async void InitializeWhenReadyAsync()
        {
            // Several event paths call this. Initialization only goes ahead once the page is
            // active, a client exists, the feature has loaded and the page is not yet initialized,
            // so an early call is simply ignored.
            if (!isPageActive || AndroidClient == null || FeatureLoadStatus != EFeatureLoadStatus.Loaded || isInitialized)
                return;

            await OnPageLoaded(
                AndroidClient);
        }

        private async void OnOverwritePermissionRequired(object sender,
            global::was.droidtransfer.features.files.transfer.FilesOperationEventArgs args)
        {
            // The answer comes from deleteDialog, shown as a popup with no cancellation.
            var dialogResult = await was.droidtransfer.features.dialogs.ContentDialogManager.TryShowAsync(
                deleteDialog,
                Microsoft.UI.Xaml.Controls.ContentDialogPlacement.Popup,
                false,
                System.Threading.CancellationToken.None);

            // Only the primary button counts as consent. Any other result, including a dialog that
            // was not shown, gives false.
            bool? doMove = dialogResult == Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary;
            global::was.azure.applicationinsights.ApplicationInsights.TrackTrace(
                "FilesFeaturePage_LoadTransferProgressAsync", was.azure.applicationinsights.SeverityLevel.Information,
                new System.Collections.Generic.Dictionary<string, string>()
                {
                    ["do_move"] = doMove.GetValueOrDefault() ? "true" : "false"
                });

            // The handler writes its decision back to the event args, which carry it to the code
            // that raised the event.
            args.AllowOverwrite = doMove;
        }

        private async global::System.Threading.Tasks.Task<string?> OpenFolderCreatorAsync()
        {
            // Clears what the last use left in the text box, validation message and primary
            // button, because renameDialog is reused.
            nameTextBox.Text = string.Empty;
            validationText.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            renameDialog.IsPrimaryButtonEnabled = true;

            Microsoft.UI.Xaml.Controls.ContentDialogResult
                    dialogResult = await was.droidtransfer.features.dialogs.ContentDialogManager.TryShowAsync(
                        renameDialog,
                        Microsoft.UI.Xaml.Controls.ContentDialogPlacement.Popup,
                        false,
                        System.Threading.CancellationToken.None);
            string? folderName;

            // Returns null when the dialog is not confirmed. On confirm, typed text wins if it is
            // not blank. Otherwise the placeholder is used if it is not blank. For example,
            // whitespace typed over a placeholder "New folder" yields "New folder", and both blank
            // yields null.
            if (dialogResult != Microsoft.UI.Xaml.Controls.ContentDialogResult.Primary)
            {
                folderName = null;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(nameTextBox.Text))
                {
                    folderName = nameTextBox.Text;
                }
                else
                {
                    folderName = string.IsNullOrWhiteSpace(nameTextBox.PlaceholderText)
                        ? null
                        : nameTextBox.PlaceholderText;
                }
            }

            return folderName;
        }

        private async System.Threading.Tasks.Task<int?> GetCountedDeepFilesAsync(
            System.Collections.Generic.IList<was.droidtransfer.features.files.data.IDeviceEntry>? deviceEntries)
        {

            // Recursively counts files under the given entries. Each folder's children are loaded
            // on demand and each child is counted through its own single-item call. For example, a
            // folder holding two files and a subfolder with one file gives 3. Entries that are
            // neither a file nor a folder add nothing.
            int? count = 0;
            foreach (was.droidtransfer.features.files.data.IDeviceEntry deviceEntry in deviceEntries)
            {
                // A set isOperationCompleted aborts the count, and null spreads up through every
                // level of the recursion.
                if (isOperationCompleted)
                {
                    count = null;
                    break;
                }

                if (deviceEntry is was.droidtransfer.features.files.data.DeviceFile)
                {
                    count++;
                }
                else if (deviceEntry is was.droidtransfer.features.files.data.DeviceFolder deviceFolder)
                {
                    if (!deviceFolder.IsDataRetrieved)
                        await deviceFolder.RetrieveChildrenAsync(false);

                    foreach (was.droidtransfer.features.files.data.IDeviceEntry childEntry in deviceFolder.Children)
                    {
                        var childCount = await GetCountedDeepFilesAsync(
                            new System.Collections.Generic.List<was.droidtransfer.features.files.data.IDeviceEntry>() { childEntry });

                        if (childCount == null)
                            return null;

                        count += (int)childCount;
                    }
                }

            }

            return count;
        }

        private async void HandleDrop(
            object sender,
            Microsoft.UI.Xaml.DragEventArgs e)
        {
            global::was.droidtransfer.features.files.data.DeviceFolder? targetFolder;
            // targetFolder captures the displayed folder before any await, so a folder change
            // during the async read does not redirect the drop. Drops are ignored while another
            // operation is active.
            if (activeOperation != null || (targetFolder = DisplayedFolder) == null)
                return;

            if (e.DataView.Contains(Windows.ApplicationModel.DataTransfer.StandardDataFormats.StorageItems))
            {
                System.Collections.Generic.IReadOnlyList<Windows.Storage.IStorageItem>
                        storageItems = await e.DataView.GetStorageItemsAsync();

                if (storageItems.Count > 0)
                {
                    was.azure.applicationinsights.ApplicationInsights.TrackEvent("FilesFeaturePage_HandleDrop");

                    // Paths are ordered with all dropped files first, then all folders, no matter
                    // the order in which they were dropped.
                    System.Collections.Generic.List<string> paths =
                        new();
                    paths.AddRange(storageItems.OfType<Windows.Storage.StorageFile>().Where(f => true).Select(f => f.Path));
                    paths.AddRange(storageItems.OfType<Windows.Storage.StorageFolder>().Select(f => f.Path));

                    await CreateEntriesAsync(
                        paths,
                        targetFolder);
                }
            }
        }
    }
}
