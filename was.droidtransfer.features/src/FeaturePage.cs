/*
 * A WinUI page base class that shares state and helpers with its subclasses. Its load status and
 * info bar are exposed through properties that raise events, with the status event always
 * dispatched to the UI thread. It also wraps the folder, save and open pickers behind one shared
 * gate, turning every failure into null or an empty sequence. The rest builds trial-mode dialogs,
 * copy-complete messages, a product display name and a forced relayout. The static AppWindow must
 * be set before any picker helper runs, or each one returns null or empty without showing a
 * dialog.
 */
namespace was.droidtransfer.features {
  using Microsoft.UI.Xaml;
  using Microsoft.UI.Xaml.Controls;
  using Microsoft.UI.Xaml.Navigation;
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using Windows.Storage;
  using Windows.Storage.Pickers;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using WinRT;
  using WinRT.Interop;
  using was.android.communication.client;
  using was.azure.applicationinsights;
  using was.droidtransfer.features.copying;
  using was.droidtransfer.features.dialogs;
  using was.droidtransfer.features.settings;
  using was.winui.dna;

  public class FeaturePage : Page {
    #region Fields

    /// <summary>
    /// A static gate with one slot, shared by all pages, so only one picker is open at a time; each
    /// helper releases it in a finally block once its picker returns or throws.
    /// </summary>
    private static readonly SemaphoreSlim FileDialogGate = new SemaphoreSlim(1);

    private EFeatureLoadStatus _status;
    private readonly ProgressNotifier _progressNotifier;
    private InfoBar _infoBar;
    private AndroidClient _client;
    private EDeviceFunctionality _featureType;

    /// <summary>
    /// Backing delegates for the two custom events; the explicit add and remove accessors only
    /// combine and remove handlers on these fields.
    /// </summary>
    private EventHandler<EDeviceFunctionality?> _onFeatureLoadStatusChanged;
    private EventHandler _onFeatureLoadInfoBarChanged;
    private string _pageTitle;

    /// <summary>
    /// A composite format string whose {0} takes the item limit; it is assigned once in the
    /// constructor.
    /// </summary>
    protected readonly string TrialModeMediaCopyLimitReachedFormat;
    private static Window _appWindow;

    #endregion

    #region Public interface

    public AndroidClient AndroidClient {
      get => _client;
      set => _client = value;
    }

    public EDeviceFunctionality FeatureType {
      get => _featureType;
      set => _featureType = value;
    }

    public EFeatureLoadStatus FeatureLoadStatus {
      get => _status;
      set {
        _status = value;
        // The handler is queued on the page's dispatcher rather than invoked here, so it runs on
        // the UI thread even when the status is set from a worker. It reads FeatureType when the
        // queued call runs, not at the time of this assignment.
        DispatcherQueue.TryEnqueue(OnFeatureLoadStatusChangedTrampoline);
      }
    }

    public ProgressNotifier FeatureLoadProgressNotifier => _progressNotifier;

