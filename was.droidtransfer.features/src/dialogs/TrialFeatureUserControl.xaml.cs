/*
 * Shows a trial-limit dialog whose XAML bindings resolve against the dialog itself, so setting
 * FeatureLimitDescription raises PropertyChanged and refreshes the view. The primary button reads
 * app-wide resources to pick an upgrade path: the "Platform" resource chooses between a store
 * branch and a plain upgrade URL, and each attempt is wrapped in an Application Insights
 * dependency tracker.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using Windows.System;

namespace was.droidtransfer.features.dialogs;


public sealed partial class TrialFeatureUserControl : ContentDialog, INotifyPropertyChanged
{
    private string featureLimitDescription;

    public event PropertyChangedEventHandler PropertyChanged;

    public string FeatureLimitDescription
    {
        get => this.featureLimitDescription;
        set
        {
            this.featureLimitDescription = value;
            // Raised on every set, even when the new value equals the old one.
            PropertyChanged?.Invoke((object)this, new PropertyChangedEventArgs(nameof(FeatureLimitDescription)));
        }
    }

    public TrialFeatureUserControl(XamlRoot root)
    {
        // Makes this instance the binding source for the XAML, which is how
        // FeatureLimitDescription reaches the view.
        DataContext = this;
        XamlRoot = root;
        InitializeComponent();
    }

    /// <summary>
    /// Returns silently after logging the click when the "Platform" resource is missing or is not a
    /// string.
    /// </summary>
    private async void PrimaryButton_Click(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        ApplicationInsights.TrackEvent("Trial msstore");

        string storePlatform = Application.Current.Resources["Platform"] as string;
        if (storePlatform == null)
            return;

        bool result = false;
        // Store mode also needs FeaturePage.AppWindow and a non-blank AppStoreIdUrl, and it always
        // returns before the UpgradeUrl path.
        if (storePlatform == Constants.StoreMode.StoreContext)
        {
            if (FeaturePage.AppWindow == null)
                return;

            string appStorePageUrl = Application.Current.Resources["AppStoreIdUrl"] as string;
            if (appStorePageUrl == null || String.IsNullOrWhiteSpace(appStorePageUrl))
                return;

            var dependencyTracker = ApplicationInsights.StartDependencyTracker("General", "LaunchUri", appStorePageUrl);

            ApplicationInsights.StopDependencyTracker(dependencyTracker, result);

            return;
        }

        
        string url = Application.Current.Resources["UpgradeUrl"] as string;
        if (url == null || String.IsNullOrWhiteSpace(url))
            return;

        var dependencyTracker2 = ApplicationInsights.StartDependencyTracker("General", "LaunchUri", url);
        Uri uri2 = new Uri(url);
        if (uri2 != null)
        {
            // result stays false unless the launcher reports success, and that value is what the
            // tracker records.
            result = await Launcher.LaunchUriAsync(uri2);
        }
        ApplicationInsights.StopDependencyTracker(dependencyTracker2, result);
    }
}
