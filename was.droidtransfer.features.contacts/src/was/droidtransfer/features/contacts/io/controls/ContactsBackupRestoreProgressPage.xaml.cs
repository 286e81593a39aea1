/*
 * Shows contacts backup or restore progress by binding the page to the ProgressNotifier given as
 * the navigation parameter, and lets the user cancel through it.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using was.azure.applicationinsights;
using was.droidtransfer.features.copying;

namespace was.droidtransfer.features.contacts.io.controls;

public sealed partial class ContactsBackupRestoreProgressPage : Page
{
    public ContactsBackupRestoreProgressPage()
    {
        InitializeComponent();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);

        // A parameter of any other type leaves DataContext unchanged.
        if (e.Parameter is ProgressNotifier notifier)
        {
            DataContext = notifier;
        }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);

        // Clearing DataContext detaches the bindings from the notifier once the page is left.
        DataContext = null;
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        ApplicationInsights.TrackEvent("CONTACTS BACKUP RESTORE: user clicked Cancel button", null);

        if (DataContext is ProgressNotifier notifier)
        {
            // When the notifier reports it cannot be canceled, the click is only logged.
            if (notifier.CanBeCanceled)
            {
                notifier.Cancel();
            }
        }
    }
}
