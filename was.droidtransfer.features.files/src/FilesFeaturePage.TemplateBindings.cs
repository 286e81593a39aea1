using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.dialogs;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;

namespace was.droidtransfer.features.files {
    public sealed partial class FilesFeaturePage : FeaturePage, IFeaturePage, INotifyPropertyChanged, IComponentConnector {
        #region classes
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        private interface FolderLoadState {
            void Initialize();
            void Update();
            void StopTracking();
            void DisconnectUnloadedObject(int connectionId);
        }

        private FolderLoadState pendingState;
        private bool isBusy;

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [DebuggerNonUserCode]
        private static class TreeViewBindingHelpers {
            public static void SetTreeViewItemsSource(TreeView target, object value, string targetNullValue) {
                if (value == null && targetNullValue != null) {
                    value = XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                target.ItemsSource = value;
            }

            public static void SetItemsSource(ItemsControl target, object value, string targetNullValue) {
                if (value == null && targetNullValue != null) {
                    value = XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                target.ItemsSource = value;
            }

            public static void SetVisibility(UIElement target, Visibility value) {
                target.Visibility = value;
            }

            public static void SetText(TextBlock target, string value, string targetNullValue) {
                if (value == null && targetNullValue != null) {
                    value = targetNullValue;
                }
                target.Text = value ?? string.Empty;
            }

            public static void SetIsEnabled(Control target, bool value) {
                target.IsEnabled = value;
            }

            public static void SetIsChecked(ToggleMenuFlyoutItem target, bool value) {
                target.IsChecked = value;
            }

            public static void SetAutomationName(DependencyObject target, string value, string targetNullValue) {
                if (value == null && targetNullValue != null) {
                    value = targetNullValue;
                }
                AutomationProperties.SetName(target, value);
            }

            public static void SetTreeViewItemItemsSource(TreeViewItem target, object value, string targetNullValue) {
                if (value == null && targetNullValue != null) {
                    value = XamlBindingHelper.ConvertValue(typeof(object), targetNullValue);
                }
                target.ItemsSource = value;
            }

            public static void SetOpacity(UIElement target, double value) {
                target.Opacity = value;
            }
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [DebuggerNonUserCode]
        private class DeviceEntryTemplate : IDataTemplateExtension, IDataTemplateComponent, IComponentConnector, FolderLoadState {
            private IDeviceEntry deviceEntry;
            private bool isBindingActive;
            private const int InitialUpdateFlag = int.MinValue;
            private const int SecondaryUpdateFlag = 1 << 30;
            private ResourceDictionary resourceDictionary;
            private WeakReference<FrameworkElement> rootElementRef;
            private bool isDataContextHooked;
            private WeakReference gridRef;
            private TextBlock nameText;

            public DeviceEntryTemplate() {
            }

            public void Connect(int connectionId, object target) {
                switch (connectionId) {
                    case 9:
                        gridRef = new WeakReference((Grid)target);
                        break;
                    case 10:
                        nameText = (TextBlock)target;
                        break;
                }
            }

            [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
            [DebuggerNonUserCode]
            public IComponentConnector GetBindingConnector(int connectionId, object target) {
                return null;
            }

            public void OnDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args) {
                if (TrySetDataItem(args.NewValue)) {
                    Update();
                }
            }

            public bool ProcessBinding(uint phase) {
                throw new NotSupportedException();
            }

            public int ProcessBindings(ContainerContentChangingEventArgs args) {
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out var nextPhase);
                return nextPhase;
            }

            public void ResetTemplate() {
                Recycle();
            }

            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase) {
                nextPhase = -1;
                if (phase == 0) {
                    TrySetDataItem(item);
                    if (!isDataContextHooked) {
                        isDataContextHooked = true;
                        if (gridRef.Target is Grid grid) {
                            grid.DataContextChanged -= OnDataContextChanged;
                        }
                    }
                    isBindingActive = true;
                }
                UpdateNameText((IDeviceEntry)item, 1 << phase);
            }

            public void Recycle() {
            }

            public void Initialize() {
                if (!isBindingActive) {
                    Update();
                }
            }

            public void Update() {
                UpdateNameText(deviceEntry, InitialUpdateFlag);
                isBindingActive = true;
            }

            public void StopTracking() {
            }

            public void DisconnectUnloadedObject(int connectionId) {
                throw new ArgumentException(StringResources.GetString(16826));
            }

            public bool TrySetDataItem(object newDataRoot) {
                if (newDataRoot != null) {
                    deviceEntry = (IDeviceEntry)newDataRoot;
                    return true;
                }
                return false;
            }

            public void SetRootElement(FrameworkElement rootElement) {
                rootElementRef = new WeakReference<FrameworkElement>(rootElement);
            }

            public IValueConverter GetValueConverter(string key) {
                if (resourceDictionary == null) {
                    rootElementRef.TryGetTarget(out var rootElement);
                    resourceDictionary = rootElement.Resources;
                    rootElementRef = null;
                }
                return (IValueConverter)(resourceDictionary.ContainsKey(key)
                    ? resourceDictionary[key]
                    : Application.Current.Resources[key]);
            }

            private void UpdateNameText(IDeviceEntry entry, int phase) {
                if ((phase & (InitialUpdateFlag | 1)) != 0) {
                    var converted = (string)GetValueConverter(StringResources.GetString(18335))
                        .Convert(entry, typeof(string), null, null);
                    TreeViewBindingHelpers.SetText(nameText, converted, null);
                }
            }
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [DebuggerNonUserCode]
        private partial class DeviceFolderTemplate : IDataTemplateExtension, IDataTemplateComponent, IComponentConnector, FolderLoadState {
            private DeviceFolder folder;
            private bool isFolderBindingActive;
            private const int FolderUpdateFlag = int.MinValue;
            private const int FolderSecondaryUpdateFlag = 1 << 30;
            private ResourceDictionary folderResourceDictionary;
            private WeakReference<FrameworkElement> folderRootElementRef;
            private bool isFolderDataContextHooked;
            private WeakReference itemRef;
            private TextBlock folderNameText;
            private FolderTrackingState trackingState;

            public DeviceFolderTemplate() {
                trackingState = new FolderTrackingState(this);
            }

            public void Connect(int connectionId, object target) {
                switch (connectionId) {
                    case 25:
                        itemRef = new WeakReference((TreeViewItem)target);
                        break;
                    case 30:
                        folderNameText = (TextBlock)target;
                        break;
                }
            }

            [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
            [DebuggerNonUserCode]
            public IComponentConnector GetBindingConnector(int connectionId, object target) {
                return null;
            }

            public void OnFolderDataContextChanged(FrameworkElement sender, DataContextChangedEventArgs args) {
                if (TrySetFolder(args.NewValue)) {
                    Update();
                }
            }

            public bool ProcessBinding(uint phase) {
                throw new NotSupportedException();
            }

            public int ProcessBindings(ContainerContentChangingEventArgs args) {
                ProcessBindings(args.Item, args.ItemIndex, (int)args.Phase, out var nextPhase);
                return nextPhase;
            }

            public void ResetTemplate() {
                Recycle();
            }

            public void ProcessBindings(object item, int itemIndex, int phase, out int nextPhase) {
                nextPhase = -1;
                if (phase == 0) {
                    TrySetFolder(item);
                    if (!isFolderDataContextHooked) {
                        isFolderDataContextHooked = true;
                        if (itemRef.Target is TreeViewItem treeItem) {
                            treeItem.DataContextChanged -= OnFolderDataContextChanged;
                        }
                    }
                    isFolderBindingActive = true;
                }
                UpdateFolderBindings((DeviceFolder)item, 1 << phase);
            }

            public void Recycle() {
                trackingState.Detach();
            }

            public void Initialize() {
                if (!isFolderBindingActive) {
                    Update();
                }
            }

            public void Update() {
                UpdateFolderBindings(folder, FolderUpdateFlag);
                isFolderBindingActive = true;
            }

            public void StopTracking() {
                trackingState.Detach();
                isFolderBindingActive = false;
            }

            public void DisconnectUnloadedObject(int connectionId) {
                throw new ArgumentException(StringResources.GetString(16768));
            }

            public bool TrySetFolder(object newDataRoot) {
                trackingState.Detach();
                if (newDataRoot != null) {
                    folder = (DeviceFolder)newDataRoot;
                    return true;
                }
                return false;
            }

            public void SetFolderRootElement(FrameworkElement rootElement) {
                folderRootElementRef = new WeakReference<FrameworkElement>(rootElement);
            }

            public IValueConverter GetFolderValueConverter(string key) {
                if (folderResourceDictionary == null) {
                    folderRootElementRef.TryGetTarget(out var rootElement);
                    folderResourceDictionary = rootElement.Resources;
                    folderRootElementRef = null;
                }
                return (IValueConverter)(folderResourceDictionary.ContainsKey(key)
                    ? folderResourceDictionary[key]
                    : Application.Current.Resources[key]);
            }

            private void UpdateFolderBindings(DeviceFolder deviceFolder, int phase) {
                trackingState.SetFolder(deviceFolder);
                if (deviceFolder != null) {
                    if ((phase & (FolderUpdateFlag | 1)) != 0) {
                        UpdateTitle(deviceFolder.Name, phase);
                    }
                    if ((phase & (FolderUpdateFlag | FolderSecondaryUpdateFlag | 1)) != 0) {
                        SetTreeItemsSource(deviceFolder.Children, phase);
                        SetTreeItemOffset(deviceFolder.Opacity, phase);
                    }
                }
            }

            private void UpdateTitle(string title, int phase) {
                if ((phase & (FolderUpdateFlag | 1)) != 0) {
                    if (itemRef.Target is TreeViewItem treeItem) {
                        TreeViewBindingHelpers.SetAutomationName(treeItem, title, null);
                    }
                    TreeViewBindingHelpers.SetText(folderNameText, title, null);
                }
            }
        }
        #endregion

        #region public & internal methods
        private void ApplyDefaultState() {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Folders)));
            Background = (Microsoft.UI.Xaml.Media.Brush)Application.Current.Resources[Globals.KEY_RESOURCES_BG_BASE];
            
