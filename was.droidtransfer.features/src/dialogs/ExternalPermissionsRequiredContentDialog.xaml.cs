/*
 * Code-behind for a content dialog with no logic of its own. The constructor only loads the XAML
 * layout.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Windows.ApplicationModel;
using Windows.Storage;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class ExternalPermissionsRequiredContentDialog : ContentDialog
    {
        public ExternalPermissionsRequiredContentDialog()
        {
            this.InitializeComponent();
        }
    }
}
