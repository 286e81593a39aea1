/*
 * Passes an operation's state to event handlers, and handlers can write back to it. Setting
 * ShouldCancel stops the import. Setting AllowOverwrite answers an overwrite prompt.
 */
using System;
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.transfer {

    public class FilesOperationEventArgs(string title, FilesOperationStatus status) : EventArgs {

        public FilesOperationStatus Status { get; set; } = status;
        public string Title { get; set; } = title;
        public string? Error { get; set; }

        public string? Path { get; set; }
        public IDeviceEntry? Entry { get; set; }

        public int Progress { get; set; }
        public int ProgressTarget { get; set; }

        public bool ShouldCancel { get; set; }
        /// <summary>
        /// Null means the prompt is still unanswered, and the import keeps waiting while it is
        /// null.
        /// </summary>
        public bool? AllowOverwrite { get; set; }

    }

}
