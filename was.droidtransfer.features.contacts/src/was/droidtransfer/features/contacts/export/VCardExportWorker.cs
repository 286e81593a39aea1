using was.droidtransfer.features.copying;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.utilities;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.export;

/// <summary>
///     Worker class for exporting contacts to PC.
/// </summary>
internal class VCardExportWorker : CollectionOperationWorker<VCardContent>
{
    #region Constructors

    /// <inheritdoc />
    internal VCardExportWorker(IList<VCardContent> items)
    {
        this.ItemQueue = new Queue<VCardContent>(items);
        this.TotalItemCount = items.Count;
        this.NumberOfItemsCopied = 0;
    }

    #endregion

    /// <summary>
    ///     Starting method which will initialize the operation and begin exporting.
    /// </summary>
    /// <param name="destination">The save location for the files.</param>
    /// <param name="destinationType">Optional: Sets whether the save location represents a file or a directory.</param>
    internal async Task ExportAsync(string destination, ContactExportKind destinationType = ContactExportKind.SingleOperation)
    {
        // Counters reset on each call, but the queue does not. A second call exports only the
        // contacts left in the queue.
        this.SuccessCount = 0;
        this.FailureCount = 0;

        if(string.IsNullOrWhiteSpace(destination))
        {
            // An empty destination raises only an error, and OnAllCopyingComplete is never raised.
            this.OnCopyItemError(this, EventArgs.Empty);
            return;
        }

        // Determine if the context menu was used (or multiple files selected) so we can save all generated contacts to one file
        bool isIndividualFileSave = false;

        // Packaged runs always take this branch, even for a single contact, so DestinationPath is
        // the folder while SaveInPackage still writes to the full destination file.
        if(destinationType == ContactExportKind.MultipleFiles || AppState.IsRunningInPackage())
        {
            // Destination is a path to place all the selected contacts, generate one file for each
            this.DestinationPath = Path.GetDirectoryName(destination);
        }
        else if(this.ItemQueue?.Count == 1)
        {
            // Only one file was selected from (probably) the context menu, generate the file name from 
            // the contact's name instead of the provided generic "Contacts.vcf" name
            this.DestinationPath = Path.GetDirectoryName(destination);
            // The file keeps the name the user chose in destination. In
            // SaveContactsSingleOperation this flag also forces overwrite, because that name was
            // picked explicitly.
            isIndividualFileSave = true;
        }
        else
        {
            // Destination is a path to place one file with all the selected contacts in it
            this.DestinationPath = destination;
        }

        // Ensure the destination path exists
        if(this.DestinationPath != null && !Directory.Exists(this.DestinationPath))
        {
            // Failing to create the folder also ends the export without a completion event.
            try
            {
                Directory.CreateDirectory(this.DestinationPath);
            }
            catch(Exception e)
            {
                was.azure.applicationinsights.ApplicationInsights.TrackException(e);
                this.OnCopyItemError(this, EventArgs.Empty);
                return;
            }
        }

        // Cleared before the switch so that the final CopyStatus reflects only a cancellation
        // requested during this run.
        this.RequestCancelOperation = false;

        switch(destinationType)
        {
            default:
                if(AppState.IsRunningInPackage())
                {
                    // Save all items into the given file
                    await this.SaveInPackage(destination);
                    break;
                }

                // Save all items at once. If there is only one item, save that.
                await this.SaveContactsSingleOperation(destination, isIndividualFileSave);
                break;

            case ContactExportKind.MultipleFiles:
                // Save one vcard per file
                await this.SaveContactsMultipleIterations(destination);
                break;
        }

        // Final state
        this.NumberOfItemsCopied = this.TotalItemCount;

        this.OnAllCopyingComplete(this, new CopyEventArgs(destination)
        {
            CopyStatus = this.RequestCancelOperation ? ECopyStatus.Cancelled : ECopyStatus.OK,
            DestinationPath = this.DestinationPath
        });
    }

