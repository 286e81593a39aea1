/*
 * Shows a loading page for a feature, binding to itself for the feature name and progress, which
 * navigation can replace with caller-supplied values.
 */
using System.Runtime.CompilerServices;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.converters;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features;

public sealed partial class FeatureLoadingPage : Page {
    public string SelectedFeature {
        get;
        set;
    }

    public ProgressNotifier ProgressNotifier {
        get;
        set;
    }


    public FeatureLoadingPage() {
        // Pointing the data context at the page lets bindings read its properties.
        DataContext = this;
        InitializeComponent();
        SelectedFeature = $"⋯";
        ProgressNotifier = new ProgressNotifier {
            IsIndeterminate = true
        };
    }

    protected override void OnNavigatedTo(NavigationEventArgs e) {
        base.OnNavigatedTo(e);
        // Only a (string, ProgressNotifier) pair replaces the placeholder and indeterminate
        // notifier; other parameters keep them.
        if( e.Parameter is ITuple { Length: 2 } parameters ) {
            if( parameters[0] is string feature && parameters[1] is ProgressNotifier progressNotifier ) {
                SelectedFeature = feature;
                ProgressNotifier = progressNotifier;
            }
        }
    }
}
