/*
 * Defines the contract for syncing music tracks with an Android client through a shared
 * AndroidClient property. It exposes operations to pick tracks from audio entries and to sync them
 * in both directions or in one, each returning a result code. It also offers cancellation, and
 * events that report each synced track and changes of operation type.
 */
namespace was.droidtransfer.features.music.sync
{
	using global::System;
	using global::System.Collections.Generic;
	using global::System.Threading.Tasks;
	using global::was.android.communication.client;
	using global::was.android.connect.common.media;

	internal interface IMusicSyncService
	{
		AndroidClient AndroidClient { get; set; }

		MusicSyncOperationType CurrentOperation { get; }

		IEnumerable<MusicTrack> AllTracksToSync { get; }

		IEnumerable<MusicTrack> AndroidTracksToSync { get; }

		IEnumerable<MusicTrack> SourceTracksToSync { get; }

		long SizeOfSourceTracksToSync { get; }

		event EventHandler DidSyncTrack;

		event OperationTypeChangedHandler OperationTypeChanged;

		Task<MusicSyncOperationResult> DetermineTracksToSyncAsync(IList<AudioMediaEntry> audioEntries);

		Task<MusicSyncOperationResult> SyncTracksAsync(IEnumerable<MusicTrack> tracksToSync = null);

		Task<MusicSyncOperationResult> SyncAndroidTracksToSourceAsync(IEnumerable<MusicTrack> tracksToSync = null);

		Task<MusicSyncOperationResult> SyncSourceTracksToAndroidAsync(IEnumerable<MusicTrack> tracksToSync = null);

		void CancelOperation();
	}

	internal delegate void OperationTypeChangedHandler(object @object, OperationTypeHolder e);

	/// <summary>
	/// Holds both in-progress states (1 to 4) and final outcomes (5 to 11), each with an explicit
	/// number, so reordering the members leaves their values unchanged.
	/// </summary>
	internal enum MusicSyncOperationResult
	{
		Idle = 0,
		DeterminingTracks = 1,
		SyncingTracks = 2,
		SyncingToAndroid = 3,
		SyncingToSource = 4,
		Cancelled = 5,
		Completed = 6,
		DeviceDisconnected = 7,
		LibraryUnavailable = 8,
		UnknownFailure = 9,
		NotEnoughSpace = 10,
		UnexpectedError = 11
	}
}
