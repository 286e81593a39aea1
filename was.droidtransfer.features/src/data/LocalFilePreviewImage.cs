/*
 * Previews a file that already exists on this computer. The constructor reads name, last write
 * time, size and video flag once. When the file is missing or unreadable it sets ErrorText instead
 * of throwing. GetImageSourceAsync simply returns the path.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


namespace was.droidtransfer.features.data
{
	public class LocalFilePreviewImage : IPreviewImage
	{
		public DateTime? FileDate => _fileDate;
		public string FileName => _fileName;
		public long? FileSize => _fileSize;
		public bool IsVideo => _isVideo;
		public string ErrorText => _error;
		public string FilePath { get; }


		private readonly DateTime? _fileDate;
		private readonly string _fileName;
		private readonly long? _fileSize;
		private readonly bool _isVideo;
		private readonly string _error;
        private readonly bool _deleteOnUnload;


		public bool DeleteOnUnload => _deleteOnUnload;


		public LocalFilePreviewImage(string path, bool deleteOnUnload = false)
		{
			FilePath = path;

			try
			{
				FileInfo fileInfo = new FileInfo(path);

				// Returning here leaves name, date and size null.
				if (!fileInfo.Exists)
				{
					_error = Dict.PreviewFileLoadFailed;
					return;
				}

				_fileName = fileInfo.Name;
				_fileDate = fileInfo.LastWriteTime;
				_fileSize = fileInfo.Length;
				_isVideo = MediaFileExtensions.IsSupportedVideoExtension(fileInfo.Extension);
			}
			catch (Exception)
			{
				_error = Dict.PreviewFileLoadFailed;
			}

            _deleteOnUnload = deleteOnUnload;
		}

		public Task<object> GetImageSourceAsync(CancellationToken cancellationToken)
		{
			return Task.FromResult<object>(FilePath);
		}

		public void Unload()
        {
            // Both conditions must hold, so a path that FileHandler does not accept as temporary
            // is kept even when deletion was requested.
            if (!_deleteOnUnload || !FileHandler.IsTempFilePath(FilePath))
            {
                return;
            }

            try
            {
                if (File.Exists(FilePath))
                {
                    File.Delete(FilePath);
                }
            }
            catch (Exception) { }
        }
	}
}
