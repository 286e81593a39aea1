/*
 * Code-behind for a settings page that manages update checks. The check-on-start flag lives in the
 * app's local settings behind a static property, and a static PropertyChanged event keeps the
 * page's checkbox in sync with it. On navigation, the page checks for an update at most once per
 * five minutes. It then shows a checking, available or failed state. When an update exists and the
 * UI language is English, it loads release notes into a WebView that appears only if loading
 * succeeds.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Windows.Storage;
using WAS.AppInstaller.Service;
using was.droidtransfer.features.Properties;

namespace was.droidtransfer.features.settings;

public sealed partial class SettingsUpdatePage : Page
{
    private DateTime _checkForUpdateTime;

    /// <summary>
    /// This event is static and raised with a null sender, so every page instance that subscribed
    /// hears changes to the setting.
    /// </summary>
    public static event PropertyChangedEventHandler? PropertyChanged;

    public static bool CheckForUpdatesOnStart
    {
        get
        {
            // A missing value, or one that is not a bool, is replaced by false. That write also
            // raises PropertyChanged.
            return ApplicationData.Current.LocalSettings.Values.TryGetValue(nameof(CheckForUpdatesOnStart), out var val) switch
            {
                true when val is bool boolVal => boolVal,
                _ => SetDefault()
            };

            static bool SetDefault()
            {
                ApplicationData.Current.LocalSettings.Values[nameof(CheckForUpdatesOnStart)] = false;
                PropertyChanged?.Invoke(null, new(nameof(CheckForUpdatesOnStart)));

                return false;
            }
        }
        set
        {
            // The equality check ends the loop in which the changed event sets the checkbox, and
            // the checkbox handlers then call this setter again.
            if (value == CheckForUpdatesOnStart)
            {
                return;
            }

            ApplicationData.Current.LocalSettings.Values[nameof(CheckForUpdatesOnStart)] = value;
            PropertyChanged?.Invoke(null, new(nameof(CheckForUpdatesOnStart)));
        }
    }

    public Uri UpdateUrl
    {
        get
        {
            var appResourceUrl = Microsoft.UI.Xaml.Application.Current.Resources["updateurl"] as string;
            return appResourceUrl is not null ? new Uri(appResourceUrl) : new Uri("https://updates.example/droidtransfer/releases");
        }
    }

    /// <summary>
    /// Required cache mode keeps this instance across navigations, so _checkForUpdateTime survives
    /// them and the five-minute throttle works.
    /// </summary>
    public SettingsUpdatePage()
    {
        DataContext = this;
        NavigationCacheMode = NavigationCacheMode.Required;

        this.InitializeComponent();

        PropertyChanged += OnSettingsPropertyChanged;
        
        // IsChecked is set before the handlers are attached, so the initial assignment does not
        // write the setting back.
        CheckUpdateCheckBox.IsChecked = CheckForUpdatesOnStart;
        CheckUpdateCheckBox.Checked += UpdateCheck_Checked;
        CheckUpdateCheckBox.Unchecked += UpdateCheck_Unchecked;
    }

    protected override async void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // The default value means no check has run yet. If the last check was at 10:00, returning
        // at 10:04 skips the check, while returning at 10:06 runs it.
        if (_checkForUpdateTime == default(DateTime) || (DateTime.Now - _checkForUpdateTime) > TimeSpan.FromMinutes(5))
        {
            await CheckForUpdateAsync();
        }
    }

    private void OnSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(CheckForUpdatesOnStart))
        {
            CheckUpdateCheckBox.IsChecked = CheckForUpdatesOnStart;
            return;
        }
    }

    public async Task CheckForUpdateAsync()
    {
        // The timestamp is recorded before the early return, so a page that already shows an
        // update still resets the throttle.
        _checkForUpdateTime = DateTime.Now;

        if (UpdateAvailableGrid.Visibility == Visibility.Visible)
        {
            return;
        }

        UpdateFailedGrid.Visibility = Visibility.Collapsed;
        CheckingForUpdatesText.Visibility = Visibility.Visible;

        if (await AppInstaller.CheckUpdateAvailableAsync())
        {
            CheckingForUpdatesText.Visibility = Visibility.Collapsed;
            UpdateAvailableGrid.Visibility = Visibility.Visible;

            if (Microsoft.UI.Xaml.Application.Current.Resources.ContainsKey("releasenotesurl") 
                && Microsoft.UI.Xaml.Application.Current.Resources["releasenotesurl"] is string appResourceUrl)
            {
                // An empty override falls back to the page's Language. Release notes are loaded
                // only when the language starts with "en".
                var language = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride;

                if (string.IsNullOrEmpty(language))
                {
                    language = Language;
                }
                
                if (language?.StartsWith("en", StringComparison.OrdinalIgnoreCase) == true)
                {
                    // The handler is attached before Source is set so that this load's completion
                    // is seen. The handler then removes itself.
                    ChangelogWebView.NavigationCompleted += ChangelogWebView_NavigationCompleted;
                    ChangelogWebView.Source = new(appResourceUrl);
                }
            }

            return;
        }

        // The failure message is filled with the date and time of this attempt.
        UpdateFailedText.Text = string.Format(
            Strings.LocalizedString08, 
            _checkForUpdateTime.ToShortDateString(), 
            _checkForUpdateTime.ToShortTimeString());
        CheckingForUpdatesText.Visibility = Visibility.Collapsed;
        UpdateFailedGrid.Visibility = Visibility.Visible;
    }

    private void ChangelogWebView_NavigationCompleted(Microsoft.UI.Xaml.Controls.WebView2 sender, 
        Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs args)
    {
        sender.NavigationCompleted -= ChangelogWebView_NavigationCompleted;

        // The WebView stays collapsed unless the release-notes page loaded successfully.
        sender.Visibility = args.IsSuccess ? Visibility.Visible : Visibility.Collapsed;
    }

    private void UpdateCheck_Checked(object? sender, Microsoft.UI.Xaml.RoutedEventArgs? e)
    {
        CheckForUpdatesOnStart = true;
    }

    private void UpdateCheck_Unchecked(object? sender, Microsoft.UI.Xaml.RoutedEventArgs? e)
    {
        CheckForUpdatesOnStart = false;
    }
}
