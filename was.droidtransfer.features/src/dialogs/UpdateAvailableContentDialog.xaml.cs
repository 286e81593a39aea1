/*
 * Shows an update-available dialog whose checkbox mirrors the CheckForUpdatesOnStart setting. The
 * root-taking constructor seeds the box from the setting, then attaches handlers that write true
 * or false back on each toggle.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using was.droidtransfer.features.settings;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class UpdateAvailableContentDialog : ContentDialog
    {
        /// <summary>
        /// This constructor sets no XamlRoot and leaves the checkbox unsynced with the setting.
        /// </summary>
        public UpdateAvailableContentDialog()
        {
            this.InitializeComponent();
        }

        public UpdateAvailableContentDialog(XamlRoot root)
        {
            XamlRoot = root;

            this.InitializeComponent();

            // The value is seeded before the handlers are attached, so seeding does not write the
            // setting back.
            this.checkboxNotifyAboutNewVersion.IsChecked = SettingsUpdatePage.CheckForUpdatesOnStart;
            this.checkboxNotifyAboutNewVersion.Checked += CheckboxNotifyAboutNewVersion_Checked;
            this.checkboxNotifyAboutNewVersion.Unchecked += CheckboxNotifyAboutNewVersion_Unchecked;
        }

        private void CheckboxNotifyAboutNewVersion_Checked(object sender, RoutedEventArgs e)
        {
            SettingsUpdatePage.CheckForUpdatesOnStart = true;
        }

        private void CheckboxNotifyAboutNewVersion_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsUpdatePage.CheckForUpdatesOnStart = false;
        }
    }
}
