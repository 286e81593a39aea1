namespace was.droidtransfer.features.utilities;

/// <summary>
/// The call-log page's name for was.droidtransfer.features's packaged-app check.
/// </summary>
internal static class GraphicsUtilities
{
    internal static bool is_run_in_msix() => PackageUtilities.IsPackaged;
}
