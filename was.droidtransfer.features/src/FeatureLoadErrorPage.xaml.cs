/*
 * Error page for a feature that failed to load. Navigation passes the feature name as a string,
 * which is formatted into both error texts. The name also decides whether the install-packages
 * link appears.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features
{

    public sealed partial class FeatureLoadErrorPage : Page
    {
        string _selectedFeature;
        public string SelectedFeature
        {
            get
            {
                return _selectedFeature;
            }
            set
            {
                _selectedFeature = value;
                // The current text serves as the format string. Once its placeholder is filled, a
                // later assignment leaves the first name in place.
                this.ErrorText.Text = string.Format(this.ErrorText.Text, _selectedFeature);
                this.ErrorInfoText.Text = string.Format(this.ErrorInfoText.Text, _selectedFeature);

                // The link is shown only when the name equals FeatureManager.TEXT_WELCOME,
                // ignoring case.
                this.InstallPackagesLink.Visibility = string.Equals(_selectedFeature, FeatureManager.TEXT_WELCOME, System.StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public FeatureLoadErrorPage()
        {
            this.InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Parameters that are not strings leave both texts unformatted and the link as laid
            // out in XAML.
            if(e.Parameter is string s)
            {
                this.SelectedFeature = s;
            }

        }
    }
}
