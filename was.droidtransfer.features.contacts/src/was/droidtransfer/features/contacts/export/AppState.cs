using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.contacts.export;

/// <summary>
/// The contacts export's name for was.droidtransfer.features's packaged-app check.
/// </summary>
internal static class AppState
{
    internal static bool IsRunningInPackage() => PackageUtilities.IsPackaged;
}
