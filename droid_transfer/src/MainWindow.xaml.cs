/*
 * Hosts the main window: it restores the saved size, position and maximized state, sets up the
 * title bar and backdrop, and switches one content frame between a device-connection page and a
 * feature-navigation page. The shared App.AndroidClient drives the flow. When the connection page
 * reports a device, a handshake of requests runs, the result is stored and the frame moves
 * forward. A lost connection, a disconnect click or a device-side disconnect request moves the
 * frame back. Navigation handlers move event subscriptions onto whichever page instance is
 * showing, and closing the window saves its geometry, disconnects and flushes telemetry.
 */
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using System;
using System.IO;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Threading.Tasks;
using droid_transfer;
using droid_transfer.DeviceContent;
using WinRT.Interop;
using was.android.communication.client;
using System.Collections.Generic;
using was.android.connect.common;
using was.azure.applicationinsights;
using droid_transfer.DeviceConnection;
using Microsoft.UI.Xaml.Input;
using Windows.Storage;
using System.Timers;
using Microsoft.UI.Xaml.Media.Animation;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.music.sync.iTunes;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.utilities;
using was.logging;
using was.winui.dna;
using was.std.android.contacts.services;
using System.Numerics;
using Microsoft.UI.Xaml.Navigation;

namespace droid_transfer;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Assigned from the frame's Navigated event, not constructed here. It is held so
    /// OnDeviceConnected can be unsubscribed when the frame leaves the page or a new instance
    /// appears.
    /// </summary>
    private DeviceConnectionPage? _deviceConnectionPage;
    /// <summary>
    /// Assigned from the Navigated event so OnDeviceDisconnectClicked can be removed when the frame
    /// returns to the connection page.
    /// </summary>
    private FeatureNavigationPage? _featureNavigationPage;
    private double _windowSizeHeightAdjustment = double.NaN;
    private double _windowSizeWidthAdjustment = double.NaN;
    /// <summary>
    /// Makes the update check run at most once per window.
    /// </summary>
    private bool _didCheckForUpdate;

    /// <summary>
    /// Static so ShowLogWindow and CloseLogWindow can reach the single log window from anywhere. It
    /// is null after CloseLogWindow until the window is shown again.
    /// </summary>
    private static LogWindow? _logWindow;
    /// <summary>
    /// Fires every 10,000 ms on a thread-pool thread, not the UI thread, so the Elapsed handler
    /// marshals UI work through DispatcherQueue. Although it is created enabled,
    /// _showDeviceConnectionPage stops it during construction, and it is restarted only after a
    /// successful connect.
    /// </summary>
    private readonly System.Timers.Timer _deviceLogPollTimer = new(10000) { AutoReset = true, Enabled = true };
    

    public MainWindow()
    {
        this.InitializeComponent();
        
        // Created eagerly but not activated; ShowLogWindow reuses this instance.
        _logWindow = new LogWindow();

        // Any failure while reading or applying the saved geometry is swallowed, and the window
        // keeps whatever size it already had.
        try
        {
            // _window_Closing writes these values as doubles. Both must be present with that type,
            // otherwise the 1250 by 850 default is used. The int casts truncate the fraction.
            if (ApplicationData.Current.LocalSettings.Values["Window-Size-Height"] is double windowSizeHeight &&
                ApplicationData.Current.LocalSettings.Values["Window-Size-Width"] is double windowSizeWidth)
            {
                AppWindow.Resize(new Windows.Graphics.SizeInt32()
                {
                    Height = (int)windowSizeHeight, Width = (int)windowSizeWidth
                });
            }
            else
            {
                AppWindow.Resize(new Windows.Graphics.SizeInt32() { Height = 850, Width = 1250 });
            }
            
            // The position is restored only when both coordinates exist. _window_Closing writes
            // them only when the window closes un-maximized.
            if (ApplicationData.Current.LocalSettings.Values["Window-Position-X"] is double windowPositionX &&
                ApplicationData.Current.LocalSettings.Values["Window-Position-Y"] is double windowPositionY)
            {
                AppWindow.Move(new Windows.Graphics.PointInt32() { X = (int)windowPositionX, Y = (int)windowPositionY });
            }
            
            // Maximize runs after the resize and move. A maximized close leaves the last saved
            // normal bounds untouched, so un-maximizing later returns to them.
            if (ApplicationData.Current.LocalSettings.Values["Window-Size-Maximized"] is bool maximized &&
                maximized &&
                AppWindow.Presenter is OverlappedPresenter presenter)
            {
                presenter.Maximize();
            }
        }
        catch (Exception) {}
        
        // These static DNA settings are assigned before the connection page is navigated to.
        DNA.ProductName = "Droid Transfer 2";
        DNA.ProductKeyList = new List<string>() { "PRODUCT_KEY_PLACEHOLDER_1", 
            "PRODUCT_KEY_PLACEHOLDER_2",
            "PRODUCT_KEY_PLACEHOLDER_3" };
        DNA.ActivationCodePrefixList = new List<string> { "DTFL","DTRN","DTRS" };
        DNA.OldActivationCodePrefixList = new List<string> { "DTPC", "dtpc" };
        DNA.IsUserAuthenticated = false;
        DNA.StoreURL = Properties.Strings.PurchaseUrl;

        // The package version is cut to major.minor.build and handed to the Android client. The
        // connect handler formats the same three parts into the machine name.
        var version = global::Windows.ApplicationModel.Package.Current.Id.Version;
        AndroidClient.DesktopVersionFull = $"{version.Major}.{version.Minor}.{version.Build}";

        // One shared client is created, and its events are subscribed once here for the window's
        // lifetime.
        App.AndroidClient = new AndroidClient();
        App.AndroidClient.OnDeviceConnectionLostEvent += _androidCommunications_OnDeviceConnectionLostEvent;
        App.AndroidClient.OnUnsupportedClientDetectedEvent += _androidClient_OnUnsupportedClientDetectedEvent;
        App.AndroidClient.OnException += _androidClient_OnException;
        

        _deviceConnectionPage = null;
        _featureNavigationPage = null;
        _deviceLogPollTimer.Elapsed += _deviceLogPollTimer_Elapsed;
        // This must be attached before the first navigation so the initial DeviceConnectionPage
        // gets its OnDeviceConnected subscription.
        contentFrame.Navigated += _contentFrame_Navigated;
        // The frame has no back stack yet, so the queued work navigates to a fresh
        // DeviceConnectionPage instead of going back.
        _showDeviceConnectionPage();

        Title = $"Droid Transfer 2";

        // Check to see if customization is supported.
        // Currently only supported on Windows 11.
        if (AppWindowTitleBar.IsCustomizationSupported())
        {
            // Lets page content draw under the caption area; SetTitleBar below then makes
            // AppTitleBar the drag region.
            ExtendsContentIntoTitleBar = true;
            if (System.Environment.OSVersion.Version.Build >= 19401)
            {
                AppTitleTextBlock.Text = "Droid Transfer 2";
            }
            else
            {
                // Title bar height difference between Windows 10 and Windows 11
                contentFrame.Margin = new Thickness(0, 35, 0, 0);
            }

            SetTitleBar(AppTitleBar);
        }
        else
        {
            // Title bar only visible if window can't be customised (e.g. Windows 10), hidden by default.
            AppTitleBar.Visibility = Visibility.Visible;

            // Title bar height difference between Windows 10 and Windows 11
            contentFrame.Margin = new Thickness(0, 27, 0, 0);
        }

        // The return value is ignored; when Mica is unsupported the default backdrop stays.
        _trySetMicaBackdrop();

        // Retrieve the window handle (HWND) of the current WinUI 3 window.
        nint windowHandle = WindowNative.GetWindowHandle(this);

        // Retrieve the WindowId that corresponds to windowHandle.
        WindowId windowId = Win32Interop.GetWindowIdFromWindow(windowHandle);

        // Lastly, retrieve the AppWindow for the current (XAML) WinUI 3 window.
        AppWindow appWindow = AppWindow.GetFromWindowId(windowId);
        
        // The icon is loaded by absolute path from the package's install folder.
        appWindow?.SetIcon(Path.Combine(global::Windows.ApplicationModel.Package.Current.InstalledLocation.Path, "droidtransfer.ico"));
        
        // Defers the update check until the window is first activated; the handler removes itself
        // on that activation.
        this.Activated += _window_Activated;
        // Geometry is saved and the device connection is torn down from the AppWindow Closing
        // event.
        AppWindow.Closing += _window_Closing;
        
        // The caption buttons take the theme's button foreground colour so they match the extended
        // title bar content.
        var appTitleBarInfoButton = (SolidColorBrush)Microsoft.UI.Xaml.Application.Current.Resources["ButtonForegroundThemeBrush"];
        AppWindow.TitleBar.ButtonForegroundColor = appTitleBarInfoButton.Color;
        
        Logging.LoggingEnabled = true;
    }

    public static void ShowLogWindow()
    {
        // Builds a new window if CloseLogWindow cleared the field, then brings it to the front.
        _logWindow ??= new LogWindow();
        _logWindow.Activate();
    }
    public static void CloseLogWindow()
    {
        // The field is cleared so a later ShowLogWindow builds a new window instead of reusing the
        // closed one.
        _logWindow?.Close();
        _logWindow = null;
    }

    /// <summary>
    /// Client exceptions go to telemetry only; nothing is shown to the user.
    /// </summary>
    private void _androidClient_OnException(object? sender, Exception e) =>
        ApplicationInsightsUtilities.TrackException(e);

    /// <summary>
    /// Shifts the custom title bar beside the navigation pane. It moves 35 px when the pane is
    /// expanded and open or in Minimal mode, and 80 px otherwise, for example in compact mode. The
    /// Vector3Transition animates the change.
    /// </summary>
    public void UpdateAppBarTitleMargin(NavigationView sender)
    {
        try
        {
            AppTitleBar.TranslationTransition = new Vector3Transition();
            AppTitleBar.Translation = ((sender.DisplayMode == NavigationViewDisplayMode.Expanded && sender.IsPaneOpen) ||
                                       sender.DisplayMode == NavigationViewDisplayMode.Minimal)
                ? new Vector3(+35f, 0, 0)
                : new Vector3(+80f, 0, 0);
        }
        catch (Exception) { /* We made a good effort to match the navigation pane size with the titlebar */ }
    }

    // https://github.com/microsoft/WindowsAppSDK-Samples/blob/main/Samples/SystemBackdrops/cs-winui-packaged/SystemBackdrops/DesktopSystemBackdrops.xaml.cs
    private bool _trySetMicaBackdrop()
    {
        // Returns true after setting a Base-kind Mica backdrop, and false when Mica is
        // unsupported.
        if (MicaController.IsSupported())
        {
            MicaBackdrop backdrop = new MicaBackdrop
            {
                Kind = MicaKind.Base
            };

            this.SystemBackdrop = backdrop;
            return true; // Succeeded.
        }

        return false; // Mica is not supported on this system.
    }

    private async void _window_Activated(object sender, WindowActivatedEventArgs args)
    {
        // Deactivated events are ignored, so the check waits until the window actually becomes
        // active.
        if (args.WindowActivationState != WindowActivationState.Deactivated)
        {
            // Detaching before the await stops a later activation from starting a second check
            // while this one runs.
            this.Activated -= _window_Activated;

            // Showing a ContentDialog can be problematic when the AppWindow is still initialising, 
            // so first wait a while for the MainWindow to complete rendering.
            try
            {
                if(!_didCheckForUpdate)
                {
                    _didCheckForUpdate = true;

                    await _checkForUpdate();
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Exceptions from the delay, the check, the dialog or opening the page are all swallowed, so a
    /// failed check does not surface at startup.
    /// </summary>
    private async Task _checkForUpdate()
    {
        try
        {
            if (SettingsUpdatePage.CheckForUpdatesOnStart)
            {
                // The delay sits inside the setting check, so no wait happens when checking on
                // start is turned off.
                await Task.Delay(3000);
                if (await UpdateCheck.IsUpdateAvailable())
                {
                    // The dialog needs the window content's XamlRoot, and only the Primary button
                    // opens the download page.
                    var dialog = new UpdateAvailableContentDialog(Content.XamlRoot);
                    if (await ContentDialogManager.TryShowAsync(dialog) == ContentDialogResult.Primary)
                        await UpdateCheck.OpenDownloadWebPage();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void _androidCommunications_OnDeviceConnectionLostEvent(object sender, bool isUnexpected)
    {
        ApplicationInsights.TrackTrace("OnDeviceConnectionLostEvent", SeverityLevel.Warning);
        // Navigation work is queued on the dispatcher before the dialog is queued, so the page
        // change is scheduled first.
        _showDeviceConnectionPage();
        if (isUnexpected)
        {
            DispatcherQueue.TryEnqueue(async () =>
            {
                await ContentDialogManager.TryShowAsync(UnexpectedDisconnectDialog);
            });
        }
    }

    /// <summary>
    /// Runs a fixed handshake with the device. It sends the machine name, resolves the helper
    /// version, reads the Android SDK level when the helper is new enough, then requests device
    /// information. Only a successful device.information response stores the result, starts log
    /// polling and shows the feature page. Otherwise the user stays on the connection page.
    /// </summary>
    private async void _deviceConnectionPage_OnDeviceConnected(object? sender, DeviceConnectedEventArgs dcea)
    {
        if (App.AndroidClient == null)
        {
            ApplicationInsights.TrackException(new Exception("App.AndroidClient is NULL"));
            return;
        }

        // For example, a PC named HOST running package 2.1.5 sends "HOST (2.1.5)".
        var machineName = $"{Environment.MachineName} ({(global::Windows.ApplicationModel.Package.Current.Id.Version.Major)}.{(global::Windows.ApplicationModel.Package.Current.Id.Version.Minor)}.{(global::Windows.ApplicationModel.Package.Current.Id.Version.Build)})";
        AndroidResponse? iResponse = await App.AndroidClient.SendAsync(new AndroidRequest("client.information.machinename", machineName));
        // The name is retried once, and the retry's result is not checked, so the handshake
        // continues either way.
        if (iResponse == null || !iResponse.Status)
        {
            // Retry
            await App.AndroidClient.SendAsync(new AndroidRequest("client.information.machinename", machineName));
        }

        var failedConnectDeviceException = new Exception("FailedConnectDeviceException");
        // UsbConnection is recorded as USB, and every other connection type as Wi-Fi.
        failedConnectDeviceException.Data["Connection Type"] = (dcea.EConnectionType == EConnectionType.UsbConnection) ? "USB" : "Wi-Fi";
        
        // A HelperVersion of 0.0 triggers a request after a one-second pause. Any other value uses
        // the cached full version string.
        if (AndroidClient.HelperVersion == 0.0)
        {
            Task.Delay(1000).Wait();
            var vResponse = await App.AndroidClient.SendAsync(new AndroidRequest("device.helperversion"));
            if (vResponse != null && vResponse.Status && vResponse.responseObject is string versionString)
            {
                // SetHelperVersion receives the raw string, and the 3.17 comparison below reads
                // whatever HelperVersion it leaves.
                AndroidClient.SetHelperVersion(versionString);
                failedConnectDeviceException.Data["Companion Version"] = versionString ?? "Unknown";
            }
            else
            {
                failedConnectDeviceException.Data["Companion Version"] = "Unknown";
            }
        }
        else
        {
            failedConnectDeviceException.Data["Companion Version"] = AndroidClient.HelperVersionFull ?? "Unknown";
        }

        // Only helpers at 3.17 or newer are asked for the Android version. At 3.16, for example,
        // the request is skipped, AndroidVersion keeps its prior value, and a value of zero or
        // less is recorded as Unknown.
        if (AndroidClient.HelperVersion >= 3.17)
        {
            var vResponse = await App.AndroidClient.SendAsync(new AndroidRequest("device.androidversion"));
            if (vResponse?.responseObject is int versionValue) AndroidClient.AndroidVersion = versionValue;
        }
        failedConnectDeviceException.Data["Android Sdk"] = (AndroidClient.AndroidVersion > 0) ? $"{AndroidClient.AndroidVersion}" : "Unknown";
        
        failedConnectDeviceException.Data["Success"] = "False";
        // device.information gets one retry after a two-second wait.
        var response = await App.AndroidClient.SendAsync(new AndroidRequest("device.information"));
        if (response == null || !response.Status)
        {
            await Task.Delay(2000);
            response = await App.AndroidClient.SendAsync(new AndroidRequest("device.information"));
        }

        if (response != null && response.Status)
        {
            // If responseObject is not a DeviceInformation, the as cast yields null, null is
            // stored, and the telemetry falls back to Unknown.
            var deviceInformation = response.responseObject as DeviceInformation;

            // Track event and send telemetry
            Dictionary<string, string> telemetry = new Dictionary<string, string>
            {
                ["Android Device Manufacturer"] = deviceInformation?.Manufacturer ?? "Unknown"
            };
            if (deviceInformation?.AndroidSdk != null)
                telemetry["Android Sdk"] = deviceInformation.AndroidSdk;
            telemetry["Android Version"] = deviceInformation?.AndroidVersion ?? "Unknown";
            telemetry["Success"] = "True";
            ApplicationInsights.TrackTrace("Successfully connected to Android device.", SeverityLevel.Information, telemetry);

            // Stored before log polling starts and before the feature page is shown.
            DeviceInformationStore.DeviceInformation = deviceInformation;

            // Polling is tied to the connected state: it starts here and stops in
            // _showDeviceConnectionPage.
            _deviceLogPollTimer.Start();
            _showFeaturesNavigationPage();
        }
        else
        {
            ApplicationInsights.TrackTrace("FailedConnect-CompanionResponse invalid.", SeverityLevel.Information);
        }
    }

    private void _androidClient_OnUnsupportedClientDetectedEvent(object? sender, EventArgs e)
    {
        // Without a dispatcher nothing is done. Otherwise the connection page is reset if it is
        // showing, and the companion update dialog is offered on the UI thread.
        if (DispatcherQueue == null) return;
        DispatcherQueue.TryEnqueue(async () =>
        {
            if (contentFrame.CurrentSourcePageType == typeof(DeviceConnectionPage))
                (contentFrame.Content as DeviceConnectionPage)?.Reset();

            var dialogCompanionAppUpdateRequired =
                new CompanionAppUpdateRequiredContentDialog(MainGrid.XamlRoot);
            ContentDialogResult result = await ContentDialogManager.TryShowAsync(dialogCompanionAppUpdateRequired);
            if (result == ContentDialogResult.Primary)
                await CompanionAppUpdateRequiredContentDialog.OpenUpdateUrlAsync();
        });
    }

    /// <summary>
    /// Runs on a timer thread, and every request uses RequestMode.Optional. A returned log string
    /// is appended on the UI thread before logs.record is sent. Whenever the log request succeeds,
    /// the device is also asked whether it wants to disconnect.
    /// </summary>
    private async void _deviceLogPollTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        if (App.AndroidClient is { IsConnected: true })
        {
            var response = await App.AndroidClient.SendAsync(new AndroidRequest("logs.retreive"), RequestMode.Optional);
            if (response != null && response.Status)
            {
                if (response.responseObject is string log)
                {
                    DispatcherQueue.TryEnqueue(() => Logging.AddLogItem(log));
                    await App.AndroidClient.SendAsync(new AndroidRequest("logs.record"), RequestMode.Optional);
                }

                var wantsToDisconnectResponse =
                    await App.AndroidClient.SendAsync(new AndroidRequest("device.wantsdisconnect"), RequestMode.Optional);
                // The `is true` pattern matches only a boxed boolean true; null or any other type
                // is ignored.
                if (wantsToDisconnectResponse?.responseObject is true)
                {
                    ApplicationInsights.TrackEvent("Android device wants disconnect.");
                    App.AndroidClient?.Disconnect(userRequested:true);
                    _showDeviceConnectionPage();
                }
            }
        }
    }

    /// <summary>
    /// Safe to call from any thread: the timer stops at once, and the frame work is queued to the
    /// UI thread. Going back reuses the DeviceConnectionPage already in the back stack. A fresh
    /// navigation happens only when there is no back entry, as at startup. Loaded contacts are
    /// cleared after the page change.
    /// </summary>
    private void _showDeviceConnectionPage()
    {
        _deviceLogPollTimer.Stop();

        DispatcherQueue.TryEnqueue(async () =>
        {
            // Move away from deviceContent so it can be disposed with its event references.
            if (contentFrame.CanGoBack)
            {
                contentFrame.GoBack();
            }
            else
            {
                contentFrame.Navigate(typeof(DeviceConnectionPage), null, new DrillInNavigationTransitionInfo());
            }

            if(ContactsService.HasContactsLoaded)
                await ContactsService.ClearContactsAsync();
        });
    }

    private void _showFeaturesNavigationPage()
    {
        // Checked before queuing, so repeated connect results do not stack up navigations to the
        // feature page.
        if (contentFrame.CurrentSourcePageType == typeof(FeatureNavigationPage))
            return;
        DispatcherQueue.TryEnqueue(() =>
        {
            // After a GoBack from the feature page, its instance sits on the forward stack and is
            // reused here.
            if (contentFrame.CanGoForward)
            {
                contentFrame.GoForward();
            }
            else
            {
                contentFrame.Navigate(typeof(FeatureNavigationPage), null, new DrillInNavigationTransitionInfo());
            }
        });
    }

    /// <summary>
    /// Keeps one page's event wired at a time. Arriving at the connection page subscribes
    /// OnDeviceConnected and drops the feature page's disconnect handler, and arriving at the
    /// feature page does the reverse.
    /// </summary>
    private void _contentFrame_Navigated(object sender, NavigationEventArgs e)
    {
        if (e.SourcePageType == typeof(DeviceConnectionPage))
        {
            if (_deviceConnectionPage != null)
            {
                // Removing before re-adding avoids a double subscription when GoBack returns the
                // same instance.
                _deviceConnectionPage.OnDeviceConnected -= _deviceConnectionPage_OnDeviceConnected;
                _deviceConnectionPage = null;
            }

            _deviceConnectionPage = (DeviceConnectionPage)e.Content;
            _deviceConnectionPage.OnDeviceConnected += _deviceConnectionPage_OnDeviceConnected;

            if (_featureNavigationPage != null)
            {
                _featureNavigationPage.OnDeviceDisconnectClicked -= _featureNavigationPage_OnDeviceDisconnectClicked;
            }
        }
        else if (e.SourcePageType == typeof(FeatureNavigationPage))
        {
            _featureNavigationPage = (FeatureNavigationPage)e.Content;
            _featureNavigationPage.OnDeviceDisconnectClicked += _featureNavigationPage_OnDeviceDisconnectClicked;

            if (_deviceConnectionPage != null)
            {
                _deviceConnectionPage.OnDeviceConnected -= _deviceConnectionPage_OnDeviceConnected;
            }
        }
    }

    private void _featureNavigationPage_OnDeviceDisconnectClicked(object? sender, EventArgs e)
    {
        ApplicationInsights.TrackTrace("Android device disconnected", SeverityLevel.Information);
        // The disconnect is marked as user-requested before the frame returns to the connection
        // page.
        App.AndroidClient?.Disconnect(userRequested: true);
        _showDeviceConnectionPage();
    }

    /// <summary>
    /// As an async void handler, it returns to the caller at its first incomplete await, and the
    /// remaining steps run after that without holding up the close. Geometry is written only for a
    /// non-maximized window, so a maximized close stores just the flag and keeps the earlier
    /// bounds.
    /// </summary>
    private async void _window_Closing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        try
        {
            AppWindowPresenter presenter = AppWindow.Presenter;
            // This property pattern is true only for an OverlappedPresenter in the Maximized
            // state.
            bool isMaximized = presenter is OverlappedPresenter { State: OverlappedPresenterState.Maximized };

            if (isMaximized)
            {
                ApplicationData.Current.LocalSettings.Values["Window-Size-Maximized"] = true;
            }
            else
            {
                // Stored as doubles to match the `is double` checks in the constructor.
                ApplicationData.Current.LocalSettings.Values["Window-Position-X"] = (double)AppWindow.Position.X;
                ApplicationData.Current.LocalSettings.Values["Window-Position-Y"] = (double)AppWindow.Position.Y;
                ApplicationData.Current.LocalSettings.Values["Window-Size-Height"] = (double)AppWindow.Size.Height;
                ApplicationData.Current.LocalSettings.Values["Window-Size-Width"] = (double)AppWindow.Size.Width;
                ApplicationData.Current.LocalSettings.Values["Window-Size-Maximized"] = false;
            }
        }
        catch (Exception)
        {
        }

        // Closes the secondary log window and clears its static field.
        CloseLogWindow();
        
        ApplicationInsights.TrackEvent("Application Closed");
        if (App.AndroidClient != null)
        {
            App.AndroidClient.IsAppClosing = true;
            App.AndroidClient.Disconnect(userRequested:true);
        }
        ITunesWrapper.QuitIfLaunched();
        if (_deviceConnectionPage != null)
        {
            // Awaited after the client disconnect so the connection page runs its own closing work
            // last, before telemetry is flushed.
            await _deviceConnectionPage.AppClosing();
        }
        
        await ApplicationInsights.CloseAsync();
    }
}
