/*
 * Orders device entries in one of two modes, with null entries sorted after all others. The
 * display mode puts folders before non-folders and then sorts by full name, ignoring case. The
 * file-operation mode puts an entry before any entry whose full name is a prefix of its own, so
 * deeper paths come first.
 */
using System;
using System.Collections.Generic;

namespace was.droidtransfer.features.files.data {
    public class DeviceEntryComparer : Comparer<IDeviceEntry> {

        public static DeviceEntryComparer ForUIDisplay { get; } = new(true);
        public static DeviceEntryComparer ForFileOperations { get; } = new(false);

        public bool PrioritiseFolders { get; }

        public DeviceEntryComparer(bool prioritiseFolders) {
            PrioritiseFolders = prioritiseFolders;
        }

        public override int Compare(IDeviceEntry? x, IDeviceEntry? y) {

            if (x != null && y != null) {

                if (PrioritiseFolders) {
                    if (x is DeviceFolder && !(y is DeviceFolder)) return -1;
                    if (!(x is DeviceFolder) && y is DeviceFolder) return 1;
                } else {
                    if (string.Equals(x.FullName, y.FullName)) {
                        return 0;
                    }
                    // For example, "/a/b/c" against "/a/b" returns -1, so the longer path sorts
                    // ahead of the path it starts with.
                    if (x.FullName.StartsWith(y.FullName)) {
                        return -1;
                    }
                    if (y.FullName.StartsWith(x.FullName)) {
                        return 1;
                    }
                }

                // Reached in display mode when both or neither entry is a folder, and in
                // file-operation mode when neither name is a prefix of the other.
                return string.Compare(x.FullName, y.FullName, StringComparison.OrdinalIgnoreCase);

            }

            if (x == null && y != null) {
                return 1;
            }

            if (x != null && y == null) {
                return -1;
            }

            return 0;

        }

    }

}
