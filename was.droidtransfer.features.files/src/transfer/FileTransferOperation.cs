/*
 * Copies a selection of device files and folders into a local destination folder, reporting
 * progress through a started event, one progress event per file and a finished event.
 * StartTransfer checks or creates the destination first. GroupByFolder then buckets the entries by
 * parent folder, and ResolveGroup with CollectFiles expands folders recursively into sorted file
 * sets. Each file's target path is built from its path below its group's folder and must stay
 * inside the destination. It gets a helper-chosen name unless OverwriteExisting is set, and is
 * then exported. Failures are counted and their names gathered into one error string, and Cancel
 * sets a flag that the run polls between steps.
 */
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.Properties;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.files.transfer;

/// <summary>
/// One instance keeps Status, the counters and the cancel flag between calls, so it runs one
/// transfer at a time.
/// </summary>
internal class FileTransferOperation : IFilesOperation
{
    private FilesOperationEventHandler? _onOperationStarted;
    private FilesOperationEventHandler? _onProgressUpdated;
    private FilesOperationEventHandler? _onOperationFinished;
    private FilesOperationStatus _status;
    private bool _overwriteExisting;
    private int _processedCount;
    private int _failedCount;
    /// <summary>
    /// Set by Cancel and cleared when a run starts. It is polled after the started event, after
    /// grouping and before each file.
    /// </summary>
    private bool _cancel;

    public event FilesOperationEventHandler? OnOperationStarted
    {
        add => _onOperationStarted += value;
        remove => _onOperationStarted -= value;
    }

    public event FilesOperationEventHandler? OnProgressUpdated
    {
        add => _onProgressUpdated += value;
        remove => _onProgressUpdated -= value;
    }

    public event FilesOperationEventHandler? OnOperationFinished
    {
        add => _onOperationFinished += value;
        remove => _onOperationFinished -= value;
    }

    public FilesOperationStatus Status
    {
        get => _status;
        private set => _status = value;
    }

    public bool OverwriteExisting
    {
        get => _overwriteExisting;
        set => _overwriteExisting = value;
    }

    public int ProcessedCount
    {
        get => _processedCount;
        private set => _processedCount = value;
    }

    public int FailedCount
    {
        get => _failedCount;
        private set => _failedCount = value;
    }

