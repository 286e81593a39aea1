/*
 * Shows a Wi-Fi pairing panel. When the static AndroidClient.OnNetworkAdaptersChanged event fires,
 * the handler moves onto the control's dispatcher queue and does one of two things: it shows a
 * no-connection border, or it renders a QR code for an app-store link that carries the active
 * adapter's IP address. IPAddress and AdapterName are bound through DataContext = this, and their
 * change notifications are posted to the dispatcher queue. When the event lists more than one
 * adapter, the handler builds a flyout of toggle items for buttonChangeNetwork. Choosing an item
 * disconnects App.AndroidClient and sets its preferred adapter, and this control redraws only when
 * the next adapter-change event arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Dispatching;
using WinRT;
using Microsoft.UI.Xaml.Media.Imaging;
using was.android.communication.client;
using QRCoder;
using static QRCoder.QRCodeGenerator;

namespace droid_transfer.DeviceConnection
{
    public sealed partial class IPAddressQRCodeUserControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public string IPAddress
        {
            get => _ipAddress;
            private set
            {
                _ipAddress = value;
                if (PropertyChanged != null)
                {
                    // The notification is posted to the dispatcher queue so listeners run on the
                    // UI thread, even though the adapter-change handler also assigns this outside
                    // the queue. If DispatcherQueue is null, the field still changes but no
                    // notification is sent.
                    DispatcherQueue?.TryEnqueue(new DispatcherQueueHandler(() => PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(IPAddress)))));
                }
            }
        }
        public string AdapterName
        {
            get => _adapterName;
            private set
            {
                _adapterName = value;
                if (PropertyChanged != null)
                {
                    // The queued args carry only the property name, so a binding reads whatever
                    // value is current when the callback runs, not the value at the time of
                    // assignment.
                    DispatcherQueue?.TryEnqueue(new DispatcherQueueHandler(() => PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(AdapterName)))));
                }
            }
        }
        public bool? ShowNetworkDetails
        {
            get => _showNetworkDetails; set
            {
                _showNetworkDetails = value;
                // Raised synchronously on the setter's thread, without the dispatcher hop used by
                // IPAddress and AdapterName.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowNetworkDetails)));
            }
        }
        public bool? ShowQRCode
        {
            get => _showQRCode;
            set
            {
                _showQRCode = value;
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(ShowQRCode)));
            }
        }
        /// <inheritdoc/>
        public new event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Both flags default to true, so network details and the QR code show until something sets
        /// them otherwise.
        /// </summary>
        private bool? _showNetworkDetails = true;
        private bool? _showQRCode = true;
        private MenuFlyout? _contextMenu;
        private string? _ipAddress;
        private string? _adapterName;

        /// <summary>
        /// The adapter last rendered into the QR code; it is passed as the checked entry when the
        /// flyout is built.
        /// </summary>
        private NetworkAdapterSummary? _networkAdapter;

        /// <summary>Setup the UserControl and connect the AndroidClient's eventhandler for when new Adapters are availables
        /// (this gets raised when UDP recieves a message by the mobile device) </summary>
        public IPAddressQRCodeUserControl()
        {
            // Bindings in the XAML resolve against this control's own properties.
            this.DataContext = this;
            this.InitializeComponent();
            // This is a static event, so each instance of the control attaches its own handler.
            AndroidClient.OnNetworkAdaptersChanged += _androidClient_OnNetworkAdaptersChanged;
        }

        /// <summary>Handles the raise network adapter changes and acts accordingly. If only one adapter is present it will show that one with a QR code,
        /// if more than one then draw the context menu and power the fly out menu. When no connection is present on the test windows machines it crashed, hence the null check.</summary>
        private void _androidClient_OnNetworkAdaptersChanged(object? sender, NetworkAdapterEventArgs e)
        {
            // Cleared right away on the raising thread, before the queued UI work runs. Bound text
            // goes blank until the new adapter is shown, and stays blank when none is available.
            IPAddress = "";
            AdapterName = "";

            DispatcherQueue?.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                // Null event args, a null adapter or a null IP address all count as having no
                // network.
                if (e?.Adapter?.AdapterIPAddress == null) //No network connection available
                {
                    borderNoWifiConnection.Visibility = Visibility.Visible;
                    stackPanelNetworkAdapterDisplay.Visibility = Visibility.Collapsed;
                }
                else
                {
                    borderNoWifiConnection.Visibility = Visibility.Collapsed;
                    stackPanelNetworkAdapterDisplay.Visibility = Visibility.Visible;
                    borderWorking.Visibility = Visibility.Collapsed;
                    _networkAdapter = e.Adapter;
                    QRCodeGenerator qrGenerator = new QRCodeGenerator();
                    string text = $"https://play.google.com/store/apps/details?id=was.android.transfercompanion&ip={_networkAdapter.AdapterIPAddress.ToString()}";
                    // Error-correction level Q lets the code be read with part of it obscured, at
                    // the cost of a denser symbol.
                    QRCodeData qrData = qrGenerator.CreateQrCode(text, ECCLevel.Q); //Create the QR Code
                    QRCode qrCode = new QRCode(qrData);
                    System.Drawing.Bitmap qrCodeImage;
                    // Dark modules use SystemAccentColor when this control's resources contain it,
                    // otherwise green; light modules are transparent so the background shows
                    // through.
                    System.Drawing.Color? qrCodeColour = null;
                    if (this.Resources.ContainsKey("SystemAccentColor"))
                    {
                        var accentColor = (Windows.UI.Color)this.Resources["SystemAccentColor"];
                        qrCodeColour = System.Drawing.Color.FromArgb(accentColor.A, accentColor.R, accentColor.G, accentColor.B);
                    }
                    // Each module is 10 pixels and quiet zones are drawn. For example, a 29-module
                    // symbol plus a 4-module border on each side gives (29 + 8) × 10 = 370 pixels
                    // square.
                    qrCodeImage = qrCode.GetGraphic(10, qrCodeColour ?? System.Drawing.Color.Green, System.Drawing.Color.Transparent, drawQuietZones: true);
                    BitmapImage qrCodeBitmap = new BitmapImage();
                    using (MemoryStream memory = new MemoryStream())
                    {
                        qrCodeImage.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                        // Save leaves the stream at its end; rewinding lets SetSource read the PNG
                        // from its first byte.
                        memory.Position = 0;
                        qrCodeBitmap.SetSource(memory.AsRandomAccessStream());
                    }
                    QrCodeImage.Source = qrCodeBitmap;
                    IPAddress = _networkAdapter.AdapterIPAddress.ToString();
                    AdapterName = _networkAdapter.Name;
                    // Example: two adapters produce a two-item flyout with the current one checked
                    // and the change button visible. A single adapter clears the flyout and hides
                    // the button.
                    if (e.Adapters.ToList().Count > 1) // Setup context flyout for changing adapter
                    {
                        _contextMenu = _createIPContextMenu(_networkAdapter, e.Adapters);
                        buttonChangeNetwork.ContextFlyout = _contextMenu;
                        buttonChangeNetwork.Visibility = Visibility.Visible;

                    }
                    else // If only a single AP is present don't show context menu buttons
                    {
                        _contextMenu = null;
                        buttonChangeNetwork.ContextFlyout = null;
                        buttonChangeNetwork.Visibility = Visibility.Collapsed;
                    }
                   stackPanelNetworkAdapterDisplay.Visibility = Visibility.Visible;
                }
            }));
        }

        /// <summary>Creates Flyout menu for network adapters</summary>
        /// <param name="active">Which IP address is currently being used </param>
        /// <param name="adapters">Networkadapters to display as menu options</param>
        /// <returns>The flyout menu</returns>
        static MenuFlyout _createIPContextMenu(NetworkAdapterSummary active, IEnumerable<NetworkAdapterSummary> adapters)
        {
            MenuFlyout options = new MenuFlyout();
            foreach(var adapter in adapters)
            {
                // Each label reads "address (name)", and Tag holds the adapter itself so the click
                // handler can recover it without parsing text.
                var radioButton = new ToggleMenuFlyoutItem()
                {
                    Text = $"{adapter.AdapterIPAddress} ({adapter.Name})",
                    Tag = adapter,

                };
                // The checked item is chosen by NetworkAdapterSummary.Equals; if no adapter equals
                // active, no item is checked.
                if (adapter.Equals(active))
                    radioButton.IsChecked = true;
                // The handler is static because it works only through App.AndroidClient and needs
                // no control instance.
                radioButton.Click += _ipContextMenuItem_Click;
                options.Items.Add(radioButton);
            }
            return options;
        }


        static private void _ipContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            NetworkAdapterSummary? item;
            // Acts only when the app client exists and the sender is a toggle item whose Tag is a
            // NetworkAdapterSummary; any other sender is ignored.
            if (App.AndroidClient != null && sender is ToggleMenuFlyoutItem menuItem && (item = menuItem.Tag as NetworkAdapterSummary) != null)
            {
                
                // Disconnects before assigning the new preferred adapter, so the switch is made
                // with no live connection.
                App.AndroidClient.Disconnect(true);
                App.AndroidClient.PreferredNetworkAdapter = item;
            }
        }

        /// <summary>
        /// Event handler for when a change network occurs
        /// </summary>
        private void buttonnChangeNetwork_Click(object sender, RoutedEventArgs e)
        {
            // ContextFlyout is null when only one adapter exists, so a click then does nothing.
            if (buttonChangeNetwork.ContextFlyout != null)
            {
                buttonChangeNetwork.ContextFlyout.ShowAt(buttonChangeNetwork);

            }
        }


    }
 }
