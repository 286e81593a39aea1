/*
 * Hosts the activation controls for the settings area and turns their outcomes into one
 * OnActivationComplete event: true after activation, false after deactivation. When the activation
 * control reports an old code, the page hides it and shows the old-code control in its place. That
 * control's go-back request swaps the two back, so after each swap only one of the pair is
 * visible. The navigation parameter and the page width only tune the old-code control's layout.
 */
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using was.winui.dna;
using was.droidtransfer.features.controls;
using was.winui.dna.ui;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.settings
{
    using ActivatablePage = IActivatablePage;
    public sealed partial class SettingsActivationPage : Page, ActivatablePage
    {
        /// <summary>
        /// The event carries true after a successful activation and false after a deactivation,
        /// with this page as sender.
        /// </summary>
        public event EventHandler<bool> OnActivationComplete;

        public SettingsActivationPage()
        {
            this.InitializeComponent();

            // The handlers are attached after InitializeComponent, because the named controls are
            // only assigned once the markup has loaded.
            this.ucActivation.OnActivatedSuccessfully += UserControl3_OnActivatedSuccessfully;
            this.ucActivation.OnDeactivation += UserControl3_OnDeactivation;
            this.ucActivation.OnOldActivationCodeEntered += Activation_OnOldActivationCode;
            this.ucOldActivationCodeEntered.GoBackToActivationRequested += this.TryAgain;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A bool parameter of true narrows the old-code control to 550; false, null or any
            // non-bool parameter gives 800.
            if (e.Parameter is bool isOptional && isOptional)
            {
                this.ucOldActivationCodeEntered.MaxWidth = 550;
            }
            else
            {
                this.ucOldActivationCodeEntered.MaxWidth = 800;
            }

            Console.WriteLine(new DNA());
        }
        private void UserControl3_OnActivatedSuccessfully(object sender, EventArgs e)
        {
            OnActivationComplete?.Invoke(this, true);
        }
        private void UserControl3_OnDeactivation(object sender, EventArgs e)
        {
            OnActivationComplete?.Invoke(this, false);
        }
        private void Activation_OnOldActivationCode(object sender, EventArgs e)
        {
            // Blocks the calling thread for 300 ms before the two controls trade visibility.
            System.Threading.Thread.Sleep(300);
            this.ucActivation.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            this.ucOldActivationCodeEntered.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        }
        private void TryAgain(object sender, EventArgs e)
        {
            this.ucOldActivationCodeEntered.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            this.ucActivation.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
        }

        private void pageRoot_SizeChanged(object sender, Microsoft.UI.Xaml.SizeChangedEventArgs e)
        {
            // Widths below 800 switch the old-code control to compact layout; a width of exactly
            // 800 or more restores the full layout.
            if (e.NewSize.Width < 800)
            {
                this.ucOldActivationCodeEntered.IsCompact = true;
            }
            else
            {
                this.ucOldActivationCodeEntered.IsCompact = false;
            }
        }
    }
}