    /// <summary>
    /// ProcessedCount ends as the number of successful exports and FailedCount as the number of
    /// files skipped or failed.
    /// </summary>
    public async Task StartTransfer(IEnumerable<IDeviceEntry> entries, string destinationPath)
    {
        ProcessedCount = 0;
        FailedCount = 0;
        // A call made while another is Preparing or Running returns here, before the try, so it
        // raises no events at all.
        if (Status == FilesOperationStatus.Preparing || Status == FilesOperationStatus.Running)
        {
            return;
        }

        // Stays Finished unless some failure sets FinishedWithError, so a cancelled run with no
        // failed file also ends as Finished.
        var status = FilesOperationStatus.Finished;
        // Starts with a localized heading plus ", " and gains "name, " for each failed file. A bad
        // destination replaces it entirely.
        var errors = Strings.LocalizedText08 + ", ";
        FilesOperationEventArgs args;

        try
        {
            _cancel = false;
            Status = FilesOperationStatus.Preparing;
            // This args object is reused for every progress event. A ShouldCancel set by a
            // listener therefore stays set, and listeners see its fields change between events.
            args = new FilesOperationEventArgs(Strings.LocalizedText13, FilesOperationStatus.Preparing);
            _onOperationStarted?.Invoke(this, args);
            if (args.ShouldCancel || _cancel)
            {
                return;
            }

            // A missing destination is created here. A blank path or a failed creation ends the
            // run with an error before any file is touched.
            if (string.IsNullOrWhiteSpace(destinationPath) || (!Directory.Exists(destinationPath) && !TryCreateDirectory(destinationPath)))
            {
                status = FilesOperationStatus.FinishedWithError;
                errors = Strings.LocalizedText09;
                return;
            }

            var groups = (await GroupByFolder(entries)).ToList();
            if (_cancel || groups.Count == 0)
            {
                return;
            }

            Status = FilesOperationStatus.Running;
            var index = 0;
            // Sums file counts over all groups, so Progress runs from 1 to this total across the
            // whole selection, not per group.
            var total = groups.Sum(listing => listing.Files.Count);

            foreach (var group in groups)
            {
                foreach (var file in group.Files)
                {
                    args.Title = file.Name;
                    args.Status = Status;
                    // Progress is 1-based, so the last file reports Progress equal to ProgressTarget.
                    args.Progress = ++index;
                    args.ProgressTarget = total;
                    _onProgressUpdated?.Invoke(this, args);
                    if (args.ShouldCancel || _cancel)
                    {
                        return;
                    }

                    string targetPath;

                    // Example: with FolderPath "/sdcard/DCIM/" and file Path
                    // "/sdcard/DCIM/Camera/a.jpg", relativePath is "Camera/a.jpg" and the target
                    // is destination\Camera\a.jpg. Without a usable prefix only the bare name is
                    // used.
                    if (group.FolderPath.Length > 0 && file.Path.Length > group.FolderPath.Length)
                    {
                        var relativePath = file.Path.Substring(group.FolderPath.Length);
                        targetPath = Path.Combine(destinationPath, relativePath.Replace('/', Path.DirectorySeparatorChar));
                    }
                    else
                    {
                        targetPath = Path.Combine(destinationPath, file.Name);
                    }

                    // GetFullPath resolves ".." segments, so a relative path that climbs out of
                    // the destination is caught here and counted as a failure instead of being
                    // written.
                    if (!IsInsideFolder(targetPath, destinationPath))
                    {
                        // The reported name always uses backslashes, whatever the platform
                        // separator is.
                        var failedName = group.FolderPath.Length > 0 && file.Path.Length > group.FolderPath.Length
                            ? file.Path.Substring(group.FolderPath.Length).Replace('/', '\\')
                            : file.Name;
                        status = FilesOperationStatus.FinishedWithError;
                        FailedCount++;
                        errors += failedName + ", ";
                        continue;
                    }

                    var targetDirectory = Path.GetDirectoryName(targetPath);

                    // Subfolders below the destination are created on demand for each file.
                    if (targetDirectory != null && !Directory.Exists(targetDirectory) && !TryCreateDirectory(targetDirectory))
                    {
                        var failedName = group.FolderPath.Length > 0 && file.Path.Length > group.FolderPath.Length
                            ? file.Path.Substring(group.FolderPath.Length).Replace('/', '\\')
                            : file.Name;
                        status = FilesOperationStatus.FinishedWithError;
                        FailedCount++;
                        errors += failedName + ", ";
                        continue;
                    }

                    // When overwriting is off, the name is replaced by whatever
                    // GetUniqueSafeFileName returns for that directory. A null directory or name
                    // counts as a failure.
                    if (!_overwriteExisting)
                    {
                        var directory = Path.GetDirectoryName(targetPath);

                        if (directory != null)
                        {
                            var fileName = Path.GetFileName(targetPath);
                            if (fileName != null)
                            {
                                targetPath = Path.Combine(directory, FileSystemUtilities.GetUniqueSafeFileName(fileName, directory));
                            }
                            else
                            {
                                var failedName = group.FolderPath.Length > 0 && file.Path.Length > group.FolderPath.Length
                                    ? file.Path.Substring(group.FolderPath.Length).Replace('/', '\\')
                                    : file.Name;
                                status = FilesOperationStatus.FinishedWithError;
                                FailedCount++;
                                errors += failedName + ", ";
                                continue;
                            }
                        }
                        else
                        {
                            var failedName = group.FolderPath.Length > 0 && file.Path.Length > group.FolderPath.Length
                                ? file.Path.Substring(group.FolderPath.Length).Replace('/', '\\')
                                : file.Name;
                            status = FilesOperationStatus.FinishedWithError;
                            FailedCount++;
                            errors += failedName + ", ";
                            continue;
                        }
                    }

                    // A false result from the export counts as a failure and the loop moves on to
                    // the next file.
                    if (!await file.ExportAsync(targetPath))
                    {
                        var failedName = group.FolderPath.Length > 0 && file.Path.Length > group.FolderPath.Length
                            ? file.Path.Substring(group.FolderPath.Length).Replace('/', '\\')
                            : file.Name;
                        status = FilesOperationStatus.FinishedWithError;
                        FailedCount++;
                        errors += failedName + ", ";
                        continue;
                    }
                    ProcessedCount++;
                }
            }
        }
        finally
        {
            // Runs on every exit path, including cancellation, a bad target folder and an empty
            // selection. Listeners therefore always get exactly one finished event. The
            // accumulated error text travels in Error.
            Status = status;
            _onOperationFinished?.Invoke(this, new FilesOperationEventArgs(Strings.LocalizedText07, status)
            {
                Path = destinationPath,
                Error = errors
            });
        }
    }

