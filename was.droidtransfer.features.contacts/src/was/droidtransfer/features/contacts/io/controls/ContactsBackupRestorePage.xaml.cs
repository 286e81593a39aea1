/*
 * Runs the contact backup and restore flow inside a frame that moves among an intro page, a
 * selection page and a progress page. The frame's navigation events detach handlers from the
 * outgoing intro or selection page and attach them to the incoming one, so whichever page is shown
 * drives this class. Backup takes the device contacts supplied by a DeviceContactsRequested
 * handler, lets the user pick some, then writes contacts, photos and groups to a chosen file.
 * Restore reads a backup file, lets the user pick contacts, then uploads them to the device
 * together with the device's current contacts. Each long step shows progress through a
 * ProgressNotifier whose cancellation request cancels a token source, and any cancel or error
 * returns to the intro page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.WindowManagement;
using was.android.connect.common;
using was.android.connect.common.contact;
using was.droidtransfer.features.contacts.io.events;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.settings;
using was.std.android.contacts.data;
using was.std.android.contacts.extensions;
using WinRT;

namespace was.droidtransfer.features.contacts.io.controls
{
    /// <summary>
    /// Page guiding through the backup and restore of the device contacts.
    /// </summary>
    public sealed partial class ContactsBackupRestorePage : global::was.droidtransfer.features.FeaturePage
    {
        /// <summary>
        /// Occurring when the contacts of the connected device are requested.
        /// </summary>
        public event ContactsRequestEventHandler DeviceContactsRequested;

        /// <summary>
        /// Occurring when the backup or restore process has been finished or canceled.
        /// </summary>
        public event EventHandler<bool> Finished;

        /// <summary>
        /// Gets/Sets a value indicating whether backup creation or restore can be canceled.
        /// </summary>
        public bool CanCancel
        {
            // Reads the backing field, which starts false, so a first assignment of false changes
            // nothing and leaves the button as the markup set it.
            get => _canCancel;
            private set
            {
                // Returns early on an unchanged value so the button is touched only on a real
                // change.
                if (_canCancel == value)
                    return;

                _canCancel = value;
                this.CancelButton.IsEnabled = value;
            }
        }

        /// <summary>
        /// Initializes the page.
        /// </summary>
        public ContactsBackupRestorePage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clears the content of the frame.
        /// </summary>
        public void Clear()
        {
            // Navigating to an empty Page makes OnFrameNavigating detach the handlers of whichever
            // intro or selection page was shown.
            this.RootFrame.Navigate(typeof(Microsoft.UI.Xaml.Controls.Page));
        }

        /// <summary>
        /// Clears the content of the frame and navigates to the intro page.
        /// </summary>
        public void Reset()
        {
            // The navigation runs OnFrameNavigated, which subscribes to the new intro page's
            // backup, restore and cancel requests.
            this.RootFrame.Navigate(typeof(ContactsBackupRestoreIntroPage));
        }

        /// <summary>
        /// Enables the page's cancel button while no backup or restore runs; a running one is
        /// cancelled through its progress page instead.
        /// </summary>
        private void SetUiState(bool isIdle)
        {
            this.CanCancel = isIdle;
        }

        /// <summary>
        /// Returns to the intro page after a backup or restore ended early.
        /// </summary>
        private void SetUiStateToIntro()
        {
            // Turns the cancel button back on before navigating, so the intro page is shown with
            // cancel available.
            this.SetUiState(true);
            this.Reset();
        }

        /// <summary>
        /// Occurring when the canel button has been pressed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnCancelButtonClick(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Records a telemetry event before telling the host the flow ended with false.
            was.azure.applicationinsights.ApplicationInsights.TrackEvent("c0n6212c7d4339445f9c343ef28a2bfd3b3", null);
            this.Finished?.Invoke(this, false);
        }

        /// <summary>
        /// Occurring when navigating to a new page.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnFrameNavigating(object sender, Microsoft.UI.Xaml.Navigation.NavigatingCancelEventArgs e)
        {
            // Detaches handlers from the page that is about to leave the frame, so an outgoing
            // page no longer calls into this class; the progress page matches neither branch and
            // gets no handlers.
            if (this.RootFrame.Content is ContactsBackupRestoreIntroPage intro)
            {
                intro.BackupRequested -= this.OnIntroBackupRequested;
                intro.RestoreRequested -= this.OnIntroRestoreRequested;
                intro.CancelRequested -= this.OnIntroFinished;
            }
            else if (this.RootFrame.Content is ContactsBackupRestoreSelectionPage selection)
            {
                selection.ConfirmRequested -= this.OnSelectionConfirmed;
                selection.BackRequested -= this.OnSelectionCanceled;
            }
        }

        /// <summary>
        /// Occurring after page navigation has been finished.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnFrameNavigated(object sender, Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // Attaches handlers to the page that has just arrived; paired with OnFrameNavigating,
            // only the currently shown intro or selection page is subscribed.
            if (this.RootFrame.Content is ContactsBackupRestoreIntroPage intro)
            {
                intro.BackupRequested += this.OnIntroBackupRequested;
                intro.RestoreRequested += this.OnIntroRestoreRequested;
                intro.CancelRequested += this.OnIntroFinished;
            }
            else if (this.RootFrame.Content is ContactsBackupRestoreSelectionPage selection)
            {
                selection.ConfirmRequested += this.OnSelectionConfirmed;
                selection.BackRequested += this.OnSelectionCanceled;
            }
        }

        /// <summary>
        /// Occurring when the user wants to create a backup.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnIntroBackupRequested(object sender, EventArgs e)
        {
            // The request is handed to DeviceContactsRequested subscribers, and its Contacts and
            // Groups are read back after the synchronous invoke returns.
            var request = new ContactsRequestEventArgs();

            this.DeviceContactsRequested?.Invoke(this, request);

            // With zero device contacts a dialog is shown and the frame stays on the intro page;
            // otherwise the selection page opens in Backup mode with the received contacts and
            // groups.
            if (request.Contacts.Count == 0)
                await this.ShowDialog(localization.Phrases.NoContactsTitle, localization.Phrases.NoContactsMessage);
            else
                this.RootFrame.Navigate(typeof(ContactsBackupRestoreSelectionPage), new data.ContactsBackupRestoreSelectionContext(data.ContactsBackupRestoreMode.Backup, request.Contacts, request.Groups));
        }

        /// <summary>
        /// Occurring when the user wants to restore contacts from a backup.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnIntroRestoreRequested(object sender, EventArgs e)
        {
            // Both are declared null before the local handler so it can capture them; they are
            // assigned before the handler is subscribed.
            CancellationTokenSource cancellationSource = null;
            ProgressNotifier progressNotifier = null;

            // Raised by the progress page: cancels the token once, then turns off further
            // cancelling and shows an indeterminate stopping message while the running await winds
            // down.
            void stopDeviceActivity(object sender, EventArgs e)
            {
                if (!cancellationSource.IsCancellationRequested)
                    cancellationSource.Cancel();
                progressNotifier.CanBeCanceled = false;
                progressNotifier.Message = localization.Phrases.AceQuoteStoppingQuote;
                progressNotifier.IsIndeterminate = true;
            }

            // A null path ends the handler before the UI state or any token source is touched.
            var path = await FeaturePage.PickFilePath(".wscb", global::Windows.Storage.Pickers.PickerLocationId.Desktop);

            if (path == null)
                return;

            // Disables this page's cancel button while the backup file is read; cancelling then
            // goes through the progress page.
            this.SetUiState(false);

            cancellationSource = new CancellationTokenSource();

            try
            {
                progressNotifier = new ProgressNotifier { Title = localization.Phrases.ReadingBackupTitle, Message = localization.Phrases.ReadingBackupMessage, IsIndeterminate = true, CanBeCanceled = true };

                try
                {
                    progressNotifier.CancellationRequested += stopDeviceActivity;
                    // The progress page receives the notifier as its navigation parameter and
                    // shows its title, message and progress.
                    this.RootFrame.Navigate(typeof(ContactsBackupRestoreProgressPage), progressNotifier);

                    // The reader is disposed when the block exits, including when a cancellation
                    // or other exception leaves it.
                    using (IContactReader reader = await ContactFileImport.ReadBackupAsync(path, cancellationSource.Token))
                    {
                        // Each awaited read is followed by this check, so a cancel that the call
                        // did not raise itself still reaches the cancel catch instead of
                        // continuing toward the selection page.
                        if (cancellationSource.IsCancellationRequested)
                            throw new OperationCanceledException(cancellationSource.Token);

                        List<ContactDetail> contacts = await reader.ReadContactsAsync(cancellationSource.Token);

                        if (cancellationSource.IsCancellationRequested)
                            throw new OperationCanceledException(cancellationSource.Token);

                        // An empty backup shows a dialog and returns to the intro page; the
                        // finally blocks below still run after this return.
                        if (contacts.Count == 0)
                        {
                            await this.ShowDialog(localization.Phrases.NoBackupContactsTitle, localization.Phrases.NoBackupContactsMessage);
                            this.SetUiStateToIntro();
                            return;
                        }

                        // Converts each read ContactDetail to a VCardContent, keeping the read
                        // order.
                        List<VCardContent> contentList = contacts.Select(c => c.AsVCardContent()).ToList();

                        // add photos to contacts
                        foreach (var content in contentList)
                        {
                            // Only contacts with a nonzero PhotoId get a photo read, and a null or
                            // empty result leaves PictureData unchanged.
                            if (content.PhotoId != 0)
                            {
                                var photo = await reader.ReadContactPhotoAsync(content.PhotoId, cancellationSource.Token);
                                if (photo != null && photo.Length > 0)
                                    content.PictureData = photo;
                            }
                        }

                        var contactGroups = await reader.ReadContactGroupsAsync(cancellationSource.Token);

                        if (cancellationSource.IsCancellationRequested)
                            throw new OperationCanceledException(cancellationSource.Token);
                        // When the backup has at least one group, a group with Id 0 listing every
                        // contact's ContactId is put first; for 3 contacts and 2 groups the
                        // selection page gets 3 groups, the first holding all 3 ids. With no
                        // groups the list stays empty.
                        if (contactGroups.Count > 0)
                            contactGroups.Insert(0, new ContactGroup { Id = 0, Title = localization.Phrases.AllContacts, ContactIds = contentList.Select(c => c.ContactId).ToList() });

                        // Opens the selection page in Restore mode with the contacts, now carrying
                        // photos, and the groups.
                        this.RootFrame.Navigate(typeof(ContactsBackupRestoreSelectionPage), new data.ContactsBackupRestoreSelectionContext(data.ContactsBackupRestoreMode.Restore, contentList, contactGroups));
                    }
                }
                catch (OperationCanceledException)
                {
                    // A cancellation returns to the intro page without a dialog.
                    this.SetUiStateToIntro();
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and reported as a file opening error before
                    // returning to the intro page.
                    was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
                    await this.ShowDialog(localization.Phrases.ErrorTitle, localization.Phrases.ErrorOpeningFile);

                    this.SetUiStateToIntro();
                }
                finally
                {
                    // Runs on every exit of the inner block and unsubscribes the handler before
                    // the outer finally disposes the token source, so a late cancel press cannot
                    // call Cancel on a disposed source.
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.CancellationRequested -= stopDeviceActivity;
                    // Re-enables the cancel button also on the success path, where the frame now
                    // shows the selection page.
                    this.SetUiState(true);
                }
            }
            finally
            {
                // Disposing comes last, after the handler that uses the source has been detached.
                if (cancellationSource != null)
                    cancellationSource.Dispose();
            }
        }

        /// <summary>
        /// Occurring when the backup creation has been finished.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnIntroFinished(object sender, EventArgs e)
        {
            this.Finished?.Invoke(this, false);
        }

        /// <summary>
        /// Occurs when the selection of contacts has been confirmed.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void OnSelectionConfirmed(object sender, EventArgs e)
        {
            // Acts only while the frame still shows a selection page whose Context has a value;
            // otherwise the confirmation is ignored.
            if (!(this.RootFrame.Content is ContactsBackupRestoreSelectionPage selection))
                return;

            data.ContactsBackupRestoreSelectionContext? selectionContext = selection.Context;

            if (!selectionContext.HasValue)
                return;

            data.ContactsBackupRestoreSelectionContext context = selectionContext.Value;
            List<VCardContent> selectedContacts = selection.SelectedContacts;

            // Backup mode writes the selection and the context's groups to a file; Restore mode
            // uploads the selection to the device.
            if (context.Mode == data.ContactsBackupRestoreMode.Backup)
            {
                await this.ExportContacts(selectedContacts, context.Groups);
            }
            else
            {
                // The device contacts are requested again at confirmation time and passed to
                // SyncContacts as the contacts already on the device.
                var request = new ContactsRequestEventArgs();

                this.DeviceContactsRequested?.Invoke(this, request);

                await this.SyncContacts(selectedContacts, request.Contacts);
            }
        }

        /// <summary>
        /// Occurs when the selection has been left without confirming it.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void OnSelectionCanceled(object sender, EventArgs e)
        {
            // Leaving the selection returns to the intro page, which OnFrameNavigated subscribes
            // again.
            this.RootFrame.Navigate(typeof(ContactsBackupRestoreIntroPage));
        }

        /// <summary>
        /// Writes the given contacts and groups to a backup file chosen by the user.
        /// </summary>
        /// <param name="contacts">Contacts to write.</param>
        /// <param name="groups">Groups to write.</param>
        /// <returns>Task, representing the operation.</returns>
        private async Task ExportContacts(List<VCardContent> contacts, List<ContactGroup> groups)
        {
            CancellationTokenSource cancellationSource = null;
            ProgressNotifier progressNotifier = null;

            // Same stopping logic as in the restore handler: a single Cancel call, then the
            // progress page is set to an indeterminate stopping message with cancelling turned
            // off.
            void stopDeviceActivity(object sender, EventArgs e)
            {
                if (!cancellationSource.IsCancellationRequested)
                    cancellationSource.Cancel();
                progressNotifier.CanBeCanceled = false;
                progressNotifier.Message = localization.Phrases.AceQuoteStoppingQuote;
                progressNotifier.IsIndeterminate = true;
            }

            // The save dialog proposes DefaultContactsRestoreName and offers a single file type
            // entry holding every extension in ContactFileExtensions.BackupExtensions; null means
            // no file was chosen.
            string destinationFile = await FeaturePage.GetDestinationFilePath(localization.Phrases.DefaultContactsRestoreName, global::Windows.Storage.Pickers.PickerLocationId.Desktop, new Dictionary<string, List<string>>
            {
                {
                    localization.Phrases.AssociatedFileExtensionDescriptionBackup, [.. ContactFileExtensions.BackupExtensions]
                }
            });

            if (destinationFile == null)
                return;

            // The cancel button stays off until the inner finally turns it back on.
            this.SetUiState(false);

            cancellationSource = new CancellationTokenSource();

            try
            {
                progressNotifier = new ProgressNotifier { Title = localization.Phrases.CopyingBackupToDevice, Message = localization.Phrases.AceQuoteContactImageBackupCopyQuote, IsIndeterminate = true, CanBeCanceled = true };

                try
                {
                    try
                    {
                        progressNotifier.CancellationRequested += stopDeviceActivity;
                        this.RootFrame.Navigate(typeof(ContactsBackupRestoreProgressPage), progressNotifier);

                        // With a client present, sends DeleteAllContactsRequest with
                        // DeleteExistingData true; the finally below sends it again with false, so
                        // the two requests bracket the export. Without a client both are skipped
                        // and the export still runs.
                        if (this.AndroidClient != null)
                        {
                            var request = new AndroidRequest(RequestKeys.DeleteAllContactsRequest, new object[] { RequestKeys.DeleteExistingData, true });
                            await this.AndroidClient.SendAsync(request);
                        }

                        // The SDK level comes from the stored device information: no device
                        // information gives "5" and so 5, "33" gives 33, and text that does not
                        // parse leaves the value 0, since TryParse sets its output to 0 when it
                        // fails.
                        _ = int.TryParse(was.android.communication.client.DeviceInformationStore.DeviceInformation?.AndroidSdk ?? "5", out int androidSdk);

                        using (IContactWriter writer = await ContactFileImport.ImportContactsAsync(destinationFile, androidSdk, false, 0, cancellationSource.Token))
                        {
                            // Progress counts contacts and groups together: 10 contacts and 2
                            // groups give MaxProgress 12, and each item written adds 1.
                            progressNotifier.Progress = 0;
                            progressNotifier.MaxProgress = contacts.Count + groups.Count;
                            progressNotifier.IsIndeterminate = false;

                            foreach (var content in contacts)
                            {
                                // Cancelling throws so the catch below removes the partial file
                                // instead of reporting success.
                                if (cancellationSource.IsCancellationRequested)
                                    throw new OperationCanceledException(cancellationSource.Token);

                                var contact = content.AsContactDetail();

                                // Shows the contact being written, or an empty message when it has
                                // no display name.
                                progressNotifier.Message = contact.DisplayName ?? string.Empty;
                                progressNotifier.Progress += 1;

                                // Moves on to the next contact when the write returns false or the
                                // contact has no photo; for example a successful write with
                                // PhotoId 7 goes on to the photo step.
                                if (!await writer.WriteContactAsync(contact, cancellationSource.Token) || content.PhotoId == 0)
                                    continue;

                                // Photo data already present is written directly; otherwise, with
                                // a client, the picture is fetched from the device first and
                                // written only if data came back.
                                if (content.PictureData != null && content.PictureData.Length != 0)
                                {
                                    await writer.WriteContactPhotoAsync(content.PhotoId, content.PictureData, (int)content.ContactId, cancellationSource.Token);
                                }
                                else if (this.AndroidClient != null)
                                {
                                    await content.RetrievePictureAsync(this.AndroidClient);

                                    if (content.PictureData != null && content.PictureData.Length != 0)
                                        await writer.WriteContactPhotoAsync(content.PhotoId, content.PictureData, (int)content.ContactId, cancellationSource.Token);
                                }
                            }

                            // Groups are written only after every contact, each checked for
                            // cancellation and counted in the same progress.
                            foreach (var group in groups)
                            {
                                if (cancellationSource.IsCancellationRequested)
                                    throw new OperationCanceledException(cancellationSource.Token);

                                progressNotifier.Message = group.Title ?? string.Empty;
                                progressNotifier.Progress += 1;

                                await writer.WriteContactGroupAsync(group, cancellationSource.Token);
                            }

                            // The success dialog depends on the copy-complete setting; without it
                            // the flow ends silently.
                            if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                                await this.ShowDialog(localization.Phrases.ContactsBackupSuccessMessageTitle, localization.Phrases.ContactsBackupSuccessMessage);

                            // Reports the end of the backup to the host with false and returns the
                            // frame to the intro page.
                            this.Finished?.Invoke(this, false);
                            this.RootFrame.Navigate(typeof(ContactsBackupRestoreIntroPage));
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation removes the partly written file.
                        if (System.IO.File.Exists(destinationFile))
                            System.IO.File.Delete(destinationFile);
                        // After the partial file is deleted the page goes back to the intro page.
                        this.SetUiStateToIntro();
                    }
                    catch (Exception ex)
                    {
                        // Other failures are logged and reported as a write error; the written
                        // file stays in place on this path.
                        was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
                        await this.ShowDialog(localization.Phrases.ErrorTitle, localization.Phrases.ErrorWritingContacts);
                        this.SetUiStateToIntro();
                    }
                }
                finally
                {
                    // Sends the closing request with DeleteExistingData false after success,
                    // cancel or error alike, as long as a client is present.
                    if (this.AndroidClient != null)
                    {
                        var request = new AndroidRequest(RequestKeys.DeleteAllContactsRequest, new object[] { RequestKeys.DeleteExistingData, false });
                        await this.AndroidClient.SendAsync(request);
                    }

                    // The notifier is never null here, since it is assigned before this try
                    // starts.
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.CancellationRequested -= stopDeviceActivity;
                    this.SetUiState(true);
                }
            }
            finally
            {
                // Disposed only after the cancel handler has been detached above.
                if (cancellationSource != null)
                    cancellationSource.Dispose();
            }
        }

        /// <summary>
        /// Copies the given contacts to the connected device, skipping those that already exist there.
        /// </summary>
        /// <param name="vCards">Contacts to copy.</param>
        /// <param name="existingVCards">Contacts already stored on the device.</param>
        /// <returns>Task, representing the operation.</returns>
        private async Task SyncContacts(List<VCardContent> vCards, List<VCardContent> existingVCards)
        {
            CancellationTokenSource cancellationSource = null;
            ProgressNotifier progressNotifier = null;

            // Identical stopping logic to the other two flows, closing over this method's own
            // token source and notifier.
            void stopDeviceActivity(object sender, EventArgs e)
            {
                if (!cancellationSource.IsCancellationRequested)
                    cancellationSource.Cancel();
                progressNotifier.CanBeCanceled = false;
                progressNotifier.Message = localization.Phrases.AceQuoteStoppingQuote;
                progressNotifier.IsIndeterminate = true;
            }

            // The client is read once so the opening request, the upload and the closing request
            // in the finally all use the same instance.
            was.android.communication.client.AndroidClient androidClient = this.AndroidClient;

            // Without a connected client the restore stops with an error dialog before the UI
            // state changes or any request is sent.
            if (androidClient == null)
            {
                await this.ShowDialog(localization.Phrases.ErrorTitle, localization.Phrases.MessageRestoreFailureFormat);
                this.SetUiStateToIntro();
                return;
            }

            this.SetUiState(false);

            cancellationSource = new CancellationTokenSource();

            try
            {
                progressNotifier = new ProgressNotifier { Title = localization.Phrases.CopyingFromPCQuote, Message = localization.Phrases.AceQuoteContactImageRestoreCopyQuote, IsIndeterminate = true, CanBeCanceled = true };

                try
                {
                    try
                    {
                        bool success = false;

                        progressNotifier.CancellationRequested += stopDeviceActivity;
                        this.RootFrame.Navigate(typeof(ContactsBackupRestoreProgressPage), progressNotifier);

                        // Opens the upload with DeleteExistingData true; the finally sends false
                        // on every exit once this try has been entered.
                        var request = new AndroidRequest(RequestKeys.DeleteAllContactsRequest, new object[] { RequestKeys.DeleteExistingData, true });
                        await androidClient.SendAsync(request);

                        // Progress is measured against the selected contacts only: 4 selected give
                        // MaxProgress 4, and the callback adds 1 for each contact it reports.
                        progressNotifier.Progress = 0;
                        progressNotifier.MaxProgress = vCards.Count;
                        progressNotifier.IsIndeterminate = false;

                        // The uploader gets both lists and the cancellation token, and calls the
                        // callback with each contact so the progress page shows its name.
                        success = await ContactsDeviceUploader.AddContactsAsync(androidClient, vCards, existingVCards, contact =>
                        {
                            progressNotifier.Message = contact.DisplayName ?? string.Empty;
                            progressNotifier.Progress += 1;
                        }, cancellationSource.Token);

                        // The success dialog depends only on the setting, not on the value
                        // AddContactsAsync returned.
                        if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                            await this.ShowDialog(localization.Phrases.ContactsRestoreSuccessMessageTitle, localization.Phrases.ContactsRestoreSuccessMessage);

                        // Unlike backup, the host receives the uploader's result before the frame
                        // returns to the intro page.
                        this.Finished?.Invoke(this, success);
                        this.RootFrame.Navigate(typeof(ContactsBackupRestoreIntroPage));
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation goes back to the intro page with no dialog; the finally
                        // still sends the closing request.
                        this.SetUiStateToIntro();
                    }
                    catch (Exception ex)
                    {
                        // Other failures are logged and shown with an error dialog before
                        // returning to the intro page.
                        was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
                        await this.ShowDialog(localization.Phrases.ErrorTitle, localization.Phrases.ErrorReadingContacts);
                        this.SetUiStateToIntro();
                    }
                }
                finally
                {
                    // Sends the closing request with DeleteExistingData false on success, cancel
                    // and error.
                    var request = new AndroidRequest(RequestKeys.DeleteAllContactsRequest, new object[] { RequestKeys.DeleteExistingData, false });
                    await androidClient.SendAsync(request);

                    // Detaches the stopping handler before the outer finally disposes the token
                    // source it cancels.
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.CancellationRequested -= stopDeviceActivity;
                    this.SetUiState(true);
                }
            }
            finally
            {
                // Disposes the token source once the handler that could cancel it has been
                // removed.
                if (cancellationSource != null)
                    cancellationSource.Dispose();
            }
        }

        /// <summary>
        /// Helper method to display a dialog.
        /// </summary>
        /// <param name="title">Dialog title text.</param>
        /// <param name="content">Dialog content text.</param>
        /// <returns>Task, representing the operation.</returns>
        private async Task ShowDialog(string title, string content)
        {
            // The dialog has only a primary OK button, so awaiting it just waits for the user to
            // dismiss it.
            Microsoft.UI.Xaml.Controls.ContentDialog dialog = new Microsoft.UI.Xaml.Controls.ContentDialog
            {
                Title = title,
                Content = content,
                PrimaryButtonText = localization.Phrases.DialogOkButton
            };

            (this.Content as Microsoft.UI.Xaml.Controls.Grid)?.Children.Add(dialog);
            // The dialog is added to the page's root Grid only for the time it is shown and
            // removed after the await; when the content is not a Grid, both steps are skipped and
            // it is shown without being added.
            await droidtransfer.features.dialogs.ContentDialogManager.TryShowAsync(dialog);
            (this.Content as Microsoft.UI.Xaml.Controls.Grid)?.Children.Remove(dialog);
        }

        /// <summary>
        /// Backing field of <see cref="CanCancel"/>.
        /// </summary>
        private bool _canCancel = false;
    }
}
