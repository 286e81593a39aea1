/*
 * Hosts a frame that walks the user through importing contacts from a file onto a connected
 * Android device. A load method reads vCard, CSV or backup files behind a cancellable progress
 * page, gives each contact without an ID a new one, stores the device client and then shows a
 * selection page. When that page confirms, the page raises DeviceContactsRequested to get the
 * device's current contacts and passes both lists to DoEditAsync, which uploads them while showing
 * progress. Each path ends by raising Finished, and RaiseFinished also drops the stored client, so
 * a new load must come before another upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Xaml.Controls;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.contact;
using was.azure.applicationinsights;
using was.droidtransfer.features.contacts.io.data;
using was.droidtransfer.features.contacts.io.events;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.dialogs;
using was.droidtransfer.features.settings;
using was.droidtransfer.localization;
using was.std.android.contacts.data;
using was.std.android.contacts.extensions;
using Strings = was.droidtransfer.localization.Resources;

namespace was.droidtransfer.features.contacts.io.controls
{
    /// <summary>
    /// Page used to present contacts to be transfered to device.
    /// </summary>
    public sealed partial class ContactsUploadPage : global::Microsoft.UI.Xaml.Controls.Page
    {
        /// <summary>
        /// Raised to request the contacts that are already on the device.
        /// </summary>
        public event ContactsRequestEventHandler? DeviceContactsRequested;

        /// <summary>
        /// Eventhandeler used when the process is completed or cancelled.
        /// </summary>
        public event EventHandler<bool>? Finished;

        /// <summary>
        /// Set only after a load succeeds and cleared by RaiseFinished; DoEditAsync reads it to
        /// know which device to upload to, and a null value there means no load is active.
        /// </summary>
        private AndroidClient? androidClient;

        /// <summary>
        /// Starts false, so the first assignment of false in a load changes nothing and leaves the
        /// button as the markup set it.
        /// </summary>
        private bool _canCancel;

        /// <summary>
        /// Determines if the process can be cancelled
        /// </summary>
        public bool CanCancel
        {
            get => _canCancel;

            private set
            {
                // The early return skips touching the button when the value is unchanged.
                if (_canCancel == value)
                    return;

                _canCancel = value;
                // Keeps the cancel button in step with the flag; loads and uploads set it false
                // while running and true in their finally blocks.
                cancelCommand.IsEnabled = value;
            }
        }

        /// <summary>
        /// Creates new instance of the page.
        /// </summary>
        public ContactsUploadPage()
        {
            // With caching disabled, each navigation to this page builds a fresh instance with a
            // new frame.
            this.NavigationCacheMode = global::Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Disabled;
            this.InitializeComponent();
        }

        /// <summary>
        /// Clears the navigation state of the page.
        /// </summary>
        public void Clear()
        {
            // Navigating to a blank Page also raises Navigating, which unhooks any selection page
            // that was showing.
            pagesFrame.Navigate(typeof(Microsoft.UI.Xaml.Controls.Page));
        }

        private void RaiseFinished(bool isError = false)
        {
            // Clearing the client before raising the event means a later confirm on a stale
            // selection page hits the no-device branch in DoEditAsync.
            androidClient = null;
            Finished?.Invoke(this, isError);
        }

        private void CancelCommand_Click(object sender, global::Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // Passes false as the Finished flag. A running load or upload is cancelled through the
            // progress notifier instead, since CanCancel keeps this button disabled while one
            // runs.
            RaiseFinished();
        }

        private void PagesFrame_Navigating(object sender, global::Microsoft.UI.Xaml.Navigation.NavigatingCancelEventArgs e)
        {
            // Runs before the frame's Content changes, so this is still the outgoing selection
            // page; removing its handlers stops an old page from starting an upload.
            if (this.pagesFrame.Content is ContactsBackupRestoreSelectionPage selectionPage)
            {
                selectionPage.ConfirmRequested -= SelectionPage_Completed;
                selectionPage.BackRequested -= SelectionPage_Cancelled;
            }
        }

        private void PagesFrame_Navigated(object sender, global::Microsoft.UI.Xaml.Navigation.NavigationEventArgs e)
        {
            // Paired with PagesFrame_Navigating so each selection page is hooked while it is shown
            // and unhooked when it leaves; navigating to it from a load method lands here.
            if (this.pagesFrame.Content is ContactsBackupRestoreSelectionPage selectionPage)
            {
                selectionPage.ConfirmRequested += SelectionPage_Completed;
                selectionPage.BackRequested += SelectionPage_Cancelled;
            }
        }

        /// <summary>
        /// An async void event handler, so an exception DoEditAsync lets escape has no caller to
        /// receive it.
        /// </summary>
        private async void SelectionPage_Completed(object? sender, EventArgs e)
        {
            // A page without a Context was not set up by a load method here, so confirming on it
            // does nothing.
            if (this.pagesFrame.Content is ContactsBackupRestoreSelectionPage selectionPage && selectionPage.Context is not null)
            {
                var contacts = selectionPage.SelectedContacts;
                var args = new ContactsRequestEventArgs();

                // Subscribers fill args.Contacts with the device's existing contacts during this
                // synchronous call; DoEditAsync uses that list to skip similar contacts.
                DeviceContactsRequested?.Invoke(this, args);

                await DoEditAsync(contacts, args.Contacts);
            }
        }

        private void SelectionPage_Cancelled(object? sender, EventArgs e)
        {
            // Going back from the selection page ends the flow by invoking Finished directly, so
            // the stored client is not cleared the way RaiseFinished clears it.
            Finished?.Invoke(this, false);
        }

        /// <summary>
        /// Reads the file and loads the contacts from it. The file is either a vcf file, a
        /// comma-separated-values file or a file read by a contact reader.
        /// </summary>
        /// <param name="path">The file path from which the contacts are to be read.</param>
        /// <param name="androidClient">The client used to comminicate with the device.</param>
        public async Task LoadContactsAsync(string path, AndroidClient androidClient)
        {
            ProgressNotifier? progressNotifier = null;
            CancellationTokenSource? cancelTokenSource = null;

            // Invoked when the user cancels from the progress page. It cancels the token once,
            // even if called again, and turns the notifier into a non-cancellable "cancelling"
            // state so the user sees the request is in progress.
            void OnProgressCancelled(object? sender, EventArgs e)
            {
                if (cancelTokenSource is null)
                    return;

                if (!cancelTokenSource.IsCancellationRequested)
                    cancelTokenSource.Cancel();

                if (progressNotifier is not null)
                {
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.Message = Strings.CancellingMessage;
                    progressNotifier.IsIndeterminate = true;
                }
            }

            // Disables the page's cancel button so the notifier is the only way to cancel during
            // the read.
            this.CanCancel = false;

            // Created before the handler is attached, so the handler's null check only matters if
            // it fires after this method ends.
            cancelTokenSource = new CancellationTokenSource();

            try
            {
                progressNotifier = new()
                {
                    Title = Strings.ImportToDeviceCaption,
                    Message = Strings.ReadiingDataMessage,
                    IsIndeterminate = true,
                    CanBeCanceled = true,
                };

                progressNotifier.CancellationRequested += OnProgressCancelled;

                // The notifier is the progress page's navigation parameter; later changes to the
                // notifier are made on that same object.
                pagesFrame.Navigate(typeof(ContactsBackupRestoreProgressPage), progressNotifier);
                progressNotifier.IsIndeterminate = true;

                List<VCardContent> contacts;
                List<ContactGroup> groups;

                string? extension;

                // A missing file falls through to the final else and shows the loading-failed
                // message.
                if (File.Exists(path) && (extension = Path.GetExtension(path)) != null)
                {
                    if (ContactFileExtensions.IsSupportedVCardExtension(extension))
                    {
                        // Read vCard contact file:

                        var contactsData = await VCardReader.ReadFileAsync(path);

                        // If the reader result is not a List, the list is empty, and the user gets
                        // the no-contacts message below.
                        contacts = contactsData as List<VCardContent> ?? new();

                        // Every early "no contacts" or invalid-file exit shows its dialog first
                        // and then raises Finished, so the caller learns the flow ended.
                        if (contacts.Count == 0)
                        {
                            await InputMessageBox_ShowAsync(
                                Strings.NoContactsCaption,
                                Strings.NoContactsInSelectedFileMessage);

                            this.RaiseFinished();
                            return;
                        }

                        // vCard and CSV files carry no groups, so the selection page gets an empty
                        // group list.
                        groups = new List<ContactGroup>();
                    }
                    else if (ContactFileExtensions.IsSupportedCSVExtension(extension))
                    {
                        contacts = await csv.CsvContactReader.ReadContactsAsync(path);

                        if (contacts.Count == 0)
                        {
                            await InputMessageBox_ShowAsync(
                                Strings.NoContactsCaption,
                                Strings.NoContactsInSelectedCsvFileMessage);

                            this.RaiseFinished();
                            return;
                        }

                        groups = new List<ContactGroup>();
                    }
                    else if (ContactFileExtensions.IsSupportedBackupExtension(extension))
                    {
                        // The reader is disposed when the block ends, so contacts, photos and
                        // groups are all read inside it.
                        using (IContactReader reader = await ContactFileImport.ReadBackupAsync(path, cancelTokenSource.Token))
                        {
                            // Cancellation is checked between stages; throwing routes control to
                            // the OperationCanceledException catch, which ends quietly without a
                            // dialog or telemetry.
                            if (cancelTokenSource.IsCancellationRequested)
                                throw new OperationCanceledException(cancelTokenSource.Token);

                            var details = await reader.ReadContactsAsync(cancelTokenSource.Token);

                            if (cancelTokenSource.IsCancellationRequested)
                                throw new OperationCanceledException(cancelTokenSource.Token);

                            if (details.Count == 0)
                            {
                                await InputMessageBox_ShowAsync(
                                    Strings.NoContactsCaption,
                                    Strings.NoContactsInSelectedBackupMessage);

                                this.RaiseFinished();
                                return;
                            }

                            // Converts each backup record to the same VCardContent type the vCard
                            // and CSV paths return, so later code handles all three sources alike.
                            contacts = details.Select(detail => detail.AsVCardContent()).ToList();

                            foreach (var c in contacts)
                            {
                                // A PhotoId of 0 is treated as no photo, so no read is made; an
                                // empty or null result leaves PictureData unchanged.
                                if (c.PhotoId != 0)
                                {
                                    var pictureData = await reader.ReadContactPhotoAsync(c.PhotoId, cancelTokenSource.Token);

                                    if (pictureData != null && pictureData.Length != 0)
                                        c.PictureData = pictureData;
                                }
                            }

                            groups = await reader.ReadContactGroupsAsync(cancelTokenSource.Token);

                            if (cancelTokenSource.IsCancellationRequested)
                                throw new OperationCanceledException(cancelTokenSource.Token);

                            // The all-contacts entry is only added when the backup has groups of
                            // its own, so a backup without groups shows none.
                            if (groups.Count != 0)
                            {
                                // Placed first with Id 0. Its member list takes each contact's
                                // NameRawContactId, so it covers every contact read from the
                                // backup.
                                groups.Insert(0, new ContactGroup
                                {
                                    Id = 0L,
                                    Title = Strings.AllContactsGroupTitle,
                                    ContactIds = contacts.Select(contact => contact.NameRawContactId).ToList()
                                });
                            }
                        }
                    }
                    else
                    {
                        await InputMessageBox_ShowAsync(
                            Strings.ErrorCaption,
                            Strings.SelectedFileNotValid);

                        this.RaiseFinished();
                        return;
                    }
                }
                else
                {
                    await InputMessageBox_ShowAsync(
                        Strings.ErrorCaption,
                        Strings.LoadingOfContactsFailedMessage);

                    this.RaiseFinished();
                    return;
                }

                // Only contacts with a ContactId of 0 get a new one, and pre-increment starts at
                // 80001. For IDs 0, 5, 0 the result is 80001, 5, 80002.
                var id = 80_000L;

                foreach (var c in contacts)
                {
                    if (c.ContactId == 0)
                        c.ContactId = ++id;
                }

                // Stored only after a successful read, so failed or cancelled loads leave no
                // client for DoEditAsync.
                this.androidClient = androidClient;

                // Showing the selection page raises Navigated, which hooks its confirm event to
                // SelectionPage_Completed and thus to the upload.
                pagesFrame.Navigate(typeof(ContactsBackupRestoreSelectionPage), new ContactsBackupRestoreSelectionContext(
                    ContactsBackupRestoreMode.Add,
                    contacts,
                    groups));
            }
            catch (OperationCanceledException)
            {
                // This catch must come before the general one because OperationCanceledException
                // is itself an Exception.
                RaiseFinished();
                return;
            }
            catch (Exception exc)
            {
                // Unexpected failures are logged to Application Insights before the user sees the
                // generic failure message.
                ApplicationInsights.TrackException(exc);

                await InputMessageBox_ShowAsync(
                    Strings.ErrorCaption,
                    Strings.LoadingOfContactsFailedMessage);

                RaiseFinished();
                return;
            }
            finally
            {
                // The handler is removed before the source is disposed, so a late cancel request
                // cannot reach a disposed token source.
                if (progressNotifier != null)
                {
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.CancellationRequested -= OnProgressCancelled;
                }

                if (cancelTokenSource != null)
                    cancelTokenSource.Dispose();

                // Runs on every exit, including the early returns inside try, so the cancel button
                // is always re-enabled.
                this.CanCancel = true;
            }
        }

        /// <summary>
        /// Loads the contacts from the given vCard files and presents them to be transfered to the device.
        /// </summary>
        /// <param name="paths">The file paths where contacts are to be imported from.</param> 
        /// <param name="androidClient">The client used to comminicate with the device.</param>
        public async Task LoadContactsAsync(IEnumerable<string> paths, AndroidClient androidClient)
        {
            ProgressNotifier? progressNotifier = null;
            CancellationTokenSource? cancelTokenSource = null;

            // Same cancel handling as in the single-file overload, with its own notifier and token
            // source.
            void OnProgressCancelled(object? sender, EventArgs e)
            {
                if (cancelTokenSource is null)
                    return;

                if (!cancelTokenSource.IsCancellationRequested)
                    cancelTokenSource.Cancel();

                if (progressNotifier is not null)
                {
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.Message = Strings.CancellingMessage;
                    progressNotifier.IsIndeterminate = true;
                }
            }

            // The grouping below only runs when some path is not a vCard file. If all paths are
            // vCard files, or the list is empty, they are read together as they stand. An empty
            // list reads nothing and ends at the no-contacts message.
            if (paths.Any(p => Path.GetExtension(p) is not string extension || !ContactFileExtensions.IsSupportedVCardExtension(extension)))
            {
                // Groups are ordered by descending count, so the largest extension group is the
                // one picked; with a tie, OrderByDescending keeps the first-seen group first because
                // it is a stable sort.
                var ordered = paths.GroupBy(Path.GetExtension).OrderByDescending(i => i.Count());

                // If nothing can be loaded, the error dialog is shown and Finished is raised.
                if (ordered.Any() is false)
                {
                    await InputMessageBox_ShowAsync(
                        Strings.ErrorCaption,
                        Strings.LoadingOfContactsFailedMessage);

                    this.RaiseFinished();
                    return;
                }

                // GroupBy keeps a null extension as a null key, so an empty string is passed
                // instead to the extension check.
                if (ContactFileExtensions.IsSupportedVCardExtension(ordered.First().Key ?? string.Empty))
                {
                    // Only the vCard files of the largest group are kept, so files with other
                    // extensions in the selection are dropped from this batch.
                    paths = ordered.First();
                }
                else
                {
                    // When the biggest group is not vCard, only the first file in that group is
                    // loaded, through the single-file overload. For c.csv, d.csv and a.vcf, only
                    // c.csv is read.
                    await LoadContactsAsync(ordered.First().First(), androidClient);
                    return;
                }
            }
            
            // This point is reached only with a list of vCard files, so cancel handling starts
            // here and not before the early returns above.
            this.CanCancel = false;

            cancelTokenSource = new CancellationTokenSource();

            try
            {
                progressNotifier = new()
                {
                    Title = Strings.ImportToDeviceCaption,
                    Message = Strings.ReadiingDataMessage,
                    IsIndeterminate = true,
                    CanBeCanceled = true,
                };

                progressNotifier.CancellationRequested += OnProgressCancelled;

                pagesFrame.Navigate(typeof(ContactsBackupRestoreProgressPage), progressNotifier);
                progressNotifier.IsIndeterminate = true;

                List<VCardContent> contacts = new();

                // Cancellation is checked before each file, so a file already being read finishes
                // before the load stops.
                foreach (var path in paths)
                {
                    if (cancelTokenSource.IsCancellationRequested)
                        throw new OperationCanceledException(cancelTokenSource.Token);

                    // Contacts from all files go into one list in path order; a result that is not
                    // a List adds nothing.
                    contacts.AddRange(await VCardReader.ReadFileAsync(path) as List<VCardContent> ?? []);
                }

                if (contacts.Count == 0)
                {
                    await InputMessageBox_ShowAsync(
                        Strings.NoContactsCaption,
                        Strings.NoContactsInSelectedFileMessage);

                    this.RaiseFinished();
                    return;
                }

                // Numbering runs over the merged list, so new IDs from 80001 upward are unique
                // across all the files.
                var id = 80_000L;

                foreach (var c in contacts)
                {
                    if (c.ContactId == 0)
                        c.ContactId = ++id;
                }

                this.androidClient = androidClient;

                // No groups are passed because vCard files carry none.
                pagesFrame.Navigate(typeof(ContactsBackupRestoreSelectionPage), new ContactsBackupRestoreSelectionContext(
                    ContactsBackupRestoreMode.Add,
                    contacts,
                    []));
            }
            catch (OperationCanceledException)
            {
                // Ends the flow without a dialog, matching the single-file overload.
                this.RaiseFinished();
                return;
            }
            catch (Exception exc)
            {
                ApplicationInsights.TrackException(exc);

                await InputMessageBox_ShowAsync(
                    Strings.ErrorCaption,
                    Strings.LoadingOfContactsFailedMessage);

                this.RaiseFinished();
                return;
            }
            finally
            {
                // The cleanup order matches the single-file overload: the handler is removed
                // before the token source is disposed.
                if (progressNotifier != null)
                {
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.CancellationRequested -= OnProgressCancelled;
                }

                if (cancelTokenSource != null)
                    cancelTokenSource.Dispose();

                this.CanCancel = true;
            }
        }

        /// <summary>
        /// Invokes copying contacts from the list to phone. Displays progress on progress notifier and
        /// raises Finished event when done.
        /// </summary>
        /// <param name="contacts">Contacts to be copied to device.</param>
        /// <param name="existingContacts">Contacts already on the device; similar contacts are skipped.</param>
        private async Task DoEditAsync(List<VCardContent> contacts, List<VCardContent> existingContacts)
        {
            ProgressNotifier? progressNotifier = null;
            CancellationTokenSource? cancelTokenSource = null;
            AndroidClient? androidClient = null;
            bool hasResults = false;

            void OnProgressCancelled(object? sender, EventArgs e)
            {
                if (cancelTokenSource is null)
                    return;

                if (!cancelTokenSource.IsCancellationRequested)
                    cancelTokenSource.Cancel();

                if (progressNotifier is not null)
                {
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.Message = Strings.CancellingMessage;
                    progressNotifier.IsIndeterminate = true;
                }
            }

            // Copied to a local because RaiseFinished clears the field inside the try, while the
            // finally block still needs the client to send the closing request.
            androidClient = this.androidClient;

            // Reached when no load has stored a client or a previous flow has already finished;
            // Finished is raised so the caller still learns the flow ended.
            if (androidClient is null)
            {
                await InputMessageBox_ShowAsync(Strings.ErrorCaption, Strings.NoDeviceConnectedMessage);
                Finished?.Invoke(this, false);
                return;
            }

            this.CanCancel = false;

            cancelTokenSource = new CancellationTokenSource();

            try
            {
                // A new notifier is used, and navigating to it replaces the selection page, which
                // unhooks its events.
                progressNotifier = new()
                {
                    Title = Strings.CopyMessageCaption,
                    Message = Strings.InitializingMessage,
                    IsIndeterminate = true,
                    CanBeCanceled = true,
                };

                progressNotifier.CancellationRequested += OnProgressCancelled;
                pagesFrame.Navigate(typeof(ContactsBackupRestoreProgressPage), progressNotifier);

                // The start request with true and the false request in finally bracket the upload,
                // so the device gets the closing request after success, cancellation or failure;
                // both responses are ignored.
                var request = new AndroidRequest(
                    Data.ActionEditContactsBackup,
                    Data.PropertyStart,
                    true);

                _ = await androidClient.SendAsync(request);

                // The bar becomes determinate with one step per contact; for 3 contacts it runs
                // from 0 to 3 as the callback fires.
                progressNotifier.Progress = 0;
                progressNotifier.MaxProgress = contacts.Count;
                progressNotifier.IsIndeterminate = false;

                // The callback shows each contact's display name, or an empty string, and advances
                // the bar by one.
                hasResults = await ContactsDeviceUploader.AddContactsAsync(androidClient, contacts, existingContacts, ad =>
                {
                    progressNotifier.Message = ad.DisplayName ?? String.Empty;
                    progressNotifier.Progress += 1;
                }, cancelTokenSource.Token);

                // A static setting decides whether the completion dialog is shown; Finished is
                // raised either way.
                if (SettingsCopyToPCPage.DisplayCopyCompleteMessage)
                {
                    await InputMessageBox_ShowAsync(
                        Strings.CopyingFinishedCaption,
                        Strings.ImportedContactsMessage);
                }

                // The uploader's result is handed to RaiseFinished as the bool passed to Finished
                // subscribers.
                RaiseFinished(hasResults);
            }
            catch (OperationCanceledException)
            {
                // Cancelling during the upload ends without a message; the finally block still
                // sends the closing request.
                RaiseFinished();
            }
            catch (Exception exc)
            {
                ApplicationInsights.TrackException(exc);

                await InputMessageBox_ShowAsync(
                    Strings.ErrorCaption,
                    Strings.CopyingContactsFailureMessage);

                RaiseFinished();
            }
            finally
            {
                var request2 = new AndroidRequest(
                    Data.ActionEditContactsBackup,
                    Data.PropertyStart,
                    false);

                // Uses the local client, which is still set even though RaiseFinished has already
                // cleared the field.
                _ = await androidClient.SendAsync(request2);

                if (progressNotifier != null)
                {
                    progressNotifier.CanBeCanceled = false;
                    progressNotifier.CancellationRequested -= OnProgressCancelled;
                }

                // Unlike the load methods, the button is re-enabled before the source is disposed;
                // the handler was removed just before, so no cancel can reach the disposed source.
                this.CanCancel = true;

                if (cancelTokenSource != null)
                    cancelTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Builds a one-button dialog. It is added to the page's root Grid only when the page
        /// content is a Grid, and removed again after showing; on other content it is shown without
        /// being added.
        /// </summary>
        private async Task InputMessageBox_ShowAsync(string title, string text)
        {
            ContentDialog inputMessageBox = new() { Title = title };
            
            inputMessageBox.Content = text;
            inputMessageBox.PrimaryButtonText = Strings.OK;

            if (this.Content is Grid rootGrid)
                rootGrid.Children.Add(inputMessageBox);

            // Shown through ContentDialogManager.TryShowAsync, and the method waits for it before
            // removing the dialog, so callers only go on after the dialog has been dealt with.
            await ContentDialogManager.TryShowAsync(inputMessageBox);

            (this.Content as Grid)?.Children.Remove(inputMessageBox);
        }
    }
}
