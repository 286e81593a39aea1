/*
 * Confirmation dialog defined entirely in XAML; the code-behind only loads that markup.
 */
using Microsoft.UI.Xaml.Controls;

namespace was.droidtransfer.features.dialogs
{
    public sealed partial class ConfirmDeleteMediaContentDialog : ContentDialog
    {
        public ConfirmDeleteMediaContentDialog()
        {
            this.InitializeComponent();
        }
    }
}
