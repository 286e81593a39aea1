/*
 * Fetches a preview of a file held on the connected Android device. Videos are streamed into a
 * cached file under the app's temporary folder, droidtransfer/preview. While that runs, a 500 ms
 * timer raises Progressed by comparing the growing file's length with the expected size. Other
 * files are fetched with a FILE_REQUEST, and the returned bytes are wrapped as a random-access
 * stream. The static AndroidClient must be set before GetImageSourceAsync is called, otherwise it
 * returns null, and Unload deletes the cached video file.
 */
using System;
using System.Timers;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.Storage.Streams;

using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common;
using was.android.connect.common.files;
using was.droidtransfer.features.extensions;

namespace was.droidtransfer.features.data
{
	public class ClientFilePreviewImage : IPreviewImage, IReportProgress
	{
		public event ProgressEventHandler Progressed;
		public static AndroidClient AndroidClient { get; set; }


		public long? FileSize => _clientFile.Size;
		public string FileName => Path.GetFileName(_clientFile.DataPath);
		public string FilePath { get; private set; }
		public DateTime? FileDate => _clientFile.DateUtc;
		public string ErrorText { get; set; }
		public bool IsVideo => _clientFile.IsVideo;


		private readonly IClientFile _clientFile;

		/// <summary>
		/// Set only while a stream is running; the timer handler reads it and does nothing while it
		/// is null.
		/// </summary>
		private (string FilePath, long FileSize)? _streamingFileData = null;


		public ClientFilePreviewImage(IClientFile clientFile)
		{
			_clientFile = clientFile;
		}

		public async Task<object> GetImageSourceAsync(CancellationToken cancellationToken)
		{
			if (string.IsNullOrWhiteSpace(_clientFile.DataPath))
			{
				return null;
			}

			// Read once into a local so the whole call uses one client even if the static property
			// changes meanwhile.
			AndroidClient connectionClient = AndroidClient;

			if (connectionClient == null)
			{
				return null;
			}

			if (cancellationToken.IsCancellationRequested)
			{
				return null;
			}

			if (_clientFile.IsVideo)
			{
				// Example: Id 42, Size 1000 and DataPath "/x/clip.mp4" give "42_1000.mp4", so a
				// file of another size gets its own cache entry.
				string targetFileDirName = $"{_clientFile.Id}_{_clientFile.Size}{Path.GetExtension(_clientFile.DataPath)}";
				StorageFolder folder = await ApplicationData.Current.TemporaryFolder.CreateFolderAsync(Path.Combine("droidtransfer", "preview"), CreationCollisionOption.OpenIfExists);

				// A non-empty file of that name is reused without streaming; a zero-length one is
				// treated as missing.
				if (await folder.TryGetItemAsync(targetFileDirName) is StorageFile existingFile && (await existingFile.GetBasicPropertiesAsync()).Size > 0)
				{
					FilePath = existingFile.Path;
					return FilePath;
				}

				FileSummary fileSummary = new FileSummary { Path = _clientFile.DataPath, IsFile = true };
				string targetFilePath = Path.Combine(folder.Path, targetFileDirName);

				// Set before the timer starts so the first tick can already report.
				_streamingFileData = (targetFilePath, _clientFile.Size);

				StorageFile file;

				using (System.Timers.Timer timer = new System.Timers.Timer(500))
				{
					timer.Elapsed += OnTimerElapsed;
					timer.Start();

					bool streamed = false;

					try
					{
						if (!await FileNetworkStream.StreamFromClient(fileSummary, targetFilePath, connectionClient))
						{
							return null;
						}

						streamed = true;
					}
					finally
					{
						// Runs on failure or exception too, so the timer stops and the state
						// clears; a stream that did not succeed has its partial file deleted.
						timer.Stop();
						timer.Elapsed -= OnTimerElapsed;

						_streamingFileData = null;

						if (!streamed)
						{
							try
							{
								File.Delete(targetFilePath);
							}
							catch (Exception) { }
						}
					}

					// Cancellation is only checked after streaming ends, and the finished file is
					// then discarded.
					if (cancellationToken.IsCancellationRequested)
					{
						try
						{
							File.Delete(targetFilePath);
						}
						catch (Exception) { }

						return null;
					}

					file = await folder.GetFileAsync(targetFileDirName);

					if ((await file.GetBasicPropertiesAsync()).Size == 0)
					{
						try
						{
							File.Delete(targetFilePath);
						}
						catch (Exception) { }

						return null;
					}
				}

				FilePath = file.Path;
				return file.Path;
			}

			// Asks for the file by Id and IsInternal, waiting at most one minute.
			AndroidRequest request = new AndroidRequest("FILE_REQUEST", new object[] { _clientFile.Id, _clientFile.IsInternal });
			AndroidResponse response = await connectionClient.SendAsync(request, new RequestMode(RequestLevel.Default, TimeSpan.FromMinutes(1)));

			if (cancellationToken.IsCancellationRequested)
			{
				return null;
			}

			// A null response, a non-byte payload or an empty array all give null.
			if (!(response?.responseObject is byte[] bytes) || bytes.Length == 0)
			{
				return null;
			}

			MemoryStream fileStream = new MemoryStream(bytes);

			return fileStream.AsRandomAccessStream();
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			if (Progressed == null || !_streamingFileData.HasValue)
			{
				return;
			}

			(string filePath, long fileSize) = _streamingFileData.Value;

			if (!File.Exists(filePath))
			{
				return;
			}

			FileInfo targetFile = new FileInfo(filePath);
			// Example: 250 of 1000 bytes gives 25; Math.Max keeps a size of 0 from dividing by
			// zero.
			int percentage = (int)((double)targetFile.Length / Math.Max(1, fileSize) * 100);

			Progressed?.Invoke(this, new ProgressEventArgs($"{targetFile.Length.ToFormattedFileSize()} / {fileSize.ToFormattedFileSize()} ({percentage} %)", percentage, 100));
		}

		public void Unload()
		{
			// FilePath is only set for videos, so Unload does nothing for byte-stream previews and
			// nothing on repeated calls.
			if (FilePath == null)
			{
				return;
			}

			try
			{
				File.Delete(FilePath);
			}
			catch (Exception) { }

			FilePath = null;
		}
	}
}
