/*
 * Shows a connected Android device's details on a page and raises OnFeatureSelected when a feature
 * button is clicked. The constructor subscribes to DeviceInformationStore and fills the text
 * blocks from its current DeviceInformation. It then asks the device for its battery charge on a
 * background task and posts the result back through the dispatcher queue. An assigned trial
 * InfoBar adjusts the right margin of the private-communication notice whenever the bar opens or
 * closes.
 */
using droid_transfer.Properties;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.droidtransfer.features;
using was.logging;

namespace droid_transfer.DeviceContent
{
    public sealed partial class DeviceIntroductionPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        private InfoBar _trialInfoBar;
        /// <summary>
        /// The setter unregisters the previous bar's callback before swapping, so only the current
        /// bar changes the margin; assigning the same instance does nothing.
        /// </summary>
        public InfoBar TrialInfoBar
        {
            get => _trialInfoBar;
            set
            {
                if (_trialInfoBar == value)
                    return;

                _trialInfoBar?.UnregisterPropertyChangedCallback(InfoBar.IsOpenProperty, _trialInfoBar_IsOpenChangedCallbackToken);

                _trialInfoBar = value;

                if (_trialInfoBar is not null)
                    _trialInfoBar_IsOpenChangedCallbackToken = _trialInfoBar.RegisterPropertyChangedCallback(InfoBar.IsOpenProperty, _trialInfoBar_IsOpenChanged);
            }
        }
        /// <summary>
        /// Token from RegisterPropertyChangedCallback, kept so the old bar can be unregistered
        /// later.
        /// </summary>
        private long _trialInfoBar_IsOpenChangedCallbackToken;
        private void _trialInfoBar_IsOpenChanged(DependencyObject sender, DependencyProperty dp)
        {
            // Drops callbacks from a bar that is no longer the assigned one.
            if (sender is not InfoBar infoBar || infoBar != _trialInfoBar)
                return;

            var m = textBlockPrivateCommunicationNotice.Margin;

            if (infoBar.IsOpen)
            {
                // The bar's width isn't final before it loads, so this waits for Loaded, which
                // calls this method again.
                if (!infoBar.IsLoaded)
                {
                    infoBar.Loaded += _trialInfoBar_Loaded;
                    return;
                }

                // Example: width 400 and left margin 20 give a right margin of 420; a NaN or zero
                // width falls back to 600.
                m.Right = !double.IsNaN(infoBar.ActualWidth) && infoBar.ActualWidth != 0
                    ? infoBar.ActualWidth + infoBar.Margin.Left
                    : 600;
            }
            else
            {
                m.Right = 120;
            }

            textBlockPrivateCommunicationNotice.Margin = m;
        }
        private void _trialInfoBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is not InfoBar infoBar)
                return;

            // Unsubscribes so that later loads don't run the margin update again.
            infoBar.Loaded -= _trialInfoBar_Loaded;

            _trialInfoBar_IsOpenChanged(infoBar, InfoBar.IsOpenProperty);
        }

        public event EventHandler<FeatureListViewItemData> OnFeatureSelected;

        public DeviceIntroductionPage()
        {
            InitializeComponent();
            DeviceInformationStore.DeviceInformationChanged += _deviceInformationStore_DeviceInformationChanged;
            _updateDeviceInfo();
            itemRepeaterItems.ItemsSource = FeatureListItems.FeatureList;
        }

        private void _deviceInformationStore_DeviceInformationChanged(object sender, DeviceInformation e)
        {
            _updateDeviceInfo();
        }

        private void _updateDeviceInfo()
        {
            // Without a client, nothing is filled in and the panels keep their visibility.
            if (App.AndroidClient == null)
                return;

            var deviceInformation = DeviceInformationStore.DeviceInformation;

            spObtainingDeviceInfo.Visibility = Visibility.Collapsed;
            // A missing DeviceInformation or a missing field shows "-".
            tbFirmwareVersion.Text = deviceInformation?.AndroidVersion ?? "-";
            tbModel.Text = _formatModel(deviceInformation) ?? "-";
            tbSerialNumber.Text = deviceInformation?.SerialNumber ?? "-";
            tbResolution.Text = deviceInformation?.Resolution ?? "-";
            // A helper version of zero or less shows "-".
            tbCompanionVersion.Text = AndroidClient.HelperVersion > 0 ? $"{AndroidClient.HelperVersion}" : "-";
            spDeviceInfo.Visibility = Visibility.Visible;

            _updateBatteryInfo();
        }

        private void _updateBatteryInfo()
        {
            try
            {
                AndroidClient androidClient = App.AndroidClient;
                if (androidClient == null)
                    return;

                // The request runs off the UI thread, so the text block is only set through
                // DispatcherQueue.
                Task.Run(async () =>
                {
                    BatteryInformation batteryInformation = null;
                    AndroidResponse response = await androidClient.SendAsync(new AndroidRequest("device.batterycharge"),
                        RequestMode.System);
                    // The result is used only for a successful response whose object is
                    // BatteryInformation; otherwise the battery text stays as it was.
                    if (response?.Status == true && response.responseObject is BatteryInformation)
                        batteryInformation = response.responseObject as BatteryInformation;
                    if (batteryInformation != null)
                        DispatcherQueue.TryEnqueue(() =>
                        {
                            // Example: level 80 while plugged in gives "80%" followed by the
                            // Charging string with spaces around it; level 100 or unplugged gives
                            // just the percentage.
                            tbBatteryLevel.Text =
                                $"{batteryInformation.BatteryLevel}%{((batteryInformation.PluggedIn && batteryInformation.BatteryLevel != 100) ? " " + Strings.Charging + " " : "")}";
                        });
                });
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void _featureButton_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on anything other than a button whose DataContext is a
            // FeatureListViewItemData are ignored.
            if (sender is not Button button ||
                button.DataContext is not FeatureListViewItemData feature)
                return;

            OnFeatureSelected?.Invoke(this, feature);
        }

        private static string _formatModel(DeviceInformation deviceInformation)
        {
            if (deviceInformation == null)
                return null;

            // Example: manufacturer A and model B give "A / B"; if only one is present, that one
            // is returned; if neither is, the result is null and is shown as "-".
            return string.IsNullOrWhiteSpace(deviceInformation.Manufacturer) 
                ? string.IsNullOrWhiteSpace(deviceInformation.Model) ? null : deviceInformation.Model
                : string.IsNullOrWhiteSpace(deviceInformation.Model) ? deviceInformation.Manufacturer : deviceInformation.Manufacturer + " / " + deviceInformation.Model;
        }
    }
}
