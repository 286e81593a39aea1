/*
 * Contract for a cancellable file operation: callers read Status and get start, progress and
 * finish events, each through FilesOperationEventHandler.
 */
using WinRT;
using was.droidtransfer.features.files.data;


namespace was.droidtransfer.features.files.transfer {
	/// <summary>
	/// With no access modifier the interface is internal, so only code in this assembly can use it.
	/// </summary>
	interface IFilesOperation {
		FilesOperationStatus Status { get; }

		void Cancel();

		event FilesOperationEventHandler OnOperationStarted;
		event FilesOperationEventHandler OnProgressUpdated;
		event FilesOperationEventHandler OnOperationFinished;
	}
}
