/*
 * Hosts the connected device's feature pages: picking a feature in the NavigationView navigates a
 * content frame to that feature's page and sends "client.featureselect" to the Android device. The
 * device's permission reply decides whether a permission box is shown. If not, the frame moves
 * between a loading overlay, the loaded page, an error page or a no-contents page, following the
 * page's load status. Every status change of the selected feature runs that step again. Client
 * events are hooked on navigation to the page and unhooked on navigation away; they toggle
 * send/receive progress flags and a paused overlay that disables navigation. The permission box
 * and the paused overlay coordinate through two flags, so the paused overlay steps aside for the
 * permission box and returns after it closes.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features;
using was.droidtransfer.features.calllogs;
using was.droidtransfer.features.calendars;
using was.droidtransfer.features.clipboard;
using was.droidtransfer.features.contacts;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.files;
using was.droidtransfer.features.messaging;
using was.droidtransfer.features.music.audio;
using was.droidtransfer.features.photos;
using was.winui.dna;
using Windows.Storage;
using droid_transfer.Properties;
using Windows.System;
using Windows.UI.Core;

namespace droid_transfer.DeviceContent
{
    public sealed partial class FeatureNavigationPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the disconnect item; this page only raises it and stops music playback, and
        /// leaves the disconnect itself to subscribers.
        /// </summary>
        public event EventHandler OnDeviceDisconnectClicked;
        public event PropertyChangedEventHandler PropertyChanged;

        private IActivatablePage activationPage;

        /// <summary>
        /// True while the device reports a pause on a connected client; the permission box methods
        /// read it to hide the paused overlay, or show it again once the box closes.
        /// </summary>
        private bool _isCommunicationPaused = false;
        /// <summary>
        /// Set as soon as the permission box is requested, before any dispatch, so a pause arriving
        /// meanwhile does not show the paused overlay on top of it.
        /// </summary>
        private bool _isPermissionRequested = false;

        /// <summary>
        /// Notifies on every set, even when the value is unchanged; the load handlers compare
        /// incoming events against it to ignore features the user has moved away from.
        /// </summary>
        public EDeviceFunctionality? SelectedFeature
        {
            get => _selectedFeature;
            set
            {
                _selectedFeature = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedFeature)));
            }
        }

        /// <summary>
        /// Set directly by the client event handlers; only the change notification is queued on the
        /// DispatcherQueue, so bindings update on the UI thread.
        /// </summary>
        public bool IsDataRecieveInProgress { get; set; }

        public bool IsDataSendInProgress { get; set; }

        /// <summary>
        /// Whichever InfoBar comes first among the grid's children; _showFeatureLoadInfoBar removes
        /// the old bar before adding a new one, so at most one feature bar sits there.
        /// </summary>
        private InfoBar _featureLoadInfoBar => (gridFeatureContent.Children.OfType<InfoBar>().FirstOrDefault());

        /// <summary>
        /// Feature load bars stay closed while the settings or activation page fills the frame.
        /// </summary>
        private bool _canShowFeatureLoadInfoBar => (!(featureContentFrame.Content is DroidTransferSettingsPage) &&
                                                    !(featureContentFrame.Content is ActivationPage));

        private EDeviceFunctionality? _selectedFeature;

        /// <summary>
        /// Feature types opened at least once on this page; HashSet.Add returns true only on the
        /// first open, which triggers a data reset, and the Music entry decides whether playback is
        /// stopped on disconnect.
        /// </summary>
        private readonly HashSet<EDeviceFunctionality> _loadedFeatures = new();

        public FeatureNavigationPage()
        {
            // Set before InitializeComponent so XAML bindings resolve against this page from the
            // first layout pass.
            this.DataContext = this;

            this.InitializeComponent();

            // _navigateToFeature and the intro-page handler cast MenuItemsSource back with 'as
            // List<FeatureListViewItemData>', so their lookups find nothing unless FeatureList is
            // that type.
            featureNavigationView.MenuItemsSource = FeatureListItems.FeatureList;

            // Lift the permission box so it casts a shadow
            borderPermissionRequired.Translation += new System.Numerics.Vector3(0, 0, 32);

            // The intro page receives the same trial bar this page opens or closes by license
            // state.
            deviceIntroPage.TrialInfoBar = infoBarDemoMode;

            this.SizeChanged += _featureNavigationPage_SizeChanged;
        }

        /// <summary>
        /// Every arrival resets to the intro view, hooks the client events, clears both overlay
        /// flags, reads license state and restores the saved pane state.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            (App.Window as MainWindow)?.UpdateAppBarTitleMargin(featureNavigationView);

            // The frame stays hidden behind the intro page until a feature is chosen.
            featureContentFrame.Visibility = Visibility.Collapsed;
            deviceIntroPage.Visibility = Visibility.Visible;

            // With no client at this point, no events are hooked, and the OnNavigatedFrom check
            // skips unhooking for the same reason.
            if (App.AndroidClient != null)
            {
                App.AndroidClient.OnDataReceiveStart += _androidClient_OnDataReceiveStart;
                App.AndroidClient.OnDataReceiveFinish += _androidClient_OnDataReceiveFinish;
                App.AndroidClient.OnDataSendStart += _androidClient_OnDataSendStart;
                App.AndroidClient.OnDataSendFinish += _androidClient_OnDataSendFinish;
                App.AndroidClient.OnDevicePausedNotificationReceived += _androidClient_OnDevicePausedNotificationReceived;
                App.AndroidClient.OnDeviceResumedNotificationReceived += _androidClient_OnDeviceResumedNotificationReceived;
            }

            _isCommunicationPaused = false;
            _isPermissionRequested = false;

            // DNA.FetchCurrentDNAStatus's result is treated as the licensed state; false opens the
            // trial bar.
            bool isLicensed = DNA.FetchCurrentDNAStatus();
            infoBarDemoMode.IsOpen = (isLicensed == false);

            // Restore the pane open/closed state (licensed only):

            bool paneOpen = false;
            // The pane is restored only when licensed and the stored value is a bool; otherwise
            // IsPaneOpen keeps whatever the XAML set, and paneOpen stays false.
            if (isLicensed && ApplicationData.Current.LocalSettings.Values.ContainsKey("Window-PaneOpen"))
            {
                if (ApplicationData.Current.LocalSettings.Values["Window-PaneOpen"] is bool value)
                {
                    paneOpen = value;
                    featureNavigationView.IsPaneOpen = paneOpen;
                }
            }

            // IsTrial is sent as the text "True" or "False".
            ApplicationInsights.TrackPageView("FeatureNavigationPage",
                new Dictionary<string, string>
                {
                    { "IsTrial", $"{!isLicensed}" },
                });
        }

        /// <summary>
        /// Unhooks exactly the handlers OnNavigatedTo added, so returning to the page does not
        /// leave each client event running a handler twice.
        /// </summary>
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (App.AndroidClient != null)
            {
                App.AndroidClient.OnDataReceiveStart -= _androidClient_OnDataReceiveStart;
                App.AndroidClient.OnDataReceiveFinish -= _androidClient_OnDataReceiveFinish;
                App.AndroidClient.OnDataSendStart -= _androidClient_OnDataSendStart;
                App.AndroidClient.OnDataSendFinish -= _androidClient_OnDataSendFinish;
                App.AndroidClient.OnDevicePausedNotificationReceived -= _androidClient_OnDevicePausedNotificationReceived;
                App.AndroidClient.OnDeviceResumedNotificationReceived -= _androidClient_OnDeviceResumedNotificationReceived;
            }

            //  Hide any dialogs we had showing as the Android device better not be sending them back...

            _hidePermissionRequiredDialog();
            // Only the flag is cleared here; the permission box is hidden by the call above, which
            // runs first while the paused flag is still set.
            _isCommunicationPaused = false;
        }

        private void _androidClient_OnDataSendStart(object sender, EventArgs e)
        {
            //	Called when data starts sending (VM):

            IsDataSendInProgress = true;
            // TryEnqueue hands the notification to the UI thread; the flag itself is already set
            // on the calling thread.
            DispatcherQueue.TryEnqueue(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDataSendInProgress)));
            });
        }

        private void _androidClient_OnDataSendFinish(object sender, EventArgs e)
        {
            //	Called when data finishes sending (VM):

            IsDataSendInProgress = false;
            DispatcherQueue.TryEnqueue(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDataSendInProgress)));
            });
        }

        /// <summary>
        /// Same pattern as the send handlers: set the flag at once and queue the notification on
        /// the dispatcher.
        /// </summary>
        private void _androidClient_OnDataReceiveStart(object sender, EventArgs e)
        {
            //	Called when data starts receiving (VM):
            IsDataRecieveInProgress = true;
            DispatcherQueue.TryEnqueue(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDataRecieveInProgress)));
            });
        }

        private void _androidClient_OnDataReceiveFinish(object sender, EventArgs e)
        {
            //	Called when data finishes receiving (VM):

            IsDataRecieveInProgress = false;
            // Notification only; the flag was set to false synchronously above.
            DispatcherQueue.TryEnqueue(() =>
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDataRecieveInProgress)));
            });
        }

        /// <summary>
        /// Clearing the flag first stops a later permission-box close from bringing the paused
        /// overlay back.
        /// </summary>
        private void _androidClient_OnDeviceResumedNotificationReceived(object sender, EventArgs e)
        {
            _isCommunicationPaused = false;
            _hideCommunicationPausedDialog();
        }

        private void _androidClient_OnDevicePausedNotificationReceived(object sender, EventArgs e)
        {
            // A null client counts as not connected through '?? false', so a pause notice then
            // changes nothing.
            if (App.AndroidClient?.IsConnected ?? false)
            {
                _isCommunicationPaused = true;
                _showCommunicationPausedDialog();
            }
        }

        /// <summary>
        /// Returns early while the permission box is up; the paused flag stays set, so
        /// _hidePermissionRequiredDialog shows this overlay later.
        /// </summary>
        private void _showCommunicationPausedDialog()
        {
            if (_isPermissionRequested) return;

            // Called from client events that may arrive off the UI thread, so it re-queues itself
            // on the dispatcher before touching any element.
            if (!DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => _showCommunicationPausedDialog());
                return;
            }

            // A disabled NavigationView means the overlay is already up, so repeated pause notices
            // do not restart the storyboards.
            if (featureNavigationView.IsEnabled == false) return;

            // Made visible before the slide-in storyboard starts so the animation can be seen.
            borderCommunicationPaused.Visibility = Visibility.Visible;

            // PositionIn animation:
            ((Storyboard)Resources["StoryboardPositionInAnimation"]!).Begin();

            // Disable the NavigationView while communication is paused...
            featureNavigationView.IsEnabled = false;

            // Opacity out animation:
            ((Storyboard)Resources["StoryboardIntroOpacityOutAnimation"]!).Begin();
            ((Storyboard)Resources["StoryboardFeatureOpacityOutAnimation"]!).Begin();

            // Logged as a warning; the matching resume trace is informational.
            ApplicationInsights.TrackTrace("AndroidCommunication - paused.", SeverityLevel.Warning);
        }

        /// <summary>
        /// Has no permission-box check, so it runs even when the overlay was never shown; it only
        /// re-enables navigation and plays the reverse animations.
        /// </summary>
        private void _hideCommunicationPausedDialog()
        {
            if (!DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => _hideCommunicationPausedDialog());
                return;
            }

            // When this lookup gives null, the method returns before navigation is re-enabled.
            Storyboard positionStoryboard = (Storyboard)Resources["StoryboardPositionOutAnimation"]!;
            if (positionStoryboard == null) return;


            // Collapsing is deferred until the slide-out finishes so the box stays visible while
            // moving; the handler queues the change back on the dispatcher.
            positionStoryboard.Completed += (s, e) => DispatcherQueue.TryEnqueue(() => borderCommunicationPaused.Visibility = Visibility.Collapsed);

            // Slides the paused box out, and then collapses the border when completed:
            positionStoryboard.Begin();

            // Enable the NavigationView again...
            featureNavigationView.IsEnabled = true;

            // Opacity in animation:
            ((Storyboard)Resources["StoryboardIntroOpacityInAnimation"]!).Begin();
            ((Storyboard)Resources["StoryboardFeatureOpacityInAnimation"]!).Begin();

            ApplicationInsights.TrackTrace("AndroidCommunication - resumed.", SeverityLevel.Information);
        }

        /// <summary>
        /// The flag is set before the thread check so the suppression applies at once; the
        /// dispatched call sets it again, which changes nothing.
        /// </summary>
        private void _showPermissionRequiredDialog()
        {
            _isPermissionRequested = true;

            if (!DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => _showPermissionRequiredDialog());
                return;
            }

            // After showing the box, the paused overlay is hidden if paused;
            // _isCommunicationPaused stays true so closing this box brings the paused overlay
            // back.
            borderPermissionRequired.Visibility = Visibility.Visible;

            //  Hide paused notification > we could have been waiting after a request...

            if (_isCommunicationPaused) _hideCommunicationPausedDialog();
        }

        /// <summary>
        /// The flag is cleared first because the paused overlay it may reopen at the end refuses to
        /// show while the flag is set.
        /// </summary>
        private void _hidePermissionRequiredDialog()
        {
            _isPermissionRequested = false;

            if (!DispatcherQueue.HasThreadAccess)
            {
                DispatcherQueue.TryEnqueue(() => _hidePermissionRequiredDialog());
                return;
            }

            // If the device is still paused, the paused overlay replaces the closed box.
            borderPermissionRequired.Visibility = Visibility.Collapsed;

            //  Show paused notification if we were waiting for permissions to activate...

            if (_isCommunicationPaused) _showCommunicationPausedDialog();
        }

        /// <summary>
        /// Items that are not FeatureListViewItemData are ignored; this includes the null selection
        /// left when the settings item clears the selection.
        /// </summary>
        private void _featureNavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (!(args.SelectedItem is FeatureListViewItemData featureItemSelected)) return;

            _hidePermissionRequiredDialog();

            // The feature page being left is made visible again, so it is not left collapsed from
            // an earlier load or permission request.
            if (featureContentFrame.Content is IFeaturePage page)
            {
                _hidePermissionRequiredDialog();
                page.PageVisibility = Visibility.Visible;
            }

            // The settings entry is recognised by its FeatureTitle text rather than by a feature
            // type.
            if (featureItemSelected.FeatureTitle == "SettingsItem")
            {
                ApplicationInsights.TrackEvent("SettingsSelected");

                // The NavigationView is passed as the navigation parameter.
                this.featureContentFrame.Navigate(typeof(DroidTransferSettingsPage), sender, new DrillInNavigationTransitionInfo());

                // Detach then attach so the handler runs once, even when the frame hands back an
                // instance it has already hooked.
                if (featureContentFrame.Content is IActivatablePage ap)
                {
                    ap.OnActivationComplete -= _activationPage_OnActivationComplete;
                    ap.OnActivationComplete += _activationPage_OnActivationComplete;
                }

                // The feature load bar closes so it does not float over the settings page.
                if (_featureLoadInfoBar != null)
                    _featureLoadInfoBar.IsOpen = false;

                return;
            }

            if (featureItemSelected != null)
            {
                ApplicationInsights.TrackEvent("FeatureSelected: " + (featureItemSelected.FeatureTitle ?? "Unknown"));
                // Passing null as the feature makes _navigateToFeature take the type from the
                // item.
                _navigateToFeature(null, featureItemSelected);
            }
        }

        /// <summary>
        /// e is the activation result: true hides the purchase and activate items, while the trial
        /// bar follows a fresh DNA status read rather than e.
        /// </summary>
        private void _activationPage_OnActivationComplete(object sender, bool e)
        {
            ApplicationInsights.TrackEvent("ActivationCompleteHandler", new Dictionary<string, string> { { "Activated", $"{e}" } });
            
            navigationItemPurchase.Visibility = e ? Visibility.Collapsed : Visibility.Visible;
            navigationItemActivate.Visibility = e ? Visibility.Collapsed : Visibility.Visible;
            infoBarDemoMode.IsOpen = !DNA.FetchCurrentDNAStatus();
        }

        /// <summary>
        /// async void, so callers continue without waiting; it takes a feature, an item or both,
        /// and fills in whichever is missing from the other.
        /// </summary>
        private async void _navigateToFeature(EDeviceFunctionality? feature, FeatureListViewItemData selectedFeatureItem = null)
        {
            IFeaturePage unloadableFeature = null;

            // With neither a feature nor an item there is nothing to look up, so it logs and
            // stops.
            if (!feature.HasValue && selectedFeatureItem == null)
            {
                ApplicationInsights.TrackTrace("FeatureNavigationFailed", SeverityLevel.Error, new Dictionary<string, string> { { "Fail Reason", "Navigating to undefined feature." } });
                return;
            }

            // Get the feature if it isn't chosen:
            if (!feature.HasValue)
            {
                // Gives feature a value from the item, so the title-and-load step at the end also
                // runs for menu selections.
                feature = selectedFeatureItem?.FeatureType;
            }

            // Load the breadcrumb item if it isn't chosen:
            if (selectedFeatureItem == null)
            {
                // Finds the first menu item whose FeatureType matches, for example when retrying
                // by SelectedFeature alone.
                selectedFeatureItem = (featureNavigationView.MenuItemsSource as List<FeatureListViewItemData>)?.FirstOrDefault(x => x.FeatureType == feature);
            }

            //	Check we're not asking for a feature that is not in the list:
            if (!(feature.HasValue || selectedFeatureItem != null) || selectedFeatureItem?.FeaturePageType == null)
            {
                ApplicationInsights.TrackTrace("FeatureNavigationFailed", SeverityLevel.Error, new Dictionary<string, string> { { "Fail Reason", "Feature not in navigation view list." } });
                return;
            }

            // Set before loading starts so status events from this feature's page pass the
            // SelectedFeature filter.
            SelectedFeature = feature ?? selectedFeatureItem.FeatureType;

            featureContentFrame.Visibility = Visibility.Visible;
            deviceIntroPage.Visibility = Visibility.Collapsed;

            // When Navigate returns false, the intro page is already collapsed and the frame is
            // visible.
            if (!featureContentFrame.Navigate(selectedFeatureItem.FeaturePageType))
            {
                ApplicationInsights.TrackTrace("FeatureNavigationFailed", SeverityLevel.Error, new Dictionary<string, string> { { "Fail Reason", "FeatureContentFrame.Navigate() returned false." } });
                return;
            }

            // The frame's new content is cast straight to FeaturePage, so every FeaturePageType in
            // the list must derive from it.
            FeaturePage contentPage = (FeaturePage)featureContentFrame.Content;

            // A page without usable data is hidden while its data loads.
            if (contentPage.FeatureLoadStatus == EFeatureLoadStatus.Unloaded ||
                contentPage.FeatureLoadStatus == EFeatureLoadStatus.Loading) // Hide the feature page while its data still needs loading.
                contentPage.PageVisibility = Visibility.Collapsed;

            // Reset the feature's data the first time it is opened:
            if (_loadedFeatures.Add(contentPage.FeatureType) &&
                (unloadableFeature = contentPage as IFeaturePage) is not null)
            {
                //  Remove any feature load hooks now we won't be needing them after we unload:
                contentPage.OnFeatureLoadStatusChanged -= _contentPage_OnFeatureLoadStatusChanged;
                contentPage.OnFeatureLoadInfoBarChanged -= _contentPage_OnFeatureLoadInfoBarChanged;

                // Only on the first open of a feature type, because Add is true once: old load
                // hooks are detached and the page's data unloaded; later opens keep what the page
                // holds.
                unloadableFeature.UnloadFeatureData();
            }

            // AppWindow is static, so one assignment serves every feature page.
            contentPage.AndroidClient = App.AndroidClient;
            FeaturePage.AppWindow = App.Window as MainWindow;

            // The title comes from the NavigationView's current selection and is empty when
            // nothing is selected.
            var selectedItem = featureNavigationView.SelectedItem as FeatureListViewItemData;
            string featureTitle = selectedItem?.FeatureTitle ?? "";

            if (feature.HasValue)
            {
                contentPage.PageTitle = featureTitle;
                // Awaiting here keeps this method's async void body running through the device
                // request and load start.
                await _updateFeatureContainerContentAsync(contentPage);
            }
        }

        /// <summary>
        /// Picks what the frame shows for a feature page: it asks the device for permission, shows
        /// the load bar, then routes by load status; it runs again after each status change of the
        /// selected feature.
        /// </summary>
        private async Task _updateFeatureContainerContentAsync(FeaturePage contentPage)
        {
            InfoBar featureLoadInfoBar = null;

            // Without a client there is no device to ask, so nothing changes and the frame keeps
            // the feature page.
            if (App.AndroidClient == null) return;

            //  If we're loading, then show the loading overlay page...

            if (contentPage.FeatureLoadStatus == EFeatureLoadStatus.Unloaded ||
                contentPage.FeatureLoadStatus == EFeatureLoadStatus.Loading)
            {
                //  Show the feature name to the loading overlay page...

                if (featureContentFrame.Content is FeatureLoadingPage flp)
                {
                    // If the loading overlay is already showing, for example on a later status
                    // event, only its title is updated instead of navigating again.
                    flp.SelectedFeature = contentPage.PageTitle ?? string.Empty;
                }
                else
                {
                    // The overlay gets a tuple of title and progress notifier; from here the frame
                    // holds the overlay, while contentPage stays reachable through this parameter.
                    featureContentFrame.Navigate(typeof(FeatureLoadingPage), (contentPage.PageTitle, contentPage.FeatureLoadProgressNotifier));
                }
            }

            // Telemetry name, "Unknown" when the value is not a named enum member; the request
            // below sends FeatureType.ToString() with a 10-second TimeSpan.
            string featureType = Enum.GetName(typeof(EDeviceFunctionality), contentPage.FeatureType) ?? "Unknown";

            //  Show the feature selection to the device...

            AndroidResponse ar = await App.AndroidClient.SendAsync(new AndroidRequest("client.featureselect", contentPage.FeatureType.ToString()), new RequestMode(RequestLevel.Normal, TimeSpan.FromSeconds(10)));

            // Replies to 'client.featureselect' command where responseObject is a boolean that indicates if
            // permissions were granted at the device to activate the selected feature:
            if ((ar?.Status ?? false) && ar.responseObject != null && ar?.responseObject is bool)
            {
                //  If the Android device did not grant permission, then show the page requesting:

                if (!(bool)ar.responseObject)
                {
                    // Only a successful reply carrying a bool reaches here; a failed, null or
                    // non-bool reply skips both branches and loading continues as if permission
                    // were granted.
                    ApplicationInsights.TrackEvent("AndroidRequestingPermissions", new Dictionary<string, string> { { "Feature", featureType } });

                    // With permission refused, the page and overlay are hidden and the status
                    // switch is skipped; the retry button runs the navigation again.
                    _showPermissionRequiredDialog();
                    contentPage.PageVisibility = Visibility.Collapsed;

                    // Hide the loading overlay while waiting for permission:

                    if (featureContentFrame.Content is FeatureLoadingPage loadingPage) loadingPage.Visibility = Visibility.Collapsed;

                    return;
                }

                // Permission was granted, so any box left from an earlier refusal is closed.
                _hidePermissionRequiredDialog();
                contentPage.PageVisibility = Visibility.Visible;

                // Reverses the overlay hiding done while waiting for permission.
                if (featureContentFrame.Content is FeatureLoadingPage loadingPage2) loadingPage2.Visibility = Visibility.Visible;
            }

            // Collect the feature load info box:

            var existingInfoBar = _featureLoadInfoBar;
            // A bar appears only while the data is not yet loaded and the page supplies one;
            // otherwise any feature bar left from before is removed.
            if ((contentPage.FeatureLoadStatus != EFeatureLoadStatus.Loaded) &&
                (featureLoadInfoBar = contentPage.FeatureLoadInfoBar) != null)
            {
                _showFeatureLoadInfoBar(featureLoadInfoBar);
            }
            else if (existingInfoBar != null)
            {
                gridFeatureContent.Children.Remove(existingInfoBar);
            }

            // Status values without a case leave the frame as it is.
            switch (contentPage.FeatureLoadStatus)
            {
                case EFeatureLoadStatus.Loading:

                    // Loading only logs, since the overlay was shown above; the next status change
                    // event runs this method again.
                    ApplicationInsights.TrackTrace("Loading " + featureType + " feature data.", SeverityLevel.Information);
                    break;

                case EFeatureLoadStatus.Loaded:

                    ApplicationInsights.TrackTrace("Loaded " + featureType + " feature data.", SeverityLevel.Information);

                    // The page is made visible again after having been collapsed while its data
                    // loaded.
                    contentPage.PageVisibility = Visibility.Visible;

                    var selectedFeatureItem = FeatureListItems.FeatureList.FirstOrDefault(x => x.FeatureType == contentPage.FeatureType);
                    // Navigating again to the feature's page type replaces the loading overlay,
                    // passing the Android client as parameter.
                    if (featureContentFrame.Navigate(selectedFeatureItem?.FeaturePageType, App.AndroidClient)) // Pass Android client as parameter.
                    {
                        ApplicationInsights.TrackPageView(featureType + "FeaturePage");
                    }
                    else
                    {
                        ApplicationInsights.TrackTrace("Failed to navigate to feature.", SeverityLevel.Error, new Dictionary<string, string> { { "Fail Reason", "FeatureContentFrame.Navigate() returned false." }, { "Feature", featureType } });
                    }

                    break;

                // Unloaded hooks the status and info bar events and starts the load on a
                // thread-pool thread; the await finishes when LoadFeatureData returns.
                case EFeatureLoadStatus.Unloaded:

                    // Hook up the status changed event handler:

                    await Task.Run(() =>
                    {
                        contentPage.OnFeatureLoadStatusChanged += _contentPage_OnFeatureLoadStatusChanged;
                        contentPage.OnFeatureLoadInfoBarChanged += _contentPage_OnFeatureLoadInfoBarChanged;
                        ((IFeaturePage)contentPage).LoadFeatureData(App.AndroidClient);
                    });

                    break;

                case EFeatureLoadStatus.Error:

                    ApplicationInsights.TrackEvent("Error loading " + featureType);
                    // Visibility is restored first so the page is not left collapsed once the
                    // error page replaces it.
                    contentPage.PageVisibility = Visibility.Visible;

                    // The error page gets the feature title as its parameter.
                    featureContentFrame.Navigate(typeof(FeatureLoadErrorPage), contentPage.PageTitle);
                    break;

                case EFeatureLoadStatus.EmptyData:

                    ApplicationInsights.TrackTrace("No " + featureType + " feature data found.", SeverityLevel.Warning, new Dictionary<string, string> { });

                    // The no-contents page gets the same title parameter as the error page.
                    featureContentFrame.Navigate(typeof(FeatureNoContentsPage), contentPage.PageTitle);
                    break;
            }
        }

        /// <summary>
        /// Ignores null values and any feature other than SelectedFeature, so a background load
        /// finishing after the user switches away does not replace the current page.
        /// </summary>
        private async void _contentPage_OnFeatureLoadStatusChanged(object sender, EDeviceFunctionality? e)
        {
            if (e.HasValue && e == SelectedFeature && sender is FeaturePage featurePage)
            {
                await _updateFeatureContainerContentAsync(featurePage);
            }
        }

        /// <summary>
        /// Applies the same SelectedFeature filter and ignores pages that are already loaded or
        /// have no bar.
        /// </summary>
        private void _contentPage_OnFeatureLoadInfoBarChanged(object sender, EventArgs e)
        {
            if (sender is not FeaturePage contentPage ||
                contentPage.FeatureLoadInfoBar == null)
                return;

            InfoBar featureLoadInfoBar = contentPage.FeatureLoadInfoBar;

            if (contentPage.FeatureType == SelectedFeature && contentPage.FeatureLoadStatus != EFeatureLoadStatus.Loaded)
            {
                _showFeatureLoadInfoBar(featureLoadInfoBar);
            }
        }

        // Puts the bar in place of any other feature's bar, at the bottom centre of the content.
        private void _showFeatureLoadInfoBar(InfoBar featureLoadInfoBar)
        {
            // Compares references, so calling again with the bar already in place only re-applies
            // layout and open state.
            var existingInfoBar = _featureLoadInfoBar;
            if (existingInfoBar != featureLoadInfoBar)
            {
                if (existingInfoBar != null) gridFeatureContent.Children.Remove(existingInfoBar);
                gridFeatureContent.Children.Add(featureLoadInfoBar);
            }

            featureLoadInfoBar.HorizontalAlignment = HorizontalAlignment.Center;
            featureLoadInfoBar.VerticalAlignment = VerticalAlignment.Bottom;
            featureLoadInfoBar.Margin = new Thickness(20, 20, 20, 20);
            // Stays closed while settings or activation fill the frame, even though the bar is in
            // the grid.
            featureLoadInfoBar.IsOpen = _canShowFeatureLoadInfoBar;
        }

        /// <summary>
        /// Only selects the matching menu item; the resulting SelectionChanged event carries out
        /// the navigation.
        /// </summary>
        private void _deviceIntroductionPage_OnFeatureSelected(object sender, FeatureListViewItemData e)
        {
            FeatureListViewItemData selectedFeatureItem = (featureNavigationView.MenuItemsSource as List<FeatureListViewItemData>)?.FirstOrDefault(x => x.FeatureType == e.FeatureType);

            if (selectedFeatureItem != null)
            {
                featureNavigationView.SelectedItem = selectedFeatureItem;
            }
        }

        /// <summary>
        /// Closes the box and reruns navigation for SelectedFeature, which sends the permission
        /// request again; a null SelectedFeature is logged as a failed navigation.
        /// </summary>
        private void _buttonRetryPermission_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("FeatureRetryPermissionsClicked", new Dictionary<string, string> { { "Method", "FeatureNavigationPage:_buttonRetryPermission_Click" } });

            _hidePermissionRequiredDialog();
            _navigateToFeature(SelectedFeature);
        }

        /// <summary>
        /// Any exception from building the Uri or launching it is caught, leaving success false,
        /// and the tracker is stopped either way.
        /// </summary>
        private async void _navigationItemPurchase_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            bool success = false;
            ApplicationInsights.TrackEvent("Purchase - Direct");
            object d = ApplicationInsights.StartDependencyTracker(
                "URL",
                "braromex",
                Strings.PurchaseUrl);

            try
            {
                success = await Launcher.LaunchUriAsync(new Uri(Strings.PurchaseUrl));
            }
            catch (Exception)
            {
            }

            ApplicationInsights.StopDependencyTracker(d, success);
        }

        /// <summary>
        /// The event is raised before music is stopped, and the stop happens only if the Music
        /// feature was ever opened here.
        /// </summary>
        private void _naviagtionItemDisconnect_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("DisconnectDeviceClicked");

            OnDeviceDisconnectClicked?.Invoke(this, EventArgs.Empty);

            if (_loadedFeatures.Contains(EDeviceFunctionality.Music))
            {
                MusicPlayback.Instance.Stop();
            }
        }

        /// <summary>
        /// Returns early when settings is already showing; if Navigate returns false, nothing else
        /// changes.
        /// </summary>
        private void _naviagtionItemSettings_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // Prevent navigating to the SP frame if it's already loaded:
            if (featureContentFrame.Content is DroidTransferSettingsPage) return;

            ApplicationInsights.TrackEvent("SettingsClickedInFeatureNavigation");

            if (!featureContentFrame.Navigate(typeof(DroidTransferSettingsPage), sender, new DrillInNavigationTransitionInfo())) return;

            // Swaps the intro page for the frame, as a feature selection does.
            featureContentFrame.Visibility = Visibility.Visible;
            deviceIntroPage.Visibility = Visibility.Collapsed;

            // Detach then attach keeps a single activation handler on the settings page.
            if (featureContentFrame.Content is IActivatablePage ap)
            {
                ap.OnActivationComplete -= _activationPage_OnActivationComplete;
                ap.OnActivationComplete += _activationPage_OnActivationComplete;
            }

            // Clearing the selection raises SelectionChanged with a null item, which returns at
            // its first check.
            featureNavigationView.SelectedItem = null; // Deselect any selected feature in the NavigationView
            if (_featureLoadInfoBar != null)
                _featureLoadInfoBar.IsOpen = false;
        }

        #region Hook up for MS Store for licensing:

        /// <summary>
        /// Reads "purchaseurl" from app resources; an empty value skips the launch and the tracker
        /// is stopped with false.
        /// </summary>
        private static async void _visitPurchasePage()
        {
            string? urlToVisitForPurchace = _getApplicationStringResource("purchaseurl");

            bool success = false;
            object d = ApplicationInsights.StartDependencyTracker(
                "URL",
                "braromex",
                urlToVisitForPurchace ?? "");

            if (!string.IsNullOrEmpty(urlToVisitForPurchace))
            {
                Uri purchaseUri = new Uri(urlToVisitForPurchace);
                success = await Launcher.LaunchUriAsync(purchaseUri);
            }

            ApplicationInsights.StopDependencyTracker(d, success);
        }

        /// <summary>
        /// Fire-and-forget: the async void helper continues after this handler returns.
        /// </summary>
        private void _buttonVisitWebStore_Click(object sender, RoutedEventArgs e)
        {
            _visitPurchasePage();
        }

        /// <summary>
        /// Opens the settings page at its activation section.
        /// </summary>
        private void _navigationItemActivate_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            // The settings handler returns early when settings already shows, yet the activation
            // section is still opened below.
            _naviagtionItemSettings_Tapped(sender, e);
            if (featureContentFrame.Content is DroidTransferSettingsPage settingsPage)
                settingsPage.NavigateToActivationPage();
        }

        /// <summary>
        /// Same path as the activate item.
        /// </summary>
        private void _textBlockDNAClickToActivate_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            _navigationItemActivate_Tapped(sender, e);
        }

        /// <summary>
        /// Only records the click.
        /// </summary>
        private async void _buttonMSStoreInAppPurchase_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent("PurchaseButtonClicked - MSAS");
            await Task.CompletedTask;
        }

        #endregion Hook up for MS Store for licensing:

        #region Helper methods

        /// <summary>
        /// A missing or non-string resource gives an empty string, as does any exception from the
        /// lookup, so callers check for empty rather than null.
        /// </summary>
        private static string _getApplicationStringResource(string key)
        {
            try
            {
                return App.Current.Resources[key] as string ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        #endregion Helper methods

        /// <summary>
        /// Saved on every close; OnNavigatedTo reads it back only for licensed users.
        /// </summary>
        private void _featureNavigationView_PaneClosed(NavigationView sender, object args)
        {
            ApplicationData.Current.LocalSettings.Values["Window-PaneOpen"] = false;

        }

        /// <summary>
        /// Counterpart of the pane-closed handler, storing true.
        /// </summary>
        private void _featureNavigationView_PaneOpened(NavigationView sender, object args)
        {
            ApplicationData.Current.LocalSettings.Values["Window-PaneOpen"] = true;
        }

        private void _featureNavigationPage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
