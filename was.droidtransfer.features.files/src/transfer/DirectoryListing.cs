/*
 * Holds a listed path, its parent path and a set of files kept in file-operation order.
 */
using System.Collections.Generic;
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.transfer {

    internal class DirectoryListing {

        public string ParentPath { get; }
        public string Path { get; }
        public string FolderPath => ParentPath;

        /// <summary>
        /// Uses the file-operation comparer, so an entry sorts ahead of any entry whose name is a
        /// prefix of its own.
        /// </summary>
        public SortedSet<DeviceFile> Files { get; } = new(DeviceEntryComparer.ForFileOperations);

        public DirectoryListing(string path, bool resolveParent) {

            Path = path;

            if (resolveParent) {
                // For "/sdcard/DCIM/", the trimmed path's last '/' is at index 7, which gives
                // "/sdcard/". A path with no '/' gives "".
                int pos = path.TrimEnd('/').LastIndexOf('/');
                ParentPath = pos != -1 ? path[..(pos + 1)] : "";
            } else {
                ParentPath = "";
            }

        }

    }

}
