/*
 * Code-behind for a content dialog that only loads its XAML. Its cancel handler completes at once
 * without doing anything else.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;
using Windows.ApplicationModel;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class ExternalPermissionsRequestedContentDialog : ContentDialog
    {
        public ExternalPermissionsRequestedContentDialog()
        {
            this.InitializeComponent();
        }

        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            await Task.Delay(0);
        }
    }
}
