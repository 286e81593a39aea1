namespace was.std.adbwrapper
{
    using System;

    /// <summary>
    /// What the wrapper reports to its listener about adb and the device it sees.
    /// </summary>
    public enum EAndroidDebugWrapperStatus
    {
        DeviceConnected,
        DeviceInformation,
        PermissionRequested,
        DeviceReady,
        DeviceConnectFailed,
        DeviceDisconnected,
        DebugModelDisabled,
        ADBError,
        ADBCriticalError
    }

    /// <summary>
    /// Where the transfer companion on the device stands; None until a report sets it.
    /// </summary>
    public enum EAndroidDebugWrapperCompanionStatus
    {
        None,
        FetchingInstallationStatus,
        LaunchingApplication
    }

    public class AndroidDebugWrapperEventArgs : EventArgs
    {
        public AndroidDebugWrapperEventArgs(EAndroidDebugWrapperStatus status, string? deviceId, string? description = null,
            string? adbOutput = null, string? originalCommand = null)
        {
            Status = status;
            DeviceId = deviceId;
            Description = description;
            ADBOutput = adbOutput;
            OriginalCommand = originalCommand;
        }

        /// <summary>
        /// Takes adb's output as the wrapper split it on '\r' and joins it back.
        /// </summary>
        public AndroidDebugWrapperEventArgs(EAndroidDebugWrapperStatus status, string? deviceId, string? description,
            string[]? adbOutput, string? originalCommand)
            : this(status, deviceId, description, adbOutput == null ? null : string.Join("\r", adbOutput), originalCommand)
        {
        }

        public EAndroidDebugWrapperStatus Status { get; }
        public string? DeviceId { get; }
        public string? Description { get; }
        public string? ADBOutput { get; }
        public string? OriginalCommand { get; }
        public double AndroidDevicePingTime { get; set; }
        public EAndroidDebugWrapperCompanionStatus CompanionStatus { get; set; }
        public int CompanionVersion { get; set; }
    }
}
