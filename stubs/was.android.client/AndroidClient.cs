// Replaces the client half of the maker's phone-client library (was.android.communication.client),
// which is not in the tree. Written from the callers. The connection goes to the stand-in phone
// (StandInPhone.cs) in the folder named by STANDIN_PHONE_DIR; with the variable unset nothing connects.

using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using was.android.connect.common;

namespace was.android.communication.client
{
    public enum RequestLevel
    {
        Default,
        None,
        Normal,
        NoRetries,
        WithResponse,
        ONLY_SUCCESSFUL,
        RequestMaximum
    }

    /// <summary>How a request is sent: its level and how long to wait for the answer.</summary>
    public class RequestMode
    {
        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        public RequestMode(RequestLevel level = default, TimeSpan timeout = default)
        {
            Timeout = timeout > TimeSpan.Zero ? timeout : DefaultTimeout;
        }

        /// <summary>A request the user is waiting for.</summary>
        public static RequestMode User { get; } = new(RequestLevel.Normal);
        /// <summary>A background request whose failure matters to no one.</summary>
        public static RequestMode Optional { get; } = new(RequestLevel.NoRetries);
        public static RequestMode System { get; } = new(RequestLevel.Default);

        internal TimeSpan Timeout { get; }
    }

    /// <summary>Method names of the clipboard feature.</summary>
    public static class RequestMethods
    {
        public const string ChangeSubscription = "subscription.change";
        public const string GetClipboard = "clipboard.get";
        public const string SetClipboardFromPCUI = "clipboard.set_from_pc";
    }

    public static class AndroidRequestMethods
    {
        public const string ChangeHelperSubscription = "helper.subscription.change";
    }

    public static class SubscriptionOperation
    {
        public const string Activate = "activate";
    }

    public static class DeviceInformationStore
    {
        private static DeviceInformation _deviceInformation;

        public static event EventHandler<DeviceInformation> DeviceInformationChanged;

        public static DeviceInformation DeviceInformation
        {
            get => _deviceInformation;
            set
            {
                _deviceInformation = value;
                DeviceInformationChanged?.Invoke(null, value);
            }
        }
    }

    public class NetworkAdapterSummary
    {
        public string Name { get; init; }
        public IPAddress AdapterIPAddress { get; init; }

        public override bool Equals(object obj) =>
            obj is NetworkAdapterSummary other && other.Name == Name && Equals(other.AdapterIPAddress, AdapterIPAddress);

        public override int GetHashCode() => HashCode.Combine(Name, AdapterIPAddress);
    }

    public class NetworkAdapterEventArgs : EventArgs
    {
        /// <summary>The adapter the PC listens on; null when there is no network.</summary>
        public NetworkAdapterSummary Adapter { get; init; }
        public IEnumerable<NetworkAdapterSummary> Adapters { get; init; }
    }

    public class AndroidClient
    {
        private readonly object _sync = new();
        private CancellationTokenSource _listening;

        /// <summary>The companion app's version as a number, e.g. 5.11; 0 until known.</summary>
        public static double HelperVersion { get; private set; }
        public static string HelperVersionFull { get; private set; }
        public static string DesktopVersionFull { get; set; }
        /// <summary>The phone's Android SDK level; 0 until known.</summary>
        public static int AndroidVersion { get; set; }

        /// <summary>Raised with the PC's network adapters whenever the Wi-Fi listener starts.</summary>
        public static event EventHandler<NetworkAdapterEventArgs> OnNetworkAdaptersChanged;

        public event EventHandler<bool> OnDeviceConnectionLostEvent;
        public event EventHandler OnUnsupportedClientDetectedEvent;
        public event EventHandler<Exception> OnException;
        public event EventHandler OnWifiConnectionInitiatedEvent;
        public event EventHandler<IPAddress> OnAndroidDeviceDetectedEvent;
        public event EventHandler OnDataSendStart;
        public event EventHandler OnDataSendFinish;
        public event EventHandler OnDataReceiveStart;
        public event EventHandler OnDataReceiveFinish;
        public event EventHandler OnDevicePausedNotificationReceived;
        public event EventHandler OnDeviceResumedNotificationReceived;
        public event EventHandler OnClipboardUpdated;

        public AndroidClient()
        {
        }

        internal StandInPhone Phone { get; private set; }

        public bool IsConnected => Phone != null;
        public bool IsAppClosing { get; set; }
        /// <summary>The device information the phone last reported.</summary>
        public DeviceInformation DeviceInfo { get; private set; }
        public NetworkAdapterSummary PreferredNetworkAdapter { get; set; }

