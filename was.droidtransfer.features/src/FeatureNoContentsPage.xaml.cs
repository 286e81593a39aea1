/*
 * Shows that a feature has no contents, filling its name into two text blocks when navigation
 * passes a name string.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features;

public sealed partial class FeatureNoContentsPage : Page {
    public string SelectedFeature {
        get;
        set {
            field = value;
            // The markup Text serves as the format string, its {0} taking the name, and the result
            // replaces it.
            FeatureNameRuntime.Text =
                string.Format(FeatureNameRuntime.Text, value);
            
            FeatureNameWalkaround.Text =
                string.Format(FeatureNameWalkaround.Text, value);
        }
    }


    public FeatureNoContentsPage() {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e) {
        base.OnNavigatedTo(e);
        if( e.Parameter is string feature ) {
            SelectedFeature = feature;
        }
    }
}
