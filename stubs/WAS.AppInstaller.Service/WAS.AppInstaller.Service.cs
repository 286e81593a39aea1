// Replaces the maker's library WAS.AppInstaller.Service: only the update check that was.droidtransfer.features
// SettingsUpdatePage calls. It asks Windows' App Installer about the running package; no update
// server is named here.
using Windows.ApplicationModel;

namespace WAS.AppInstaller.Service;

public static class AppInstaller
{
    /// <summary>
    /// True when App Installer reports an update (optional or required) for this package. An
    /// unpackaged run, or a host without App Installer, has no update to offer: false.
    /// </summary>
    public static async Task<bool> CheckUpdateAvailableAsync()
    {
        try
        {
            var result = await Package.Current.CheckUpdateAvailabilityAsync();
            return result.Availability is PackageUpdateAvailability.Available or PackageUpdateAvailability.Required;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
