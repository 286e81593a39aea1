/*
 * Keeps two telemetry consent flags in the app's local settings, lets the page's check boxes
 * change them, and sends a free-form text box message as an Application Insights event. Each flag
 * reads as true when nothing is stored yet and writes that default back. Setting a flag to its
 * current value does nothing; otherwise the value is stored and the static PropertyChanged is
 * raised with a null sender. The check box handlers also raise the matching per-flag event, with
 * the page as sender, even when the value did not change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Windows.Storage;
using was.azure.applicationinsights;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace was.droidtransfer.features.settings
{
  public sealed partial class SettingsPrivacyPage
  {
    public static event EventHandler<bool>? OnAllowEngineeringDataChanged;
    public static event EventHandler<bool>? OnAllowUsageDataChanged;
    /// <summary>
    /// Static, so listeners can watch the settings without holding a page; the property name is
    /// passed as a string literal.
    /// </summary>
    public static event PropertyChangedEventHandler? PropertyChanged;
    

    public static bool AllowSendEngineeringInformation
    {
      get
      {
        if (ApplicationData.Current.LocalSettings.Values["AllowSendEngineeringInformation"] is not bool enabled)
        {
          ApplicationData.Current.LocalSettings.Values["AllowSendEngineeringInformation"] = true;
          return true;
        }

        return enabled;
      }
      set
      {
        // Reading the getter here can itself store the default true when no value exists yet.
        if (value == AllowSendEngineeringInformation)
        {
          return;
        }

        ApplicationData.Current.LocalSettings.Values["AllowSendEngineeringInformation"] = value;
        PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("AllowSendEngineeringInformation"));
      }
    }

    public static bool AllowSendUsageData
    {
      get
      {
        // The usage flag is stored under the key UsageData, not under its property name.
        if (ApplicationData.Current.LocalSettings.Values["UsageData"] is not bool enabled)
        {
          ApplicationData.Current.LocalSettings.Values["UsageData"] = true;
          return true;
        }

        return enabled;
      }
      set
      {
        if (value == AllowSendUsageData)
        {
          return;
        }

        ApplicationData.Current.LocalSettings.Values["UsageData"] = value;
        PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("AllowSendUsageData"));
      }
    }

    public SettingsPrivacyPage()
    {
      InitializeComponent();

      engInfoFlag.IsChecked = AllowSendEngineeringInformation;
      allowUsageInfo.IsChecked = AllowSendUsageData;
    }

    private void EngineeringInformation_Checked(object sender, RoutedEventArgs e)
    {
      AllowSendEngineeringInformation = true;
      OnAllowEngineeringDataChanged?.Invoke(this, true);
    }

    private void EngineeringInformation_Unchecked(object sender, RoutedEventArgs e)
    {
      AllowSendEngineeringInformation = false;
      OnAllowEngineeringDataChanged?.Invoke(this, false);
    }

    private void AllowUsage_Checked(object sender, RoutedEventArgs e)
    {
      AllowSendUsageData = true;
      OnAllowUsageDataChanged?.Invoke(this, true);
    }

    private void AllowUsage_Unchecked(object sender, RoutedEventArgs e)
    {
      AllowSendUsageData = false;
      OnAllowUsageDataChanged?.Invoke(this, false);
    }

    private void SendLog_OnClick(object sender, RoutedEventArgs e)
    {
      // Blank or whitespace-only messages are dropped without sending.
      if (string.IsNullOrWhiteSpace(txtMessage.Text))
      {
        return;
      }

      ApplicationInsights.TrackEvent("SendLogMessage", new Dictionary<string, string> { ["SendLogMessage"] = txtMessage.Text });
      // After sending, the text box and button are disabled and the progress indicator is shown,
      // so the same message is not sent twice from this page.
      txtMessage.IsEnabled = false;
      btnSendLog.IsEnabled = false;
      SendLogProgress.Visibility = Visibility.Visible;
    }
  }
}
