using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace was.azure.applicationinsights
{
    public static class ApplicationInsights
    {
        public static bool AllowAnalytics { get; set; } = true;
        public static bool AllowCrashes { get; set; } = true;
        public static bool IsMSAppStore { get; set; } = false;

        private static readonly Dictionary<string, ApplicationInsightsOccurrence> _exceptionOccurrences = new();
        private static readonly Dictionary<string, ApplicationInsightsOccurrence> _eventOccurrences = new();
        private static readonly Dictionary<string, ApplicationInsightsOccurrence> _pageViewOccurrences = new();
        private static readonly Dictionary<string, ApplicationInsightsOccurrence> _metricOccurrences = new();
        private static readonly Dictionary<string, ApplicationInsightsOccurrence> _traceOccurrences = new();
        private static TelemetryConfiguration? _telemetryConfig = null;
        private static TelemetryClient? _telementryClient = null;
        private static CancellationTokenSource? _cancellationTokenSource = null;
        private static Timer? _watchdogTimer = null;
        private static string? _azureServerUrlString = null;


        /// <summary>
        /// Creates the telemetry client from the provided Application Insights connection string.
        /// Nothing is created when analytics are disallowed, the connection string holds no ingestion endpoint,
        /// or the ingestion endpoint cannot be reached.
        /// </summary>
        /// <param name="connectionString"></param>
        public static void Initializer(string connectionString)
        {
            if (!AllowAnalytics)
            {
                return;
            }

            var azureServerUrl = _extractAzureServerUrl(connectionString);
            if (azureServerUrl == null)
            {
                return;
            }
            // This must be stored before _isInternetAvailable runs, because that method pings this
            // host and returns false while it is null.
            _azureServerUrlString = azureServerUrl;

            // If the ping fails, no client is created. Every Track call then returns early for the
            // rest of the process, unless Initializer is called again.
            if (!_isInternetAvailable())
            {
                return;
            }

            try
            {
                _telemetryConfig = TelemetryConfiguration.CreateDefault();
                _telemetryConfig.ConnectionString = connectionString;
                _telementryClient = new TelemetryClient(_telemetryConfig);
                // Each Initializer call gets a new session id, so one app run is one session.
                _telementryClient.Context.Session.Id = Guid.NewGuid().ToString();
                _telementryClient.Context.Component.Version = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
                _telementryClient.Context.Device.OperatingSystem = RuntimeInformation.OSDescription;
                _telementryClient.Context.Device.Id = Environment.MachineName;
                _telementryClient.Context.GlobalProperties["Language"] = CultureInfo.CurrentCulture.Name;
                _telementryClient.Context.GlobalProperties["Application Source"] = IsMSAppStore ? "MSStore" : "Direct";
                // An empty id means the hardware lookup failed. User.Id is then left at the SDK
                // default.
                var userId = UniqueMachineId.GetUniqueID();
                if (!String.IsNullOrEmpty(userId))
                {
                    _telementryClient.Context.User.Id = userId;
                }

                // The first callback fires immediately and then every 40 seconds, each sending a
                // "watchdog" metric through the client. The timer is disposed only by CloseAsync.
                _watchdogTimer = new Timer(ConnectionSocketWatchdogKick, null, 0, 40000);
            }
            catch (Exception ex)
            {
                // Clearing the client makes every Track method a no-op after a partial setup
                // failure.
                Console.WriteLine(ex.ToString());
                _telementryClient = null;
            }
        }

        /// <summary>
        /// Track some metric to keep TCP connections alive
        /// </summary>
        /// <param name="state"></param>
        public static void ConnectionSocketWatchdogKick(object? state)
        {
            try
            {
                _telementryClient?.TrackMetric("watchdog", 1);
            }
            catch (Exception)
            {
                // Don't break anything
            }
        }

        /// <summary>
        /// Track unhandled exceptions
        /// If it's not unhandled, use 'TrackTrace(string message, SeverityLevel severityLevel = SeverityLevel.Information, Dictionary<string, string>? properties = null)'
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="properties"></param>
        public static void TrackException(Exception ex, Dictionary<string, string>? properties = null)
        {
            Debug.WriteLine(ex.ToString());
            // Only AllowCrashes is checked here. Exceptions are still sent when AllowAnalytics is
            // turned off after initialisation.
            if (_telementryClient is null || !AllowCrashes)
            {
                return;
            }

            try
            {
                var exceptionTelemetry = new ExceptionTelemetry(ex);
                if (properties is not null)
                {
                    foreach (var prop in properties)
                    {
                        // A caller-supplied "StackTrace" entry is dropped so that it cannot
                        // replace the real stack trace written below.
                        if (prop.Key == "StackTrace")
                        {
                            continue;
                        }
                        exceptionTelemetry.Properties[prop.Key] = prop.Value;
                    }
                }
                exceptionTelemetry.Properties["Source"] = ex.Source;
                // Line breaks become '*' so the whole trace fits in one property value.
                var stackTrace = ex.StackTrace?.ReplaceLineEndings("*");
                if (stackTrace is not null) exceptionTelemetry.Properties["StackTrace"] = stackTrace;
                if (ex.InnerException is not null)
                {
                    exceptionTelemetry.Properties["InnerExceptionMessage"] = ex.InnerException.Message;
                    exceptionTelemetry.Properties["InnerExceptionStackTrace"] = ex.InnerException.StackTrace?.ReplaceLineEndings("*");
                    exceptionTelemetry.Properties["InnerExceptionSource"] = ex.InnerException.Source;
                }

                _telementryClient.TrackException(exceptionTelemetry);
            }
            catch (Exception iex)
            {
                Console.WriteLine(iex.ToString());
            }
        }
        public static void TrackException(ApplicationInsightsLimit limit, Exception ex, Dictionary<string, string>? properties = null)
        {
            // Without a key, all exceptions of the same type share one record. Each telemetry kind
            // has its own dictionary, so equal keys across kinds are counted separately.
            if (_shouldTrackInsight(limit.Key ?? ex.GetType().Name, limit, _exceptionOccurrences))
                TrackException(ex, properties);
        }

        /// <summary>
        /// Track something user-space that occurs - any page you navigate to or Modal that pops up would need to call this with a different event name
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="properties"></param>
        public static void TrackEvent(string eventName, Dictionary<string, string>? properties = null)
        {
            if (_telementryClient is null || !AllowAnalytics)
            {
                return;
            }

            try
            {
                var evt = new EventTelemetry(eventName);
                if (properties is not null)
                {
                    foreach (var prop in properties)
                    {
                        evt.Properties[prop.Key] = prop.Value;
                    }
                }
                _telementryClient.TrackEvent(evt);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        public static void TrackEvent(ApplicationInsightsLimit limit, string eventName, Dictionary<string, string>? properties = null)
        {
            if (_shouldTrackInsight(limit.Key ?? eventName, limit, _eventOccurrences))
                TrackEvent(eventName, properties);
        }

        /// <summary>
        /// This will track some event at some code location or navigation to somewhere (i.e. "Navigating to page X") - this is thought of differently in Insights to a TrackEvent, events are what the user is doing around the app
        /// </summary>
        /// <param name="pageName"></param>
        /// <param name="properties"></param>
        public static void TrackPageView(string pageName, Dictionary<string, string>? properties = null)
        {
            if (_telementryClient is null || !AllowAnalytics)
            {
                return;
            }

            try
            {
                var pageView = new PageViewTelemetry(pageName);
                if (properties is not null)
                {
                    foreach (var prop in properties)
                    {
                        pageView.Properties[prop.Key] = prop.Value;
                    }
                }
                _telementryClient.TrackPageView(pageView);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        public static void TrackPageView(ApplicationInsightsLimit limit, string pageName, Dictionary<string, string>? properties = null)
        {
            if (_shouldTrackInsight(limit.Key ?? pageName, limit, _pageViewOccurrences))
                TrackPageView(pageName, properties);
        }

        /// <summary>
        /// This will track some memory or performance related event - there is a special thing I thnk in the portal for this type of data
        /// </summary>
        /// <param name="metricName"></param>
        /// <param name="value"></param>
        /// <param name="properties"></param>
        public static void TrackMetric(string metricName, double value, Dictionary<string, string>? properties = null)
        {
            if (_telementryClient is null || !AllowAnalytics)
            {
                return;
            }

            try
            {
                var metric = new MetricTelemetry(metricName, value)
                {
                    Timestamp = DateTime.Now,
                };
                if (properties is not null)
                {
                    foreach (var prop in properties)
                    {
                        metric.Properties[prop.Key] = prop.Value;
                    }
                }
                _telementryClient.TrackMetric(metric);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        public static void TrackMetric(ApplicationInsightsLimit limit, string metricName, double value, Dictionary<string, string>? properties = null)
        {
            if (_shouldTrackInsight(limit.Key ?? metricName, limit, _metricOccurrences))
                TrackMetric(metricName, value, properties);
        }

        /// <summary>
        /// This allows you to trace a thing which is handled, perhaps in a 'catch' or error state
        /// This is deprioritized in App Insights from what I can tell
        /// </summary>
        /// <param name="message"></param>
        /// <param name="severityLevel"></param>
        /// <param name="properties"></param>
        public static void TrackTrace(string message, SeverityLevel severityLevel = SeverityLevel.Information, Dictionary<string, string>? properties = null)
        {
            if (_telementryClient is null || !AllowAnalytics)
            {
                return;
            }

            try
            {
                // This cast relies on SeverityLevel having the same numeric values as the SDK
                // enum.
                var traceEvt = new TraceTelemetry(message, (Microsoft.ApplicationInsights.DataContracts.SeverityLevel)severityLevel);
                if (properties is not null)
                {
                    foreach (var prop in properties)
                    {
                        traceEvt.Properties[prop.Key] = prop.Value;
                    }
                }
                _telementryClient.TrackTrace(traceEvt);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }
        public static void TrackTrace(ApplicationInsightsLimit limit, string message, SeverityLevel severityLevel = SeverityLevel.Information, Dictionary<string, string>? properties = null)
        {
            // The default key combines severity and message, so the same text at two levels is
            // limited independently.
            if (_shouldTrackInsight(limit.Key ?? $"{severityLevel}::{message}", limit, _traceOccurrences))
                TrackTrace(message, severityLevel, properties);
        }

        /// <summary>
        /// Create a dependency tracker for a downstream system (things like a network or database call, specifically meant for things that are external resources)
        /// StopDependencyTracker(dependencyTelemetryObject) must be called on return from the tracked item
        /// </summary>
        /// <param name="dependencyTypeName"></param>
        /// <param name="target"></param>
        /// <param name="dependencyName"></param>
        /// <param name="dependencyData"></param>
        /// <param name="properties"></param>
        /// <returns></returns>
        public static object? StartDependencyTracker(string dependencyTypeName, string target, string dependencyName, string dependencyData = "", Dictionary<string, string>? properties = null)
        {
            if (_telementryClient is null || !AllowAnalytics)
            {
                return null;
            }

            DependencyTelemetry? dependency = null;

            try
            {
                // Id is set to dependencyName, so concurrent calls with the same name share an id.
                dependency = new DependencyTelemetry(dependencyTypeName, target, dependencyName, dependencyData)
                {
                    Id = dependencyName,
                };
                if (properties is not null)
                {
                    foreach (var prop in properties)
                    {
                        dependency.Properties[prop.Key] = prop.Value;
                    }
                }
                // Start records the begin time. Duration is computed by Stop in
                // StopDependencyTracker.
                dependency.Start();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                return null;
            }

            return dependency;
        }
        public static void StopDependencyTracker(object? dependencyTelemetryObject, bool success = true)
        {
            // If analytics are disabled between start and stop, the started dependency is never
            // sent.
            if (_telementryClient is null || !AllowAnalytics || dependencyTelemetryObject is null)
            {
                return;
            }

            try
            {
                // Objects other than DependencyTelemetry are silently ignored.
                if (dependencyTelemetryObject is DependencyTelemetry dependency)
                {
                    dependency.Stop();
                    dependency.Success = success;
                    _telementryClient.TrackDependency(dependency);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Must call this on close of the app to ensure any outstanding telemetry events are flushed
        /// </summary>
        /// <returns></returns>
        public static async Task CloseAsync()
        {
            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                if (_telementryClient != null)
                {
                    if (_isInternetAvailable())
                    {
                        // The flush is skipped when the ping fails, and the configuration is still
                        // disposed, so buffered items are dropped in that case. The token source
                        // is never cancelled here.
                        await _telementryClient.FlushAsync(_cancellationTokenSource.Token);
                    }
                    _telemetryConfig?.Dispose();
                    _watchdogTimer?.Dispose();
                    // After close, the client is null and later Track calls are ignored until
                    // Initializer runs again.
                    _telementryClient = null;
                }
            }
            catch (Exception iex)
            {
                Console.WriteLine(iex.ToString());
            }
        }


        // Private support functions

        /// <summary>
        /// Extract the server URL from the connection string
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private static string? _extractAzureServerUrl(string connectionString)
        {
            var integrationStart = connectionString.IndexOf("IngestionEndpoint=https://");
            if (integrationStart == -1)
            {
                return null;
            }

            integrationStart += 26;
            connectionString = connectionString[integrationStart..];

            // The endpoint ends at the next ';', or at the end of the string when it is the
            // last pair.
            var endOfUrlIndex = connectionString.IndexOf(';');
            if (endOfUrlIndex == -1)
            {
                endOfUrlIndex = connectionString.Length;
            }

            // The trailing '/' is trimmed so that the bare host name can be passed to Ping. An
            // empty remainder counts as no endpoint.
            connectionString = connectionString[..endOfUrlIndex].TrimEnd('/');
            return connectionString.Length > 0 ? connectionString : null;
        }

        /// <summary>
        /// Ping the AI server to check if we have internet - this has some expectation that we can create a socket
        /// connection to the AI server, Azure Web pings should be accessible
        /// </summary>
        /// <returns>True if able to create a socket to the server, if this fail we have no internet access to our destination so
        /// don't get hung up trying to connect to the server - this will block on the calling thread and take forever to repsond
        /// so only call this before initializing.  You should also only call this before sending any updates since it can take
        /// a while to respond measured in seconds since the ping process waits for a response, in that window it will block your
        /// calling code</returns>
        private static bool _isInternetAvailable()
        {
            if (_azureServerUrlString is null)
            {
                return false;
            }

            var ping = new System.Net.NetworkInformation.Ping();
            try
            {
                // Send blocks the calling thread for up to 3000 ms. Any exception, such as an
                // unresolvable host, is treated as unreachable.
                var reply = ping.Send(_azureServerUrlString, 3000);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Determines if the provided insight should be tracked
        /// Count of occurrences are tracked along with when the first occurrence happened
        /// Insights are said to be within the duration and count limits if any of the following is true:
        /// _ CountLimit != 0u and DurationLimit != TimeSpan.Zero - when one is provided both must be satisfied, i.e. occurance count and timespan
        /// _ TimeSpan == TimeSpan.MaxValue - any occurances of the insight with the provided key must be within the countLimit
        /// _ CountLimit == 0u - Any occurances of the insight with the provided key within the TimeSpan is valid regardless of count
        /// </summary>
        /// <param name="key"></param>
        /// <param name="limit"></param>
        /// <param name="occurrences"></param>
        /// <returns></returns>
        private static bool _shouldTrackInsight(string key, ApplicationInsightsLimit limit, Dictionary<string, ApplicationInsightsOccurrence> occurrences)
        {
            if (limit.IsLimitless) return true;
            lock (occurrences)
            {
            // A key with no record, or whose first occurrence is older than DurationLimit, starts
            // a fresh record with Count 1 and is always sent. The time window is measured from the
            // first occurrence, not the latest one.
            if (!occurrences.TryGetValue(key, out var recordedOccurrence) || limit.IsWithinDurationLimit(recordedOccurrence.FirstOccurrenceDateUtc))
            {
                occurrences[key] = new ApplicationInsightsOccurrence();
                return true;
            }
            // A repeat inside the window is counted before the check, so a CountLimit of 3 sends
            // calls 1, 2 and 3 and suppresses the 4th and later. A count-only limit uses
            // TimeSpan.MaxValue, which elapsed time never exceeds, so that record never resets.
            recordedOccurrence.Count += 1;
            if (limit.IsWithinCountLimit(recordedOccurrence.Count))
                return true;
            return false;
            }
        }
    }

    /// <summary>
    /// A struct defining a name key, count limit, and duration limit
    /// </summary>
    public readonly struct ApplicationInsightsLimit
    {
        /// <summary>
        /// A name used to identify the recorded occurences of the limit instance
        /// </summary>
        public string? Key { get; }
        /// <summary>
        /// The maximum number of occurences
        /// </summary>
        public uint CountLimit { get; }
        /// <summary>
        /// The maximum duration
        /// </summary>
        public TimeSpan DurationLimit { get; }
        /// <summary>
        /// Returns true when both the CountLimit and the DurationLimit are set to their default values
        /// </summary>
        public bool IsLimitless
        {
            // A limit with no count and a zero or negative duration bypasses the occurrence
            // dictionaries entirely.
            get => CountLimit == 0u && TimeSpan.Zero >= DurationLimit;
        }

        /// <summary>
        /// Creates an occurrence limit with no CountLimit or DurationLimit, the Insight will be limitless
        /// </summary>
        /// <param name="key">Identifies the occurrence saved by the ApplicationInsights</param>
        public ApplicationInsightsLimit(string? key = null)
        {
            Key = key;
            CountLimit = 0u;
            DurationLimit = TimeSpan.Zero;
        }
        /// <summary>
        /// Creates an occurrance limit with only a DurationLimit and no CountLimit
        /// </summary>
        /// <param name="durationLimit">When countLimit is zero and durationLimit is provided the association is limited to the time span</param>
        /// <param name="key">Identifies the occurrence saved by the ApplicationInsights</param>
        public ApplicationInsightsLimit(TimeSpan durationLimit, string? key = null)
        {
            Key = key;
            CountLimit = 0u;
            DurationLimit = durationLimit;
        }
        /// <summary>
        /// Creates an occurrance limit with only a CountLimit and no DurationLimit
        /// </summary>
        /// <param name="countLimit">The number of occurances</param>
        /// <param name="key">Identifies the occurrence saved by the ApplicationInsights</param>
        public ApplicationInsightsLimit(uint countLimit, string? key = null)
        {
            Key = key;
            CountLimit = countLimit;
            DurationLimit = TimeSpan.MaxValue;
        }
        /// <summary>
        /// Creates an occurrance limit with both a CountLimit and a DurationLimit
        /// </summary>
        /// <param name="countLimit">The number of occurances</param>
        /// <param name="durationLimit">When set the duration limit is measured from the first occurance</param>
        /// <param name="key">Identifies the occurrence saved by the ApplicationInsights</param>
        public ApplicationInsightsLimit(uint countLimit, TimeSpan durationLimit, string? key = null)
        {
            Key = key;
            CountLimit = countLimit;
            DurationLimit = durationLimit;
        }

        /// <summary>
        /// A duration-only limit (CountLimit 0, positive duration) reaches this with Count 2 or
        /// more and gets false. So only the first occurrence in each window is sent, and repeats
        /// are suppressed until the window passes.
        /// </summary>
        public bool IsWithinCountLimit(uint occurrenceCount)
        {
            if (CountLimit == 0u && TimeSpan.Zero >= DurationLimit)
                return true;
            return CountLimit >= occurrenceCount;
        }

        public bool IsWithinDurationLimit(DateTime firstOccurrenceDateUTC)
        {
            // The default TimeSpan is zero, so a limit without a duration never restarts its
            // record here.
            return (DurationLimit != default) && (DateTime.UtcNow.Subtract(firstOccurrenceDateUTC) > DurationLimit);
        }
    }

    /// <summary>
    /// Used to track the occurrences recorded against an ApplicationInsightsLimit
    /// </summary>
    internal class ApplicationInsightsOccurrence
    {
        public uint Count { get; set; } = 1u;
        public DateTime FirstOccurrenceDateUtc { get; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Builds an identifier for the machine from its hardware identifiers
    /// </summary>
    class UniqueMachineId
    {
        /// <summary>
        /// Returns 40 uppercase hex characters, the 20-byte HMACSHA1 result, or "" if any step
        /// throws. The CPU id serves as both the key and part of the hashed text.
        /// </summary>
        internal static string GetUniqueID()
        {
            try
            {
                string cpuID = GetCPUId();
                // A component that fails contributes "" (a null board serial concatenates as
                // empty), so the id still forms but changes if that source later succeeds.
                string vendorID = GetMacAddress() + GetVolumeSerial() + cpuID + GetMotherBoardID();
                System.Security.Cryptography.HMACSHA1 mac = new System.Security.Cryptography.HMACSHA1();
                mac.Key = System.Text.Encoding.ASCII.GetBytes(cpuID);
                mac.ComputeHash(System.Text.Encoding.ASCII.GetBytes(vendorID));


                System.Text.StringBuilder result = new System.Text.StringBuilder();
                for (int i = 0; i < mac.Hash?.Length; i++)
                {
                    result.Append(mac.Hash[i].ToString("X2"));
                }
                return result.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        private static string GetCPUId()
        {
            try
            {
                string? cpuInfo = "";
                System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_Processor");
                System.Management.ManagementObjectCollection moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc.Cast<System.Management.ManagementObject>())
                {
                    // Only the first processor's ProcessorId is kept. Later processors are
                    // iterated but ignored.
                    if (cpuInfo == "")
                    {//Get only the first CPU's ID
                        cpuInfo = mo?.Properties["ProcessorId"].Value.ToString();
                    }
                }
                return cpuInfo ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// MotherBoard ID
        /// </summary>
        /// <returns></returns>
        private static string? GetMotherBoardID()
        {
            try
            {
                System.Management.ManagementClass mbs = new System.Management.ManagementClass("Win32_BaseBoard");
                System.Management.ManagementObjectCollection mbsList = mbs.GetInstances();
                System.Management.ManagementObjectCollection.ManagementObjectEnumerator mboEnum = mbsList.GetEnumerator();
                mboEnum.MoveNext();
                System.Management.ManagementObject? mo = (System.Management.ManagementObject?)mboEnum.Current;
                // Only the first base board is read. If there is none, mo is null and null is
                // returned.
                return mo?.Properties["SerialNumber"].Value.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetMacAddress()
        {
            try
            {
                string macAddress = "";

                System.Net.NetworkInformation.NetworkInterface[] networkInterfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

                foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in networkInterfaces)
                {
                    System.Net.NetworkInformation.PhysicalAddress? physicalAddress = networkInterface.GetPhysicalAddress();

                    // Addresses of every adapter are joined in enumeration order, so adding or
                    // removing an adapter changes the resulting id.
                    macAddress += physicalAddress.ToString();
                }

                return macAddress;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Hard Drive Serial #
        /// </summary>
        /// <returns></returns>
        private static string GetVolumeSerial()
        {
            try
            {
                string diskSignature = "";
                System.Management.ManagementClass mc = new System.Management.ManagementClass("Win32_PhysicalMedia");
                System.Management.ManagementObjectCollection moc = mc.GetInstances();
                foreach (System.Management.ManagementObject mo in moc.Cast<System.Management.ManagementObject>())
                {
                    // get only the first fixed hard disk with a serial number
                    try
                    {
                        if (mo.GetPropertyValue("MediaType") != null)
                        {
                            // 29 = fixed hard disk media
                            if ((UInt16)mo["MediaType"] == 29)
                            {
                                if (mo.GetPropertyValue("SerialNumber") != null)
                                {
                                    string serial = (string)mo["SerialNumber"]; serial = serial.Trim();
                                    // The trimmed copy only decides whether the serial is usable.
                                    // The stored value is the untrimmed property.
                                    if (!String.IsNullOrEmpty(serial))
                                    {
                                        diskSignature = (string)mo["SerialNumber"];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                return diskSignature;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    // This is here solely so we don't have to spread Microsoft.ApplicationInsights.Extensibility around our code
    public enum SeverityLevel
    {
        /// <summary>
        /// These values must stay equal to the SDK's SeverityLevel values because TrackTrace casts
        /// between the two enums.
        /// </summary>
        Verbose = 0,

        Information = 1,

        Warning = 2,

        Error = 3,

        Critical = 4,
    }
}
