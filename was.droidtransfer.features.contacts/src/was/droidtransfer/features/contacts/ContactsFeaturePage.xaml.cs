using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Storage.Pickers;
using was.azure.applicationinsights;
using was.droidtransfer.features.contacts.export;
using was.droidtransfer.features.contacts.io;
using was.droidtransfer.features.contacts.io.controls;
using was.droidtransfer.features.contacts.io.events;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.utilities;
using was.std.android.contacts.data;
using was.std.android.contacts.services;

namespace was.droidtransfer.features.contacts;

/// <summary>
/// The contacts feature: lists the phone's contacts and shows the selected one's details, exports
/// the selected contacts (all of them when none is selected) as vCard or CSV files, and opens the
/// backup/restore and the copy-to-phone pages over the list.
/// </summary>
public sealed partial class ContactsFeaturePage : FeaturePage, IFeaturePage
{
    public ContactsFeaturePage()
    {
        this.InitializeComponent();
        this.FeatureType = EDeviceFunctionality.Contacts;
    }

    /// <summary>
    /// (Re-)loads the phone's contacts through the shared contacts cache.
    /// </summary>
    public async void LoadFeatureData(object dataExtract)
    {
        this.FeatureLoadStatus = EFeatureLoadStatus.Loading;

        if (this.AndroidClient is not { } client || this.DispatcherQueue is not { } dispatcherQueue)
        {
            this.FeatureLoadStatus = EFeatureLoadStatus.Error;
            return;
        }

        try
        {
            // The stored name order, which the settings page otherwise applies only when changed.
            VCardContent.DisplayNameOrder = ContactsSettingsPage.ContactsDisplayNameOrder;
            VCardContent.SortOrder = ContactsSettingsPage.ContactsSortOrder;
            if (!await ContactsService.LoadContactsFromDeviceAsync(client))
            {
                this.FeatureLoadStatus = EFeatureLoadStatus.Error;
                return;
            }

            var contacts = ContactsService.Contacts;
            if (contacts.Count == 0)
            {
                this.FeatureLoadStatus = EFeatureLoadStatus.EmptyData;
                return;
            }

            dispatcherQueue.TryEnqueue(() => this.ShowContacts(contacts));
            this.FeatureLoadStatus = EFeatureLoadStatus.Loaded;
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex);
            this.FeatureLoadStatus = EFeatureLoadStatus.Error;
        }
    }

    /// <inheritdoc />
    public void UnloadFeatureData()
    {
        // A running load keeps its state; it sets the status itself when done.
        if (this.FeatureLoadStatus == EFeatureLoadStatus.Unloaded || this.FeatureLoadStatus == EFeatureLoadStatus.Loading) return;
        this.FeatureLoadStatus = EFeatureLoadStatus.Unloaded;
    }

    private void ShowContacts(List<VCardContent> contacts)
    {
        this.ContactsListView.ItemsSource = contacts;
        if (contacts.Count > 0) this.ContactsListView.SelectedIndex = 0;
    }

    private async void OnContactSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.ContactDetails.Contact = this.ContactsListView.SelectedItem as VCardContent;
        // The details pane shows the picture once it is fetched from the phone.
        if (this.ContactDetails.Contact is { } contact && this.AndroidClient is { } client) await contact.RetrievePictureAsync(client);
    }

    /// <summary>
    /// The selected contacts, or every listed contact when none is selected.
    /// </summary>
    private List<VCardContent> GetContactsToExport()
    {
        var selected = this.ContactsListView.SelectedItems.OfType<VCardContent>().ToList();
        return selected.Count > 0 ? selected : (this.ContactsListView.ItemsSource as List<VCardContent>)?.ToList() ?? [];
    }

    /// <summary>
    /// One contact goes to the file the user names; several go one file each into the folder the
    /// user picks, or, in a packaged app, all into the one file the user names.
    /// </summary>
    private async void OnExportVCardClick(object sender, RoutedEventArgs e)
    {
        var contacts = this.GetContactsToExport();
        if (contacts.Count == 0) return;

        var kind = ContactExportKind.SingleOperation;
        string destination;
        if (contacts.Count == 1 || AppState.IsRunningInPackage())
        {
            destination = await GetDestinationFilePath(contacts.Count == 1 ? FileSystemUtilities.GetSafeFileName(contacts[0].DisplayName) : "Contacts",
                PickerLocationId.Desktop, new Dictionary<string, List<string>> { { "vCard", [FileSystemUtilities.VCfExtension] } });
        }
        else
        {
            destination = await GetDestinationFolderPath();
            kind = ContactExportKind.MultipleFiles;
        }
        if (destination == null) return;

        var worker = new VCardExportWorker(contacts);
        await worker.ExportAsync(destination, kind);
        await this.ShowCopyCompleteAsync(kind == ContactExportKind.MultipleFiles ? destination : Path.GetDirectoryName(destination), false,
            () => CreateCopyCompleteMessage(worker, "contact".ResourceString(), "contacts".ResourceString()));
    }

    /// <summary>
    /// Writes the contacts to one CSV file in the layout the contacts settings choose.
    /// </summary>
    private async void OnExportCsvClick(object sender, RoutedEventArgs e)
    {
        var contacts = this.GetContactsToExport();
        if (contacts.Count == 0) return;

        var destination = await GetDestinationFilePath("Contacts", PickerLocationId.Desktop,
            new Dictionary<string, List<string>> { { "CSV", [.. ContactFileExtensions.CSVExtensions] } });
        if (destination == null) return;

        try
        {
            if (ContactsSettingsPage.CSVExportFormat == CSVExportFormat.GoogleContacts)
                await ContactCsvExporter.WriteContactsCsvAsync(destination, contacts);
            else
                await DetailedCsvExporter.WriteDetailedCsvAsync(destination, contacts);
            await this.ShowCopyCompleteAsync(Path.GetDirectoryName(destination), false, () => CreateCopyCompleteMessage(contacts.Count, 0, "contact".ResourceString(), "contacts".ResourceString()));
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex);
            await this.ShowCopyCompleteAsync(Path.GetDirectoryName(destination), true, () => CreateCopyCompleteMessage(0, contacts.Count, "contact".ResourceString(), "contacts".ResourceString()));
        }
    }

    private void OnBackupRestoreClick(object sender, RoutedEventArgs e)
    {
        if (!this.ShowTool(typeof(ContactsBackupRestorePage)) || this.ToolFrame.Content is not ContactsBackupRestorePage page) return;

        page.AndroidClient = this.AndroidClient;
        page.DeviceContactsRequested += this.OnDeviceContactsRequested;
        page.Finished += this.OnToolFinished;
        page.Reset();
    }

    /// <summary>
    /// Reads the vCard, CSV or backup files the user picks and lets the user choose the contacts
    /// to copy to the phone.
    /// </summary>
    private async void OnUploadClick(object sender, RoutedEventArgs e)
    {
        var paths = (await PickFilePaths(ContactFileExtensions.Extensions)).ToList();
        if (paths.Count == 0 || !this.ShowTool(typeof(ContactsUploadPage)) || this.ToolFrame.Content is not ContactsUploadPage page) return;

        page.DeviceContactsRequested += this.OnDeviceContactsRequested;
        page.Finished += this.OnToolFinished;
        await page.LoadContactsAsync(paths, this.AndroidClient);
    }

    private bool ShowTool(Type pageType)
    {
        if (!this.ToolFrame.Navigate(pageType)) return false;
        this.ToolFrame.Visibility = Visibility.Visible;
        return true;
    }

    /// <summary>
    /// The tool pages ask for the phone's contacts: a backup writes them, a restore or upload skips
    /// the ones already on the phone.
    /// </summary>
    private void OnDeviceContactsRequested(object sender, ContactsRequestEventArgs e)
    {
        e.Contacts.AddRange(ContactsService.Contacts);
    }

    /// <summary>
    /// Closes the tool page; when it created contacts on the phone, the list is loaded again.
    /// </summary>
    private async void OnToolFinished(object sender, bool contactsAdded)
    {
        switch (sender)
        {
            case ContactsBackupRestorePage backupRestore:
                backupRestore.DeviceContactsRequested -= this.OnDeviceContactsRequested;
                backupRestore.Finished -= this.OnToolFinished;
                break;
            case ContactsUploadPage upload:
                upload.DeviceContactsRequested -= this.OnDeviceContactsRequested;
                upload.Finished -= this.OnToolFinished;
                break;
        }
        this.ToolFrame.Visibility = Visibility.Collapsed;
        this.ToolFrame.Navigate(typeof(Page));

        if (contactsAdded && this.AndroidClient is { } client && await ContactsService.LoadContactsFromDeviceAsync(client))
            this.ShowContacts(ContactsService.Contacts);
    }

    /// <summary>
    /// Tells the user how the export went, when the settings ask for it. The export is done by then,
    /// so a failure to build or show the message is only logged.
    /// </summary>
    private async Task ShowCopyCompleteAsync(string? destinationFolder, bool finishedWithErrors, Func<string> createMessage)
    {
        try
        {
            if (!SettingsCopyToPCPage.DisplayCopyCompleteMessage) return;

            var dialog = new CopyCompleteContentDialog(this.XamlRoot, finishedWithErrors) { DestinationSaveLocation = destinationFolder };
            if (createMessage() is { } message) dialog.CopyCompleteMessage = message;
            await ContentDialogManager.TryShowAsync(dialog);
        }
        catch (Exception ex)
        {
            ApplicationInsights.TrackException(ex);
        }
    }
}