    public InfoBar FeatureLoadInfoBar {
      get => _infoBar;
      set {
        // Assigning the same bar again returns early, so it is not closed or removed and no event
        // fires.
        if (_infoBar == value) return;

        // Detach and close the old bar cleanly
        if (_infoBar != null) {
          _infoBar.IsOpen = false;
          // The old bar is removed only when its parent is a Panel; any other parent keeps it.
          // This setter never inserts the new bar anywhere; it only raises the event below.
          if (_infoBar.Parent is Panel oldPanel) oldPanel.Children.Remove(_infoBar);
        }

        _infoBar = value;
        _onFeatureLoadInfoBarChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler<EDeviceFunctionality?> OnFeatureLoadStatusChanged {
      add => _onFeatureLoadStatusChanged += value;
      remove => _onFeatureLoadStatusChanged -= value;
    }

    public event EventHandler OnFeatureLoadInfoBarChanged {
      add => _onFeatureLoadInfoBarChanged += value;
      remove => _onFeatureLoadInfoBarChanged -= value;
    }

    public string PageTitle {
      get => _pageTitle;
      set => _pageTitle = value;
    }

    public Visibility PageVisibility { set => Visibility = value; }

    public static Window AppWindow {
      get => _appWindow;
      set => _appWindow = value;
    }

    /// <summary>
    /// Builds a display name from the app domain name, or else the entry assembly name, or else a
    /// resource string, and puts a space at each lower-to-upper case change.
    /// </summary>
    protected static string ProductName {
      get {
        var name = AppDomain.CurrentDomain.FriendlyName;
        if (string.IsNullOrWhiteSpace(name)) {
          name = Assembly.GetEntryAssembly()?.GetName().Name;
          if (string.IsNullOrEmpty(name)) return ResourceStrings.cxg(12185);
        }
        var builder = new StringBuilder(name.Trim());
        // Inserting a space shifts the rest right, so on the next pass builder[i-1] is the space
        // and the same letter is not split again. For example, "DroidTransfer" becomes "Droid
        // Transfer". The last character is never examined because the loop stops before it.
        for (var i = 1; i < builder.Length - 1; i++) {
          if (char.IsLower(builder[i - 1]) && char.IsUpper(builder[i])) builder.Insert(i, ' ');
        }
        return builder.ToString();
      }
    }

    #endregion

    #region Constructor & Members

    public FeaturePage() {
      var progressNotifier = new ProgressNotifier();
      progressNotifier.IsIndeterminate = true;
      // The dispatcher is taken from the thread running the constructor, so the notifier is bound
      // to the thread that creates the page.
      progressNotifier.DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();
      _progressNotifier = progressNotifier;
      TrialModeMediaCopyLimitReachedFormat =
          @"The app is running in trial mode. It will only copy up to {0} items for testing purposes. On completion, the app's main window shall display a license dialog to obtain a full license.";
      // The page is its own binding source, so XAML bindings resolve against these properties.
      DataContext = this;
      // Required caching keeps this page instance alive across navigations, so its fields and load
      // status persist when the user comes back.
      NavigationCacheMode = NavigationCacheMode.Required;
    }

    protected static Task<string> GetDestinationFolderPath(string filterType = "*", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) =>
        GetDestinationFolderPath(new[] {
            filterType
        }, suggestedStartLocation);

    /// <summary>
    /// Returns the chosen folder's path, or null on cancel, on a missing window or on any
    /// exception.
    /// </summary>
    protected async static Task<string> GetDestinationFolderPath(IEnumerable<string> filterTypes, PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) {
      try {
        var destinationFolder = await GetDestinationFolder(filterTypes, suggestedStartLocation);
        if (destinationFolder == null) return null;
        return destinationFolder.Path;
      } catch (COMException) {
        return null;
      } catch (Exception) {
        return null;
      }
    }

    protected async static Task<StorageFolder> GetDestinationFolder(string filterType = "*", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) =>
        await GetDestinationFolder(new[] {
            filterType
        }, suggestedStartLocation);

    /// <summary>
    /// Unlike the other pickers, a COMException from the picker path does not return null. Control
    /// falls through to the second block, which returns a folder without asking the user. A missing
    /// window, a cancelled picker (null result) or any other exception still return null.
    /// </summary>
    protected async static Task<StorageFolder> GetDestinationFolder(IEnumerable<string> filterTypes, PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) {
      try {
        await FileDialogGate.WaitAsync();
        try {
          var window = AppWindow;
          // Pickers need an owner window handle; without one the method returns null and skips the
          // fallback folder.
          if (window is null) return null;
          var folderPicker = new FolderPicker {
            SuggestedStartLocation = suggestedStartLocation
          };
          foreach (var filterType in filterTypes) folderPicker.FileTypeFilter.Add(filterType);
          var windowHandle = WindowNative.GetWindowHandle(window);
          // Ties the picker to the app window's handle before it is shown.
          InitializeWithWindow.Initialize(folderPicker, windowHandle);
          return await folderPicker.PickSingleFolderAsync();
        } finally {
          FileDialogGate.Release();
        }
      } catch (COMException) {
        // The picker is unavailable; fall back to a default folder below
      } catch (OperationCanceledException) {
        return null;
      } catch (Exception) {
        return null;
      }
      try {
        // The saved copy-to-PC path is used first; when it is null or empty the folder is built as
        // Desktop plus the entry assembly name, or a resource string when that name is missing.
        var folderPath = SettingsCopyToPCPage.SavePath;
        if (string.IsNullOrEmpty(folderPath)) {
          folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Assembly.GetEntryAssembly()?.GetName().Name ?? ResourceStrings.cxg(12133));
        }
        // The folder is created if needed, because GetFolderFromPathAsync needs an existing
        // directory.
        if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);
        return await StorageFolder.GetFolderFromPathAsync(folderPath);
      } catch (Exception) {
        return null;
      }
    }

