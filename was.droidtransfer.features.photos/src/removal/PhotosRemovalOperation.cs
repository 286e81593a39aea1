/*
 * Deletes photos from a connected Android device one at a time, sending one request per item's
 * DataPath through the client. Listeners get Started with the total, Progressed per item and
 * Finished with the paths whose response was missing or not a string. CancelOperation sets a flag
 * that the loop checks around each progress report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.azure.applicationinsights;
using was.droidtransfer.features.data;
using was.droidtransfer.features.photos.data;

namespace was.droidtransfer.features.photos.removal
{
	class PhotosRemovalOperation : ICancelableOperation
	{
		private bool cancelled;

		public event ProgressEventHandler Started;
		public event PhotosOperationHandler Finished;
		public event ProgressEventHandler Progressed;

		public async Task<bool> RemoveAsync(IEnumerable<PhotosItem> photoItems, AndroidClient client)
		{
			// The flag is reset so that a cancel from an earlier run does not stop this one.
			this.cancelled = false;
			HashSet<string> failed = new HashSet<string>();
			try
			{
				if (client == null || photoItems == null)
				{
					// The finally block still runs, so Finished fires with an empty list.
					return false;
				}

				ProgressEventArgs progressData = new ProgressEventArgs("", 0, 1);
				progressData.Target = photoItems.Count();
				progressData.Progress = 0;

				this.Started?.Invoke(this, progressData);
				foreach (var photoItem in photoItems)
				{
					if (cancelled) break;
					// Progress goes up before the request, so it counts items started rather than
					// removed.
					progressData.Progress += 1;
					progressData.Status = photoItem.Id.ToString();
					this.Progressed?.Invoke(this, progressData);
					if (cancelled) break;
					var request = new AndroidRequest(StringTable.GetString(11144), photoItem.DataPath);
					var response = await client.SendAsync(request, RequestMode.User);
					if (response == null || !(response.responseObject is string))
						failed.Add(photoItem.DataPath);
				}

				// True is returned even after a cancel or failed items; only the Finished list
				// shows failures.
				return true;
			}
			catch (Exception ex)
			{
				ApplicationInsights.TrackException(ex, null);
				return false;
			}
			finally
			{
				this.Finished?.Invoke(this, new StringList(failed.ToArray()));
			}
		}

		public void CancelOperation()
		{
			this.cancelled = true;
		}
	}
}
