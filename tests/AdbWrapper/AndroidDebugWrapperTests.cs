using was.std.adbwrapper;
using Xunit;

namespace Tests.AdbWrapper;

/// <summary>
/// The connection page's USB watch (was.std.adbwrapper): the wrapper finds adb beside its own assembly and polls it
/// for devices, of which none is attached here.
/// </summary>
public class AndroidDebugWrapperTests
{
    [Fact]
    public async Task DeviceWatchRunsAndReportsNoDevice()
    {
        // As DeviceConnectionPage._setUpNetworksAsync sets it up.
        var wrapper = new AndroidDebugWrapper();
        var events = new List<AndroidDebugWrapperEventArgs>();
        wrapper.OnAndroidDeviceDebugWrappperEvent += (_, e) => { lock (events) events.Add(e); };
        wrapper.StartListenForDevice();
        await Task.Delay(2500);
        await wrapper.StopListenForDevice();

        // Only the request to connect a device: no device found, no adb error.
        Assert.Null(wrapper.ConnectedDeviceSerialNumber);
        Assert.Equal(EAndroidDebugWrapperStatus.DeviceInformation, Assert.Single(events).Status);
    }
}
