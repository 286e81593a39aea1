/*
 * Copies local files and folders into a device folder and reports each step through events.
 * ImportAsync expands the given paths with ResolvePaths and CollectFilePaths into a sorted set,
 * recreating each path's subfolders under the target. Folders with no files are marked by a
 * trailing '*'. One event-args instance is reused for every progress event, so handlers can cancel
 * the operation or answer an overwrite prompt. Status and the final status or error are always
 * published in the finally block, including after early returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.Properties;

namespace was.droidtransfer.features.files.transfer {
    public class FilesImportOperation : IFilesOperation {

        public event FilesOperationEventHandler? OnOperationStarted;
        public event FilesOperationEventHandler? OnProgressUpdated;
        public event FilesOperationEventHandler? OnOperationFinished;
        public event FilesOperationEventHandler? RequiresOverwritePermission;

        public FilesOperationStatus Status { get; private set; }

        private bool _cancelled;

        public async Task ImportAsync(IEnumerable<string> paths, DeviceFolder folder) {

            // A second call made while an import is preparing or running is ignored.
            if (Status == FilesOperationStatus.Preparing || Status == FilesOperationStatus.Running) {
                return;
            }

            FilesOperationStatus status = FilesOperationStatus.Finished;
            string? errorMessage = null;

            try {

                _cancelled = false;
                Status = FilesOperationStatus.Preparing;

                FilesOperationEventArgs eventArgs = new(Strings.LocalizedText13, FilesOperationStatus.Preparing);

                OnOperationStarted?.Invoke(this, eventArgs);

                if (eventArgs.ShouldCancel || _cancelled)
                    return;

                // The common root is taken from the first path only, so every other path is made
                // relative to that same prefix.
                SortedSet<string> resolvedPaths = ResolvePaths(paths.ToArray(), out string? commonRootDir);

                if (_cancelled || resolvedPaths.Count == 0)
                    return;

                Status = FilesOperationStatus.Running;

                int done = 0;
                int total = resolvedPaths.Count;
                bool? allowOverwrite = null;

                foreach (string file in resolvedPaths) {

                    // The trailing '*' that marks an empty folder is removed so it does not show
                    // in the title.
                    eventArgs.Title = Path.GetFileName(file).TrimEnd('*');
                    eventArgs.Status = FilesOperationStatus.Running;
                    eventArgs.Progress = ++done;
                    eventArgs.ProgressTarget = total;

                    OnProgressUpdated?.Invoke(this, eventArgs);

                    if (eventArgs.ShouldCancel || _cancelled)
                        return;

                    // With '\' as separator and a root of "C:\data\pics\",
                    // "C:\data\pics\trip\b.jpg" becomes "trip\b.jpg". This gives the segments
                    // ["trip", "b.jpg"].
                    string relativePath = file.Length > commonRootDir!.Length ? file[commonRootDir.Length..] : file;
                    string[] pathSegments = relativePath.Split(Path.DirectorySeparatorChar);
                    DeviceFolder? destinationFolder = folder;

                    if (pathSegments.Length > 1) {

                        bool failed = false;

                        // Every segment but the last is a folder, which is reused if it already
                        // exists and created otherwise. If creation fails, this file is skipped
                        // and the error is recorded.
                        foreach (string createdFolderName in pathSegments[..^1]) {

                            DeviceFolder? createdFolder = await destinationFolder!.GetFolderAsync(createdFolderName);

                            if (createdFolder == null) {
                                createdFolder = await destinationFolder!.CreateSubFolderAsync(createdFolderName);

                                if (createdFolder == null) {
                                    status = FilesOperationStatus.FinishedWithError;
                                    errorMessage = Strings.LocalizedText09;
                                    failed = true;
                                    break;
                                }

                                // Sends the parent folder as Entry with Preparing status, so
                                // listeners can tell that its contents changed.
                                eventArgs.Entry = destinationFolder;
                                eventArgs.Status = FilesOperationStatus.Preparing;

                                OnProgressUpdated?.Invoke(this, eventArgs);
                            }

                            destinationFolder = createdFolder;

                        }

                        if (failed) {
                            continue;
                        }

                    }

                    string fileName = pathSegments.LastOrDefault()!;

                    if (fileName == null) {
                        status = FilesOperationStatus.FinishedWithError;
                        errorMessage = Strings.LocalizedText09;
                        continue;
                    }

                    // A name ending in '*' stands for an empty source folder, so only the folder
                    // is created.
                    if (fileName.EndsWith('*')) {
                        
                        fileName = fileName[..^1];
                        
                        if (await destinationFolder!.CreateSubFolderAsync(fileName) == null) {
                            status = FilesOperationStatus.FinishedWithError;
                            errorMessage = Strings.LocalizedText09;
                        }
                        continue;
                    }

                    // The first name conflict raises RequiresOverwritePermission once. The answer
                    // then applies to every later conflict, and true skips the existence check
                    // from then on.
                    if (allowOverwrite != true && await destinationFolder.GetFileAsync(fileName) != null) {
                        if (!allowOverwrite.HasValue) {
                            RequiresOverwritePermission?.Invoke(this, eventArgs);
                            // Polls every 250 ms until a handler sets AllowOverwrite, and waits
                            // for as long as it stays null.
                            while (!eventArgs.AllowOverwrite.HasValue) {
                                await Task.Delay(250);
                            }
                            allowOverwrite = eventArgs.AllowOverwrite;
                        }
                        if (allowOverwrite == false) {
                            continue;
                        }
                    }

                    if (await destinationFolder.AddFileAsync(file)) {
                        eventArgs.Entry = destinationFolder;
                        eventArgs.Status = FilesOperationStatus.Preparing;

                        OnProgressUpdated?.Invoke(this, eventArgs);
                        // Entry is cleared so the next progress event does not report this folder
                        // again.
                        eventArgs.Entry = null;
                    } else {
                        status = FilesOperationStatus.FinishedWithError;
                        errorMessage = Strings.LocalizedText09;
                    }

                }

            } finally {
                Status = status;
                OnOperationFinished?.Invoke(this, new(Strings.LocalizedText07, status) { Error = errorMessage });
            }

        }

        private static SortedSet<string> ResolvePaths(string[] paths, out string commonRootDir) {

            commonRootDir = "";

            SortedSet<string> resolvedPaths = new();

            if (paths.Length == 0) {
                return resolvedPaths;
            }

            // For "C:\data\pics\a.jpg", the root is "C:\data\pics\". If there is no separator, or
            // only one at index 0, the root is "".
            int pos = paths[0].LastIndexOf(Path.DirectorySeparatorChar);
            commonRootDir = pos <= 0 ? "" : paths[0][..(pos + 1)];

            foreach (string path in paths) {
                CollectFilePaths(path, resolvedPaths);
            }

            return resolvedPaths;
        }

        /// <summary>
        /// Adds the path if it is an existing file. For a directory, it recurses into the
        /// directory's entries. Returns false only for a path that is neither a file nor a
        /// directory.
        /// </summary>
        private static bool CollectFilePaths(string path, SortedSet<string> collection) {

            if (File.Exists(path)) {
                collection.Add(path);
                return true;
            }

            if (Directory.Exists(path)) {

                bool pushedSubEntries = false;

                foreach (string subEntryPath in Directory.EnumerateFileSystemEntries(path, "*", SearchOption.TopDirectoryOnly)) {
                    pushedSubEntries |= CollectFilePaths(subEntryPath, collection);
                }

                // A directory that yields no files is added once with a '*' suffix, so the import
                // still creates it.
                if (!pushedSubEntries) {
                    collection.Add(path + '*');
                }

                return true;

            }

            return false;

        }

        /// <summary>
        /// Only sets a flag, which ImportAsync checks after the start event, after resolving paths
        /// and after each progress event.
        /// </summary>
        public void Cancel() {
            _cancelled = true;
        }
    }
}
