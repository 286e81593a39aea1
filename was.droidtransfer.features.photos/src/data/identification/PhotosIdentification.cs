/*
 * Finds which media items in the Main library albums have no file of the same name and size in a
 * local folder tree. IdentifyMediaAsync reads the items through a PhotosReader and scans the
 * folder in the background through LoadFilesAsync and Search. It then walks both lists, sorted the
 * same way, in one merge pass and raises MediaIdentified with batches of unmatched items.
 * IdentificationState is shared by the run and Cancel: only one run moves it from Stopped to
 * Running, and Cancel sets Stopping. The scan and the merge check the state and give up early when
 * it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using was.azure.applicationinsights;
using was.droidtransfer.features.photos.data.readers;

namespace was.droidtransfer.features.photos.data.identification
{
    public class PhotosIdentification : INotifyPropertyChanged
    {
        /// <summary>
        /// Lower-case extensions with a leading dot, the form FileInfo.Extension returns, so Search
        /// can match them after lower-casing.
        /// </summary>
        public static readonly string[] ValidImageExtensions = ".jpeg,.jpg,.png,.gif,.arw,.bmp,.heic,.webp".Split(',');
        public static readonly string[] ValidVideoExtensions = ".avi,.mp4,.mov,.mkv,.hevc,.3gp,.mpeg4".Split(',');
        private readonly object identificationToken = new object();
        private PhotosIdentificationState identificationState;

        public event PropertyChangedEventHandler? PropertyChanged;
        public event EventHandler? IdentificationStarted;
        public event EventHandler? IdentificationFinished;
        public event EventHandler<PhotosItem[]>? MediaIdentified;

        /// <summary>
        /// Raises PropertyChanged only on an actual change, so setting the same state twice
        /// notifies once.
        /// </summary>
        public PhotosIdentificationState IdentificationState
        {
            get { return identificationState; }
            set
            {
                if (identificationState == value)
                    return;

                identificationState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IdentificationState)));
            }
        }

        public async Task IdentifyMediaAsync(string path, PhotosReader photosReader, bool includeVideo)
        {
            //if media identification is already running, skip this request
            if (IdentificationState != PhotosIdentificationState.Stopped)
                return;

            if (!Directory.Exists(path))
                return;

            // The first check skips the lock when a run is plainly busy. The second check, made
            // under the lock, ensures that when two calls race only one moves Stopped to Running.
            lock (identificationToken)
            {
                if (IdentificationState != PhotosIdentificationState.Stopped)
                    return;

                IdentificationState = PhotosIdentificationState.Running;
            }

            try
            {
                IdentificationStarted?.Invoke(this, EventArgs.Empty);

                var photoItemsUnlocked = await photosReader.ReadItemsAsync(photosReader.Albums.Where(album => album.LibraryType == PhotosLibraryType.Main));

                if (!includeVideo)
                    photoItemsUnlocked = photoItemsUnlocked.Where(photoItem => !photoItem.IsVideo);

                // Orders a library item against a disk file by case-insensitive name, then by byte
                // length. Example: item "b.jpg" against file "a.jpg" gives a negative result, so
                // the file sorts earlier. Item "a.jpg" of 100 bytes against file "a.jpg" of 200
                // bytes gives a positive result.
                int CompareMediaItem(PhotosItem item, FileInfo fileInfo)
                {
                    var nameComparison = string.Compare(fileInfo.Name, item.Name, true);
                    if (nameComparison != 0)
                        return nameComparison;

                    return fileInfo.Length.CompareTo(item.Size);
                }

                // Items are sorted by lower-cased name, then size, the same key LoadFilesAsync
                // uses for files. The merge below needs this shared order to advance through both
                // queues in a single pass.
                var photoItems = new Queue<PhotosItem>(photoItemsUnlocked.OrderBy(photoItem => photoItem.Name.ToLower()).ThenBy(photoItem => photoItem.Size));

                if (photoItems.Count > 0)
                {
                    var fileQueue = await LoadFilesAsync(path, includeVideo ? ValidImageExtensions.Concat(ValidVideoExtensions) : ValidImageExtensions);

                    // With nothing found on disk every item is unmatched, so all of them are
                    // reported at once.
                    if (fileQueue.Count == 0)
                    {
                        MediaIdentified?.Invoke(this, photoItems.ToArray());
                        return;
                    }

                    var identifiedMediaFiles = new List<PhotosItem>();

                    var lastNotificationTime = DateTime.Now;
                    var notifyInterval = TimeSpan.FromMilliseconds(2500);

                    PhotosItem photoItem;
                    bool found;
                    var noMoreItems = false;

                    // for each android file
                    do
                    {
                        if (!photoItems.TryDequeue(out photoItem))
                        {
                            //no more android files
                            noMoreItems = true;
                            break;
                        }

                        if (IdentificationState != PhotosIdentificationState.Running)
                            return;

                        found = false;

                        while (fileQueue.Count > 0)
                        {
                            // A matched file is only peeked, not dequeued, so several items with
                            // the same name and size can all match that one file.
                            var lockedFile = fileQueue.Peek();

                            var compare = CompareMediaItem(photoItem, lockedFile);

                            if (compare < 0)
                            {
                                //if system file is before current android file, drop it
                                fileQueue.Dequeue();
                                continue;
                            }

                            if (compare == 0)
                            {
                                //file with same name and size exists on system, we assume it was identified
                                found = true;
                                break;
                            }

                            //if system file is after current android file, the android file is missing on system
                            identifiedMediaFiles.Add(photoItem);

                            //when file is identified, we compare our elapsed time with notification time lapse
                            if (DateTime.Now - lastNotificationTime >= notifyInterval)
                            {
                                // Unmatched items are sent in batches no more often than every 2.5
                                // seconds. Whatever remains is sent after the loop.
                                MediaIdentified?.Invoke(this, identifiedMediaFiles.ToArray());

                                identifiedMediaFiles.Clear();
                                lastNotificationTime = DateTime.Now;
                            }

                            break;
                        }

                    } while (found || fileQueue.Count > 0);

                    // The loop also ends when the file queue runs out while items remain. The
                    // current item and every item still queued then have no file left to match, so
                    // all of them are reported.
                    if (!noMoreItems)
                    {
                        identifiedMediaFiles.Add(photoItem);
                        identifiedMediaFiles.AddRange(photoItems);
                    }

                    if (identifiedMediaFiles.Count > 0)
                        MediaIdentified?.Invoke(this, identifiedMediaFiles.ToArray());
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the reader or an event handler, is tracked and
                // swallowed. The finally block still resets the state and raises
                // IdentificationFinished.
                ApplicationInsights.TrackException(e);
            }
            finally
            {
                // Ends in Stopped, the idle state, so the next IdentifyMediaAsync call can run.
                IdentificationState = PhotosIdentificationState.Stopped;
                IdentificationFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private async Task<Queue<FileInfo>> LoadFilesAsync(string directory, IEnumerable<string> validFileTypes)
        {
            // try reading folders
            if (!String.IsNullOrWhiteSpace(directory) && Directory.Exists(directory))
            {
                var fileInfos = new List<FileInfo>();
                // The recursive scan runs on a thread-pool thread and fills one list, which is
                // only read after the await.
                await Task.Run(() => Search(directory, fileInfos, validFileTypes));

                // If the state left Running during the scan, an empty queue is returned instead of
                // a partial one.
                return IdentificationState != PhotosIdentificationState.Running ? new Queue<FileInfo>() : new Queue<FileInfo>(fileInfos.OrderBy(f => f.Name.ToLower()).ThenBy(f => f.Length));
            }

            return new Queue<FileInfo>();
        }

        /// <summary>
        /// Searches depth-first: subdirectories are searched before the directory's own files are
        /// added. The state is checked on entry and between the two steps, so Cancel cuts a long
        /// scan short. A failure enumerating one directory is tracked and skipped, so the rest of
        /// the tree is still scanned.
        /// </summary>
        private void Search(string directory, List<FileInfo> results, IEnumerable<string> validFileTypes)
        {
            if (IdentificationState != PhotosIdentificationState.Running)
                return;

            var directoryInfo = new DirectoryInfo(directory);

            try
            {
                foreach (var subdirectory in directoryInfo.EnumerateDirectories())
                    Search(subdirectory.FullName, results, validFileTypes);
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException(e);
            }

            if (IdentificationState != PhotosIdentificationState.Running)
                return;

            try
            {
                // The extension match is case-insensitive through ToLower, so ".JPG" counts. The
                // ordering here is replaced by the full sort in LoadFilesAsync.
                results.AddRange(directoryInfo.EnumerateFiles().Where(f => validFileTypes.Contains(f.Extension.ToLower())).OrderBy(f => f.Name).ThenBy(f => f.Length));
            }
            catch (Exception e)
            {
                ApplicationInsights.TrackException(e);
            }
        }

        public void Cancel()
        {
            // Only a Running identification can be asked to stop. The run itself sets Stopped when
            // it exits.
            if (IdentificationState == PhotosIdentificationState.Running)
                IdentificationState = PhotosIdentificationState.Stopping;
        }
    }
}
