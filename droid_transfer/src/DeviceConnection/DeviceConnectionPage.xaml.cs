/*
 * Drives the screen that waits for an Android device to connect over Wi-Fi or USB, and raises
 * OnDeviceConnected once a link is ready. OnNavigatedTo and Reset call _setUpNetworksAsync. That
 * method attaches the App.AndroidClient event handlers, starts local-network listening on a
 * background task, and starts or restarts ADB device listening through AndroidDebugWrapper.
 * USBConnectivityWatcher events and AndroidDebugWrapper status events move the page between
 * states: the connection-type toggle, the status text and the USB call-to-action panels. Watcher,
 * wrapper and client events can arrive off the UI thread, so the handlers push UI changes through
 * the page's DispatcherQueue. The page also shows purchase and activation options unless
 * activation is confirmed, and opens a settings overlay that it dims the page behind.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client;
using was.azure.applicationinsights;
using was.droidtransfer.features;
using was.winui.dna;
using was.winui.microsoft.store;
using was.std.adbwrapper;
using Windows.System;
using Microsoft.UI.Dispatching;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueueHandler = Microsoft.UI.Dispatching.DispatcherQueueHandler;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;

namespace droid_transfer.DeviceConnection
{

    public sealed partial class DeviceConnectionPage : Page
    {
        /// <summary>
        /// Created by the first _setUpNetworksAsync call and reused after that; every later setup
        /// force-closes ADB on it before listening again. It stays null until the first setup,
        /// which is why AppClosing and the handlers check it before use.
        /// </summary>
        private AndroidDebugWrapper _androidDebugWrapper;
        /// <summary>
        /// Created on the first navigation only. Its three events switch the toggle to USB and show
        /// or hide the USB call-to-action grid.
        /// </summary>
        private USBConnectivityWatcher _usbConnectivityWatcher;

        /// <summary>
        /// Every raise site in this class runs inside a callback queued on the DispatcherQueue, so
        /// subscribers are called on the UI thread. The args carry UsbConnection or WiFiConnection
        /// according to which path produced the connection.
        /// </summary>
        internal event EventHandler<DeviceConnectedEventArgs> OnDeviceConnected;
        /// <summary>
        /// Set by the first _setUpNetworksAsync call. Each later call, from a repeat navigation or
        /// from Reset, therefore waits 2000 ms before it re-attaches handlers and restarts ADB.
        /// </summary>
        private bool _haveRunThroughPreviously = false;

        public DeviceConnectionPage()
        {
            InitializeComponent();
            // Updates the Wi-Fi icon glyph whenever the QR control reports a new adapter name.
            ipAddressQRCodeUserControl.PropertyChanged += _ipAddressQRCodeUserControl_PropertyChanged;
            this.SizeChanged += _deviceConnectionPage_SizeChanged;
        }

        ~DeviceConnectionPage()
        {
            ipAddressQRCodeUserControl.PropertyChanged -= _ipAddressQRCodeUserControl_PropertyChanged;
            this.SizeChanged -= _deviceConnectionPage_SizeChanged;
        }

        /// <summary>
        /// async void override: network setup is awaited first, so the status text and the Wi-Fi
        /// panel are only set after the listeners start. On a repeat navigation that includes the
        /// 2000 ms delay.
        /// </summary>
        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            await _setUpNetworksAsync();

            textBlockStatus.Text = Properties.Strings.AwaitingDeviceConnection;

            // Each navigation begins in Wi-Fi mode with the Wi-Fi panel visible. USB watcher and
            // ADB events can switch the toggle to USB afterwards.
            this.DispatcherQueue.TryEnqueue(() =>
            {
                stackpanelWifiConnection.Visibility = Visibility.Visible;
                connectTypeToggle.State = EConnectionType.WiFiConnection;
            });

            // The page counts as a trial unless the "storetype" resource equals "dna" and
            // DNA.FetchCurrentLocalDNAStatus returns true. For example, storetype "dna" with a
            // status of false, or any other store type, leaves the purchase options visible.
            bool isTrial = true;
            if (Application.Current.Resources["storetype"] as string == "dna")
            {
                if (DNA.FetchCurrentLocalDNAStatus())
                    isTrial = false;
            }

            ApplicationInsights.TrackPageView("DeviceConnectionPage");

            stackPanelPurchaseOptions.Visibility = isTrial ? Visibility.Visible : Visibility.Collapsed; 
            // The activate button is shown on every navigation whatever the trial result. Only a
            // successful activation callback hides it again.
            buttonActivate.Visibility = Visibility.Visible;

            // The handlers are attached only when the watcher is created, so repeat navigations do
            // not add a second set of handlers.
            if (_usbConnectivityWatcher == null)
            {
                _usbConnectivityWatcher = new USBConnectivityWatcher();
                _usbConnectivityWatcher.OnUSBDeviceConnected += _usbConnectivityWatcher_OnUSBDeviceConnected;
                _usbConnectivityWatcher.OnUSBDeviceDisconnected += _usbConnectivityWatcher_OnUSBDeviceDisconnected;
                _usbConnectivityWatcher.OnDeviceRequiresDebugModeSetting += _usbConnectivityWatcher_RequiresDebugModeSetting;
            }

        }

   
        /// <summary>
        /// Reacts only to AdapterName changes. A case-insensitive match on "Ethernet" selects the
        /// first glyph; any other adapter name, including null, selects the second.
        /// </summary>
        private void _ipAddressQRCodeUserControl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IPAddressQRCodeUserControl.AdapterName) && sender is IPAddressQRCodeUserControl ipAddressQRCodeUserControl)
                fontIconWifiConnection.Glyph = (string.Equals("Ethernet", ipAddressQRCodeUserControl.AdapterName, StringComparison.OrdinalIgnoreCase)) ? "\uE839" : "\uE701";
        }

        /// <summary>
        /// A USB plug event only switches the toggle to USB mode. Status text and progress come
        /// later from the AndroidDebugWrapper events.
        /// </summary>
        private void _usbConnectivityWatcher_OnUSBDeviceConnected(object sender, EventArgs e)
        {
            this.DispatcherQueue.TryEnqueue(() =>
            {
                connectTypeToggle.State = EConnectionType.UsbConnection;
                ApplicationInsights.TrackTrace("DeviceConnectionPage: USB Connected Event");
            });
        }

        /// <summary>
        /// Clears the status and hides the call-to-action but leaves the toggle in USB mode.
        /// </summary>
        private void _usbConnectivityWatcher_OnUSBDeviceDisconnected(object sender, EventArgs e)
        {
            this.DispatcherQueue.TryEnqueue(() =>
            {
                gridUSBCallToAction.Visibility = Visibility.Collapsed;
                textBlockStatus.Text = "";
                ApplicationInsights.TrackTrace("DeviceConnectionPage: USB Disconnected Event");
            });
        }

        /// <summary>
        /// A value of true means USB debugging must be enabled. The status text is set in either
        /// toggle mode, but the call-to-action appears only while the toggle is on USB. A value of
        /// false clears the status and hides the grid.
        /// </summary>
        private void _usbConnectivityWatcher_RequiresDebugModeSetting(object sender, bool e)
        {
            this.DispatcherQueue.TryEnqueue(() =>
            {
                if (e)
                {
                    textBlockStatus.Text = Properties.Strings.USBDebuggingNotEnabled;

                    if (connectTypeToggle.State == EConnectionType.UsbConnection)
                    {
                        _displayUSBCallToAction(usbCallToActionItemNeedsDebugEnable);
                        ApplicationInsights.TrackTrace("DeviceConnectionPage: USB DebugNotEnabled Event");
                    }  
                }
                else
                {
                    textBlockStatus.Text = "";
                    gridUSBCallToAction.Visibility = Visibility.Collapsed;
                    ApplicationInsights.TrackTrace("DeviceConnectionPage: USB DebugEnabled Event");
                }
            });
        }

        /// <summary>
        /// Shows at most one of the three call-to-action items, the one equal to element, and
        /// collapses the other two. Passing any other element hides all three but still makes the
        /// grid visible.
        /// </summary>
        private void _displayUSBCallToAction(UIElement element)
        {
            usbCallToActionItemNeedsDebugEnable.Visibility = element == usbCallToActionItemNeedsDebugEnable ? Visibility.Visible : Visibility.Collapsed;
            usbCallToActionItemNeedsCompanion.Visibility = element == usbCallToActionItemNeedsCompanion ? Visibility.Visible : Visibility.Collapsed;
            usbCallToActionItemNeedsDebugPermissions.Visibility = element == usbCallToActionItemNeedsDebugPermissions ? Visibility.Visible : Visibility.Collapsed;

            gridUSBCallToAction.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stops ADB device listening when a wrapper exists. Before the first network setup there
        /// is nothing to stop, so the method just returns.
        /// </summary>
        public async Task AppClosing()
        {
            if (_androidDebugWrapper != null)
            {
                await _androidDebugWrapper.StopListenForDevice();
            }
        }

        /// <summary>
        /// Runs on first navigation, on every repeat navigation and from Reset, through Task.Run.
        /// It first adds the 2000 ms delay on repeat calls, then attaches the client handlers,
        /// starts network listening, and finally restarts ADB.
        /// </summary>
        private async Task _setUpNetworksAsync()
        {
            if (_haveRunThroughPreviously)
            {
                await Task.Delay(2000);
            }
            else
            {
                _haveRunThroughPreviously = true;
            }

            // Each handler is removed before it is added. Repeated setups, including those after
            // Reset or a lost connection has detached some handlers, therefore leave each handler
            // attached exactly once.
            if (App.AndroidClient != null)
            {
                App.AndroidClient.OnWifiConnectionInitiatedEvent -= _androidClient_OnWifiConnectionInitiatedEvent;
                App.AndroidClient.OnAndroidDeviceDetectedEvent -= _androidClient_OnAndroidDeviceDetectedEvent;
                App.AndroidClient.OnDeviceConnectionLostEvent -= _androidClient_OnDeviceConnectionLostEvent;
                
                App.AndroidClient.OnWifiConnectionInitiatedEvent += _androidClient_OnWifiConnectionInitiatedEvent;
                App.AndroidClient.OnAndroidDeviceDetectedEvent += _androidClient_OnAndroidDeviceDetectedEvent;
                App.AndroidClient.OnDeviceConnectionLostEvent += _androidClient_OnDeviceConnectionLostEvent;

                // Listening is started fire-and-forget on the thread pool. The continuation runs
                // only when the task faults, and reading t.Exception marks that exception as
                // observed.
                _ = Task.Run(async () =>
                {
                    await App.AndroidClient.ListenOnLocalNetworkAsync();
                }).ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                    }
                }, TaskContinuationOptions.OnlyOnFaulted);

            }

            // The first call creates the wrapper and subscribes once. Later calls reuse it and
            // call ForceCloseADB first, so StartListenForDevice begins from a closed ADB.
            if (_androidDebugWrapper == null)
            {
                _androidDebugWrapper = new AndroidDebugWrapper();
                _androidDebugWrapper.OnAndroidDeviceDebugWrappperEvent += _androidDebugWrapper_OnAndroidDeviceDebugWrapperEvent;
            }
            else
            {
                await _androidDebugWrapper.ForceCloseADB();
            }

            _androidDebugWrapper.StartListenForDevice();
        }

        /// <summary>
        /// async void handler that switches on the wrapper status. UI updates are queued on the
        /// dispatcher, while telemetry, client calls and the awaited loops run on the thread that
        /// raised the event. If the page has no DispatcherQueue, the event is ignored entirely.
        /// </summary>
        private async void _androidDebugWrapper_OnAndroidDeviceDebugWrapperEvent(object sender, AndroidDebugWrapperEventArgs e)
        {
            DispatcherQueue dispatcherQueue = this.DispatcherQueue;

            if (dispatcherQueue != null)
            {
                EAndroidDebugWrapperStatus status = e.Status;

                switch (status)
                {
                    // USB device found through ADB. State is written only when it differs from
                    // UsbConnection. The client is then told about the ADB connection request.
                    case EAndroidDebugWrapperStatus.DeviceConnected:

                        dispatcherQueue.TryEnqueue(() =>
                        {
                            textBlockStatus.Text = Properties.Strings.DetectedConnectionViaUSB;

                            if (connectTypeToggle.State != EConnectionType.UsbConnection)
                                connectTypeToggle.State = EConnectionType.UsbConnection;
                        });

                        ApplicationInsights.TrackEvent("DeviceConnectionPage: DeviceConnected - USB");

                        App.AndroidClient?.InformADBNotificationConnectionRequest();
                        break;

                    // Only the FetchingInstallationStatus and LaunchingApplication states change
                    // the text; any other companion state leaves the previous text in place. The
                    // call-to-action grid is hidden in every case.
                    case EAndroidDebugWrapperStatus.DeviceInformation:

                        dispatcherQueue.TryEnqueue(() =>
                        {
                            switch (e.CompanionStatus)
                            {
                                case EAndroidDebugWrapperCompanionStatus.FetchingInstallationStatus:
                                    textBlockStatus.Text = Properties.Strings.CheckingTransferCompanionInstallation;
                                    break;

                                case EAndroidDebugWrapperCompanionStatus.LaunchingApplication:
                                    textBlockStatus.Text = Properties.Strings.LaunchingTransferCompanion;
                                    break;
                            }

                            gridUSBCallToAction.Visibility = Visibility.Collapsed;
                        });
                        // Fields that can be null are logged as empty strings, so the telemetry
                        // dictionary never holds a null value.
                        ApplicationInsights.TrackTrace("DeviceConnectionPage: ADBDeviceInformation", SeverityLevel.Information, new Dictionary<string, string>
                        {
                            { "Companion Status", Enum.GetName(e.CompanionStatus) ?? string.Empty },
                            { "Description", e.Description ?? string.Empty },
                            { "DeviceId", e.DeviceId ?? string.Empty }
                        });

                        break;

                    // The device is showing the USB debugging authorisation prompt, so the page
                    // shows the matching call-to-action.
                    case EAndroidDebugWrapperStatus.PermissionRequested:
                        dispatcherQueue.TryEnqueue(() =>
                        {
                            textBlockStatus.Text = Properties.Strings.DeviceRequestingUSBDebugPermissions;
                            _displayUSBCallToAction(usbCallToActionItemNeedsDebugPermissions);
                            ApplicationInsights.TrackTrace("DeviceConnectionPage: ADB PermissionRequested");
                        });

                        break;

                    // The device is ready for loopback communication with the companion.
                    // OnDeviceConnected is raised only after a loopback connect succeeds.
                    case EAndroidDebugWrapperStatus.DeviceReady:
                        dispatcherQueue.TryEnqueue(() => textBlockStatus.Text = Properties.Strings.CommunicatingWithTransferCompanion);

                        bool monitoringTransferCompanionLog = false;

                        AndroidClient androidClient = App.AndroidClient;

                        // Retries AttemptLoopbackConnect until it returns true, waiting 2000 ms
                        // after every attempt, including the one that succeeds. If
                        // App.AndroidClient is null the loop is skipped and the flag stays false.
                        // In that case no connection is raised, but the DeviceReady telemetry is
                        // still sent.
                        if (androidClient != null)
                        {
                            while (!monitoringTransferCompanionLog)
                            {
                                monitoringTransferCompanionLog = await androidClient.AttemptLoopbackConnect();
                                // Required for the delay below gives the server the chance to bind it's socket. 
                                await Task.Delay(2000);
                            }
                            
                        }

                        if (monitoringTransferCompanionLog)
                        {
                            dispatcherQueue.TryEnqueue(() => OnDeviceConnected?.Invoke(this, new DeviceConnectedEventArgs { EConnectionType = EConnectionType.UsbConnection }));
                        }


                        ApplicationInsights.TrackEvent("DeviceConnectionPage: USB DeviceReady");

                        break;

                    // Branches on CompanionVersion. For example, version 4 takes the first branch:
                    // it records helper version "4", raises a USB connection, shows the companion
                    // call-to-action, stops ADB listening and disconnects the client. Version 5 or
                    // above shows the description, logs a failure and goes back to listening on
                    // the local network.
                    case EAndroidDebugWrapperStatus.DebugModelDisabled:

                        if (e.CompanionVersion < 5)
                        {
                            dispatcherQueue.TryEnqueue(new DispatcherQueueHandler(async () =>
                            {
                                // The helper version is stored before OnDeviceConnected is raised.
                                // The status text and call-to-action are then set after the event.
                                AndroidClient.SetHelperVersion(e.CompanionVersion.ToString());
                                OnDeviceConnected?.Invoke(this, new DeviceConnectedEventArgs { EConnectionType = EConnectionType.UsbConnection });

                                textBlockStatus.Text = Properties.Strings.DeviceDisconnected;
                                _displayUSBCallToAction(usbCallToActionItemNeedsCompanion);

                                Dictionary<string, string> extraData = new Dictionary<string, string>
                                {
                                    { "Reasoning", "Companion Version less than 5" },
                                    { "Description", e.Description ?? string.Empty },
                                    { "CompanionVersion", e.CompanionVersion.ToString() },
                                    { "CompanionStatus", e.CompanionStatus.ToString() },
                                };
                                ApplicationInsights.TrackTrace("Installed TrC less than V5 or not at all", SeverityLevel.Warning, extraData);

                                if (_androidDebugWrapper != null)
                                {
                                    // ADB listening is stopped after the UI and telemetry updates
                                    // inside the queued callback, and the client is disconnected
                                    // after that.
                                    await _androidDebugWrapper.StopListenForDevice();
                                }
                                App.AndroidClient?.Disconnect(false);
                            }));
                        }
                        else
                        {
                            dispatcherQueue.TryEnqueue(() =>
                            {
                                // An empty or null description leaves the existing status text
                                // unchanged.
                                if (!string.IsNullOrEmpty(e.Description))
                                {
                                    textBlockStatus.Text = e.Description;
                                }

                                Dictionary<string, string> failureData = new Dictionary<string, string>
                                {
                                    { "Reasoning", e.Description ?? string.Empty },
                                    { "Description", e.Description ?? string.Empty },
                                    { "CompanionVersion", e.CompanionVersion.ToString() },
                                    { "CompanionStatus", e.CompanionStatus.ToString() },
                                };
                                ApplicationInsights.TrackEvent("ADBDeviceConnectFailed", failureData);
                            });

                            // App.AndroidClient is read again inside the task because the static
                            // value may change before the thread-pool work starts.
                            if (App.AndroidClient != null)
                            {
                                _ = Task.Run(async () =>
                                {
                                    AndroidClient client = App.AndroidClient;
                                    if (client != null)
                                    {
                                        await client.ListenOnLocalNetworkAsync();
                                    }
                                }).ContinueWith(t =>
                                {
                                    if (t.Exception != null)
                                    {
                                    }
                                }, TaskContinuationOptions.OnlyOnFaulted);
                            }
                        }

                        break;

                    // Closes the ADB forwarding ports and disconnects the client. It then waits
                    // 5000 ms before listening on the local network again, so Wi-Fi detection
                    // resumes after the disconnect.
                    case EAndroidDebugWrapperStatus.DeviceDisconnected:
                        dispatcherQueue.TryEnqueue(() => textBlockStatus.Text = Properties.Strings.DeviceDisconnected);

                        if (_androidDebugWrapper != null)
                        {
                            await _androidDebugWrapper.CloseForwardingPorts();
                        }

                        App.AndroidClient?.Disconnect(false);

                        ApplicationInsights.TrackEvent("ADBDeviceDisconnect");

                        await Task.Delay(5000);
                        if (App.AndroidClient != null)
                        {
                            _ = Task.Run(async () =>
                            {
                                AndroidClient client = App.AndroidClient;
                                if (client != null)
                                {
                                    await client.ListenOnLocalNetworkAsync();
                                }
                            }).ContinueWith(t =>
                            {
                                if (t.Exception != null)
                                {
                                }
                            }, TaskContinuationOptions.OnlyOnFaulted);
                        }

                        break;

                    // The exception object is created only to carry the telemetry properties and
                    // is never thrown. ADBOutput is added only when it contains non-whitespace
                    // text.
                    case EAndroidDebugWrapperStatus.ADBCriticalError:
                        dispatcherQueue.TryEnqueue(() =>
                        {
                            textBlockStatus.Text = Properties.Strings.DeviceAdbCriticalError;

                            Exception criticalException = new Exception("ADBCritialError");

                            Dictionary<string, string> props = new Dictionary<string, string>
                            {
                                { "OriginalCommand", e.OriginalCommand ?? string.Empty },
                                { "Reasoning", e.Description ?? string.Empty },
                                { "Description", e.Description ?? string.Empty },
                                { "CompanionVersion", e.CompanionVersion.ToString() },
                                { "CompanionStatus", e.CompanionStatus.ToString() }
                            };

                            if (!string.IsNullOrWhiteSpace(e.ADBOutput))
                                props["ADBOutput"] = e.ADBOutput;

                            ApplicationInsights.TrackException(criticalException, props);
                        });

                        break;

                    // Covers every status not handled above with the same telemetry shape as the
                    // critical case, under a different message and status text.
                    default:
                        dispatcherQueue.TryEnqueue(() =>
                        {
                            textBlockStatus.Text = Properties.Strings.DeviceAdbError;

                            Exception exception = new Exception("ADBError");

                            Dictionary<string, string> properties = new Dictionary<string, string>
                            {
                                { "OriginalCommand", e.OriginalCommand ?? string.Empty },
                                { "Reasoning", e.Description ?? string.Empty },
                                { "Description", e.Description ?? string.Empty },
                                { "CompanionVersion", e.CompanionVersion.ToString() },
                                { "CompanionStatus", e.CompanionStatus.ToString() }
                            };

                            if (!string.IsNullOrWhiteSpace(e.ADBOutput))
                                properties["ADBOutput"] = e.ADBOutput;

                            ApplicationInsights.TrackException(exception, properties);
                        });

                        break;
                }
            }
        }

        /// <summary>
        /// Hides the Wi-Fi instructions panel once a Wi-Fi connection attempt begins.
        /// </summary>
        private void _androidClient_OnWifiConnectionInitiatedEvent(object sender, EventArgs e)
        {
            this.DispatcherQueue.TryEnqueue(() => stackpanelWifiConnection.Visibility = Visibility.Collapsed);
        }

        /// <summary>
        /// Detaches the detected and lost handlers but leaves the Wi-Fi-initiated handler attached.
        /// Until _setUpNetworksAsync runs again, a later detection will not raise
        /// OnDeviceConnected.
        /// </summary>
        private void _androidClient_OnDeviceConnectionLostEvent(object sender, bool isUnexpected)
        {
            if (App.AndroidClient != null)
            {
                App.AndroidClient.OnAndroidDeviceDetectedEvent -= _androidClient_OnAndroidDeviceDetectedEvent;
                App.AndroidClient.OnDeviceConnectionLostEvent -= _androidClient_OnDeviceConnectionLostEvent;
            }

            this.DispatcherQueue.TryEnqueue(() => stackpanelWifiConnection.Visibility = Visibility.Visible);
        }

        /// <summary>
        /// Two separate callbacks are queued, one for telemetry and one for the connection. The
        /// connection callback raises a Wi-Fi OnDeviceConnected and then stops ADB listening. Any
        /// exception from subscribers or from stopping ADB is sent to telemetry instead of escaping
        /// the async lambda.
        /// </summary>
        private void _androidClient_OnAndroidDeviceDetectedEvent(object sender, IPAddress e)
        {
            try
            {
                this.DispatcherQueue.TryEnqueue(() => ApplicationInsights.TrackEvent("DeviceConnected - WiFi"));

                this.DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(async () =>
                {
                    try
                    {
                        OnDeviceConnected?.Invoke(this, new DeviceConnectedEventArgs { EConnectionType = EConnectionType.WiFiConnection });

                        if (_androidDebugWrapper != null)
                        {
                            await _androidDebugWrapper.StopListenForDevice();
                        }
                    }
                    catch (Exception exception)
                    {
                        ApplicationInsights.TrackException(exception);
                    }
                }));
            }
            catch (TaskCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// Dims the page to 0.3 opacity, shows the settings overlay and disables the toggle until
        /// the overlay is closed. UpdateLayout runs before frameSettings.Content is checked.
        /// </summary>
        private void _buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            gridModalParent.Opacity = 0.3;
            borderSettings.Visibility = Visibility.Visible;
            connectTypeToggle.IsEnabled = false;
            frameSettings.UpdateLayout();

            if (frameSettings.Content is DroidTransferSettingsPage settingsPage)
            {
                settingsPage.IsCloseButtonVisible = true;
                // Each handler is removed before it is added, so opening settings repeatedly keeps
                // a single subscription.
                settingsPage.OnCloseButtonClick -= _settingsPage_OnCloseButtonClick;
                settingsPage.OnCloseButtonClick += _settingsPage_OnCloseButtonClick;

                if (settingsPage is IActivatablePage activatablePage)
                {
                    activatablePage.OnActivationComplete -= _activatablePage_OnActivationComplete;
                    activatablePage.OnActivationComplete += _activatablePage_OnActivationComplete;
                }
            }

            var stats = new Dictionary<string, string>
            {
                {"Method", nameof(DeviceConnectionPage) + ":" + nameof(_buttonSettings_Click)}
            };

            ApplicationInsights.TrackEvent("SettingsOpen", stats);
        }

        /// <summary>
        /// Reverses _buttonSettings_Click and _buttonInDemoModeActivate_Click: it re-enables the
        /// toggle, restores full opacity and hides the overlay.
        /// </summary>
        private void _settingsPage_OnCloseButtonClick(object sender, EventArgs e)
        {
            connectTypeToggle.IsEnabled = true;
            gridModalParent.Opacity = 1;
            borderSettings.Visibility = Visibility.Collapsed;

            var stats = new Dictionary<string, string>
            {
                {"Method", nameof(DeviceConnectionPage) + ":" + nameof(_settingsPage_OnCloseButtonClick)}
            };

            ApplicationInsights.TrackEvent("SettingClose", stats);
        }

        /// <summary>
        /// Opens the purchase page in the default handler for the URI while timing it as a
        /// dependency. The tracker is stopped after the launch attempt whether or not
        /// LaunchUriAsync throws, because the catch lets execution continue.
        /// </summary>
        private async void _buttonInDemoModePurchase_Click(object sender, RoutedEventArgs e)
        {
            var telemetryDependency = ApplicationInsights.StartDependencyTracker("URL", "braromex", Properties.Strings.PurchaseUrl);

            try
            {
                await Launcher.LaunchUriAsync(new Uri(Properties.Strings.PurchaseUrl));
            }
            catch (Exception)
            {
            }
            ApplicationInsights.StopDependencyTracker(telemetryDependency, true);
        }

        /// <summary>
        /// Same overlay sequence as _buttonSettings_Click, except that the settings page is sent to
        /// its activation page before the handlers are attached.
        /// </summary>
        private void _buttonInDemoModeActivate_Click(object sender, RoutedEventArgs e)
        {
            gridModalParent.Opacity = 0.3;
            borderSettings.Visibility = Visibility.Visible;
            connectTypeToggle.IsEnabled = false;
            frameSettings.UpdateLayout();

            if (frameSettings.Content is DroidTransferSettingsPage settingsPage)
            {
                settingsPage.IsCloseButtonVisible = true;
                settingsPage.NavigateToActivationPage();
                settingsPage.OnCloseButtonClick -= _settingsPage_OnCloseButtonClick;
                settingsPage.OnCloseButtonClick += _settingsPage_OnCloseButtonClick;

                if (settingsPage is IActivatablePage activatablePage)
                {
                    activatablePage.OnActivationComplete -= _activatablePage_OnActivationComplete;
                    activatablePage.OnActivationComplete += _activatablePage_OnActivationComplete;
                }
            }

            var stats = new Dictionary<string, string>
            {
                {"Method", nameof(DeviceConnectionPage) + ":" + nameof(_buttonInDemoModeActivate_Click)}
            };

            ApplicationInsights.TrackEvent("Activate", stats);
        }

        /// <summary>
        /// When e is true, the purchase options and activate button are hidden and an "Activated"
        /// event is logged. When e is false, both are shown again.
        /// </summary>
        private void _activatablePage_OnActivationComplete(object sender, bool e)
        {
            stackPanelPurchaseOptions.Visibility = e ? Visibility.Collapsed : Visibility.Visible;
            buttonActivate.Visibility = e ? Visibility.Collapsed : Visibility.Visible;

            if (e)
            {
                ApplicationInsights.TrackEvent("Activated");
            }
        }

        /// <summary>
        /// Cross-fades the two status areas over animTime seconds. With animTime 0.5, the outgoing
        /// area fades to 0 over the first 0.25 s and the incoming area fades to 1 from 0.25 s to
        /// 0.5 s. The instructions and help link switch immediately.
        /// </summary>
        private void _connectionTypeToggle_StateChanged(object sender, EventArgs e)
        {
            double animTime = 0.5;

            if (connectTypeToggle.State == EConnectionType.UsbConnection)
            {
                stackPanelUSBConnectInstructions.Visibility = Visibility.Visible;
                stackPanelWiFiConnectInstructions.Visibility = Visibility.Collapsed;

                hyperlinkButtonQuickStart.NavigateUri = new Uri(Properties.Strings.USBConnectionHelpUrl);

                Storyboard storyboard = new Storyboard();

                DoubleAnimation doubleAnimation1 = new DoubleAnimation
                {
                    To = 0,
                    Duration = new Duration(TimeSpan.FromSeconds(animTime / 2)),
                    BeginTime = TimeSpan.FromSeconds(0)
                };
                Storyboard.SetTarget(doubleAnimation1, gridWifiConnectionStatus);
                Storyboard.SetTargetProperty(doubleAnimation1, nameof(gridWifiConnectionStatus.Opacity));

                storyboard.Children.Add(doubleAnimation1);

                DoubleAnimation doubleAnimation2 = new DoubleAnimation
                {
                    To = 1,
                    Duration = new Duration(TimeSpan.FromSeconds(animTime / 2)),
                    BeginTime = TimeSpan.FromSeconds(animTime / 2)
                };
                Storyboard.SetTarget(doubleAnimation2, stackPanelUSBConnectionStatus);
                Storyboard.SetTargetProperty(doubleAnimation2, nameof(stackPanelUSBConnectionStatus.Opacity));

                storyboard.Children.Add(doubleAnimation2);

                storyboard.Begin();
            }
            else
            {
                stackPanelUSBConnectInstructions.Visibility = Visibility.Collapsed;
                stackPanelWiFiConnectInstructions.Visibility = Visibility.Visible;
                // Leaving USB mode also hides the USB call-to-action so it does not linger in
                // Wi-Fi mode.
                gridUSBCallToAction.Visibility = Visibility.Collapsed;

                hyperlinkButtonQuickStart.NavigateUri = new Uri(Properties.Strings.WiFiConnectionHelpUrl);

                Storyboard storyboard = new Storyboard();

                DoubleAnimation doubleAnimation1 = new DoubleAnimation
                {
                    To = 0,
                    BeginTime = TimeSpan.FromSeconds(0),
                    Duration = new Duration(TimeSpan.FromSeconds(animTime / 2))
                };
                Storyboard.SetTarget(doubleAnimation1, stackPanelUSBConnectionStatus);
                Storyboard.SetTargetProperty(doubleAnimation1, nameof(stackPanelUSBConnectionStatus.Opacity));

                storyboard.Children.Add(doubleAnimation1);

                DoubleAnimation doubleAnimation2 = new DoubleAnimation
                {
                    To = 1,
                    BeginTime = TimeSpan.FromSeconds(animTime / 2),
                    Duration = new Duration(TimeSpan.FromSeconds(animTime / 2))
                };
                Storyboard.SetTarget(doubleAnimation2, gridWifiConnectionStatus);
                Storyboard.SetTargetProperty(doubleAnimation2, nameof(gridWifiConnectionStatus.Opacity));

                storyboard.Children.Add(doubleAnimation2);

                storyboard.Begin();
            }
        }

        /// <summary>
        /// Detaches the client detected and lost handlers, then returns the UI to Wi-Fi mode
        /// through the dispatcher. Setup is then rerun on the thread pool. Because
        /// _haveRunThroughPreviously is already set, that setup waits 2000 ms before re-attaching
        /// the handlers and restarting ADB.
        /// </summary>
        internal void Reset()
        {
            if (App.AndroidClient != null)
            {
                App.AndroidClient.OnAndroidDeviceDetectedEvent -= _androidClient_OnAndroidDeviceDetectedEvent;
                App.AndroidClient.OnDeviceConnectionLostEvent -= _androidClient_OnDeviceConnectionLostEvent;
            }

            this.DispatcherQueue.TryEnqueue(() =>
            {
                stackpanelWifiConnection.Visibility = Visibility.Visible;

                connectTypeToggle.State = EConnectionType.WiFiConnection;
            });

            try
            {
                _ = Task.Run(() => _setUpNetworksAsync());
            }
            catch (TaskCanceledException)
            {
                return;
            }
        }

        private void _deviceConnectionPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

        }


    }
}
