/*
 * Static properties keep the copy-to-PC preferences in the app's local settings store, each under
 * a key matching its name, and the page copies them into its controls once, in the constructor.
 * Control events write back at once: the path text box on every text change and the check boxes on
 * click. The browse button only sets the text box, so the chosen folder is saved through the same
 * text-change path. Other code can read these properties without creating a page.
 */
using System;
using System.IO;
using System.Reflection;
using Windows.Storage;
using Windows.Storage.Pickers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinRT.Interop;

namespace was.droidtransfer.features.settings
{
  public sealed partial class SettingsCopyToPCPage
  {
    public static string SavePath
    {
      get
      {
        // A missing value, a non-string value or a missing settings container all fall through to
        // the default, which is then stored so later reads return the same path.
        if (ApplicationData.Current.LocalSettings?.Values["SavePath"] is not string savePath)
        {
          // Example: an entry assembly named App gives Desktop\App; when the entry assembly has no
          // name, the folder is Desktop\Save Path.
          savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Assembly.GetEntryAssembly()?.GetName().Name??"Save Path");
          SavePath = savePath;
        }

        return savePath;
      }
      set => ApplicationData.Current.LocalSettings.Values["SavePath"] = value;
    }

    public static bool OverwriteExistingFiles
    {
      // Only a stored true turns overwriting on; a missing or non-bool value reads as false.
      get => ApplicationData.Current.LocalSettings?.Values["OverwriteExistingFiles"] as bool? is true;
      set => ApplicationData.Current.LocalSettings.Values["OverwriteExistingFiles"] = value;
    }

    public static bool DisplayCopyCompleteMessage
    {
      // Unlike overwriting, this defaults to on: only a stored false turns it off.
      // AlwaysSelectSavePathOnSave below follows the same rule.
      get => ApplicationData.Current.LocalSettings.Values["DisplayCopyCompleteMessage"] as bool? is not false;
      set => ApplicationData.Current.LocalSettings.Values["DisplayCopyCompleteMessage"] = value;
    }

    public static bool AlwaysSelectSavePathOnSave
    {
      get => ApplicationData.Current.LocalSettings.Values["AlwaysSelectSavePathOnSave"] as bool? is not false;
      set => ApplicationData.Current.LocalSettings.Values["AlwaysSelectSavePathOnSave"] = value;
    }

    /// <summary>
    /// File-type choices the save picker offers for one copied text or HTML item.
    /// </summary>
    public static string HtmlDescription => "HTML";
    public static string TextDescription => "Text";
    public static string HtmlFileExtension => ".html";
    public static string TxtFileExtension => ".txt";

    public SettingsCopyToPCPage()
    {
      InitializeComponent();

      textBlockDefaultSavePath.Text = SavePath;
      checkBoxReplaceFiles.IsChecked = OverwriteExistingFiles;
      checkboxRequestDestination.IsChecked = AlwaysSelectSavePathOnSave;
      checkBoxDisplayCopyComplete.IsChecked = DisplayCopyCompleteMessage;
    }

    private void _textBlockDefaultSavePath_TextChanged(object sender, TextChangedEventArgs e)
    {
      SavePath = textBlockDefaultSavePath.Text;
    }

    private void _checkBoxReplaceFiles_Click(object sender, RoutedEventArgs e)
    {
      // An indeterminate check box state is saved as false.
      OverwriteExistingFiles = checkBoxReplaceFiles.IsChecked ?? false;
    }

    private async void _buttonBrowse_Click(object sender, RoutedEventArgs e)
    {
      // Create a folder picker
      if (FeaturePage.AppWindow is { } window)
      {
        // When there is no app window, the click does nothing. The picker is bound to the window
        // handle before it is shown.
        var openPicker = new FolderPicker { FileTypeFilter = { "*" }, };

        // Retrieve the window handle (HWND) of the current WinUI 3 window.
        var hWnd = WindowNative.GetWindowHandle(window);

        // Initialize the folder picker with the window handle (HWND).
        InitializeWithWindow.Initialize(openPicker, hWnd);

        // Open the picker for the user to pick a folder
        if (await openPicker.PickSingleFolderAsync() is { Path: { } path })
        {
          // Setting the text box rather than SavePath lets the TextChanged handler save the chosen
          // folder.
          textBlockDefaultSavePath.Text = path;
        }
      }
    }

    private void _checkboxRequestDestination_Click(object sender, RoutedEventArgs e)
    {
      AlwaysSelectSavePathOnSave = checkboxRequestDestination.IsChecked ?? false;
    }

    private void _checkBoxDisplayCopyComplete_Click(object sender, RoutedEventArgs e)
    {
      DisplayCopyCompleteMessage = checkBoxDisplayCopyComplete.IsChecked ?? false;
    }
  }
}