        /// <summary>Takes "5.11" (or "5", "5.11.2") as the companion app's version.</summary>
        public static void SetHelperVersion(string version)
        {
            HelperVersionFull = version;
            var parts = (version ?? string.Empty).Trim().Split('.');
            var number = parts.Length > 1 ? $"{parts[0]}.{parts[1]}" : parts[0];
            HelperVersion = double.TryParse(number, global::System.Globalization.NumberStyles.Float,
                global::System.Globalization.CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        /// <summary>
        /// Sends one request and waits for the answer. A request that fails, times out or finds
        /// no connection gets a response whose Status is false.
        /// </summary>
        public async Task<AndroidResponse> SendAsync(AndroidRequest request, RequestMode mode = null)
        {
            var phone = Phone;
            if (phone == null || request?.Method == null)
                return new AndroidResponse(false);

            mode ??= RequestMode.User;
            OnDataSendStart?.Invoke(this, EventArgs.Empty);
            var answer = Task.Run(() => phone.Answer(request.Method, request.Parameters));
            OnDataSendFinish?.Invoke(this, EventArgs.Empty);
            OnDataReceiveStart?.Invoke(this, EventArgs.Empty);
            try
            {
                var response = await answer.WaitAsync(mode.Timeout).ConfigureAwait(false);
                if (response.Status && response.responseObject is DeviceInformation deviceInformation)
                    DeviceInfo = deviceInformation;
                if (phone.TakeClipboardChange())
                    OnClipboardUpdated?.Invoke(this, EventArgs.Empty);
                return response;
            }
            catch (TimeoutException)
            {
                return new AndroidResponse(false);
            }
            catch (Exception exception)
            {
                OnException?.Invoke(this, exception);
                return new AndroidResponse(false);
            }
            finally
            {
                OnDataReceiveFinish?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Listens on the local network until a phone connects, or until another listener or a
        /// USB connection takes over. The stand-in phone, when STANDIN_PHONE_DIR is set and the PC
        /// has a network adapter, connects at once: the Wi-Fi connection is reported, then the
        /// device's address (the stand-in runs on this PC: the adapter's own address).
        /// </summary>
        public async Task ListenOnLocalNetworkAsync()
        {
            var listening = new CancellationTokenSource();
            lock (_sync)
            {
                _listening?.Cancel();
                _listening = listening;
            }

            var adapters = GetNetworkAdapters();
            var adapter = adapters.FirstOrDefault(a => a.Equals(PreferredNetworkAdapter)) ?? adapters.FirstOrDefault();
            OnNetworkAdaptersChanged?.Invoke(this, new NetworkAdapterEventArgs { Adapter = adapter, Adapters = adapters });

            if (IsConnected)
                return;

            var phone = adapter == null ? null : StandInPhone.Open();
            if (phone == null)
            {
                try { await Task.Delay(Timeout.Infinite, listening.Token).ConfigureAwait(false); }
                catch (OperationCanceledException) { }
                return;
            }

            if (!Connect(phone))
                return;
            OnWifiConnectionInitiatedEvent?.Invoke(this, EventArgs.Empty);
            OnAndroidDeviceDetectedEvent?.Invoke(this, adapter.AdapterIPAddress);
        }

        /// <summary>Connects over the ports ADB forwards from the phone (USB); true once connected.</summary>
        public Task<bool> AttemptLoopbackConnect()
        {
            if (IsConnected)
                return Task.FromResult(true);
            var phone = StandInPhone.Open();
            return Task.FromResult(phone != null && Connect(phone));
        }

        /// <summary>A USB connection is under way: the Wi-Fi listener stops.</summary>
        public void InformADBNotificationConnectionRequest()
        {
            lock (_sync)
            {
                _listening?.Cancel();
                _listening = null;
            }
        }

        /// <summary>Ends the connection and reports the loss; unexpected unless the user asked for it.</summary>
        public void Disconnect(bool userRequested)
        {
            lock (_sync)
            {
                if (Phone == null)
                    return;
                Phone = null;
            }
            DeviceInfo = null;
            HelperVersion = 0;
            HelperVersionFull = null;
            AndroidVersion = 0;
            OnDeviceConnectionLostEvent?.Invoke(this, !userRequested);
        }

        private bool Connect(StandInPhone phone)
        {
            lock (_sync)
            {
                if (Phone != null)
                    return false;
                Phone = phone;
                _listening?.Cancel();
                _listening = null;
                return true;
            }
        }

        private static List<NetworkAdapterSummary> GetNetworkAdapters()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .SelectMany(n => n.GetIPProperties().UnicastAddresses
                        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(a => new NetworkAdapterSummary { Name = n.Name, AdapterIPAddress = a.Address }))
                    .ToList();
            }
            catch (NetworkInformationException)
            {
                return [];
            }
        }
    }
}
