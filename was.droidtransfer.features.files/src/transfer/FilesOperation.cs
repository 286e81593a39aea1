/*
 * Declares the event handler signature for file operations and the status values an operation can
 * report.
 */
using was.droidtransfer.features.files.data;

namespace was.droidtransfer.features.files.transfer {
	public delegate void FilesOperationEventHandler(object sender, FilesOperationEventArgs e);

	public enum FilesOperationStatus {
		NotStarted,
		Preparing,
		Running,
		Finished,
		/// <summary>
		/// An end state apart from Finished, for operations that did not complete cleanly.
		/// </summary>
		FinishedWithError
	}
}
