/*
 * Stores the show-hidden-files flag in the app's local settings and keeps it in step with a
 * checkbox on this page in both directions, through a static change event.
 */
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;

namespace was.droidtransfer.features.files
{
    public sealed partial class FilesSettingsPage : Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Raised with a null sender because the property is static; each constructed page
        /// subscribes to it.
        /// </summary>
        public static event global::System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public static bool ShowHiddenFiles
        {
            // A missing key or a non-bool stored value reads as false.
            get => global::Windows.Storage.ApplicationData.Current.LocalSettings.Values.ContainsKey("ShowHiddenFiles") &&
                global::Windows.Storage.ApplicationData.Current.LocalSettings.Values["ShowHiddenFiles"] is bool b && b;
            set
            {
                // This equality guard ends the loop in which a checkbox change sets the property
                // and the event sets the checkbox back.
                if (value == ShowHiddenFiles)
                    return;
                global::Windows.Storage.ApplicationData.Current.LocalSettings.Values["ShowHiddenFiles"] = value;
                PropertyChanged?.Invoke(null, new global::System.ComponentModel.PropertyChangedEventArgs(nameof(ShowHiddenFiles)));
            }
        }

        public FilesSettingsPage()
        {
            // Required caching keeps this page instance across navigations.
            NavigationCacheMode = NavigationCacheMode.Required;
            InitializeComponent();
            PropertyChanged += OnSettingsPropertyChanged;
            // Set before the Checked and Unchecked handlers are attached, so the initial value is
            // not written back.
            ShowHiddenFilesCheckBox.IsChecked = ShowHiddenFiles;
            ShowHiddenFilesCheckBox.Checked += ShowHiddenFilesCheckBox_Checked;
            ShowHiddenFilesCheckBox.Unchecked += ShowHiddenFilesCheckBox_Unchecked;
        }

        private void OnSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShowHiddenFiles))
            {
                ShowHiddenFilesCheckBox.IsChecked = ShowHiddenFiles;
            }
        }

        private void ShowHiddenFilesCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ShowHiddenFiles = true;
        }

        private void ShowHiddenFilesCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ShowHiddenFiles = false;
        }
    }
}
