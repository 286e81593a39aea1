using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.transfer;

/// <summary>
/// File transfer operation.
/// </summary>
class FilesTransfer : IFilesOperation
{
    /// <summary>
    /// Notify when the file transfer operation has started.
    /// </summary>
    public event FilesOperationEventHandler OnOperationStarted;

    /// <summary>
    /// Notify when the progress of the transfer operation has
    /// been updated.
    /// </summary>
    public event FilesOperationEventHandler OnProgressUpdated;

    /// <summary>
    /// Notify when the file transfer operation has finished.
    /// </summary>
    public event FilesOperationEventHandler OnOperationFinished;

    /// <summary>
    /// The status of the file transfer operation.
    /// </summary>
    public FilesOperationStatus Status { get; private set; }

    private bool cancel;

    /// <summary>
    /// Start the file transfer operation.
    /// </summary>
    /// <param name="selected_entries">The selected entries of the transfer operation.</param>
    /// <returns>A task that can be awaited.</returns>
    public async Task TransferAsync(IEnumerable<IDeviceEntry> selected_entries)
    {
        // A run is already in progress, so this call returns without raising any events.
        if (this.Status == FilesOperationStatus.Preparing ||
            this.Status == FilesOperationStatus.Running)
            return;

        var status = FilesOperationStatus.Finished;
        string error_message = null;

        try
        {
            // Status leaves Idle before any handler runs, so a second TransferAsync call made from
            // OnOperationStarted returns at the guard instead of starting a nested run.
            this.Status = FilesOperationStatus.Preparing;
            var args = FilesOperationEventArgs.Create(FilesOperationStatus.Preparing);
            this.OnOperationStarted?.Invoke(this, args);

            if (args.Abort || this.cancel)
                return;

            var entries = FilesTransfer.GetSortedEntries(
                            selected_entries.ToArray());

            if (this.cancel || entries.Count == 0)
                return;

            this.Status = FilesOperationStatus.Running;
            var n = 0;
            var m = entries.Count;

            foreach (var entry1 in entries)
            {
                args.SourceEntry = entry1;
                args.Message = entry1.AbsolutePath.GetFriendlyPath();
                args.Status = this.Status;
                // CompletedSteps counts the entry about to be copied, so with three entries the
                // reports are 1/3, 2/3 and 3/3.
                args.CompletedSteps = ++n;
                args.TotalSteps = m;
                this.OnProgressUpdated?.Invoke(this, args);

                // The same args instance is reused for every progress report, so an Abort set by a
                // handler during one step is still seen at later checks.
                if (args.Abort || this.cancel)
                    return;

                if (await this.DoWorkAsync(entry1) == false)
                {
                    status = FilesOperationStatus.FinishedWithError;
                    error_message = ErrorMessages.OperationFailed;
                    break;
                }

                // Only files update their parent entry. Folders are created before any file
                // because of the sort order.
                if (FilesLand.IsFile(entry1) == false)
                    continue;

                var parent_entry = FilesLand.GetParent(entry1);
                // If a file has no parent, the loop ends without setting an error, and the run
                // still reports Finished.
                if (parent_entry == null)
                    break;

                await parent_entry.UpdateAsync(entry1);
            }

            args.Status = FilesOperationStatus.Preparing;
            this.OnProgressUpdated?.Invoke(this, args);
        }
        finally
        {
            this.Status = status;
            var args = FilesOperationEventArgs.Create(status)
                        .TheseUpdates()
                        .HasErrorMessage(error_message);
            this.OnOperationFinished?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Cancel the ongoing file transfer operation.
    /// </summary>
    public void Cancel() => this.cancel = true;

    // Get a sorted list of all selected entries which includes
    // all selected entries and their children.
    // The sorting order is first all folders, then all files.
    static SortedSet<IDeviceEntry> GetSortedEntries(IDeviceEntry[] entries)
    {
        // The comparer decides both the order of the set and what counts as a duplicate. An entry
        // selected directly and again through its parent folder is copied only once.
        var sorted = new SortedSet<IDeviceEntry>(
                new NameSizeRecentSort());

        if (entries.Length == 0)
            return sorted;

        foreach (var entry in entries)
            FilesTransfer.AddAllEntries(entry, sorted);

        return sorted;
    }

    static void AddAllEntries(IDeviceEntry entry, SortedSet<IDeviceEntry> sorted)
    {
        // Android can list content of image files, document files
        // and even SQLite databases…
        // Prevent that those slip into the sorted entries:
        if (entry.IsDirectory() == false && entry.IsFile() == false)
            return;
        if (entry is DeviceFile device_file)
        {
            sorted.Add(device_file);
            return;
        }

        if (entry is DeviceFolder device_folder)
        {
            // Add the parent entry if not present and process the
            // descendants.
            if (sorted.Add(device_folder))
            {
                foreach (var child in device_folder.GetDescendants())
                    FilesTransfer.AddAllEntries(child, sorted);
            }
        }
    }

    /// <summary>
    /// The actual work for an entry with the transfer operation.
    /// </summary>
    /// <param name="entry">The device entry that shall be transferred.</param>
    /// <returns>True if the operation was successful, false otherwise.</returns>
    protected virtual async Task<bool> DoWorkAsync(IDeviceEntry entry)
    {
        if (entry is DeviceFile device_file)
            return await device_file.GetContentAsync();

        if (entry is DeviceFolder device_folder)
            return await device_folder.CreateAsync(entry);

        // Entries that are neither DeviceFile nor DeviceFolder count as failures and stop the
        // transfer.
        return false;
    }
}
