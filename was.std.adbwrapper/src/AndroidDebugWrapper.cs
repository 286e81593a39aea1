/*
 * Runs a bundled adb.exe to find one Android device, report what happens to it through an event,
 * and keep a reverse on HelloPort and forwards on CommandPort, DownloadPort and UploadPort in
 * place for it. StartListenForDevice sets up a one-shot timer. Its callback runs `adb devices` and
 * compares the listed serials with ConnectedDeviceSerialNumber to raise connected, ready,
 * permission and disconnected statuses, then restarts the timer itself. Within an instance, adb
 * calls go through ExcutedAndProcessADB, which holds a mutex so that calls from the timer callback
 * and from Task.Run workers run one at a time. Counters kept across ticks decide when repeated
 * failures or misses become an event.
 */
namespace was.std.adbwrapper
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Timers;
    using was.android.connect.common;

    public class AndroidDebugWrapper
    {
        private event EventHandler<AndroidDebugWrapperEventArgs>? _onAndroidDeviceDebugWrappperEvent;
        private string? _connectedDeviceSerialNumber;
        private const string _ADBrunningAndroidComponentNaming = "was.android.transfercompanion";
        private readonly string _ADBFilePath;
        private Thread? _deviceListeningThread;
        private bool _launch_done;
        private System.Timers.Timer? _ADBScanningTimer;
        /// <summary>
        /// Unnamed, so it only serializes adb calls made inside this process, not calls from other
        /// processes.
        /// </summary>
        private readonly System.Threading.Mutex _ADBRunningMutex;
        /// <summary>
        /// Number of consecutive polls in which a known device must be missing before
        /// DeviceDisconnected is raised.
        /// </summary>
        private readonly int _android_device_check_max_sum = 2;
        /// <summary>
        /// Consecutive failed `adb devices` polls; reset to zero by any poll that succeeds.
        /// </summary>
        private int _android_device_connection_check_sum;
        /// <summary>
        /// Consecutive polls in which the known serial did not appear; reset when the device is
        /// seen again or when disconnection is reported.
        /// </summary>
        private int _android_device_connection_check_null_sum;
        public event EventHandler<AndroidDebugWrapperEventArgs> OnAndroidDeviceDebugWrappperEvent
        {
            add => _onAndroidDeviceDebugWrappperEvent += value;
            remove => _onAndroidDeviceDebugWrappperEvent -= value;
        }
        public string? ConnectedDeviceSerialNumber { get => _connectedDeviceSerialNumber; set => _connectedDeviceSerialNumber = value; }
        /// <summary>
        /// Resolves adb.exe in a Tools folder beside the executing assembly and throws at once if
        /// it is absent, so that no later call has to handle a missing executable. An empty
        /// assembly location raises NullReferenceException rather than producing a relative path.
        /// </summary>
        public AndroidDebugWrapper()
        {
            _ADBRunningMutex = new Mutex(false);

            var currentfilepath = Assembly.GetExecutingAssembly().Location;
            if (string.IsNullOrWhiteSpace(currentfilepath))
                throw new NullReferenceException("currentfilepath is null!");
            var currentPath = Path.GetDirectoryName(currentfilepath);
            if (string.IsNullOrWhiteSpace(currentPath))
                throw new NullReferenceException("Currentpath is null!");
            _ADBFilePath = Path.Combine(currentPath, "Tools", "adb.exe");
            if (!File.Exists(_ADBFilePath))
                throw new FileNotFoundException("_ADBFilePath is not there");
        }

        /// <summary>
        /// Clears any remembered serial so the first poll treats a listed device as newly
        /// connected. The thread only sets up and starts the timer and then ends; polling continues
        /// on timer callbacks.
        /// </summary>
        public void StartListenForDevice()
        {
            ConnectedDeviceSerialNumber = null;
            _deviceListeningThread = new Thread(RunListenForDevice) { Name = "AndroidDeviceListeningThread" };
            _deviceListeningThread.Start();
        }

        /// <summary>
        /// Does nothing if listening was never started or was already stopped. Clearing the timer
        /// makes a later RunListenForDevice build a fresh one.
        /// </summary>
        public async Task StopListenForDevice()
        {
            if (_ADBScanningTimer != null)
            {
                _ADBScanningTimer.Stop();
                _ADBScanningTimer = null;

                await ForceCloseADB();
            }
        }

        /// <summary>
        /// Runs the removals one after another rather than in parallel; ExcutedAndProcessADB would
        /// serialize them through the mutex anyway.
        /// </summary>
        public async Task CloseForwardingPorts()
        {
            await RemovePortReverseAsync(PortNumbers.HelloPort);
            await RemovePortForwardingAsync(PortNumbers.CommandPort);
            await RemovePortForwardingAsync(PortNumbers.DownloadPort);
            await RemovePortForwardingAsync(PortNumbers.UploadPort);
        }

        /// <summary>
        /// Lists the current forwards first and returns when no line holds the looked-up prefix
        /// plus the port, so that no removal is issued for a port that is not forwarded. If the
        /// listing call itself fails, the removal is still attempted. Exceptions are swallowed so
        /// that closing the remaining ports continues.
        /// </summary>
        private Task RemovePortForwardingAsync(int port)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (ExcutedAndProcessADB(StringTable.Lookup(6275), out var output))
                    {
                        if (output == null || !output.Any(o => o.Contains(StringTable.Lookup(7015) + port)))
                            return;
                    }
                    ExcutedAndProcessADB(StringTable.Lookup(6912) + port, out _);
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Removes the port rules first and then kills matching processes, because removing the
        /// rules needs adb still running. Any failure is swallowed, so callers cannot tell whether
        /// cleanup worked.
        /// </summary>
        public async Task ForceCloseADB()
        {
            try
            {
                await CloseForwardingPorts();
                var matchingProcesses = Process.GetProcesses(StringTable.Lookup(6518))
                    .Where(p => p.ProcessName.ToLower().Contains(StringTable.Lookup(6205)));
                if (matchingProcesses != null)
                {
                    // Each process is killed in its own try block, so one that exits or refuses
                    // access does not stop the others.
                    if (matchingProcesses.Any(f => f.GetType() == typeof(System.Diagnostics.Process)))
                        foreach (var process in matchingProcesses)
                            try
                            {
                                if (!process.HasExited)
                                    process.Kill();
                            }
                            catch (Exception) { }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reachable means the adb call succeeded and some output line holds the looked-up marker.
        /// On success the worker waits one second before returning, which delays the caller's port
        /// setup.
        /// </summary>
        private Task<bool> IsDeviceReachableAsync(string serialNumber)
        {
            return Task.Run(() =>
            {
                var reachable = ExcutedAndProcessADB(StringTable.Lookup(6322) + serialNumber + StringTable.Lookup(7025), out var output)
                    && output!.Any(o => o.Contains(StringTable.Lookup(6423)));
                if (reachable)
                    Task.Delay(1000).Wait();
                return reachable;
            });
        }

        /// <summary>
        /// Skips the call when the forward list already shows this port; otherwise it maps the same
        /// port number on both sides, for example port 5000 gives `forward tcp:5000 tcp:5000`.
        /// </summary>
        private Task ForwardPortAsync(int port)
        {
            return Task.Run(() =>
            {
                if (ExcutedAndProcessADB(StringTable.Lookup(6201), out var output) && output != null
                    && output.Any(o => o.Contains(StringTable.Lookup(7028) + port)))
                    return;
                ExcutedAndProcessADB($"forward tcp:{port} tcp:{port}", out _);
            });
        }

        /// <summary>
        /// Same check-then-add pattern as ForwardPortAsync, but for a reverse rule, built from
        /// looked-up text around the port number on both sides.
        /// </summary>
        private Task ReversePortAsync(int port)
        {
            return Task.Run(() =>
            {
                if (ExcutedAndProcessADB(StringTable.Lookup(6152), out var output) && output != null
                    && output.Any(o => o.Contains(StringTable.Lookup(7043) + port)))
                    return;
                ExcutedAndProcessADB(StringTable.Lookup(7099) + port + StringTable.Lookup(7045) + port, out _);
            });
        }

        /// <summary>
        /// Mirrors RemovePortForwardingAsync for reverse rules: it skips the removal only when the
        /// list call succeeds and no line holds the prefix plus the port.
        /// </summary>
        private Task RemovePortReverseAsync(int port)
        {
            return Task.Run(() =>
            {
                try
                {
                    if (ExcutedAndProcessADB(StringTable.Lookup(6269), out var output))
                    {
                        if (output == null || !output.Any(o => o.Contains(StringTable.Lookup(7048) + port)))
                            return;
                    }
                    ExcutedAndProcessADB(StringTable.Lookup(7081) + port, out _);
                }
                catch (Exception) { }
            });
        }

        /// <summary>
        /// Returns a sentinel instead of throwing. 999 means no line held "Permission denied" or
        /// the call failed, and 998 means such a line was found but did not parse.
        /// InitializeADBOnAndroidDeviceAsync treats anything above 990 as failure.
        /// </summary>
        private double CheckADBConnection(string arguments)
        {
            var timenumber = 999d;

            try
            {
                string[]? lines;
                if (ExcutedAndProcessADB(StringTable.Lookup(6707) + arguments, out lines))
                { 
                    var resLine = new List<string>(lines!).FirstOrDefault(te => te.Contains("Permission denied"));
                    if (resLine != null)
                    {
                        resLine = resLine.Trim();
                        resLine = resLine.Replace(" Permission denied", "");
                        // Keeps at most one decimal point. For example "12.345.6 Permission
                        // denied" becomes "12.345.6" after the replace, then "12.345" after
                        // cutting at the last dot, and then parses as 12.345.
                        if (resLine.Count(te => te == '.') > 1)
                            resLine = resLine.Substring(0, resLine.LastIndexOf("."));
                        // A fixed en-GB culture keeps '.' as the decimal separator whatever the
                        // machine's locale is.
                        if(!double.TryParse(resLine, NumberStyles.Any,
                            new CultureInfo("en-GB"), out timenumber))
                            timenumber = 998d;
                    }
                }
            }
            catch (Exception) { }
            return timenumber;
        }

        /// <summary>
        /// Creates the timer only once, so calling this again after a stop-free restart just
        /// re-arms the existing timer and raises the prompt again.
        /// </summary>
        private void RunListenForDevice()
        {
            if (_ADBScanningTimer == null)
            {
                // AutoReset is set to false below, so each tick must restart the timer on every
                // path that should keep polling; this also prevents overlapping ticks.
                _ADBScanningTimer = new System.Timers.Timer(500);
                _ADBScanningTimer.Elapsed += new ElapsedEventHandler(async (sender, e) =>
                {
                    if (!ExcutedAndProcessADB("devices", out var output))
                    {
                        // The counter reaches 3 after three failed polls, so the fourth
                        // consecutive failure raises ADBCriticalError and returns without
                        // restarting the timer, which ends polling. Earlier failures wait two
                        // seconds and try again.
                        if (_android_device_connection_check_sum >= 3)
                        {
                            _onAndroidDeviceDebugWrappperEvent?.Invoke(this,
                                new AndroidDebugWrapperEventArgs(
                                    EAndroidDebugWrapperStatus.ADBCriticalError,
                                    null,
                                    StringTable.Lookup(6472),
                                    output,
                                    null));
                            return;
                        }
                        _android_device_connection_check_sum++;
                        await Task.Delay(2000);
                        _ADBScanningTimer?.Start();
                        return;
                    }
                    _android_device_connection_check_sum = 0;

                    // ContainsConnectedDevice is only reached when a serial is known, which keeps
                    // its null-forgiving operator sound. Nothing is reported until
                    // _android_device_check_max_sum consecutive misses, so a single empty listing
                    // is not treated as a disconnect.
                    if (ConnectedDeviceSerialNumber != null && !output!.Any(ContainsConnectedDevice))
                    {
                        _android_device_connection_check_null_sum++;
                        if (_android_device_connection_check_null_sum == _android_device_check_max_sum)
                        {
                            _onAndroidDeviceDebugWrappperEvent?.Invoke(this,
                                new AndroidDebugWrapperEventArgs(
                                    EAndroidDebugWrapperStatus.DeviceDisconnected,
                                    ConnectedDeviceSerialNumber,
                                    "Android device (" + ConnectedDeviceSerialNumber + StringTable.Lookup(6565)));
                            _launch_done = false;
                            ConnectedDeviceSerialNumber = null;
                            _android_device_connection_check_null_sum = 0;
                        }
                        _ADBScanningTimer?.Start();
                        return;
                    }

                    foreach (var line in output!)
                    {
                        // Reported once until _launch_done is cleared by a disconnect or by a new
                        // call to RunListenForDevice, so the prompt does not repeat every 500 ms.
                        if (line.Contains("no permissions") && !_launch_done)
                        {
                            _onAndroidDeviceDebugWrappperEvent?.Invoke(this,
                                new AndroidDebugWrapperEventArgs(
                                    EAndroidDebugWrapperStatus.PermissionRequested,
                                    ConnectedDeviceSerialNumber ?? "",
                                    "PERMISSION CHECK !! Please check your android device."));
                            _launch_done = true;
                        }
                        // In `adb devices` output, device entries are "serial<TAB>state". The
                        // header line contains "device" but no tab, so it is skipped here.
                        if (!line.Contains("device") ||
                            !line.Contains('\t')) // this is to check is there 'connect or not'.
                            continue;

                        // ExcutedAndProcessADB splits output on '\r' only, so lines after the
                        // first keep a leading '\n' that must be trimmed before the serial column
                        // is compared.
                        var columns = line.Trim('\n').Split('\t');
                        // When the device is already known, its port rules are cleared and set up
                        // again on every poll. Only the first device line is handled, because each
                        // branch returns.
                        if (columns[0] == ConnectedDeviceSerialNumber)
                        {
                            await CloseForwardingPorts();
                            await ReversePortAsync(PortNumbers.HelloPort);
                            await ForwardPortAsync(PortNumbers.CommandPort);
                            await ForwardPortAsync(PortNumbers.DownloadPort);
                            await ForwardPortAsync(PortNumbers.UploadPort);
                            _android_device_connection_check_null_sum = 0;
                            _ADBScanningTimer?.Start();
                            return;
                        }

                        // A serial that differs from the stored one replaces it and goes through
                        // full initialization before polling resumes.
                        ConnectedDeviceSerialNumber = columns[0];
                        _onAndroidDeviceDebugWrappperEvent?.Invoke(this,
                            new AndroidDebugWrapperEventArgs(
                                EAndroidDebugWrapperStatus.DeviceConnected,
                                ConnectedDeviceSerialNumber,
                                $"Android device ({ConnectedDeviceSerialNumber}) was connected!"));
                        await InitializeADBOnAndroidDeviceAsync(ConnectedDeviceSerialNumber);
                        _android_device_connection_check_null_sum = 0;
                        _ADBScanningTimer?.Start();
                        return;
                    }
                    _ADBScanningTimer?.Start();
                });
            }
            // Clearing the flag here lets a new listening session raise the permission prompt
            // again.
            _launch_done = false;
            if (_ADBScanningTimer != null)
            {
                _ADBScanningTimer.AutoReset = false;
                _ADBScanningTimer.Start();
            }
            _onAndroidDeviceDebugWrappperEvent?.Invoke(this,
                new AndroidDebugWrapperEventArgs(EAndroidDebugWrapperStatus.DeviceInformation,
                "Please connect your android device to your computer."));
        }

        /// <summary>
        /// Returns false when the process start or the reads throw, or when stderr begins with "adb
        /// server version" and has more text after it. Each path raises ADBError unless the
        /// arguments are "get-serialno". Contents is never null: empty output yields a single empty
        /// string, so callers can run Any on it safely.
        /// </summary>
        private bool ExcutedAndProcessADB(string arguments, out string[]? contents, string? workingdir = null)
        {
            string? output = null;
            string? error = null;
            // Held across start, read and wait, so two adb invocations from this instance never
            // run at the same time; the finally block releases it on every path.
            _ADBRunningMutex.WaitOne();
            try
            {
                var startInfo = new ProcessStartInfo(_ADBFilePath)
                {
                    Arguments = arguments,
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    WorkingDirectory = Path.GetDirectoryName(_ADBFilePath) // Set the workingdirectory
                };
                if (workingdir != null)
                    startInfo.WorkingDirectory = workingdir;
                var process = Process.Start(startInfo);
                // Stdout is read to the end before stderr, and only then does the method wait for
                // exit.
                output = process?.StandardOutput?.ReadToEnd();
                error = process?.StandardError?.ReadToEnd();
                process?.WaitForExit();
                contents = string.IsNullOrEmpty(output)
                    ? new string[] { "" }
                    : output.Split('\r');

                if (error != null && error.StartsWith("adb server version")
                    && error.Replace("adb server version", "").Trim() != "")
                {
                    _onAndroidDeviceDebugWrappperEvent?.Invoke(this, new AndroidDebugWrapperEventArgs(
                    EAndroidDebugWrapperStatus.ADBError,
                    null,
                    StringTable.Lookup(6975) + error,
                    "ADB Error message : " + (string.IsNullOrEmpty(error) ? "" : error) + Environment.NewLine +
                        Environment.NewLine + "ADB Output message : " + (string.IsNullOrEmpty(output) ? "" : output),
                    arguments));
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                if (arguments != "get-serialno")
                {
                    _onAndroidDeviceDebugWrappperEvent?.Invoke(this, new AndroidDebugWrapperEventArgs(
                        EAndroidDebugWrapperStatus.ADBError,
                        null,
                        $"{StringTable.Lookup(6975)}{e}",
                        "ADB Error message : " + (string.IsNullOrEmpty(error) ? "" : error) + Environment.NewLine +
                        Environment.NewLine + "ADB Output message : " + (string.IsNullOrEmpty(output) ? "" : output),
                    arguments));
                }

                contents = new string[] { "" };
                return false;
            }
            finally
            {
                _ADBRunningMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Plain substring match, so a serial that is contained in another listed serial also
        /// counts as present.
        /// </summary>
        private bool ContainsConnectedDevice(string line) => line.Contains(ConnectedDeviceSerialNumber!);

        /// <summary>
        /// Accepts a measured value from 5 to 990 inclusive. It then checks reachability, rebuilds
        /// the port rules and raises DeviceReady. Each failure branch returns without restarting
        /// the timer, but the caller restarts it after the await.
        /// </summary>
        private Task InitializeADBOnAndroidDeviceAsync(string? serialNumber)
        {
            return Task.Run(async () =>
            {
                var pingTime = CheckADBConnection(StringTable.Lookup(6175));
                // Above 990 means CheckADBConnection returned its 999 or 998 sentinel.
                if (pingTime > 990)
                {
                    _onAndroidDeviceDebugWrappperEvent?.Invoke(this, new AndroidDebugWrapperEventArgs(
                        EAndroidDebugWrapperStatus.DeviceConnectFailed, ConnectedDeviceSerialNumber ?? "",
                        "ADB was not started or did not start because of security vulnerability."));
                    return;
                }
                // A parsed value under 5 is also rejected, and it is attached to the event as
                // AndroidDevicePingTime.
                if (pingTime < 5)
                {
                    _onAndroidDeviceDebugWrappperEvent?.Invoke(this, new AndroidDebugWrapperEventArgs(
                        EAndroidDebugWrapperStatus.DeviceConnectFailed, ConnectedDeviceSerialNumber ?? "",
                        "ADB response is too short")
                    {
                        AndroidDevicePingTime = pingTime
                    });
                    return;
                }
                _onAndroidDeviceDebugWrappperEvent?.Invoke(this, new AndroidDebugWrapperEventArgs(
                    EAndroidDebugWrapperStatus.DeviceInformation, ConnectedDeviceSerialNumber ?? "",
                    "New session of device by reboot or other necessary reasons.")
                {
                    CompanionStatus = EAndroidDebugWrapperCompanionStatus.LaunchingApplication
                });

                // Passes the same looked-up argument used for the connection check, not the
                // serialNumber parameter.
                if (!await IsDeviceReachableAsync(StringTable.Lookup(6175)))
                {
                    _onAndroidDeviceDebugWrappperEvent?.Invoke(this, new AndroidDebugWrapperEventArgs(
                        EAndroidDebugWrapperStatus.DeviceConnectFailed, ConnectedDeviceSerialNumber ?? "",
                        "ADB is not working properly because of security vulnerability."));
                    return;
                }

                // closing forward port
                await CloseForwardingPorts();
                // CloseForwardingPorts runs first, so the existence checks in ReversePortAsync and
                // ForwardPortAsync normally find nothing and every rule is added again.
                await ReversePortAsync(PortNumbers.HelloPort);
                await ForwardPortAsync(PortNumbers.CommandPort);
                await ForwardPortAsync(PortNumbers.DownloadPort);
                await ForwardPortAsync(PortNumbers.UploadPort);

                _onAndroidDeviceDebugWrappperEvent?.Invoke(this,
                    new AndroidDebugWrapperEventArgs(EAndroidDebugWrapperStatus.DeviceReady, serialNumber));
                if (_ADBScanningTimer != null)
                {
                    // Once the device is ready, polling slows from 500 ms to 5 seconds. The
                    // interval stays at 5 seconds after a disconnect, because nothing resets it.
                    _ADBScanningTimer.Interval = 5000;
                    _ADBScanningTimer.Start();
                }
            });
        }
    }
}
