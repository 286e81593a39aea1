/*
 * Starts the application in two stages. The constructor links telemetry consent to the privacy
 * settings, initialises telemetry and the token allowance, applies a language override to the .NET
 * cultures, loads XAML resources and installs handlers for four kinds of unhandled exception.
 * OnLaunched then creates the main window, publishes it through static properties for pages to
 * use, and fills application resources that pages read later, such as the store type and the
 * purchase, version and update addresses. The two privacy handlers keep the telemetry flags in
 * step with later changes to the settings.
 */
using was.azure.applicationinsights;
using was.droidtransfer.features;
using was.droidtransfer.features.settings;
using Microsoft.UI.Xaml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.droidtransfer.features.utilities;
using was.logging;
using Windows.ApplicationModel.Core;
using Windows.Globalization;
using was.android.communication.client;

namespace droid_transfer
{
    public partial class App : Application
    {
        /// <summary>
        /// Holds the window created in OnLaunched and is null until launch.
        /// </summary>
        private Microsoft.UI.Xaml.Window m_window;

        /// <summary>
        /// OnLaunched sets this to the same window as m_window, so pages can reach it through the
        /// static property.
        /// </summary>
        public static Microsoft.UI.Xaml.Window Window { get; set; }
        public static AndroidClient AndroidClient { get; set; }

        public App()
        {
            // Consent is read from the privacy settings before telemetry is initialised, so both
            // flags already match the stored choices.
            ApplicationInsights.AllowAnalytics = SettingsPrivacyPage.AllowSendUsageData;
            ApplicationInsights.AllowCrashes = SettingsPrivacyPage.AllowSendEngineeringInformation;
            SettingsPrivacyPage.OnAllowEngineeringDataChanged += _settingsPrivacyPage_OnAllowEngineeringDataChanged;
            SettingsPrivacyPage.OnAllowUsageDataChanged += _settingsPrivacyPage_OnAllowUsageDataChanged;
            ApplicationInsights.Initializer("InstrumentationKey=<instrumentation-key>;IngestionEndpoint=https://uksouth-1.in.applicationinsights.azure.com/;LiveEndpoint=https://uksouth.livediagnostics.monitor.azure.com/;ApplicationId=<application-id>");
            TokenAllowance.Initilaize(new Dictionary<string, int>() { { "media", 100 } });
            m_window = null;
            try
            {
                // Maps a language override onto the fuller tag in the app's language list. For
                // example, an override of "fr" with "fr-FR" in the list gives fr-FR cultures, and
                // with no match the override is used as it is. The length check keeps Substring(0,
                // 2) from throwing on a shorter value.
                var languageOverride = ApplicationLanguages.PrimaryLanguageOverride;
                if (languageOverride != null && languageOverride.Length >= 2)
                {
                    string language = languageOverride.Substring(0, 2);
                    var preferred = ApplicationLanguages.Languages.FirstOrDefault(preferred => preferred.StartsWith(language, StringComparison.OrdinalIgnoreCase));
                    if (preferred != null)
                        languageOverride = preferred;
                    System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo(languageOverride);
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo(languageOverride);
                    Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(languageOverride);
                }

                // A culture tag that fails, or a XAML load failure, is tracked and the constructor
                // goes on. A culture failure also skips InitializeComponent.
                InitializeComponent();
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex, null);
            }

            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
            {
                if (e.ExceptionObject is Exception exception)
                    ApplicationInsightsUtilities.TrackException(exception, new() { ["CatchType"] = "CurrentDomain.UnhandledException" },
                        TimeSpan.FromMinutes(1), 3);
            };
            App.Current.UnhandledException += (sender, e) =>
            {
                ApplicationInsightsUtilities.TrackException(e.Exception, new() { ["CatchType"] = "Current.UnhandledException" },
                    TimeSpan.FromMinutes(1), 3);
                // Marking the exception handled keeps a UI exception from ending the app.
                e.Handled = true;
            };
            TaskScheduler.UnobservedTaskException += (sender, e) =>
            {
                if (e.Observed)
                    return;
                // If the aggregate or its first inner exception came from System.Net.Sockets,
                // every pass is skipped. Otherwise each pass logs one inner exception's own text
                // but tracks the whole aggregate.
                foreach (var exception in e.Exception.InnerExceptions)
                {
                    if (e.Exception.Source == "System.Net.Sockets" ||
                        (e.Exception.InnerException?.Source == "System.Net.Sockets"))
                        continue;

                    ApplicationInsightsUtilities.TrackException(e.Exception, new() { ["CatchType"] = "TaskScheduler.UnobservedTaskException" },
                        TimeSpan.FromMinutes(5), 1);
                    Logging.AddExceptionLogItem($"Unobserved task exception: {exception.ToString()}", LogVisibility.Advanced);
                }
                e.SetObserved();
            };
            CoreApplication.UnhandledErrorDetected +=
                (sender, e) =>
                {
                    if (e.UnhandledError.Handled)
                        return;

                    try
                    {
                        // Propagate rethrows the stored error so that the catch can track it as a
                        // managed exception.
                        e.UnhandledError.Propagate();
                    }
                    catch (Exception ex)
                    {
                        ApplicationInsightsUtilities.TrackException(ex, new() { ["CatchType"] = "CoreApplication.UnhandledError" },
                            TimeSpan.FromMinutes(1), 3);
                    }
                };
        }

