/*
 * Backs a dialog that asks for full file access on the Android side. A "do not show again" flag is
 * kept in local app settings, under a key chosen by Package.IsStore, and the checkbox handlers
 * write it. A visibility switch picks which of two text blocks is shown. A static helper sends the
 * authorisation request through a given AndroidClient.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;
using Windows.Storage;
using was.android.connect.common;
using was.android.communication.client;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class RequestFullFilesPermissionsContentDialog : ContentDialog
    {
        public bool DoNotShowAgain
        {
            get
            {
                if (Package.IsStore)
                {
                    // A missing key, or a value that is not a bool, reads as false.
                    return ApplicationData.Current.LocalSettings.Values["dm_dontshowrfp"] is bool dontShow && dontShow;
                }
                else
                {
                    return ApplicationData.Current.LocalSettings.Values["dm_dontshowall"] is bool dontShow && dontShow;
                }
            }
            set
            {
                // Skips the settings write when the stored flag already matches the new value.
                if (DoNotShowAgain == value)
                {
                    return;
                }
                if (Package.IsStore)
                {
                    ApplicationData.Current.LocalSettings.Values["dm_dontshowrfp"] = value;
                }
                else
                {
                    ApplicationData.Current.LocalSettings.Values["dm_dontshowall"] = value;
                }
            }
        }

        public bool ShowAltText
        {
            get => simpleText.Visibility == Visibility.Visible;
            set
            {
                // Exactly one of the two text blocks stays visible, and the getter reads
                // simpleText.
                normalText.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
                simpleText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public RequestFullFilesPermissionsContentDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Toggles local do not show again setting between true and false.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            DoNotShowAgain = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            DoNotShowAgain = false;
        }

        /// <summary>
        /// Returns the pending send task without awaiting it and does not use any dialog instance.
        /// </summary>
        public static Task<AndroidResponse> RequestFullFilesPermissionsAsync(AndroidClient androidClient)
        {
            return androidClient.SendAsync(new AndroidRequest(AndroidApi.DATA_DESCRIPTOR_MODULE_REQUESTFULLFILESAUTHORISATION));
        }
    }
}
