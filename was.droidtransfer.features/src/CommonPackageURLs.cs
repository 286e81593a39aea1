namespace was.droidtransfer.features;

/// <summary>
/// Help pages that PriorActivationCodeEnteredControl opens. The code does not spell their URLs out,
/// so they stay empty and the buttons open nothing.
/// </summary>
public static class CommonPackageURLs
{
    public static string ForProductGithubIoUtilityPwaAdb() => string.Empty;
    public static string ForProductGithubIoWattForWindowsUnauthorizedDevicesInAdbResolution() => string.Empty;
}