        /// <summary>
        /// Applies later changes to the usage-data setting to analytics. The engineering-data
        /// handler below does the same for crash reporting.
        /// </summary>
        private void _settingsPrivacyPage_OnAllowUsageDataChanged(object sender, bool e)
        {
            ApplicationInsights.AllowAnalytics = e;
        }

        private void _settingsPrivacyPage_OnAllowEngineeringDataChanged(object sender, bool e)
        {
            ApplicationInsights.AllowCrashes = e;
        }

        protected override void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            m_window = new MainWindow();
            m_window.Activate();
            // Also update the exposed Window property so other pages can access it
            Window = m_window;
            FeaturePage.AppWindow = m_window;
            // Pages read these resources later. AboutPage shows its store-version label only when
            // storetype is "ms".
            base.Resources[@"storetype"] = @"dna";
            // This build: its own licence (not "actual", so the licence check runs), not sold in the Store.
            base.Resources[@"AppPackaging"] = @"dna";
            base.Resources[@"MarketSegment"] = @"dna";
            // The trial dialog's upgrade button: this build's platform opens its purchase page.
            base.Resources[@"Platform"] = @"dna";
            // The upgrade key and the purchase key both point at the same purchase address.
            base.Resources[@"UpgradeUrl"] = Properties.Strings.PurchaseUrl;
            base.Resources[@"purchaseurl"] = Properties.Strings.PurchaseUrl;

            base.Resources[@"versionurl"] = @"https://www.software-vendor.example/versioning/droidtransfer24/currentversion.txt";
            base.Resources[@"releasenotesurl"] = @"https://www.software-vendor.example/versioning/droidtransfer24/releasenotes.html";
            // A support address that contains ".com/", in any letter case, is replaced by the
            // fixed update page. Any other support address is used as the update address itself.
            base.Resources[@"updateurl"] = (Properties.Strings.SupportUrl.Contains(@".com/", System.StringComparison.OrdinalIgnoreCase)
                ? @"https://www.software-vendor.example/droidtransfer/update/"
                : Properties.Strings.SupportUrl);
        }

        /// <summary>
        /// Writes a message to the console and ends the process with exit code 0.
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "on debugger detected method")]
        internal static void DebuggerDetectedMethod()
        {
            System.Console.WriteLine("Debugger detected! Terminating application...");
            System.Environment.Exit(0);
        }
    }
}
