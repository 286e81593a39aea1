/*
 * A page offering backup, restore or cancel, which reports each choice to whatever code has
 * subscribed to its three events. Each button handler first logs a telemetry event through
 * ApplicationInsights and then raises the matching event, so the page itself never performs a
 * backup or restore.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using was.azure.applicationinsights;


namespace was.droidtransfer.features.contacts.io.controls
{
    public sealed partial class ContactsBackupRestoreIntroPage : Page
    {
        public event EventHandler BackupRequested;
        public event EventHandler RestoreRequested;
        public event EventHandler CancelRequested;


        public ContactsBackupRestoreIntroPage()
        {
            this.InitializeComponent();
        }


        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);

            // Leaving the page drops every subscriber, so the page no longer holds references to
            // its owner's handlers, and a click that arrives afterwards only logs its telemetry
            // event.
            this.BackupRequested = null;
            this.RestoreRequested = null;
            this.CancelRequested = null;
        }


        private void BackupButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent(StringTable.Lookup(24238));

            // With no subscriber, the null-conditional call skips raising the event and the click
            // only logs.
            this.BackupRequested?.Invoke(this, EventArgs.Empty);
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent(StringTable.Lookup(26489));

            this.RestoreRequested?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ApplicationInsights.TrackEvent(StringTable.Lookup(26445));

            this.CancelRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
