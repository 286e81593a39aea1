/*
 * Decides whether a newer build is published by downloading a version string from a URL stored in
 * the application resources and comparing it with the installed package version. IsUpdateAvailable
 * collects the outcome, and the reason for any early false, in a properties dictionary. Its
 * finally block sends that dictionary as a single trace, so every return path, including the
 * exception path, is logged once. GetLatestVersionNumberAsync wraps the HTTP request in a
 * dependency tracker. OpenDownloadWebPage reads the same resource key to open the download page.
 */
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using Windows.ApplicationModel;
using Windows.System;

namespace was.droidtransfer.features.utilities
{
    public class UpdateCheck
    {
        public static async Task<bool> IsUpdateAvailable()
        {
            // Success stays "no" unless all three version parts parse; severity stays Information
            // unless a failure path raises it to Warning.
            var properties = new Dictionary<string, string> { { Constants.Telemetry.Success, "no" } };
            var severity = SeverityLevel.Information;

            try
            {
                // A missing key and a non-string value both leave downloadUrl null.
                var downloadUrl = Microsoft.UI.Xaml.Application.Current.Resources.ContainsKey(Constants.DownloadLink.StorageParameterKey)
                    ? Microsoft.UI.Xaml.Application.Current.Resources[Constants.DownloadLink.StorageParameterKey] as string
                    : null;
                if (downloadUrl == null)
                {
                    properties[Constants.Telemetry.Reason] = "download_link_not_found";
                    severity = SeverityLevel.Warning;
                    return false;
                }

                // The body is not trimmed; int.TryParse's default style accepts surrounding white
                // space, so "1.2.3" followed by a newline still parses.
                var latestVersion = await GetLatestVersionNumberAsync(downloadUrl);  // e.g. "1.2.3"
                if (latestVersion == null)
                {
                    properties[Constants.Telemetry.DownloadLink] = downloadUrl;
                    properties[Constants.Telemetry.Reason] = "latest_version_download_failed";
                    severity = SeverityLevel.Warning;
                    return false;
                }

                properties[Constants.Telemetry.AppStoreVersion] = latestVersion;
                var latestVersionParts = latestVersion.Split('.');
                if (latestVersionParts.Length != 3)
                {
                    properties[Constants.Telemetry.DownloadLink] = downloadUrl;
                    properties[Constants.Telemetry.Reason] = "invalid_download_link";
                    severity = SeverityLevel.Warning;
                    return false;
                }

                // Only Major, Minor and Build of the installed version take part in the
                // comparison; Revision is ignored.
                var installedVersion = Package.Current.Id.Version;
                if (int.TryParse(latestVersionParts[0], out int latestMajor) &&
                    int.TryParse(latestVersionParts[1], out int latestMinor) &&
                    int.TryParse(latestVersionParts[2], out int latestBuild))
                {
                    // Records the installed version under the DownloadVersion key, next to the
                    // fetched version already stored under AppStoreVersion.
                    properties[Constants.Telemetry.DownloadVersion] = $"{installedVersion.Major}.{installedVersion.Minor}.{installedVersion.Build}";
                    properties[Constants.Telemetry.Success] = "yes";

                    // Packs the three parts into one integer: 1.2.3 becomes 100000 + 2000 + 3 =
                    // 102003. The order only holds while minor stays under 100 and build under
                    // 1000; for example, 1.0.1000 and 1.1.0 both give 101000.
                    int parsedAppVersion = 100000 * latestMajor + 1000 * latestMinor + latestBuild; //e.g. 1.0.987 = 100000 + 987
                    int installedAppVersion = 100000 * installedVersion.Major + 1000 * installedVersion.Minor + installedVersion.Build; //e.g. 1.0.987 = 100000 + 987
                    // Only a strictly greater published value counts, so equal versions return
                    // false.
                    if (parsedAppVersion > installedAppVersion)
                    {
                        properties[Constants.Telemetry.UpdateAvailable] = "yes";
                        return true;
                    }
                    else
                    {
                        properties[Constants.Telemetry.UpdateAvailable] = "no";
                    }
                }
                else
                {
                    properties[Constants.Telemetry.Reason] = "latest_version_conversion_failed";
                    severity = SeverityLevel.Warning;
                }
                return false;
            }
            catch (Exception exception)
            {
                // Exceptions from the resource lookup, the download or the package query are
                // reported separately, and the method returns false.
                ApplicationInsights.TrackException(exception);
                severity = SeverityLevel.Warning;
                return false;
            }
            finally
            {
                // Runs after every return and after the catch, so the trace carries the final
                // properties and severity.
                ApplicationInsights.TrackTrace(Constants.Telemetry.InfoMsgIsUpdateAvailable, severity, properties);
            }
        }

        public static async Task OpenDownloadWebPage()
        {
            try
            {
                // A non-string value falls to the else branch, which logs a warning instead of
                // launching anything.
                if (Microsoft.UI.Xaml.Application.Current.Resources[Constants.DownloadLink.StorageParameterKey] is string url)
                {
                    var dependencyTracker = ApplicationInsights.StartDependencyTracker("Started", "DownloadPageVisited", url);
                    var success = await Launcher.LaunchUriAsync(new Uri(url));
                    // Closes the tracker with the launcher's result, which is true when the URI
                    // was handed to a handler.
                    ApplicationInsights.StopDependencyTracker(dependencyTracker, success);
                }
                else
                {
                    ApplicationInsights.TrackTrace("Documents.txt storage not found", SeverityLevel.Warning,
                        new Dictionary<string, string> { { "oucome", "FAIL_FILE_NOT_FOUND" } });
                }
            }
            catch(Exception exception)
            {
                ApplicationInsights.TrackException(exception);
            }
        }

        static async Task<string> GetLatestVersionNumberAsync(string url)
        {
            var dependencyTracker = ApplicationInsights.StartDependencyTracker("Started", "GetLatestVersionNumberAsync", url);
            // Set to false only on a non-success status; if GetAsync throws, the tracker is
            // stopped with true and the exception reaches the caller's catch.
            var successfullyDownloaded = true;
            try
            {
                // A new client is created and disposed on each call, after the body has been read
                // or the status rejected.
                using (HttpClient client = new HttpClient())
                {
                    var response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
                successfullyDownloaded = false;
                return null;
            }
            finally
            {
                ApplicationInsights.StopDependencyTracker(dependencyTracker, successfullyDownloaded);
            }
        }
    }
}
