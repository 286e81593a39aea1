using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.Properties;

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
            this.cancel = false;
            // Status leaves Idle before any handler runs, so a second TransferAsync call made from
            // OnOperationStarted returns at the guard instead of starting a nested run.
            this.Status = FilesOperationStatus.Preparing;
            var args = new FilesOperationEventArgs(Strings.LocalizedText13, FilesOperationStatus.Preparing);
            this.OnOperationStarted?.Invoke(this, args);

            if (args.ShouldCancel || this.cancel)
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
                args.Entry = entry1;
                args.Title = entry1.VirtualPath;
                args.Status = this.Status;
                // Progress counts the entry about to be copied, so with three entries the
                // reports are 1/3, 2/3 and 3/3.
                args.Progress = ++n;
                args.ProgressTarget = m;
                this.OnProgressUpdated?.Invoke(this, args);

                // The same args instance is reused for every progress report, so an Abort set by a
                // handler during one step is still seen at later checks.
                if (args.ShouldCancel || this.cancel)
                    return;

                if (await this.DoWorkAsync(entry1) == false)
                {
                    status = FilesOperationStatus.FinishedWithError;
                    error_message = Strings.LocalizedText09;
                    break;
                }

                // Only files update their parent entry. A folder comes after its own entries
                // because of the sort order.
                if ((entry1 is DeviceFile) == false)
                    continue;

                var parent_entry = entry1.Parent;
                // A file without a parent is deleted all the same and has no folder to update.
                if (parent_entry == null)
                    continue;

                await parent_entry.RemoveChildAsync(entry1);
            }

            args.Status = FilesOperationStatus.Preparing;
            this.OnProgressUpdated?.Invoke(this, args);
        }
        finally
        {
            this.Status = status;
            var args = new FilesOperationEventArgs(Strings.LocalizedText07, status)
                        { Error = error_message };
            this.OnOperationFinished?.Invoke(this, args);
        }
    }

    /// <summary>
    /// Cancel the ongoing file transfer operation.
    /// </summary>
    public void Cancel() => this.cancel = true;

    // Get a sorted list of all selected entries which includes
    // all selected entries and their children.
    // The sorting order puts each entry ahead of the folders that hold it.
    static SortedSet<IDeviceEntry> GetSortedEntries(IDeviceEntry[] entries)
    {
        // The comparer decides both the order of the set and what counts as a duplicate. An entry
        // selected directly and again through its parent folder is copied only once.
        var sorted = new SortedSet<IDeviceEntry>(
                DeviceEntryComparer.ForFileOperations);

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
        if (entry is not DeviceFolder && entry is not DeviceFile)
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
                foreach (var child in device_folder.Children)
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
            return await device_file.DeleteAsync();

        if (entry is DeviceFolder device_folder)
            return await device_folder.DeleteAsync();

        // Entries that are neither DeviceFile nor DeviceFolder count as failures and stop the
        // transfer.
        return false;
    }
}
