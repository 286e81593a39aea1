/*
 * Code-behind for a content dialog that only loads its XAML. Its cancel click handler awaits a
 * zero delay and does nothing more.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class SdCardDetectedContentDialog : ContentDialog
    {
        public SdCardDetectedContentDialog()
        {
            this.InitializeComponent();
        }

        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            await Task.Delay(0);
        }
    }
}
