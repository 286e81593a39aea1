/*
 * Shows a phone's folder tree and the entries of one displayed folder, with the page itself as
 * DataContext so XAML binds to its properties and to the export, import, create and delete
 * availability flags. Assigning DisplayedFolder lists that folder's children asynchronously and
 * then refreshes the shown entries. ResetView clears the file service and reloads the feature
 * data. The view mode is persisted in local settings and reapplied when it changes. Tree selection
 * is watched through a dependency-property callback whose token the finalizer uses to unregister
 * it on the UI dispatcher.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Windows.Foundation;
using Windows.Foundation.Metadata;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Navigation;
using Windows.UI;
using was.azure.applicationinsights;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.transfer;

namespace was.droidtransfer.features.files
{
    public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged, IComponentConnector
    {
        /// <summary>
        /// Holds the loaded entries; Folders filters it to folders, and ResetView empties it.
        /// </summary>
        private readonly FileService fileService;
        private DeviceFolder? displayedFolder;
        /// <summary>
        /// Both copy-cancel handlers cancel this operation if it is set.
        /// </summary>
        private IFilesOperation? activeOperation;
        private readonly object lockObject;
        private bool isOperationCompleted;
        private bool isPageActive;
        private bool isInitialized;
        private bool isFirstLaunch;
        private DateTime lastClickTime;
        private IDeviceEntry? lastClickedEntry;
        /// <summary>
        /// Tokens returned by RegisterPropertyChangedCallback, kept so the finalizer can unregister
        /// the same callbacks.
        /// </summary>
        private readonly long treeSelectionToken;
        private readonly long gridItemsSourceToken;
        private long loadToken;

        private Grid progressGrid;
        private ContentDialog renameDialog;
        private ContentDialog createDialog;
        private ContentDialog deleteDialog;
        private RequestFullFilesPermissionsContentDialog permissionsDialog;
        private InfoBar errorInfoBar;
        private InfoBar statusInfoBar;
        private TextBox nameTextBox;
        private TextBlock validationText;
        private TreeView folderTree;
        private Grid contentGrid;
        private GridView entriesGrid;
        private CommandBar commandBar;
        private CopyProgressAppBarUserController copyProgressController;
        private AppBarButton transferButton;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// The first folder here is treated as the top-level folder by IsDeleteAvailable and as the
        /// last fallback in GetCurrentFolder.
        /// </summary>
        public IEnumerable<DeviceFolder> Folders => fileService.OfType<DeviceFolder>();

        public FileService FileService => fileService;

        public FilesItemViewMode ViewMode
        {
            get
            {
                // A missing key, a value stored as another type, or an int outside the enum all
                // fall back to Tile.
                if (ApplicationData.Current.LocalSettings.Values["FilesFeaturePage.Setting_ViewMode"] is int v &&
                    Enum.IsDefined(typeof(FilesItemViewMode), v))
                    return (FilesItemViewMode)v;
                return FilesItemViewMode.Tile;
            }
            set
            {
                // Compares against the stored value, so setting the current mode writes nothing,
                // raises nothing and leaves the layout as is.
                if (value == ViewMode)
                    return;
                ApplicationData.Current.LocalSettings.Values["FilesFeaturePage.Setting_ViewMode"] = (int)value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ViewMode)));
                ApplyViewMode(value);
            }
        }

        public bool IsExportAvailable
        {
            get
            {
                IEnumerable<IDeviceEntry?> entriesSelected;
                // Priority is tree selection, then grid selection, then the displayed folder;
                // IsDeleteAvailable checks the grid before the tree.
                if (folderTree.SelectedItems is not null && folderTree.SelectedItems.Count > 0)
                {
                    entriesSelected = folderTree.SelectedItems.OfType<IDeviceEntry>();
                }
                else if (entriesGrid.SelectedItems?.Count > 0)
                {
                    entriesSelected = entriesGrid.SelectedItems.OfType<IDeviceEntry>();
                }
                else if (DisplayedFolder is not null)
                {
                    entriesSelected = new[] { (IDeviceEntry?)DisplayedFolder };
                }
                else
                {
                    return false;
                }

                // View and restricted folders never count. For example, a selection of only such
                // folders, or a displayed folder that is a view, yields false.
                entriesSelected = entriesSelected.Where(e => e is not DeviceFolder { IsView: true }
                    && e is not DeviceFolder { IsRestricted: true });
                return entriesSelected.Any();
            }
        }

        /// <summary>
        /// Import and create only need a displayed folder, even a view or restricted one, unlike
        /// GetActionableFolder.
        /// </summary>
        public bool IsImportAvailable => DisplayedFolder is not null;

        public bool IsCreateAvailable => DisplayedFolder is not null;

        public bool IsDeleteAvailable
        {
            get
            {
                var allEntries = ((entriesGrid.SelectedItems?.Count > 0)
                    ? entriesGrid.SelectedItems.OfType<IDeviceEntry>()
                    : (folderTree.SelectedItems?.Count > 0)
                        ? folderTree.SelectedItems.OfType<IDeviceEntry>()
                        : (DisplayedFolder is not null)
                            ? new IDeviceEntry[] { DisplayedFolder }
                            : Array.Empty<IDeviceEntry>())
                    .Where(e => e is not DeviceFolder { IsView: true }
                        && e is not DeviceFolder { IsRestricted: true });

                // The top-level folder cannot be deleted: selecting only it gives false, while it
                // plus one file gives true. With no folders loaded, any remaining entry counts.
                var topLevelFolder = Folders.FirstOrDefault();
                if (topLevelFolder is null) return allEntries.Any();
                return allEntries.Any(e => e != topLevelFolder);
            }
        }

        public DeviceFolder? DisplayedFolder
        {
            get => displayedFolder;
            set
            {
                // Reassigning the same folder raises no change but still re-lists it and updates
                // the entries in place.
                if (value == displayedFolder)
                {
                    OnDisplayedFolderUpdated(false);
                    return;
                }
                displayedFolder = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayedFolder)));
                OnDisplayedFolderUpdated(true);
            }
        }

        public ObservableCollection<IDeviceEntry> DisplayedEntries { get; set; }

        public FilesFeaturePage()
        {
            FileService fileService = new();
            this.fileService = fileService;
            DisplayedEntries = new ObservableCollection<IDeviceEntry>();
            lockObject = new object();
            isFirstLaunch = NativeAotStaticProperties.IsPackaged;
            lastClickTime = DateTime.UtcNow;
            // Set before InitializeComponent so bindings created while loading the markup already
            // resolve against the page.
            DataContext = this;
            // Assigns the named controls; the callback registrations below need folderTree and
            // entriesGrid, so they must come after this call.
            InitializeComponent();

            FeatureType = EDeviceFunctionality.Files;
            treeSelectionToken = folderTree
                .RegisterPropertyChangedCallback(TreeView.SelectedItemProperty, OnTreeViewSelectionChanged);
            gridItemsSourceToken = entriesGrid
                .RegisterPropertyChangedCallback(ItemsControl.ItemsSourceProperty, OnGridPropertyChanged);
            // The setter only applies a changed mode, so the stored mode is applied explicitly at
            // startup.
            ApplyViewMode(ViewMode);
        }

        ~FilesFeaturePage()
        {
            // Fields are copied to locals so the queued lambda holds only the controls and tokens.
            // The finalizer is not on the UI thread, so unregistering is queued to the tree's
            // dispatcher; with no tree or queue, nothing is unregistered.
            TreeView tree = folderTree;
            GridView grid = entriesGrid;
            long treeToken = treeSelectionToken;
            long gridToken = gridItemsSourceToken;
            tree?.DispatcherQueue?.TryEnqueue(() =>
            {
                tree.UnregisterPropertyChangedCallback(TreeView.SelectedItemProperty, treeToken);
                grid?.UnregisterPropertyChangedCallback(ItemsControl.ItemsSourceProperty, gridToken);
            });
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            isPageActive = false;
            base.OnNavigatingFrom(e);
        }

        public void UnloadFeatureData()
        {
            // Repeat calls leave the status unchanged.
            if (FeatureLoadStatus == EFeatureLoadStatus.Unloaded) return;
            FeatureLoadStatus = EFeatureLoadStatus.Unloaded;
        }

        private void OnCopyCanceled(object? sender, EventArgs e)
        {
            activeOperation?.Cancel();
            // Marked completed even when no operation was active.
            isOperationCompleted = true;
        }

        private void OnCopyCancelRequested(object? sender, bool e)
        {
            activeOperation?.Cancel();
            isOperationCompleted = true;
        }

        /// <summary>
        /// Sorting by FullName puts a folder before entries whose names extend its name, so the
        /// parent is in the set when its children arrive. An entry is dropped when its direct
        /// Parent is a listed folder. Dropped folders still join the set, so for A, A/B and A/B/c
        /// only A remains, and for A, A/x and C.txt the result is A and C.txt.
        /// </summary>
        private static List<IDeviceEntry> RemoveNestedEntries(List<IDeviceEntry> entries)
        {
            HashSet<IDeviceEntry> folders = new();
            List<IDeviceEntry> result = new();
            foreach (IDeviceEntry entry in entries.OrderBy(e => e.FullName))
            {
                if (entry is DeviceFolder)
                    folders.Add(entry);
                if (entry.Parent is null || !folders.Contains(entry.Parent))
                    result.Add(entry);
            }
            return result;
        }

        private DeviceFolder? GetActionableFolder()
        {
            // Returns null when nothing is displayed or the folder is restricted, a view or
            // virtual.
            if (DisplayedFolder is null || DisplayedFolder is { IsRestricted: true } or { IsView: true } or { IsVirtual: true })
                return null;
            return DisplayedFolder;
        }

        private DeviceFolder? GetCurrentFolder()
        {
            DeviceFolder? folder;
            // Fallback order: displayed folder, then the parent of the first grid selection, then
            // the first top-level folder; whichever is chosen is still rejected if restricted, a
            // view or virtual.
            if (DisplayedFolder is not null)
                folder = DisplayedFolder;
            else if (entriesGrid.SelectedItems.FirstOrDefault() is IDeviceEntry entry && entry.Parent is DeviceFolder parent)
                folder = parent;
            else
                folder = Folders.FirstOrDefault();

            if (folder is null || folder is { IsRestricted: true } or { IsView: true } or { IsVirtual: true })
                return null;
            return folder;
        }

        private void OnNameTextChanged(object sender, TextChangedEventArgs e)
        {
            // An empty or whitespace name hides the message and enables the primary button.
            if (string.IsNullOrWhiteSpace(nameTextBox.Text))
            {
                validationText.Visibility = Visibility.Collapsed;
                renameDialog.IsPrimaryButtonEnabled = true;
                return;
            }
            char[] invalidChars = Path.GetInvalidFileNameChars();
            // '0' marks "no invalid character found"; it is not an invalid file-name character, so
            // it cannot be mistaken for a hit.
            char invalidChar = nameTextBox.Text.FirstOrDefault(c => invalidChars.Contains(c), '0');
            if (invalidChar != '0')
            {
                renameDialog.IsPrimaryButtonEnabled = false;
                // The message surrounds the offending character with two resource strings.
                validationText.Text = $"{InvalidCharacterMessage}{StringResources.GetString(17438)}{invalidChar}{StringResources.GetString(17426)}";
                validationText.Visibility = Visibility.Visible;
                return;
            }
            validationText.Visibility = Visibility.Collapsed;
            renameDialog.IsPrimaryButtonEnabled = true;
        }

        private void OnHelpClicked(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent(DiagnosticsHelper.SupportedMsg, null);
            // The launch task is discarded and not awaited.
            _ = LauncherHelper.LaunchSupportSEMHowTo(this);
        }

        private void ResetView()
        {
            progressGrid.Visibility = Visibility.Collapsed;
            // Goes through the setter, so the entry refresh runs before the list and the service
            // are cleared.
            DisplayedFolder = null;
            DisplayedEntries.Clear();
            fileService.Clear();
            // Raised by hand because Folders is computed from the just-cleared service.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
            Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
            LoadFeatureData(AndroidClient);
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseAllPropertiesChanged();
        }

        private void OnTreeViewSelectionChanged(DependencyObject d, DependencyProperty dp)
        {
            if (d is not TreeView || dp != TreeView.SelectedItemProperty)
                return;
            // Only the export and delete flags depend on tree selection, so only they are raised
            // here.
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(nameof(IsExportAvailable)));
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(nameof(IsDeleteAvailable)));
        }

        private const string InvalidCharacterMessage = "The name contains an invalid character";

        /// <summary>
        /// Whether the Delete key deletes the entries selected in the grid. A missing or non-bool
        /// setting reads as on.
        /// </summary>
        private static bool KeyboardDeleteFilesFilesTabEnabled =>
            ApplicationData.Current.LocalSettings.Values["FilesFeaturePage.Setting_KeyboardDeleteFilesFilesTabEnabled"] is not false;

        /// <summary>
        /// Goes through the setter, so navigating to the folder already shown re-lists it.
        /// </summary>
        private void NavigateToFolder(DeviceFolder? folder)
        {
            DisplayedFolder = folder;
        }

        /// <summary>
        /// Lists the displayed folder from the phone when it is not listed yet, then shows its
        /// entries. A new folder replaces the shown entries; the same folder again updates them in
        /// place.
        /// </summary>
        private async void OnDisplayedFolderUpdated(bool folderChanged)
        {
            // Captured before the await so the check below can tell whether DisplayedFolder
            // changed meanwhile.
            DeviceFolder? folder = DisplayedFolder;
            // With no folder nothing is listed, but the entries are still refreshed.
            if (folder is not null)
                await folder.RetrieveChildrenAsync();
            // Another folder may have been opened while this one was listed.
            if (folder != DisplayedFolder)
                return;
            RefreshEntries(folderChanged);
        }

        private void ExpandTreeNode(DeviceFolder folder)
        {
            // ContainerFromItem gives no TreeViewItem for an item without a realized container,
            // and then nothing expands.
            if (folderTree.ContainerFromItem(folder) is TreeViewItem item)
                item.IsExpanded = true;
        }

        /// <summary>
        /// Entries a delete leaves out: the special and empty placeholder folders that
        /// IsDeleteAvailable doesn't count either.
        /// </summary>
        private static bool IsVisibleEntry(IDeviceEntry entry) =>
            entry is DeviceFolder { IsView: true } or DeviceFolder { IsRestricted: true };

        /// <summary>
        /// The permissions dialog has loaded: once the phone's folders are in, the page checks a
        /// first time for access to all files (OnPageLoaded then detaches this handler).
        /// </summary>
        private async void OnUnloadedAsync(object sender, RoutedEventArgs e)
        {
            // Runs only once a client exists, the feature is loaded and the page has not been
            // initialized yet.
            if (AndroidClient is null || FeatureLoadStatus != EFeatureLoadStatus.Loaded || isInitialized)
                return;
            await OnPageLoaded(AndroidClient);
        }

        private async void OnConfirmNameClicked(object sender, RoutedEventArgs e)
        {
            await CreateFolderAsync(true);
        }
    }
}