            progressGrid.Visibility = Visibility.Visible;
           
            NavigateToFolder(Folders.FirstOrDefault());
        }
        #endregion

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 3:
                    {
                        Grid element3 = (Grid)target;
                        ((global::Microsoft.UI.Xaml.UIElement)element3).DragOver += this.OnFolderDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)element3).Drop += this.DualListView_DragDropInfo_Drop;
                    }
                    break;
                case 5:
                    {
                        Grid element5 = (Grid)target;
                        ((global::Microsoft.UI.Xaml.UIElement)element5).DragOver += this.OnFolderDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)element5).Drop += this.DualListView_DragDropInfo_Drop;
                    }
                    break;
                case 7:
                    {
                        Grid element7 = (Grid)target;
                        ((global::Microsoft.UI.Xaml.UIElement)element7).DragOver += this.OnFolderDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)element7).Drop += this.DualListView_DragDropInfo_Drop;
                    }
                    break;
                case 9:
                    {
                        Grid element9 = (Grid)target;
                        ((global::Microsoft.UI.Xaml.UIElement)element9).DragOver += this.OnFolderDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)element9).Drop += this.DualListView_DragDropInfo_Drop;
                    }
                    break;
                case 12:
                    {
                        Grid element12 = (Grid)target;
                        ((global::Microsoft.UI.Xaml.UIElement)element12).DragOver += this.OnFolderDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)element12).Drop += this.DualListView_DragDropInfo_Drop;
                    }
                    break;
                case 13:
                    this.progressGrid = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    break;
                case 14:
                    this.renameDialog = (global::Microsoft.UI.Xaml.Controls.ContentDialog)target;
                    break;
                case 15:
                    this.createDialog = (global::Microsoft.UI.Xaml.Controls.ContentDialog)target;
                    break;
                case 16:
                    this.deleteDialog = (global::Microsoft.UI.Xaml.Controls.ContentDialog)target;
                    break;
                case 17:
                    this.permissionsDialog = (global::was.droidtransfer.features.dialogs.RequestFullFilesPermissionsContentDialog)target;
                    ((global::Microsoft.UI.Xaml.FrameworkElement)this.permissionsDialog).Loaded += this.OnUnloadedAsync;
                    break;
                case 18:
                    this.errorInfoBar = (global::Microsoft.UI.Xaml.Controls.InfoBar)target;
                    break;
                case 19:
                    this.statusInfoBar = (global::Microsoft.UI.Xaml.Controls.InfoBar)target;
                    break;
                case 20:
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)(target)).Click += this.FilesFeaturePage_OnGotFocus;
                    break;
                case 21:
                    this.nameTextBox = (global::Microsoft.UI.Xaml.Controls.TextBox)target;
                    this.nameTextBox.TextChanged += this.OnNameTextChanged;
                    break;
                case 22:
                    this.validationText = (global::Microsoft.UI.Xaml.Controls.TextBlock)target;
                    break;
                case 23:
                    this.folderTree = (global::Microsoft.UI.Xaml.Controls.TreeView)target;
                    ((global::Microsoft.UI.Xaml.UIElement)this.folderTree).KeyUp += this.OnFolderKeyDown;
                    ((global::Microsoft.UI.Xaml.UIElement)this.folderTree).Tapped += this.OnFolderTapped;
                    ((global::Microsoft.UI.Xaml.UIElement)this.folderTree).RightTapped += this.OnFolderRightTapped;
                    ((global::Microsoft.UI.Xaml.UIElement)this.folderTree).DoubleTapped += this.OnFolderDoubleTapped;
                    this.folderTree.Expanding += this.OnTvDeviceContentExpanding;
                    this.folderTree.Loaded += this.ExpandRootFolders;
                    ((global::Microsoft.UI.Xaml.UIElement)this.folderTree).DragOver += this.OnTreeDragLeave;
                    break;
                case 25:
                    {
                        TreeViewItem element25 = (TreeViewItem)target;
                        ((global::Microsoft.UI.Xaml.UIElement)element25).DragOver += this.OnTreeDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)element25).Drop += this.DeviceFolders_DragOver;
                    }
                    break;
                case 26:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnBtnDownloadToPC_List_CI_Click;
                    break;
                case 27:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnFileSaveAs;
                    break;
                case 28:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.UIElement_OnFlyoutItemButtonSend;
                    break;
                case 31:
                    {
                        Border element31 = (Border)target;
                        ((global::Microsoft.UI.Xaml.UIElement)(element31)).DragOver += this.OnGridDragOver;
                        ((global::Microsoft.UI.Xaml.UIElement)(element31)).Drop += this.HandleDrop;
                    }
                    break;
                case 32:
                    this.contentGrid = (global::Microsoft.UI.Xaml.Controls.Grid)target;
                    break;
                case 33:
                    this.entriesGrid = (global::Microsoft.UI.Xaml.Controls.GridView)target;
                    ((global::Microsoft.UI.Xaml.Controls.ListViewBase)this.entriesGrid).ItemClick += this.OnEntryClicked;
                    ((global::Microsoft.UI.Xaml.UIElement)this.entriesGrid).RightTapped += this.OnEntryRightTapped;
                    ((global::Microsoft.UI.Xaml.UIElement)this.entriesGrid).PreviewKeyDown += this.FilesPage_KeyDown;
                    this.entriesGrid.SelectionChanged += this.OnSelectionChanged;
                    break;
                case 36:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnBtnDownloadToPC_Click;
                    break;
                case 37:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.ReloadCurrentFolder;
                    break;
                case 38:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnFileDownload;
                    break;
                case 40:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.StopAsync;
                    break;
                case 41:
                    this.commandBar = (global::Microsoft.UI.Xaml.Controls.CommandBar)target;
                    break;
                case 43:
                    this.copyProgressController = (global::was.droidtransfer.features.CopyProgressAppBarUserController)target;
                    this.copyProgressController.OnCancelTapped += this.OnCopyCanceled;
                    break;
                case 44:
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)(target)).Click += this.UIElement_OnAppBarButtonDeleteDevice;
                    break;
                case 46:
                    ((global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)(target)).Click += this.StopAsync;
                    break;
                case 47:
                    this.transferButton = (global::Microsoft.UI.Xaml.Controls.AppBarButton)target;
                    this.transferButton.Click += this.OnBtnDownloadToPC_List_Click;
                    break;
                case 48:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnConfirmNameClicked;
                    break;
                case 49:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnHelpClicked;
                    break;
                case 51:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.StopAsync;
                    break;
                case 52:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnViewModeClicked;
                    break;
                case 53:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnViewModeClicked;
                    break;
                case 54:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnViewModeClicked;
                    break;
                case 55:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnViewModeClicked;
                    break;
                case 56:
                    ((global::Microsoft.UI.Xaml.Controls.MenuFlyoutItem)(target)).Click += this.OnViewModeClicked;
                    break;
            }
            this.isBusy = true;
        }
        
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2605")]
        [DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            switch(connectionId)
            {
                case 1:
                    global::was.droidtransfer.features.FeaturePage element1 = (global::was.droidtransfer.features.FeaturePage)target;
                    FilesPageBinding bindings_obj2 = new FilesPageBinding();
                    returnValue = bindings_obj2;
                    bindings_obj2.SetDataRoot(this);
                    bindings_obj2.SetRootElement(this);
                    this.pendingState = bindings_obj2;
                    element1.Loading += bindings_obj2.OnRootLoaded;
                    break;
                case 9:
                    Microsoft.UI.Xaml.Controls.Grid element9 = (Microsoft.UI.Xaml.Controls.Grid)target;
                    DeviceEntryTemplate bindings_obj3 = new DeviceEntryTemplate();
                    returnValue = bindings_obj3;
                    bindings_obj3.TrySetDataItem(element9.DataContext);
                    bindings_obj3.SetRootElement(this);
                    element9.DataContextChanged += bindings_obj3.OnDataContextChanged;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element9, bindings_obj3);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element9, bindings_obj3);
                    break;
                case 25:
                    Microsoft.UI.Xaml.Controls.TreeViewItem element25 = (Microsoft.UI.Xaml.Controls.TreeViewItem)target;
                    DeviceFolderTemplate bindings_obj4 = new DeviceFolderTemplate();
                    returnValue = bindings_obj4;
                    bindings_obj4.TrySetFolder(element25.DataContext);
                    bindings_obj4.SetFolderRootElement(this);
                    element25.DataContextChanged += bindings_obj4.OnFolderDataContextChanged;
                    global::Microsoft.UI.Xaml.DataTemplate.SetExtensionInstance(element25, bindings_obj4);
                    global::Microsoft.UI.Xaml.Markup.XamlBindingHelper.SetDataTemplateComponent(element25, bindings_obj4);
                    break;
            }
            return returnValue;
        }
        
        EDeviceFunctionality IFeaturePage.FeatureType => this.FeatureType;
        
        EFeatureLoadStatus IFeaturePage.FeatureLoadStatus => FeatureLoadStatus;
        
        event global::System.EventHandler<EDeviceFunctionality?> IFeaturePage.OnFeatureLoadStatusChanged {
            add => OnFeatureLoadStatusChanged += value;
            remove => OnFeatureLoadStatusChanged -= value;
        }
        
        Microsoft.UI.Xaml.Visibility IFeaturePage.PageVisibility {
            set {
                this.PageVisibility = value;
            }
        }
        
        string IFeaturePage.PageTitle {
            get {
                return this.PageTitle;
            }
            set {
                this.PageTitle = value;
            }
        }
    }
}
