namespace was.droidtransfer.features.contacts.export;

/// <summary>
/// Whether the program runs as a packaged (MSIX) app, which has a package identity.
/// </summary>
internal static class AppState
{
    internal static bool IsRunningInPackage()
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