    protected async static Task<string> GetDestinationFilePath(string suggestedFileName = "", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop, Dictionary<string, List<string>> fileTypeChoices = null) {
      try {
        return (await GetDestinationFile(suggestedFileName, suggestedStartLocation, fileTypeChoices))?.Path;
      } catch (COMException) {
        return null;
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>
    /// Shows a save picker and returns the chosen file, or null on cancel, a missing window or any
    /// exception. TryAdd keeps the first entry when fileTypeChoices repeats a key.
    /// </summary>
    protected async static Task<StorageFile> GetDestinationFile(string suggestedFileName = "", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop, Dictionary<string, List<string>> fileTypeChoices = null) {
      try {
        await FileDialogGate.WaitAsync();
        try {
          var window = AppWindow;
          if (window is null) return null;
          var savePicker = new FileSavePicker {
            SuggestedFileName = suggestedFileName,
            SuggestedStartLocation = suggestedStartLocation
          };
          if (fileTypeChoices != null) {
            foreach (var kvp in fileTypeChoices) savePicker.FileTypeChoices.TryAdd(kvp.Key, kvp.Value);
          }
          var windowHandle = WindowNative.GetWindowHandle(window);
          InitializeWithWindow.Initialize(savePicker, windowHandle);
          var saveFile = await savePicker.PickSaveFileAsync();
          if (saveFile is null) return null;

          // An existing file that the user chose to overwrite is deleted first; a failed delete is
          // ignored and the file is still returned.
          if (saveFile.IsAvailable) {
            try {
              await saveFile.DeleteAsync();
            } catch (Exception) {
            }
          }
          return saveFile;
        } finally {
          FileDialogGate.Release();
        }
      } catch (COMException) {
        return null;
      } catch (OperationCanceledException) {
        return null;
      } catch (Exception) {
        return null;
      }
    }

    protected async static Task<string> PickFilePath(string filterType = "*", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) {
      try {
        return (await PickFile(filterType, suggestedStartLocation))?.Path;
      } catch (COMException) {
        return null;
      } catch (Exception) {
        return null;
      }
    }

    /// <summary>
    /// Opens a single-file picker limited to one filter, such as "*" or ".txt". It returns null on
    /// cancel, a missing window or any exception.
    /// </summary>
    protected async static Task<StorageFile> PickFile(string filterType = "*", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) {
      try {
        await FileDialogGate.WaitAsync();
        try {
          var window = AppWindow;
          if (window is null) return null;
          var openPicker = new FileOpenPicker {
            SuggestedStartLocation = suggestedStartLocation,
            FileTypeFilter = {
              filterType
            }
          };
          var windowHandle = WindowNative.GetWindowHandle(window);
          InitializeWithWindow.Initialize(openPicker, windowHandle);
          return await openPicker.PickSingleFileAsync();
        } finally {
          FileDialogGate.Release();
        }
      } catch (COMException) {
        return null;
      } catch (OperationCanceledException) {
        return null;
      } catch (Exception) {
        return null;
      }
    }

    protected static Task<IEnumerable<string>> PickFilePaths(string filterType = "*", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) =>
        PickFilePaths(new[] {
            filterType
        }, suggestedStartLocation);

    protected async static Task<IEnumerable<string>> PickFilePaths(IEnumerable<string> filterTypes, PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) {
      try {
        // Select is lazy, so each path is read only when the caller enumerates the result.
        return (await PickFiles(filterTypes, suggestedStartLocation)).Select(fileName => fileName.Path);
      } catch (COMException) {
        return Enumerable.Empty<string>();
      } catch (Exception) {
        return Enumerable.Empty<string>();
      }
    }

    protected static Task<IEnumerable<StorageFile>> PickFiles(string filterType = "*", PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) =>
        PickFiles(new[] {
            filterType
        }, suggestedStartLocation);

    protected async static Task<IEnumerable<StorageFile>> PickFiles(IEnumerable<string> filterTypes, PickerLocationId suggestedStartLocation = PickerLocationId.Desktop) {
      try {
        await FileDialogGate.WaitAsync();
        try {
          var window = AppWindow;
          if (window is null) return Enumerable.Empty<StorageFile>();
          var openPicker = new FileOpenPicker {
            SuggestedStartLocation = suggestedStartLocation
          };
          foreach (var filterType in filterTypes) openPicker.FileTypeFilter.Add(filterType);
          var windowHandle = WindowNative.GetWindowHandle(window);
          InitializeWithWindow.Initialize(openPicker, windowHandle);
          var items = await openPicker.PickMultipleFilesAsync();
          // PickMultipleFilesAsync can return an empty list when nothing is picked; a null result
          // is also turned into an empty sequence, so callers never get null.
          return items ?? Enumerable.Empty<StorageFile>();
        } finally {
          FileDialogGate.Release();
        }
      } catch (COMException) {
        return Enumerable.Empty<StorageFile>();
      } catch (OperationCanceledException) {
        return Enumerable.Empty<StorageFile>();
      } catch (Exception) {
        return Enumerable.Empty<StorageFile>();
      }
    }

    /// <summary>
    /// Logs an informational trace first, then shows the trial dialog on this page's XamlRoot and
    /// awaits its ShowAsync.
    /// </summary>
    protected async Task ShowTrialModeDialogAsync(string featureLimitDescription = null) {
      ApplicationInsights.TrackTrace("User is in trial mode.", SeverityLevel.Information);

      var trialFeatureDialog = new TrialFeatureUserControl(XamlRoot);
      trialFeatureDialog.FeatureLimitDescription = featureLimitDescription;
      await trialFeatureDialog.ShowAsync();
    }

    /// <returns><c>true</c> if the app packaging allows the check and <see cref="DNA.FetchCurrentDNAStatus"/> is <c>true</c>.</returns>
    protected bool DetermineLicenseValid() {
      var isLicenseValid = false;
      // When the resource is not a string, the cast gives null, which differs from "actual", so
      // the DNA check still runs.
      var packaging = Application.Current.Resources[@"AppPackaging"] as string;
      if (packaging != @"actual") {
        if (DNA.FetchCurrentDNAStatus()) {
          isLicenseValid = true;
        }
      }
      return isLicenseValid;
    }

    /// <summary>
    /// Returns null for a null worker; otherwise it passes the worker's success and failure counts
    /// to the next overload.
    /// </summary>
    protected static string CreateCopyCompleteMessage<T>(CollectionOperationWorker<T> exportWorker, string itemKind, string itemKindPlural) {
      if (exportWorker == null) return null;
      return CreateCopyCompleteMessage(exportWorker.SuccessCount, exportWorker.FailureCount, itemKind, itemKindPlural);
    }

    protected static string CreateCopyCompleteMessage(int successCount, int failureCount, string itemKind, string itemKindPlural) {
      // Successes take priority: with 3 successes and 2 failures, only "3" and the plural kind are
      // reported. With 0 of each, it returns null.
      if (successCount > 0) {
        // N0 groups digits in the current culture, so 1234 becomes "1,234" under en-US; a count of
        // exactly 1 uses the singular kind.
        return CreateCopyCompleteMessage($"{ResourceStrings.cxg(12157)}{successCount:N0} {(successCount == 1 ? itemKind : itemKindPlural)}{ResourceStrings.cxg(12157)}", null);
      } else if (failureCount > 0) {
        return CreateCopyCompleteMessage(null, $"{ResourceStrings.cxg(12157)}{failureCount:N0} {(failureCount == 1 ? itemKind : itemKindPlural)}{ResourceStrings.cxg(12157)}");
      } else {
        return null;
      }
    }

    /// <summary>
    /// The first non-null argument chooses the success or failure format; each is filled with the
    /// app name and the given count text.
    /// </summary>
    protected static string CreateCopyCompleteMessage(string successCount, string failureCount) {
      if (successCount != null) {
        return string.Format(LocalizedResources.ResourcesText.WorkflowSuccessFormat, LocalizedResources.ResourcesText.Workflow_AppName_Text, successCount);
      } else if (failureCount != null) {
        return string.Format(LocalizedResources.ResourcesText.WorkflowFailureFormat, LocalizedResources.ResourcesText.Workflow_AppName_Text, failureCount);
      } else {
        return null;
      }
    }

    protected async static Task ForceRelayoutAsync(FrameworkElement element, int modifier = -1, bool condition = true) {
      if (element == null || !condition) return;
      var tempWidth = element.Width;
      // Shrinks the width by the modifier, clamped at 0, to force a layout pass. With ActualWidth
      // 300 and the default -1, the width becomes 299.
      element.Width = Math.Max(0, element.ActualWidth + modifier);
      await Task.Delay(10);
      // Restores the earlier Width value after a 10 ms delay; for an auto-sized element that value
      // is NaN, which brings back auto sizing.
      element.Width = tempWidth;
    }

    /// <summary>
    /// Runs on the dispatcher queued by the FeatureLoadStatus setter and passes the current
    /// FeatureType as the event argument.
    /// </summary>
    private void OnFeatureLoadStatusChangedTrampoline() {
      _onFeatureLoadStatusChanged?.Invoke(this, FeatureType);
    }

    #endregion
  }
}