    /// <summary>
    /// Appending a separator to the root stops "C:\Out" from matching "C:\Output\x". The comparison
    /// ignores case.
    /// </summary>
    private static bool IsInsideFolder(string path, string folder)
    {
        var root = Path.GetFullPath(folder);
        if (!Path.EndsInDirectorySeparator(root))
        {
            root += Path.DirectorySeparatorChar;
        }

        var fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Directory.CreateDirectory throws when the folder can't be made (no write access, a file in
    /// its place); that counts as false here, so the caller reports the failure.
    /// </summary>
    private static bool TryCreateDirectory(string path)
    {
        try
        {
            return Directory.CreateDirectory(path).Exists;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Exceptions of any other type are not caught here and propagate to the caller.
            return false;
        }
    }

    /// <summary>
    /// Returns one listing per distinct key, or an empty sequence when no entries were given.
    /// </summary>
    private static async Task<IEnumerable<DirectoryListing>> GroupByFolder(IEnumerable<IDeviceEntry> entries)
    {
        if (!entries.Any())
        {
            return Enumerable.Empty<DirectoryListing>();
        }

        // Sorting puts a folder's name ahead of names that extend it. The folder's group then
        // exists before files under it arrive, since a later folder assignment would replace the
        // list.
        var sorted = entries.OrderBy(entry => entry.FullName.TrimEnd('*'));
        var groups = new Dictionary<string, List<IDeviceEntry>>();

        foreach (var entry in sorted)
        {
            // Entries flagged SameFolder or Disconnected are left out of the transfer.
            if (entry.SameFolder || entry.Disconnected)
            {
                continue;
            }

            if (entry is DeviceFolder)
            {
                // A folder gets its own group keyed by its name plus "/", replacing any list
                // already under that key.
                groups[entry.FullName + "/"] = new List<IDeviceEntry> { entry };
                continue;
            }

            var separatorIndex = entry.FullName.LastIndexOf('/');
            // Example: "/sdcard/a.txt" gives "/sdcard/". Both "a.txt" (index -1) and "/a.txt"
            // (index 0) fall into the "" group.
            var folderKey = separatorIndex > 0 ? entry.FullName.Substring(0, separatorIndex + 1) : "";
            if (groups.TryGetValue(folderKey, out var list))
            {
                list.Add(entry);
            }
            else
            {
                groups[folderKey] = new List<IDeviceEntry> { entry };
            }
        }

        var result = new List<DirectoryListing>();
        foreach (var (key, value) in groups)
        {
            var group = await ResolveGroup(key, value);
            result.Add(group);
        }

        return result;
    }

    /// <summary>
    /// Builds a listing for one key, flagged by whether it holds a folder entry, and fills its file
    /// set from every entry.
    /// </summary>
    private static async Task<DirectoryListing> ResolveGroup(string prefix, List<IDeviceEntry> entries)
    {
        var listing = new DirectoryListing(prefix, entries.Any(entry => entry is DeviceFolder));

        foreach (var entry in entries)
        {
            await CollectFiles(entry, listing.Files);
        }

        return listing;
    }

    /// <summary>
    /// Walks folders depth-first, loading children on demand, and adds every file it reaches to the
    /// shared set.
    /// </summary>
    private static async Task CollectFiles(IDeviceEntry entry, SortedSet<DeviceFile> files)
    {
        if (entry is DeviceFile file)
        {
            // SortedSet skips an item that compares equal to one already present, so a file
            // reached twice is listed once.
            files.Add(file);
        }
        else if (entry is DeviceFolder folder)
        {
            if (!folder.IsDataRetrieved)
            {
                // Children are fetched only when not yet retrieved, so already loaded folders cost
                // no device call.
                await folder.RetrieveChildrenAsync(false);
            }

            foreach (var child in folder.Children)
            {
                await CollectFiles(child, files);
            }
        }
    }

    /// <summary>
    /// The flag takes effect only at the next poll; an export already in progress is not
    /// interrupted.
    /// </summary>
    public void Cancel()
    {
        _cancel = true;
    }
}
