namespace was.droidtransfer.features.utilities;

/// <summary>
/// Whether the program runs as a packaged (MSIX) app, which has a package identity.
/// </summary>
public static class PackageUtilities
{
    public static bool IsPackaged
    {
        get
        {
            try
            {
                // Package.Current throws when the process has no package identity.
                return global::Windows.ApplicationModel.Package.Current != null;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
