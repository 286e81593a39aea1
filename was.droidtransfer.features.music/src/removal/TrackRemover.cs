/*
 * Sends one request per track to an Android client and collects the paths whose reply is null or
 * not a string. RemoveTracksAsync drives the loop and reports progress. CancelOperation sets a
 * flag that the loop checks. RemovalFinished is raised from the finally block with the collected
 * paths on every exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.removal;

internal class TrackRemover : ICancellableOperation
{
	public event ProgressEventHandler ProgressChanged;
	public event OperationChangedHandler RemovalFinished;
	public event ProgressEventHandler ItemProgressChanged;

	private bool _cancelRequested;

	public async Task<bool> RemoveTracksAsync(IEnumerable<TrackDetail> tracks, AndroidClient client)
	{
		// Cleared on entry so that a cancel left over from an earlier run does not stop this one.
		_cancelRequested = false;

		var tracksToDelete = new HashSet<string>();

		try
		{
			if(client == null || tracks == null) { return false; }

			ProgressEventArgs eventArgs = new ProgressEventArgs("", 0, 1);
			// One args object is reused, so Progress counts up: for three tracks Target is 3 and
			// the item events report 1, 2 and 3.
			eventArgs.Target = tracks.Count();
			eventArgs.Progress = 0;
			ProgressChanged?.Invoke(this, eventArgs);

			foreach(var song in tracks)
			{
				if(_cancelRequested) { break; }

				++eventArgs.Progress;
				eventArgs.Status = song.TrackName ?? Holder122.hyg();
				ItemProgressChanged?.Invoke(this, eventArgs);

				if(_cancelRequested) { break; }

				// A blank path still advances progress but sends no request.
				if(String.IsNullOrWhiteSpace(song.Path)) { continue; }

				AndroidRequest request = new AndroidRequest(StringTable.Lookup(20950), new object[] { song.Path });
				AndroidResponse response = await client.SendAsync(request, RequestMode.User);

				if(response == null || !(response.responseObject is string))
				{
					tracksToDelete.Add(song.Path);
				}
			}

			return true;
		}
		catch (Exception ex) { ApplicationInsights.TrackException(ex, null); return false; }
		finally
		{
			// This runs even after the early return for null input, and then raises the event with
			// an empty set.
			OperationChangedHandler handler = RemovalFinished;
			if(handler != null)
			{
				handler(this, new StringSequenceHolder(tracksToDelete));
			}
		}
	}

	public void CancelOperation()
	{
		_cancelRequested = true;
	}
}
