/*
 * Keeps the files page's controls in step with the page's data. FilesPageBinding gets control
 * references through Connect and the page through SetDataRoot. Initialize or Update then writes
 * the page's folders, entries, current folder, toolbar availability and view mode into those
 * controls through setters gated by a phase mask. Its nested tracker subscribes to PropertyChanged
 * on the page and on the current folder, and to the grid's Visibility, so later changes re-run the
 * matching setters with PropertyChangedFlag. FolderTrackingState does the same for one folder in
 * the tree, pushing its Children and Opacity into a TreeViewItem. Both trackers hold their owner
 * weakly and drop subscriptions once they find it collected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using was.droidtransfer.features.files.data;
using WinRT;

namespace was.droidtransfer.features.files;

public sealed partial class FilesFeaturePage
{
    private partial class DeviceFolderTemplate : Microsoft.UI.Xaml.IDataTemplateExtension, Microsoft.UI.Xaml.Markup.IDataTemplateComponent, Microsoft.UI.Xaml.Markup.IComponentConnector, FolderLoadState
    {
        /// <summary>
        /// Runs the folder's children through the converter found under resource 18280, with
        /// resource 18366 as the parameter, and sets the result as the tree item's items source. It
        /// acts only when the phase has a bit in 0xC0000001, which is the union of the page
        /// binding's 0x80000000, 0x40000000 and 1. It also needs itemRef.Target to still be a
        /// TreeViewItem.
        /// </summary>
        private void SetTreeItemsSource(IReadOnlyList<IDeviceEntry> entries, int phase)
        {
            // Example: a phase of 0x40000000 masks to 0x40000000, which is nonzero, so the update
            // runs. A phase of 0x2 masks to 0, so nothing changes.
            if ((phase & (unchecked((int)0xC0000001))) != 0)
            {
                if (itemRef.Target as TreeViewItem != null)
                {
                    TreeViewBindingHelpers.SetTreeViewItemItemsSource(itemRef.Target as TreeViewItem, GetFolderValueConverter(StringResources.GetString(18280)).Convert(entries, typeof(object), StringResources.GetString(18366), null), null);
                }
            }
        }

        /// <summary>
        /// Writes the given value to the tree item's Opacity; its caller passes folder.Opacity. It
        /// uses the same phase and live-item guard as SetTreeItemsSource.
        /// </summary>
        private void SetTreeItemOffset(double offset, int phase)
        {
            if ((phase & (unchecked((int)0xC0000001))) != 0)
            {
                if (itemRef.Target as TreeViewItem != null)
                {
                    TreeViewBindingHelpers.SetOpacity(itemRef.Target as TreeViewItem, offset);
                }
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal class FolderTrackingState
        {
            /// <summary>
            /// Set to null once the target is found collected. From then on GetOwner returns null
            /// at once without trying again.
            /// </summary>
            private WeakReference<DeviceFolderTemplate> ownerRef;

            public FolderTrackingState(DeviceFolderTemplate owner)
            {
                ownerRef = new WeakReference<DeviceFolderTemplate>(owner);
            }

            /// <summary>
            /// On first finding the owner collected, it drops the reference and calls Detach.
            /// Detach calls SetFolder(null), which calls GetOwner again. That call now sees
            /// ownerRef null and returns null, so the recursion stops after one level.
            /// </summary>
            public DeviceFolderTemplate GetOwner()
            {
                DeviceFolderTemplate owner = null;
                if (ownerRef != null)
                {
                    ownerRef.TryGetTarget(out owner);
                    if (owner == null)
                    {
                        ownerRef = null;
                        Detach();
                    }
                }
                return owner;
            }

            /// <summary>
            /// Because SetFolder acts only with a live owner, Detach does nothing once the owner
            /// has been collected.
            /// </summary>
            public void Detach()
            {
                SetFolder(null);
            }

            /// <summary>
            /// A null or empty property name refreshes both the children and the opacity. Names
            /// equal to resources 16446 or 23240 refresh only the children or only the opacity.
            /// Other names, or a sender that is not a DeviceFolder, change nothing.
            /// </summary>
            public void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                DeviceFolderTemplate owner = GetOwner();
                if (owner != null)
                {
                    string propName = e.PropertyName;
                    var folder = sender as DeviceFolder;
                    if (string.IsNullOrEmpty(propName))
                    {
                        if (folder != null)
                        {
                            owner.SetTreeItemsSource(folder.Children, FolderSecondaryUpdateFlag);
                            owner.SetTreeItemOffset(folder.Opacity, FolderSecondaryUpdateFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(16446))
                    {
                        if (folder != null)
                        {
                            owner.SetTreeItemsSource(folder.Children, FolderSecondaryUpdateFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(23240))
                    {
                        if (folder != null)
                        {
                            owner.SetTreeItemOffset(folder.Opacity, FolderSecondaryUpdateFlag);
                        }
                    }
                }
            }

            /// <summary>
            /// Removes the handler from the previous folder before adding it to the new one, so a
            /// folder never carries two handlers from this tracker. Passing null only removes the
            /// handler from the current folder.
            /// </summary>
            public void SetFolder(DeviceFolder folder)
            {
                DeviceFolderTemplate owner = GetOwner();
                if (owner != null)
                {
                    if (owner.folder != null)
                    {
                        ((INotifyPropertyChanged)owner.folder).PropertyChanged -= new PropertyChangedEventHandler(OnOwnerPropertyChanged);
                    }
                    if (folder != null)
                    {
                        owner.folder = folder;
                        ((INotifyPropertyChanged)folder).PropertyChanged += new PropertyChangedEventHandler(OnOwnerPropertyChanged);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds the page's named controls and writes page values into them. Each setter checks the
    /// phase mask so the same methods serve both full refreshes and single-property notifications.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
    [global::System.Diagnostics.DebuggerNonUserCode]
    private class FilesPageBinding : Microsoft.UI.Xaml.Markup.IComponentConnector, FolderLoadState
    {
        /// <summary>
        /// The data root, set by SetDataRoot and again by the tracker's SetPage.
        /// </summary>
        private FilesFeaturePage page;
        /// <summary>
        /// Becomes true after Update. While it is true, Initialize does nothing; StopTracking sets
        /// it back to false.
        /// </summary>
        private bool isBound;

        /// <summary>
        /// UpdateAllFlag is 0x80000000 (the sign bit) and marks a full refresh. PropertyChangedFlag
        /// is 0x40000000 and marks a refresh driven by a notification. Most setters accept either
        /// one, plus bit 1.
        /// </summary>
        private const int UpdateAllFlag = -2147483648;
        private const int PropertyChangedFlag = 1073741824;

        /// <summary>
        /// Filled on the first GetValueConverter call from the root element's Resources, then
        /// reused.
        /// </summary>
        private ResourceDictionary resourceDictionary;

        /// <summary>
        /// Needed only until the first converter lookup reads the root's Resources; it is released
        /// right after.
        /// </summary>
        private WeakReference<FrameworkElement> rootElementRef;

        private TreeView folderTree;
        private GridView fileGrid;
        private Grid emptyStatePanel;
        private TextBlock titleText;
        private TextBlock subtitleText;
        private AppBarButton toolbarButtonOne;
        private AppBarButton toolbarButtonTwo;
        private AppBarButton toolbarButtonThree;
        private AppBarButton toolbarButtonFour;
        private ToggleMenuFlyoutItem viewModeItemOne;
        private ToggleMenuFlyoutItem viewModeItemTwo;
        private ToggleMenuFlyoutItem viewModeItemThree;
        private ToggleMenuFlyoutItem viewModeItemFour;
        private ToggleMenuFlyoutItem viewModeItemFive;

        /// <summary>
        /// Created in the constructor with this binding as its weakly held owner.
        /// </summary>
        private FilesPageBindingTracker bindingTracker;

        public FilesPageBinding()
        {
            bindingTracker = new FilesPageBindingTracker(this);
        }

        /// <summary>
        /// Stores each control under its connection id. Ids not listed here are ignored, so the
        /// field for such an element stays null.
        /// </summary>
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 23:
                this.folderTree = CastExtensions.As<TreeView>(target);
                break;
            case 33:
                this.fileGrid = CastExtensions.As<GridView>(target);
                break;
            case 34:
                this.emptyStatePanel = CastExtensions.As<Grid>(target);
                break;
            case 35:
                this.titleText = CastExtensions.As<TextBlock>(target);
                break;
            case 42:
                this.subtitleText = CastExtensions.As<TextBlock>(target);
                break;
            case 44:
                this.toolbarButtonOne = CastExtensions.As<AppBarButton>(target);
                break;
            case 45:
                this.toolbarButtonTwo = CastExtensions.As<AppBarButton>(target);
                break;
            case 46:
                this.toolbarButtonThree = CastExtensions.As<AppBarButton>(target);
                break;
            case 47:
                this.toolbarButtonFour = CastExtensions.As<AppBarButton>(target);
                break;
            case 52:
                this.viewModeItemOne = CastExtensions.As<ToggleMenuFlyoutItem>(target);
                break;
            case 53:
                this.viewModeItemTwo = CastExtensions.As<ToggleMenuFlyoutItem>(target);
                break;
            case 54:
                this.viewModeItemThree = CastExtensions.As<ToggleMenuFlyoutItem>(target);
                break;
            case 55:
                this.viewModeItemFour = CastExtensions.As<ToggleMenuFlyoutItem>(target);
                break;
            case 56:
                this.viewModeItemFive = CastExtensions.As<ToggleMenuFlyoutItem>(target);
                break;
            default:
                break;
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }

        /// <summary>
        /// Runs the first full update. Repeated calls do nothing until StopTracking clears isBound.
        /// </summary>
        public void Initialize()
        {
            if (!this.isBound)
            {
                Update();
            }
        }

        /// <summary>
        /// Refreshes every control with UpdateAllFlag. Window activation and root load also call
        /// this, so they refresh everything even when the binding is already in place.
        /// </summary>
        public void Update()
        {
            UpdatePageBindings(this.page, UpdateAllFlag);
            this.isBound = true;
        }

        /// <summary>
        /// Drops every subscription the tracker holds; the controls keep their last values.
        /// </summary>
        public void StopTracking()
        {
            this.bindingTracker.ClearBindings();
            this.isBound = false;
        }

        public void DisconnectUnloadedObject(int connectionId)
        {
            // Every call throws ArgumentException, with its message taken from resource 16742.
            throw new ArgumentException(StringResources.GetString(16742));
        }

        /// <summary>
        /// Clears all subscriptions first, even when the new root is null. A null root returns
        /// false and leaves the page field as it was.
        /// </summary>
        public bool SetDataRoot(object newDataRoot)
        {
            this.bindingTracker.ClearBindings();
            if (newDataRoot != null)
            {
                this.page = CastExtensions.As<FilesFeaturePage>(newDataRoot);
                return true;
            }
            return false;
        }

        public void OnWindowActivated(object sender, WindowActivatedEventArgs args)
        {
            Update();
        }

        public void OnRootLoaded(FrameworkElement sender, object arg)
        {
            Update();
        }

        /// <summary>
        /// Held weakly; it is only read once, by the first GetValueConverter call.
        /// </summary>
        public void SetRootElement(FrameworkElement rootElement)
        {
            this.rootElementRef = new WeakReference<FrameworkElement>(rootElement);
        }

        /// <summary>
        /// Looks the key up in the root element's resources first, then in
        /// Application.Current.Resources. The as cast yields null when the entry is not an
        /// IValueConverter. The first call relies on SetRootElement having been called with an
        /// element that is still alive.
        /// </summary>
        public IValueConverter GetValueConverter(string key)
        {
            if (resourceDictionary == null)
            {
                FrameworkElement localRootElement;
                rootElementRef.TryGetTarget(out localRootElement);
                resourceDictionary = localRootElement.Resources;
                // From here on, lookups use only the cached dictionary.
                rootElementRef = null;
            }
            return (resourceDictionary.ContainsKey(key) ? resourceDictionary[key] : Application.Current.Resources[key]) as IValueConverter;
        }

        /// <summary>
        /// Example: with phase UpdateAllFlag (0x80000000), every guard below is nonzero, so every
        /// control is written. With phase PropertyChangedFlag (0x40000000), the subtitle guard
        /// masks 0x40000000 against 0x80000001, giving 0, so only the subtitle is skipped.
        /// </summary>
        private void UpdatePageBindings(FilesFeaturePage page, int phase)
        {
            // Moves the page subscription to this page, or only unsubscribes when page is null.
            // This must happen before the writes so that later changes reach OnPageBindingChanged.
            this.bindingTracker.SetPage(page);
            if (page != null)
            {
                if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
                {
                    UpdateFolderTree(page.Folders, phase);
                    UpdateFileItems(page.DisplayedEntries, phase);
                    // Hands the page's entriesGrid to the tracker so that changes to its
                    // Visibility re-derive the empty-state panel. The panel is also set now from
                    // that grid's current Visibility.
                    UpdateFileGrid(page.entriesGrid, phase);
                    UpdateCurrentFolder(page.DisplayedFolder, phase);
                }
                if ((phase & (UpdateAllFlag | 1)) != 0)
                {
                    // Only the full-refresh and bit-1 phases reach the subtitle. Property
                    // notifications never rewrite it, and the tracker has no branch for it.
                    UpdateSubtitleText(page.PageTitle, phase);
                }
                if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
                {
                    SetToolbarButtonOneEnabled(page.IsImportAvailable, phase);
                    SetToolbarButtonTwoEnabled(page.IsCreateAvailable, phase);
                    SetToolbarButtonThreeEnabled(page.IsDeleteAvailable, phase);
                    SetToolbarButtonFourEnabled(page.IsExportAvailable, phase);
                    UpdateViewModeItems(page.ViewMode, phase);
                }
            }
            else
            {
                // With no page, only the title is cleared; every other control keeps its last
                // value.
                if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
                {
                    ClearTitleText(phase);
                }
            }
        }

        /// <summary>
        /// Sets the tree's items source directly, without a converter.
        /// </summary>
        private void UpdateFolderTree(IEnumerable<DeviceFolder> folders, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetTreeViewItemsSource(folderTree, folders, null);
            }
        }

        /// <summary>
        /// The tracker takes the collection before it is bound, so collection events are watched
        /// from the first write. The grid's visibility comes from converting the collection itself
        /// with the converter under resource 20305.
        /// </summary>
        private void UpdateFileItems(ObservableCollection<IDeviceEntry> items, int phase)
        {
            this.bindingTracker.SetFileItems(items);
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetItemsSource(fileGrid, items, null);
                TreeViewBindingHelpers.SetVisibility(fileGrid, (Visibility)GetValueConverter(StringResources.GetString(20305)).Convert(items, typeof(Visibility), null, null));
            }
        }

        /// <summary>
        /// A null grid removes the visibility callback and leaves the empty-state panel untouched.
        /// </summary>
        private void UpdateFileGrid(GridView grid, int phase)
        {
            this.bindingTracker.SetFileGridView(grid);
            if (grid != null)
            {
                if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
                {
                    UpdateEmptyStateVisibility(grid.Visibility, phase);
                }
            }
        }

        private void UpdateEmptyStateVisibility(Visibility visibility, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                // The panel's visibility is derived from the grid's Visibility value through the
                // converter under resource 20369.
                TreeViewBindingHelpers.SetVisibility(emptyStatePanel, (Visibility)GetValueConverter(StringResources.GetString(20369)).Convert(visibility, typeof(Visibility), null, null));
            }
        }

        /// <summary>
        /// The tracker watches the folder so that later property changes re-run the title. A null
        /// folder clears the title to an empty string.
        /// </summary>
        private void UpdateCurrentFolder(DeviceFolder folder, int phase)
        {
            this.bindingTracker.SetCurrentFolder(folder);
            if (folder != null)
            {
                if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
                {
                    UpdateTitleText(folder.VirtualPath, phase);
                }
            }
            else
            {
                if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
                {
                    ClearTitleText(phase);
                }
            }
        }

        private void UpdateTitleText(string text, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetText(titleText, text, "");
            }
        }

        private void UpdateSubtitleText(string text, int phase)
        {
            if ((phase & (UpdateAllFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetText(subtitleText, text, null);
            }
        }

        private void SetToolbarButtonOneEnabled(bool enabled, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetIsEnabled(toolbarButtonOne, enabled);
            }
        }

        private void SetToolbarButtonTwoEnabled(bool enabled, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetIsEnabled(toolbarButtonTwo, enabled);
            }
        }

        private void SetToolbarButtonThreeEnabled(bool enabled, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetIsEnabled(toolbarButtonThree, enabled);
            }
        }

        private void SetToolbarButtonFourEnabled(bool enabled, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetIsEnabled(toolbarButtonFour, enabled);
            }
        }

        /// <summary>
        /// All five items use the converter under resource 20414 with the same mode. Each passes
        /// its own parameter string, so each item's IsChecked depends on how that converter relates
        /// the mode to its parameter.
        /// </summary>
        private void UpdateViewModeItems(FilesItemViewMode mode, int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetIsChecked(this.viewModeItemOne, (bool)GetValueConverter(StringResources.GetString(20414)).Convert(mode, typeof(bool), StringResources.GetString(22244), null));
                TreeViewBindingHelpers.SetIsChecked(this.viewModeItemTwo, (bool)GetValueConverter(StringResources.GetString(20414)).Convert(mode, typeof(bool), StringResources.GetString(22242), null));
                TreeViewBindingHelpers.SetIsChecked(this.viewModeItemThree, (bool)GetValueConverter(StringResources.GetString(20414)).Convert(mode, typeof(bool), StringResources.GetString(22810), null));
                TreeViewBindingHelpers.SetIsChecked(this.viewModeItemFour, (bool)GetValueConverter(StringResources.GetString(20414)).Convert(mode, typeof(bool), StringResources.GetString(22855), null));
                TreeViewBindingHelpers.SetIsChecked(this.viewModeItemFive, (bool)GetValueConverter(StringResources.GetString(20414)).Convert(mode, typeof(bool), StringResources.GetString(22985), null));
            }
        }

        /// <summary>
        /// Has the same effect as ClearTitleText.
        /// </summary>
        private void ResetCurrentFolder(int phase)
        {
            ClearTitleText(phase);
        }

        private void ClearTitleText(int phase)
        {
            if ((phase & (UpdateAllFlag | PropertyChangedFlag | 1)) != 0)
            {
                TreeViewBindingHelpers.SetText(titleText, "", "");
            }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        internal class FilesPageBindingTracker
        {
            /// <summary>
            /// Weak, so the subscriptions on the page and its objects do not keep the binding
            /// alive.
            /// </summary>
            private WeakReference<FilesPageBinding> pageRef;
            private ObservableCollection<IDeviceEntry> fileItems;
            private GridView fileGridView;
            /// <summary>
            /// Token returned by RegisterPropertyChangedCallback. The same callback can only be
            /// unregistered with it.
            /// </summary>
            private long visibilityToken;
            private DeviceFolder currentFolder;

            public FilesPageBindingTracker(FilesPageBinding owner)
            {
                pageRef = new WeakReference<FilesPageBinding>(owner);
            }

            /// <summary>
            /// On first finding the binding collected, it drops the reference and calls
            /// ClearBindings. Its SetPage(null) then sees a null binding and does nothing, which
            /// ends the recursion. The other three setters do not need the binding, so they still
            /// drop their subscriptions.
            /// </summary>
            public FilesPageBinding GetPage()
            {
                FilesPageBinding target = null;
                if (pageRef != null)
                {
                    pageRef.TryGetTarget(out target);
                    if (target == null)
                    {
                        pageRef = null;
                        ClearBindings();
                    }
                }
                return target;
            }

            /// <summary>
            /// Resets all four sources. SetPage acts only while the binding is alive; the other
            /// three always unsubscribe.
            /// </summary>
            public void ClearBindings()
            {
                SetPage(null);
                SetFileItems(null);
                SetFileGridView(null);
                SetCurrentFolder(null);
            }

            /// <summary>
            /// A null or empty name re-runs every setter except the subtitle, or only resets the
            /// title when the sender is not a FilesFeaturePage. Each named branch refreshes one
            /// control group. Names that match no resource are ignored.
            /// </summary>
            public void OnPageBindingChanged(object sender, PropertyChangedEventArgs e)
            {
                FilesPageBinding binding = GetPage();
                if (binding != null)
                {
                    string propName = e.PropertyName;
                    var sourcePage = sender as FilesFeaturePage;
                    if (string.IsNullOrEmpty(propName))
                    {
                        if (sourcePage != null)
                        {
                            binding.UpdateFolderTree(sourcePage.Folders, PropertyChangedFlag);
                            binding.UpdateFileItems(sourcePage.DisplayedEntries, PropertyChangedFlag);
                            binding.UpdateFileGrid(sourcePage.entriesGrid, PropertyChangedFlag);
                            binding.UpdateCurrentFolder(sourcePage.DisplayedFolder, PropertyChangedFlag);
                            binding.SetToolbarButtonOneEnabled(sourcePage.IsImportAvailable, PropertyChangedFlag);
                            binding.SetToolbarButtonTwoEnabled(sourcePage.IsCreateAvailable, PropertyChangedFlag);
                            binding.SetToolbarButtonThreeEnabled(sourcePage.IsDeleteAvailable, PropertyChangedFlag);
                            binding.SetToolbarButtonFourEnabled(sourcePage.IsExportAvailable, PropertyChangedFlag);
                            binding.UpdateViewModeItems(sourcePage.ViewMode, PropertyChangedFlag);
                        }
                        else
                        {
                            binding.ResetCurrentFolder(PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(16437))
                    {
                        if (sourcePage != null)
                        {
                            binding.UpdateFolderTree(sourcePage.Folders, PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17752))
                    {
                        if (sourcePage != null)
                        {
                            binding.UpdateFileItems(sourcePage.DisplayedEntries, PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17767))
                    {
                        if (sourcePage != null)
                        {
                            binding.UpdateCurrentFolder(sourcePage.DisplayedFolder, PropertyChangedFlag);
                        }
                        else
                        {
                            binding.ResetCurrentFolder(PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17783))
                    {
                        if (sourcePage != null)
                        {
                            binding.SetToolbarButtonOneEnabled(sourcePage.IsImportAvailable, PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17797))
                    {
                        if (sourcePage != null)
                        {
                            binding.SetToolbarButtonTwoEnabled(sourcePage.IsCreateAvailable, PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17811))
                    {
                        if (sourcePage != null)
                        {
                            binding.SetToolbarButtonThreeEnabled(sourcePage.IsDeleteAvailable, PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17825))
                    {
                        if (sourcePage != null)
                        {
                            binding.SetToolbarButtonFourEnabled(sourcePage.IsExportAvailable, PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(17871))
                    {
                        if (sourcePage != null)
                        {
                            binding.UpdateViewModeItems(sourcePage.ViewMode, PropertyChangedFlag);
                        }
                    }
                }
            }

            /// <summary>
            /// Unsubscribes the old page and subscribes the new one. With null, the handler is
            /// removed but binding.page keeps its old value.
            /// </summary>
            public void SetPage(FilesFeaturePage newPage)
            {
                FilesPageBinding binding = GetPage();
                if (binding != null)
                {
                    if (binding.page != null)
                    {
                        ((INotifyPropertyChanged)binding.page).PropertyChanged -= new PropertyChangedEventHandler(OnPageBindingChanged);
                    }
                    if (newPage != null)
                    {
                        binding.page = newPage;
                        ((INotifyPropertyChanged)newPage).PropertyChanged += new PropertyChangedEventHandler(OnPageBindingChanged);
                    }
                }
            }

            /// <summary>
            /// Changes to the collection refresh nothing here. Calling GetPage only serves to clear
            /// every binding once the owner has been collected.
            /// </summary>
            public void OnFileItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                GetPage();
            }

            public void OnFileItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                GetPage();
            }

            /// <summary>
            /// The reference comparison skips the same instance, so repeated calls with one
            /// collection never add duplicate handlers. Any other value, null included, first
            /// unhooks and forgets the previous collection.
            /// </summary>
            public void SetFileItems(ObservableCollection<IDeviceEntry> items)
            {
                if ((object)items != (object)fileItems)
                {
                    if (fileItems != null)
                    {
                        ((INotifyPropertyChanged)fileItems).PropertyChanged -= new PropertyChangedEventHandler(OnFileItemsPropertyChanged);
                        ((INotifyCollectionChanged)fileItems).CollectionChanged -= new NotifyCollectionChangedEventHandler(OnFileItemsCollectionChanged);
                        fileItems = null;
                    }
                    if (items != null)
                    {
                        fileItems = items;
                        ((INotifyPropertyChanged)items).PropertyChanged += new PropertyChangedEventHandler(OnFileItemsPropertyChanged);
                        ((INotifyCollectionChanged)items).CollectionChanged += new NotifyCollectionChangedEventHandler(OnFileItemsCollectionChanged);
                    }
                }
            }

            /// <summary>
            /// Runs whenever the watched grid's Visibility changes and re-derives the empty-state
            /// panel from the new value.
            /// </summary>
            public void OnGridVisibilityChanged(DependencyObject sender, DependencyProperty dependencyProperty)
            {
                FilesPageBinding binding = GetPage();
                if (binding != null)
                {
                    var grid = sender as GridView;
                    if (grid != null)
                    {
                        binding.UpdateEmptyStateVisibility(grid.Visibility, PropertyChangedFlag);
                    }
                }
            }

            /// <summary>
            /// The old grid is unregistered with its saved token before the new grid is registered
            /// and its token stored.
            /// </summary>
            public void SetFileGridView(GridView grid)
            {
                if (grid != fileGridView)
                {
                    if (fileGridView != null)
                    {
                        fileGridView.UnregisterPropertyChangedCallback(UIElement.VisibilityProperty, visibilityToken);
                        fileGridView = null;
                    }
                    if (grid != null)
                    {
                        fileGridView = grid;
                        visibilityToken = grid.RegisterPropertyChangedCallback(UIElement.VisibilityProperty, new DependencyPropertyChangedCallback(OnGridVisibilityChanged));
                    }
                }
            }

            /// <summary>
            /// A null or empty name, or the name from resource 20374, rewrites the title from
            /// VirtualPath. The title is cleared instead when the sender is not a DeviceFolder.
            /// </summary>
            public void OnCurrentFolderPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                FilesPageBinding binding = GetPage();
                if (binding != null)
                {
                    string propName = e.PropertyName;
                    var folder = sender as DeviceFolder;
                    if (string.IsNullOrEmpty(propName))
                    {
                        if (folder != null)
                        {
                            binding.UpdateTitleText(folder.VirtualPath, PropertyChangedFlag);
                        }
                        else
                        {
                            binding.ClearTitleText(PropertyChangedFlag);
                        }
                    }
                    else if (propName == StringResources.GetString(20374))
                    {
                        if (folder != null)
                        {
                            binding.UpdateTitleText(folder.VirtualPath, PropertyChangedFlag);
                        }
                        else
                        {
                            binding.ClearTitleText(PropertyChangedFlag);
                        }
                    }
                }
            }

            /// <summary>
            /// Follows the same pattern as SetFileItems: a reference check, unhooking the old
            /// folder, then hooking the new one. This keeps at most one handler on any folder.
            /// </summary>
            public void SetCurrentFolder(DeviceFolder folder)
            {
                if ((object)folder != (object)currentFolder)
                {
                    if (currentFolder != null)
                    {
                        ((INotifyPropertyChanged)currentFolder).PropertyChanged -= new PropertyChangedEventHandler(OnCurrentFolderPropertyChanged);
                        currentFolder = null;
                    }
                    if (folder != null)
                    {
                        currentFolder = folder;
                        ((INotifyPropertyChanged)folder).PropertyChanged += new PropertyChangedEventHandler(OnCurrentFolderPropertyChanged);
                    }
                }
            }
        }
    }
}