    /// <summary>
    ///     Single standing method for saving contacts as one vcard.<br />
    ///     Use when selected by the user.
    /// </summary>
    /// <param name="savePath">The full file path. This will be converted into a safe path, so it may be different than the argument.</param>
    /// <param name="indivFileSave">A value indicating whether the individual save context menu option was used (or why there is only one selected file).</param>
    private async Task SaveContactsSingleOperation(string? savePath, bool indivFileSave)
    {
        while(this.ItemQueue?.Count > 0 && !this.RequestCancelOperation)
        {
            // The item is dequeued before the start event, so a cancel from a listener still
            // removes it from the queue.
            VCardContent item = this.ItemQueue.Dequeue();

            this.NumberOfItemsCopied++;
            CopyEventArgs startEventArgs = new(savePath)
            {
                MaximumItemIndex = this.TotalItemCount,
                ItemIndex = this.NumberOfItemsCopied,
                Title = string.Format(DataResources.S054, this.NumberOfItemsCopied, this.TotalItemCount)
            };
            this.OnCopyItemStart(this, startEventArgs);
            if(startEventArgs.ShouldCancel)
            {
                this.RequestCancelOperation = true;
                break;
            }

            string filename;
            if(indivFileSave)
            {
                // GetFileNameWithoutExtension returns null only for a null path, so the contact
                // name is used only when savePath is null.
                filename = Path.GetFileNameWithoutExtension(savePath) ?? item.DisplayName;
            }
            else
            {
                filename = item.DisplayName;
            }

            string filePath = FileSystemUtilities.GetSafeFileName(filename) + FileSystemUtilities.VCfExtension;
            try
            {

                // An individual save uses the folder of savePath, e.g. "C:\out\Contacts.vcf" gives
                // folder "C:\out" and file "Contacts.vcf". Otherwise savePath is already the
                // folder, because ExportAsync passed destination as DestinationPath.
                string safePath = FileSystemUtilities.GetSafeSavePath((indivFileSave ? Path.GetDirectoryName(savePath) ?? savePath : savePath)!, filePath, SettingsCopyToPCPage.OverwriteExistingFiles || indivFileSave);
                await VCardWriter.WriteAsync(safePath, item);

                ECopyStatus validateResult = this.ValidateCopySuccess(safePath);
                this.OnCopyItemComplete(this, new CopyEventArgs(safePath)
                {
                    CopyStatus = validateResult
                });
            }
            catch(Exception)
            {
                // One failed contact is counted and reported, and the loop moves on to the next
                // one.
                this.FailureCount++;
                this.OnCopyItemError(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    ///     Saves all queued contacts into the given vcard file in one operation.
    /// </summary>
    /// <param name="savePath">The full file path to write all the contacts to.</param>
    private async Task SaveInPackage(string savePath)
    {
        if(null == this.ItemQueue || this.ItemQueue.Count == 0 || this.RequestCancelOperation)
        {
            return;
        }

        // The whole queue is written as one file, so progress jumps straight to done. For example,
        // 5 queued of 5 total gives ItemIndex 5 of 5.
        this.NumberOfItemsCopied = this.ItemQueue.Count;
        CopyEventArgs startEventArgs = new(savePath)
        {
            MaximumItemIndex = this.TotalItemCount,
            ItemIndex = this.NumberOfItemsCopied,
            Title = string.Format(DataResources.S054, this.NumberOfItemsCopied, this.TotalItemCount)
        };
        this.OnCopyItemStart(this, startEventArgs);

        if(startEventArgs.ShouldCancel)
        {
            this.RequestCancelOperation = true;
            return;
        }

        ECopyStatus validateResult;
        try
        {
            // The queue is passed as-is and is not dequeued here, so its count is unchanged after
            // writing.
            await VCardWriter.WriteAsync(savePath, this.ItemQueue);

            validateResult = this.ValidateCopySuccess(savePath);

            // If validation fails, it means something was wrong with the input stream
            if(validateResult == ECopyStatus.Fail)
            {
                // Failure is all or nothing: every queued contact counts as failed because they
                // share one file.
                this.FailureCount = this.NumberOfItemsCopied;
                this.OnCopyItemError(this, EventArgs.Empty);
                return;
            }

            this.SuccessCount = this.NumberOfItemsCopied;
        }
        catch(Exception)
        {
            // Any write exception also marks every queued contact as failed, and no completion
            // event for the item is raised.
            this.FailureCount = this.NumberOfItemsCopied;
            this.OnCopyItemError(this, EventArgs.Empty);
            return;
        }

        this.OnCopyItemComplete(this, new CopyEventArgs(savePath)
        {
            CopyStatus = validateResult
        });
    }

    /// <summary>
    ///     Begins process for saving multiple contacts as one vcard each.<br />
    ///     Use for background item saving operations
    /// </summary>
    /// <param name="safePath">The base path to save the items to. This does not include any file names.</param>
    private async Task SaveContactsMultipleIterations(string? safePath)
    {
        if(null == this.ItemQueue)
        {
            return;
        }

        // Progress is reported once for the whole batch rather than per contact.
        this.NumberOfItemsCopied = this.ItemQueue.Count;
        CopyEventArgs startEventArgs = new(safePath)
        {
            MaximumItemIndex = this.TotalItemCount,
            ItemIndex = this.NumberOfItemsCopied,
            Title = string.Format(DataResources.S054, this.NumberOfItemsCopied, this.TotalItemCount)
        };
        this.OnCopyItemStart(this, startEventArgs);

        if(startEventArgs.ShouldCancel)
        {
            this.RequestCancelOperation = true;
            return;
        }

        ECopyStatus validateResult;
        try
        {
            // Each file is named as a single contact's is: an existing file stays unless the settings allow overwriting.
            await VCardWriter.WriteMultipleAsync(safePath, this.ItemQueue,
                (folder, fileName) => FileSystemUtilities.GetSafeSavePath(folder, fileName, SettingsCopyToPCPage.OverwriteExistingFiles));

            // safePath is the folder the files were written to; ValidateCopySuccess checks one file.
            validateResult = Directory.Exists(safePath) ? ECopyStatus.OK : ECopyStatus.Fail;

            // If validation fails on multiple, it means something was wrong with the input stream
            if(validateResult == ECopyStatus.Fail)
            {
                // One failed validation marks the whole batch as failed, matching the single-file
                // rule.
                this.FailureCount = this.NumberOfItemsCopied;
                this.OnCopyItemError(this, EventArgs.Empty);
                return;
            }
            else
            {
                // Success is likewise counted for the whole batch.
                this.SuccessCount = this.NumberOfItemsCopied;
            }
        }
        catch(Exception)
        {
            this.FailureCount = this.NumberOfItemsCopied;
            this.OnCopyItemError(this, EventArgs.Empty);
            return;
        }

        this.OnCopyItemComplete(this, new CopyEventArgs(safePath)
        {
            CopyStatus = validateResult
        });
    }
}
