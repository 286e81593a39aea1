/*
 * Content dialog built from XAML markup, with a static helper that opens the companion app
 * download address through the system launcher, so the helper needs no dialog instance.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class CompanionAppUpdateRequiredContentDialog : ContentDialog
    {
        public CompanionAppUpdateRequiredContentDialog()
        {
            this.InitializeComponent();
        }

        public CompanionAppUpdateRequiredContentDialog(XamlRoot xamlRoot) : base()
        {
            this.InitializeComponent();
            // The XamlRoot is assigned so the dialog has a window to attach to when shown.
            this.XamlRoot = xamlRoot;
        }

        public static async Task OpenUpdateUrlAsync()
        {
            try
            {
                // Any exception is swallowed, so callers never learn whether the launch worked.
                await Windows.System.Launcher.LaunchUriAsync(new Uri(Constants.SettingsNavigationPayload.PlatformTools.CompanionAppDownloadUrl));
            }
            catch (Exception)
            {
            }
        }
    }
}
