/*
 * Event data carrying the connection type of a connected device.
 */
using System;

namespace droid_transfer.DeviceConnection
{
    class DeviceConnectedEventArgs : EventArgs
    {
        public EConnectionType EConnectionType { get; set; }

        public DeviceConnectedEventArgs()
        {
        }
    }
}
