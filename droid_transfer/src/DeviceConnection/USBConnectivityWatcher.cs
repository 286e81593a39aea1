/*
 * Watches USB-class device interfaces through a WinRT DeviceWatcher and treats any whose ID
 * contains a listed vendor ID as an Android device. An enabled interface raises
 * OnUSBDeviceConnected and starts a second watcher on the AdbInterfaceClassGuid interface class.
 * That watcher reports through OnDeviceRequiresDebugModeSetting: true while that interface is
 * present but not enabled, false once it is enabled, after which the second watcher is torn down.
 * An update marking the USB interface disabled raises OnUSBDeviceDisconnected and resets both
 * watchers. The second watcher field and the _resetting flag are shared across the callbacks that
 * both watchers raise.
 */
using Windows.Devices.Enumeration;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace droid_transfer.DeviceConnection
{
    class USBConnectivityWatcher
    {
        const string AdbInterfaceClassGuid = "{F72FE0D4-CBCB-407d-8814-9ED673D0DD6B}";
        const string UsbInterfaceClassGuid = "{A5DCBF10-6530-11D2-901F-00C04FB951ED}";

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern uint CM_Get_Device_Interface_List_Size(out uint pulLen, ref Guid InterfaceClassGuid, IntPtr pDeviceID, uint ulFlags);

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Unicode)]
        private static extern uint CM_Get_Device_Interface_List(ref Guid InterfaceClassGuid, IntPtr pDeviceID, StringBuilder Buffer, uint BufferLen, uint ulFlags);


        /// <summary>
        /// Assigned once in the constructor and only stopped and restarted afterwards, by _reset.
        /// </summary>
        private DeviceWatcher _deviceWatcher { get; }
        /// <summary>
        /// Null when no second watcher is running. _startAdbWatcher creates it only when null, and
        /// _stopAdbWatcher sets it back to null.
        /// </summary>
        private DeviceWatcher _adbInterfaceWatcher;
        /// <summary>
        /// Holds 0 or 1, swapped atomically by _reset so that overlapping resets collapse into one.
        /// </summary>
        private int _resetting;

        /// <summary>
        /// The argument is true while the second interface class is present but not enabled, and
        /// false once it is enabled.
        /// </summary>
        public EventHandler<bool> OnDeviceRequiresDebugModeSetting;
        public EventHandler OnUSBDeviceConnected;
        public EventHandler OnUSBDeviceDisconnected;

        // readonly as windows devices don't seem to have a built-in android list
        readonly string[] vendorIds = new[] { "VID_04E8", "VID_18D1", "VID_12D1", "VID_22B8", "VID_0BB4", "VID_0FCE" };

        public USBConnectivityWatcher()
        {
            // The AQS filter selects only interfaces of the USB class GUID. Starting at once means
            // the first enumeration raises Added for every matching interface already present.
            this._deviceWatcher = DeviceInformation.CreateWatcher($"System.Devices.InterfaceClassGuid:=\"{UsbInterfaceClassGuid}\"", new[] { "System.Devices.InterfaceClassGuid" }, DeviceInformationKind.DeviceInterface);
            _deviceWatcher.Added += DeviceWatcher_Added;
            _deviceWatcher.Updated += DeviceWatcher_Updated;
            _deviceWatcher.Removed += DeviceWatcher_Removed;
            _deviceWatcher.Start();
        }


        private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            // A disabled interface seen on Added is ignored rather than reported as a disconnect.
            if (_isAndroidDevice(args.Id))
            {

                if (_isInterfaceEnabled(args.Properties))
                {
                    OnUSBDeviceConnected?.Invoke(this, EventArgs.Empty);
                    _startAdbWatcher();
                }
            }
        }
        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            // Updates for IDs with none of the listed vendor IDs are ignored.
            if (_isAndroidDevice(args.Id))
            {
                // An update whose property set lacks System.Devices.InterfaceEnabled counts as
                // disabled here, and so triggers a disconnect and reset.
                if (_isInterfaceEnabled(args.Properties))
                {
                    OnUSBDeviceConnected?.Invoke(this, EventArgs.Empty);
                    _startAdbWatcher();
                }
                else
                {
                    OnUSBDeviceDisconnected?.Invoke(this, EventArgs.Empty);
                    // The reset restarts the USB watcher, so devices still plugged in are reported
                    // again through Added.
                    _reset();
                }
            }
        }


        // Subscribed so the watcher keeps delivering events after its initial enumeration.
        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
        }

        private void AdbInterfaceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {


            // The watcher is stopped before false is raised, so no further debug-mode events
            // arrive until a new USB connect starts another watcher.
            if (_isInterfaceEnabled(args.Properties))
            {
                _stopAdbWatcher();
                OnDeviceRequiresDebugModeSetting?.Invoke(this, false);
            }
            else
            {
                OnDeviceRequiresDebugModeSetting?.Invoke(this, true);
            }
        }
        private void AdbInterfaceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            if (_isInterfaceEnabled(args.Properties))
            {
                OnDeviceRequiresDebugModeSetting?.Invoke(this, false);
                _stopAdbWatcher();
            }
            else
            {

                OnDeviceRequiresDebugModeSetting?.Invoke(this, true);
            }
        }
        private bool _isAndroidDevice(string Id)
        {
            foreach (var vendorId in this.vendorIds)
            {
                // Case-sensitive substring test: an ID containing "VID_18D1" matches, while one
                // containing "vid_18d1" does not.
                if (Id.Contains(vendorId))
                {
                    return true;
                }
            }
            return false;
        }

        private bool _isInterfaceEnabled(IReadOnlyDictionary<string, object> deviceProperties)
        {
            if (deviceProperties.ContainsKey("System.Devices.InterfaceEnabled"))
            {
                // A non-bool value becomes null and then false, the same result as a missing key.
                return (deviceProperties["System.Devices.InterfaceEnabled"] as bool?).GetValueOrDefault();
            }
            else return false;
        }

        private async Task _startAdbWatcher()
        {
            // Repeated connect events while a watcher exists do not create a second one.
            if (this._adbInterfaceWatcher == null)
            {
                this._adbInterfaceWatcher = DeviceInformation.CreateWatcher($"System.Devices.INterfaceClassGuid:=\"{AdbInterfaceClassGuid}\"", new[] { "System.Devices.InterfaceClassGuid" }, DeviceInformationKind.DeviceInterface);
                this._adbInterfaceWatcher.Added += AdbInterfaceWatcher_Added;
                this._adbInterfaceWatcher.Updated += AdbInterfaceWatcher_Updated;
                // Removed is wired to the same empty handler the USB watcher uses.
                this._adbInterfaceWatcher.Removed += DeviceWatcher_Removed;
                this._adbInterfaceWatcher.Start();
                // Polls every 100 ms. The task completes once the watcher has left the Created state.
                await Task.Run(() => { while (_adbInterfaceWatcher?.Status == DeviceWatcherStatus.Created) { System.Threading.Thread.Sleep(100); } });
            }
        }

        private void _stopAdbWatcher()
        {
            if (this._adbInterfaceWatcher != null)
            {
                // Handlers are removed before Stop, so no further Added or Updated callbacks from
                // this watcher are handled.
                this._adbInterfaceWatcher.Added -= AdbInterfaceWatcher_Added;
                this._adbInterfaceWatcher.Updated -= AdbInterfaceWatcher_Updated;
                this._adbInterfaceWatcher.Removed -= DeviceWatcher_Removed;
                this._adbInterfaceWatcher.Stop();
                // Nulling the field lets the next _startAdbWatcher build a fresh watcher.
                this._adbInterfaceWatcher = null;
            }
        }
        private async Task _reset()
        {
            // Only the caller that flips the flag from 0 to 1 proceeds; concurrent callers return
            // at once.
            if (System.Threading.Interlocked.Exchange(ref _resetting, 1) == 1) return;
            try
            {
                _stopAdbWatcher();
                _deviceWatcher.Stop();
                // Start cannot be called while the watcher is Stopping, so this waits until it
                // leaves that state.
                await Task.Run(() => { while (_deviceWatcher.Status == DeviceWatcherStatus.Stopping) { System.Threading.Thread.Sleep(100); } });
                _deviceWatcher.Start();
                // Waits until the restart takes effect; the restarted enumeration raises Added
                // again for connected devices.
                await Task.Run(() => { while (_deviceWatcher.Status == DeviceWatcherStatus.Stopped) { System.Threading.Thread.Sleep(100); } });
            }
            finally
            {
                // Cleared in finally so that a Stop or Start that throws does not block every
                // later reset.
                _resetting = 0;
            }
        }

    }
}
