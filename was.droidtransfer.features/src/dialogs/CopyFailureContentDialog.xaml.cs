/*
 * Shows error details after a failed copy. Its secondary button copies those details to the
 * clipboard and logs any clipboard failure instead of throwing.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using was.azure.applicationinsights;
using Windows.ApplicationModel.DataTransfer;

namespace was.droidtransfer.features.dialogs;
public sealed partial class CopyFailureContentDialog : ContentDialog
{
    /// <summary>
    /// Write-only; the copy handler reads the text back from the text block.
    /// </summary>
    public string ErrorInformation { set => detailInformation.Text = value; }

    public CopyFailureContentDialog()
    {
        this.InitializeComponent();
    }

    public CopyFailureContentDialog(Microsoft.UI.Xaml.XamlRoot root)
    {
        // XamlRoot is assigned before InitializeComponent so the dialog has the window's tree to
        // open in.
        XamlRoot = root;
        this.InitializeComponent();
    }

    private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        try
        {
            DataPackage dataPackage = new DataPackage
            {
                RequestedOperation = DataPackageOperation.Copy
            };

            dataPackage.SetText(detailInformation.Text);
            Clipboard.SetContent(dataPackage);
        } catch (Exception ex)
            {
            ApplicationInsights.TrackException(ex);
        }
    }
}
