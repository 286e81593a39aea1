/*
 * Names the two ways a device connection can be made: USB or Wi-Fi.
 */
namespace droid_transfer.DeviceConnection
{
    public enum EConnectionType
    {
        UsbConnection = 0,
        WiFiConnection = 1,
    }
}
