// Small helpers the files page calls by these names (Globals, DiagnosticsHelper, LauncherHelper,
// NativeAotStaticProperties) and that stand nowhere else in the tree: written from their callers.
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Windows.System;

namespace was.droidtransfer.features.files
{
    internal static class Globals
    {
        /// <summary>The theme brush a loaded page is painted with.</summary>
        public const string KEY_RESOURCES_BG_BASE = "SolidBackgroundFillColorBaseBrush";
    }

    internal static class DiagnosticsHelper
    {
        /// <summary>The telemetry event of a click on the page's help item.</summary>
        public const string SupportedMsg = "SupportedMsg";
    }

    internal static class LauncherHelper
    {
        /// <summary>
        /// The support how-to page. The code doesn't spell its address out, so it stays empty
        /// and nothing is launched.
        /// </summary>
        public static string SupportSEMHowToUrl { get; } = string.Empty;

        public static async Task<bool> LaunchSupportSEMHowTo(FrameworkElement page)
        {
            if (!Uri.TryCreate(SupportSEMHowToUrl, UriKind.Absolute, out var uri))
                return false;
            return await Launcher.LaunchUriAsync(uri);
        }
    }

    internal static class NativeAotStaticProperties
    {
        /// <summary>True when the app runs with package identity (was.droidtransfer.features's check).</summary>
        public static bool IsPackaged => was.droidtransfer.features.utilities.PackageUtilities.IsPackaged;
    }
}
