/*
 * Keeps photo export preferences in the app's local settings container and binds them to the
 * controls on this page. Each static property reads its stored value with a default, and its
 * setter skips no-op writes, stores the new value and raises the static PropertyChanged event with
 * a null sender. The constructor loads the current values into the controls before attaching their
 * handlers. Those handlers write user changes back through the setters, and
 * onSettingsPropertyChanged pushes later changes into the controls. The two enum settings are
 * stored as numbers and used directly as combo box indices, so item order in those boxes must
 * match the enum values.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.ComponentModel;
using System.IO;
using was.android.connect.common;
using was.droidtransfer.features.data;
using was.droidtransfer.features.photos.export;
using was.winui.dna;
using Windows.Storage;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace was.droidtransfer.features.photos;

public sealed partial class PhotosSettingsPage : Microsoft.UI.Xaml.Controls.Page {

    /// <summary>
    /// Static, so a change made through any page or any other caller reaches every subscribed page;
    /// the sender is always null.
    /// </summary>
    public static event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// The text box's own brush, kept so the red invalid-path coloring can be undone.
    /// </summary>
    private readonly Brush foreground;

    public static bool CreateAlbumFolders {
        // A missing or non-bool entry reads as true, so this option is on by default: nothing
        // stored gives true, stored false gives false.
        get => ApplicationData.Current.LocalSettings.Values[nameof(CreateAlbumFolders)] is not bool createAlbumFolders || createAlbumFolders;
        set {
            // Returning on an equal value means a control update made in response to the event
            // does not write again or raise it a second time.
            if (value == CreateAlbumFolders)
                return;

            ApplicationData.Current.LocalSettings.Values[nameof(CreateAlbumFolders)] = value;
            PropertyChanged?.Invoke(null, new(nameof(CreateAlbumFolders)));
        }
    }

    public static bool AutoSearchNewPhotos {
        // Same rule as CreateAlbumFolders: unset means on.
        get => ApplicationData.Current.LocalSettings.Values[nameof(AutoSearchNewPhotos)] is not bool createAlbumFolders || createAlbumFolders;
        set {
            if (value == AutoSearchNewPhotos)
                return;

            ApplicationData.Current.LocalSettings.Values[nameof(AutoSearchNewPhotos)] = value;
            PropertyChanged?.Invoke(null, new(nameof(AutoSearchNewPhotos)));
        }
    }

    public static string ExportDirectoryPath {
        // Null when nothing is stored or the entry is not a string.
        get => ApplicationData.Current.LocalSettings.Values[nameof(ExportDirectoryPath)] as string;
        set {
            // While no path is stored, empty or whitespace text is ignored, so a blank box creates
            // no entry. Once a path exists, a blank value is stored over it. For example, stored
            // null with "  " returns, but stored "D:\x" with "" stores "".
            if (value == ExportDirectoryPath || (ExportDirectoryPath == null && string.IsNullOrWhiteSpace(value)))
                return;

            ApplicationData.Current.LocalSettings.Values[nameof(ExportDirectoryPath)] = value;
            PropertyChanged?.Invoke(null, new(nameof(ExportDirectoryPath)));
        }
    }

    public static PhotosExportDateGroupingType DateGroupingType {
        // A missing entry or an undefined number such as 99 falls back to Month.
        get => ApplicationData.Current.LocalSettings.Values[nameof(DateGroupingType)] is int dateGroupingTypeValue && Enum.IsDefined(typeof(PhotosExportDateGroupingType), dateGroupingTypeValue)
                   ? (PhotosExportDateGroupingType)dateGroupingTypeValue
                   : PhotosExportDateGroupingType.Month;

        set {
            if (value == DateGroupingType)
                return;

            // Stored as its number, which the getter reads back through the int pattern.
            ApplicationData.Current.LocalSettings.Values[nameof(DateGroupingType)] = (int)value;
            PropertyChanged?.Invoke(null, new(nameof(DateGroupingType)));
        }
    }

    public static bool ExportIncludeVideo {
        // Off by default: only a stored true reads as true.
        get => ApplicationData.Current.LocalSettings.Values[nameof(ExportIncludeVideo)] is bool exportIncludeVideo && exportIncludeVideo;
        set {
            if (value == ExportIncludeVideo)
                return;

            ApplicationData.Current.LocalSettings.Values[nameof(ExportIncludeVideo)] = value;
            PropertyChanged?.Invoke(null, new(nameof(ExportIncludeVideo)));
        }
    }

    public static HeicImageSaveMode HeicSaveMode {
        // An undefined or missing number falls back to SaveHeic.
        get => ApplicationData.Current.LocalSettings.Values[nameof(HeicSaveMode)] is int exportIncludeHeicValue && Enum.IsDefined(typeof(HeicImageSaveMode), exportIncludeHeicValue)
                   ? (HeicImageSaveMode)exportIncludeHeicValue
                   : HeicImageSaveMode.SaveHeic;
        set {
            if (value == HeicSaveMode)
                return;

            // Kept as the number that the constructor and onSettingsPropertyChanged use as the
            // combo box index.
            ApplicationData.Current.LocalSettings.Values[nameof(HeicSaveMode)] = (int)value;
            PropertyChanged?.Invoke(null, new(nameof(HeicSaveMode)));
        }
    }

    /// <summary>
    /// Each control gets its value before its handlers are attached, so the initial load does not
    /// write back.
    /// </summary>
    public PhotosSettingsPage() {
        InitializeComponent();

        PropertyChanged += onSettingsPropertyChanged;

        // Captured before TextChanged is attached, while the box still has its original brush.
        foreground = tbxExportDir.Foreground;

        cbxCreateAlbumFolders.IsChecked = CreateAlbumFolders;
        cbxCreateAlbumFolders.Checked += onCbxCreateAlbumFoldersChecked;
        cbxCreateAlbumFolders.Unchecked += onCbxCreateAlbumFoldersUnchecked;

        cbxHeicSaveMode.SelectedIndex = (int)HeicSaveMode;
        cbxHeicSaveMode.SelectionChanged += onCbxHeicSaveModeSelectionChanged;

        // A stored null is shown as an empty box.
        tbxExportDir.Text = ExportDirectoryPath ?? string.Empty;
        tbxExportDir.TextChanged += onTbxExportDirTextChanged;
        // The path is committed when focus leaves the box; TextChanged only recolors it.
        tbxExportDir.LosingFocus += onTbxExportDirLosingFocus;

        cbxDateGroupingType.SelectedIndex = (int)DateGroupingType;
        cbxDateGroupingType.SelectionChanged += onCbxDateGroupingTypeSelectionChanged;

        cbxAutoSearchNewPhotos.IsChecked = AutoSearchNewPhotos;
        cbxAutoSearchNewPhotos.Checked += onCbxAutoSearchNewPhotosChecked;
        cbxAutoSearchNewPhotos.Unchecked += onCbxAutoSearchNewPhotosUnchecked;

        cbxExportInclVideo.IsChecked = ExportIncludeVideo;
        cbxExportInclVideo.Checked += onCbxExportInclVideoChecked;
        cbxExportInclVideo.Unchecked += onCbxExportInclVideoUnchecked;
    }

    /// <summary>
    /// Names not listed are ignored. Setting a control here can fire its own handler, but that
    /// handler calls the setter with an equal value, which returns at once.
    /// </summary>
    private void onSettingsPropertyChanged(object sender, PropertyChangedEventArgs e) {
        switch (e.PropertyName) {
            case nameof(CreateAlbumFolders):
                cbxCreateAlbumFolders.IsChecked = CreateAlbumFolders;
                break;
            case nameof(HeicSaveMode):
                cbxHeicSaveMode.SelectedIndex = (int)HeicSaveMode;
                break;
            case nameof(ExportDirectoryPath):
                tbxExportDir.Text = ExportDirectoryPath ?? string.Empty;
                break;
            case nameof(DateGroupingType):
                cbxDateGroupingType.SelectedIndex = (int)DateGroupingType;
                break;
            case nameof(AutoSearchNewPhotos):
                cbxAutoSearchNewPhotos.IsChecked = AutoSearchNewPhotos;
                break;
            case nameof(ExportIncludeVideo):
                cbxExportInclVideo.IsChecked = ExportIncludeVideo;
                break;
        }
    }

    /// <summary>
    /// Adds nothing beyond the base behavior.
    /// </summary>
    protected override void OnNavigatedTo(Microsoft.UI.Xaml.Navigation.NavigationEventArgs e) {
        base.OnNavigatedTo(e);
    }

    /// <summary>
    /// Opens only the given tip and closes the other; passing a tip that is neither closes both.
    /// </summary>
    private void hideAllTips(TeachingTip teachingTipToShow) {
        teachingTipEporotHeicSaveModeHelp.IsOpen = teachingTipToShow == teachingTipEporotHeicSaveModeHelp;
        teachingTipExportDir.IsOpen = teachingTipToShow == teachingTipExportDir;
    }

    private void onCbxCreateAlbumFoldersChecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        CreateAlbumFolders = true;
    }

    private void onCbxCreateAlbumFoldersUnchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        CreateAlbumFolders = false;
    }

    private void onCbxHeicSaveModeSelectionChanged(object sender, SelectionChangedEventArgs e) {
        // The selected index is cast straight to the enum, relying on item order.
        HeicSaveMode = (HeicImageSaveMode)cbxHeicSaveMode.SelectedIndex;
    }

    private void onTbxExportDirLosingFocus(Microsoft.UI.Xaml.UIElement sender, Microsoft.UI.Xaml.Input.LosingFocusEventArgs args) {
        // Goes through the setter, so blank text is dropped only while no path is stored.
        ExportDirectoryPath = tbxExportDir.Text;
    }

    private void onCbxDateGroupingTypeSelectionChanged(object sender, SelectionChangedEventArgs e) {
        DateGroupingType = (PhotosExportDateGroupingType)cbxDateGroupingType.SelectedIndex;
    }

    /// <summary>
    /// Without an app window the button is disabled and nothing is stored.
    /// </summary>
    private async void onBtnExportDirClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        string dirPath = null;
        if (FeaturePage.AppWindow is not null) {
            FolderPicker dirPicker = new() {
                FileTypeFilter = { "*" },
            };

            // The picker is associated with the app window's handle before it is shown.
            WindowNative.GetWindowHandle(FeaturePage.AppWindow).Map(hWnd => InitializeWithWindow.Initialize(dirPicker, hWnd));
            // A cancelled picker returns no folder, which leaves dirPath null.
            dirPath = (await dirPicker.PickSingleFolderAsync())?.Path;
        }
        else
            btnExportDir.IsEnabled = false;

        // null is cancel
        if (dirPath is not null)
            ExportDirectoryPath = dirPath;
    }

    private void onBorderExportDirTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e) {
        // A tap on the border opens the export folder help tip and closes the other tip.
        this.hideAllTips(teachingTipExportDir);
    }

    private void onBorderEportHeicSaveModeTapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e) {
        this.hideAllTips(teachingTipEporotHeicSaveModeHelp);
    }

    private void onTbxExportDirTextChanged(object sender, TextChangedEventArgs e) {
        // Any character from Path.GetInvalidPathChars turns the text red. For example, "C:\a|b"
        // contains '|' and turns red, while "C:\ab" gets the original brush back.
        if (tbxExportDir.Text.IndexOfAny(Path.GetInvalidPathChars()) != -1)
            tbxExportDir.Foreground = new SolidColorBrush(Colors.Red);
        else
            tbxExportDir.Foreground = foreground;
    }

    private void onCbxAutoSearchNewPhotosChecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        // The Checked and Unchecked handler pairs set true and false separately, so each box needs
        // both handlers.
        AutoSearchNewPhotos = true;
    }

    private void onCbxAutoSearchNewPhotosUnchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        AutoSearchNewPhotos = false;
    }

    private void onCbxExportInclVideoChecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        // Video is left out of exports unless the user checks this box.
        ExportIncludeVideo = true;
    }

    private void onCbxExportInclVideoUnchecked(object sender, Microsoft.UI.Xaml.RoutedEventArgs e) {
        ExportIncludeVideo = false;
    }
}
