/*
 * Shows ADB setup guidance and lets the user copy a command, open two help pages in the default
 * browser, or ask the host to return to the activation step. IsCompact hides or shows three parts
 * of the guidance. Each page launch is wrapped in an Application Insights dependency tracker. The
 * copy handler reports its outcome by setting a status text block.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.controls;

public sealed partial class PriorActivationCodeEnteredControl : UserControl
{
    /// <summary>
    /// Raised with EventArgs.Empty by the go-back button; the control does not navigate itself.
    /// </summary>
    public event EventHandler GoBackToActivationRequested;

    private bool _isCompact;
    public bool IsCompact
    {
        get { return _isCompact; }
        set
        {
            // Skips work when the value is unchanged. Because the field starts false, first
            // setting false changes nothing, so the initial visibility comes from the XAML.
            if (_isCompact == value) return;
            _isCompact = value;
            if (_isCompact)
            {
                AdbNotifConnectedToInternetGrid.Visibility = Visibility.Collapsed;
                GoBackToActivationButtonFontIcon.Visibility = Visibility.Collapsed;
                AdbNotifTextBlock.Visibility = Visibility.Collapsed;
            }
            else
            {
                AdbNotifConnectedToInternetGrid.Visibility = Visibility.Visible;
                GoBackToActivationButtonFontIcon.Visibility = Visibility.Visible;
                AdbNotifTextBlock.Visibility = Visibility.Visible;
            }
        }
    }
    public PriorActivationCodeEnteredControl()
    {
        this.InitializeComponent();
    }

    private async void HyperlinkButton_Click(object sender, RoutedEventArgs e)
    {
        // The URL is fetched twice, once for the tracker and once for the launch, so both calls
        // must return the same value.
        var dependencyId = ApplicationInsights.StartDependencyTracker("HyperlinkButton_Click", ".", CommonPackageURLs.ForProductGithubIoUtilityPwaAdb(), "", null);

        try
        {
            _ = await Windows.System.Launcher.LaunchUriAsync(new Uri(CommonPackageURLs.ForProductGithubIoUtilityPwaAdb()));
        }
        catch (Exception)
        {
            // ignore
        }
        // Runs after the try block whether the launch threw or not, always passing true.
        ApplicationInsights.StopDependencyTracker(dependencyId, true);
    }
    private void GoBackToActivationButton_Click(object sender, RoutedEventArgs e)
    {
        GoBackToActivationRequested?.Invoke(this, EventArgs.Empty);
    }
    private void HyperlinkButton0_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            DataPackage dataPackage = new DataPackage();
            // Copies whatever text that block shows at click time.
            dataPackage.SetText(AdbNotifUsbDebugOnTextBlock.Text);
            Clipboard.SetContent(dataPackage);
            CommandStoryTextBlock.Text = "Copied";
        }
        catch (Exception ex)
        {
            // This status text is set as the literal string.
            CommandStoryTextBlock.Text = "PermissionIssueToCopyToClipboard";
            ApplicationInsights.TrackException(ex);
        }
    }

    private async void AdbUnauthorizedWattForWindowsQuickUrlButton_Click(object sender, RoutedEventArgs e)
    {
        var dependencyId = ApplicationInsights.StartDependencyTracker("AdbUnauthorizedWattForWindowsQuickUrlButton_Click", ".", CommonPackageURLs.ForProductGithubIoWattForWindowsUnauthorizedDevicesInAdbResolution(), "", null);

        try
        {
            _ = await Windows.System.Launcher.LaunchUriAsync(new Uri(CommonPackageURLs.ForProductGithubIoWattForWindowsUnauthorizedDevicesInAdbResolution()));
        }
        catch (Exception)
        {
            // ignore
        }
        ApplicationInsights.StopDependencyTracker(dependencyId, true);
    }
}
