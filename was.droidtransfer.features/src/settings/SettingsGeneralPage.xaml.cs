/*
 * Shows the app's current language in a combo box and, when the user picks another one, sets the
 * primary language override. The language found the first time the page is built is kept in a
 * static field for the life of the process. Later page visits and selections compare against it
 * and show the restart notice whenever the active choice differs. That notice's button restarts
 * the app.
 */
using System;
using System.Linq;
using Windows.ApplicationModel.Store.Preview.InstallControl;
using Windows.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppLifecycle;

namespace was.droidtransfer.features.settings
{
  public sealed partial class SettingsGeneralPage
  {
    private static string initalPrimaryLanguageOverride = string.Empty;

    public SettingsGeneralPage()
    {
      InitializeComponent();

      var languageCode = Windows.Globalization.ApplicationLanguages.PrimaryLanguageOverride;
      if (string.IsNullOrEmpty(languageCode))
      {
        languageCode = Language;
      }

      if (languageCode is not { Length: >= 2 })
      {
        return;
      }

      // Only the two-letter prefix is compared with the item tags, so en-US and en-GB both select
      // the en item.
      var languageCodePrimary = languageCode[..2];

      if (languageComboBox.Items.Where(a => (a as ComboBoxItem)?.Tag as string == languageCodePrimary) is not { } selection)
      {
        return;
      }

      // The first page built records the starting language. Later pages show the restart notice
      // when the current override has moved away from it.
      if (initalPrimaryLanguageOverride == string.Empty)
      {
        initalPrimaryLanguageOverride = languageCodePrimary;
      }
      else if (languageCodePrimary != initalPrimaryLanguageOverride)
      {
        requireAppRestart.Visibility = Visibility.Visible;
      }

      foreach (var comboBoxItem in selection)
      {
        languageComboBox.SelectedItem = comboBoxItem;
        return;
      }
    }

    private void SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (languageComboBox.SelectedItem is not ComboBoxItem { Tag: string languageCode })
      {
        return;
      }

      if (ApplicationLanguages.PrimaryLanguageOverride is { } primaryLanguageOverride &&
          primaryLanguageOverride.StartsWith(languageCode, StringComparison.OrdinalIgnoreCase))
      {
        return;
      }

      try
      {
        if (ApplicationLanguages.Languages.FirstOrDefault(c => c.StartsWith(languageCode, StringComparison.OrdinalIgnoreCase)) is { } newLanguage)
        {
          ApplicationLanguages.PrimaryLanguageOverride = newLanguage;
          return;
        }

        // When no listed app language starts with the code, a region is built from the code
        // itself; for example, de becomes de-DE, while ja and ta are set without a region.
        ApplicationLanguages.PrimaryLanguageOverride = languageCode is "ja" or "ta" ? languageCode : $"{languageCode}-{languageCode.ToUpper()}";
      }
      finally
      {
        // This runs on every path, including the early return, so the notice reflects whether the
        // chosen code differs from the starting one. Switching back to the starting language hides
        // it.
        requireAppRestart.Visibility = initalPrimaryLanguageOverride != languageCode ? Visibility.Visible : Visibility.Collapsed;
      }
    }

    private void Restart(object sender, RoutedEventArgs e)
    {
      AppInstance.Restart(string.Empty);
    }
  }
}
