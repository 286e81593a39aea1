/*
 * Builds and holds the list of top-level storage folders on a connected Android device and answers
 * whether those folders contain non-media files. InitializeAsync must run first: it stores the
 * client that both private lookup methods read, picks a primary storage root and may add an SD
 * card folder. GetStorageAsync accepts a folder only after it lists children, and it may replace
 * the folder with a virtual one when the root has a single "sdcard" child or none. Enumeration and
 * DetermineAccessToNonMediaFilesAsync both walk the list that InitializeAsync filled.
 */
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.files;
using was.azure.applicationinsights;
using was.droidtransfer.features.utilities;
using Collection = System.Collections.Generic.List<was.droidtransfer.features.files.data.DeviceFolder>;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using System.Linq;

namespace was.droidtransfer.features.files.data
{
    public class FileService : IEnumerable<DeviceFolder>
    {
        /// <summary>
        /// Holds the primary storage first and, if found, the SD card second. InitializeAsync only
        /// appends, so Clear is what empties it before another run.
        /// </summary>
        private readonly Collection _collection = new();
        private bool _includeHiddenItems;
        /// <summary>
        /// Set by InitializeAsync. Both FindAllExtStorageInfo methods return null while it is
        /// unset.
        /// </summary>
        private AndroidClient _client;

        public FileService()
        {
        }

        /// <summary>
        /// Read on each enumeration, so changing it affects later loops without rebuilding the
        /// list.
        /// </summary>
        public bool IncludeHiddenItems
        {
            get => _includeHiddenItems;
            set => _includeHiddenItems = value;
        }

        public async Task<bool> InitializeAsync(AndroidClient androidClient)
        {
            string model = DeviceInformationStore.DeviceInformation?.Model ?? string.Empty;
            // Becomes the display name of the primary root. A fixed label is used when the model
            // is blank or no device information is stored.
            var modelPath = !string.IsNullOrWhiteSpace(model) ? model : ("Faulty model - yet to fix");

            // Has to be assigned before the loop, because cases 1 and 2 call methods that read
            // _client.
            _client = androidClient;

            DeviceFolder internalStorage = null;

            // Tries up to three candidate root paths in order: a resource path, a path returned by
            // a helper request, then the external volume path. The first candidate that
            // GetStorageAsync accepts wins. Reaching i = 3 means none worked, and the method
            // returns false.
            for (int i = 0; i < 4; ++i)
            {
                string storagePath;
                switch (i)
                {
                    case 0:
                        storagePath = StringResources.GetString(23835);
                        break;

                    case 1:
                        storagePath = await FindAllExtStorageInfoPathAsync();
                        break;

                    case 2:
                        storagePath = (await FindAllExtStorageInfoAsync())?.Path;
                        break;

                    default:
                        return false;
                }

                // A null or blank candidate is skipped without building a folder.
                if (string.IsNullOrWhiteSpace(storagePath))
                    continue;

                var storage = new DeviceFolder(modelPath, storagePath, androidClient);
                storage.IsDeviceAndroid = false;
                storage.IsView = false;
                storage.IsInternal = true;
                internalStorage = storage;
                internalStorage = await GetStorageAsync(androidClient, internalStorage);
                if (internalStorage != null)
                    break;
            }

            if (internalStorage == null)
            {
                ApplicationInsights.TrackTrace("FileService.InitializeAsync - Internal Folder is null.", SeverityLevel.Information);
                return false;
            }

            _collection.Add(internalStorage);

            // The SD card is probed only when the primary root is not empty. It is added only if
            // its volume path differs from the primary DevicePath. That way a volume already
            // chosen by case 2 is not listed twice.
            if (!internalStorage.IsEmpty)
            {
                var allExternalFilesFolder = await FindAllExtStorageInfoAsync();
                if (allExternalFilesFolder != null && allExternalFilesFolder.Path != null
                    && allExternalFilesFolder.Path != internalStorage.DevicePath)
                {
                    var sdCard = new DeviceFolder(allExternalFilesFolder.DisplayName,
                                                  allExternalFilesFolder.Path, androidClient);
                    sdCard.IsDeviceAndroid = false;
                    sdCard.IsView = false;
                    sdCard.IsInternal = true;
                    var sdStorage = await GetStorageAsync(androidClient, sdCard);
                    if (sdStorage != null)
                        _collection.Add(sdStorage);
                }
            }
            return true;
        }

        public IEnumerator<DeviceFolder> GetEnumerator()
        {
            // Without IncludeHiddenItems, folders flagged IsHighlandHidden are filtered out lazily
            // as the caller iterates.
            return IncludeHiddenItems ? _collection.GetEnumerator() :
                        _collection.Where(e => !e.IsHighlandHidden).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<DeviceFolder>)this).GetEnumerator();
        }

        /// <summary>
        /// Returns the folder, a virtual replacement, or null. For example, a root with three
        /// children is returned as is. A root whose only child is a folder named "sdcard" is
        /// replaced by a folder with the root's name and the child's path. A single child with any
        /// other name gives null.
        /// </summary>
        private static async Task<DeviceFolder> GetStorageAsync(AndroidClient client, DeviceFolder folder)
        {
            const string sdcardName = "sdcard";

            // A folder whose children cannot be listed is rejected at once.
            var result = await folder.RetrieveChildrenAsync(false);
            if (!result)
                return null;

            if (folder.Children.Count > 1)
                return folder;

            if (folder.Children.Count == 1 && folder.Children[0] is DeviceFolder innerFolder && innerFolder.Name == sdcardName)
            {
                // If listing the inner folder fails, the inner folder is still accepted when the
                // root can resolve "sdcard" by name.
                var failed = !await innerFolder.RetrieveChildrenAsync(false);
                if (failed)
                    failed = await folder.GetFolderAsync(sdcardName) == null;

                if (failed)
                    return null;

                // Marked IsVirtual because it keeps the outer name while pointing at the inner
                // path, so users see the root name rather than "sdcard".
                var newInnerFolder = new DeviceFolder(folder.Name, innerFolder.DevicePath, client);
                newInnerFolder.IsVirtual = true;
                newInnerFolder.IsDeviceAndroid = false;
                newInnerFolder.IsView = false;
                newInnerFolder.IsInternal = true;
                await newInnerFolder.RetrieveChildrenAsync(false);

                return newInnerFolder;
            }

            // An empty listing may still hide an "sdcard" folder reachable by name. If it
            // resolves, the virtual folder points at that path and its children are not fetched
            // here.
            if (folder.Children.Count == 0)
            {
                var sdFolder = await folder.GetFolderAsync(sdcardName);
                if (sdFolder == null)
                    return null;

                var newInnerFolder = new DeviceFolder(folder.Name, sdFolder.DevicePath, client);
                newInnerFolder.IsVirtual = true;
                newInnerFolder.IsDeviceAndroid = false;
                newInnerFolder.IsView = false;
                newInnerFolder.IsInternal = true;

                return newInnerFolder;
            }
            return null;
        }

        public void Clear()
        {
            _collection.Clear();
        }

        /// <summary>
        /// Returns null when there is no client, no status, an unavailable volume, no volume path
        /// or no permission. Exceptions are logged and also give null. With VolumeName "X",
        /// DisplayName becomes "[SD Card - X]"; without a name it becomes "[StorageName]".
        /// </summary>
        private async Task<FileSummary> FindAllExtStorageInfoAsync()
        {
            try
            {
                if (_client == null)
                    return null;

                var item = await ExternalStorageUtilities.GetStatus(_client);
                if (item == null || !item.IsAvailable || item.VolumePath == null || !item.IsPermissionGranted)
                    return null;

                return new FileSummary
                {
                    Date = DateTime.Now,
                    DisplayName = string.IsNullOrEmpty(item.VolumeName) ?
                                                     "[StorageName]" : "[SD Card - " + item.VolumeName + "]",
                    IsDirectory = true,
                    IsFile = false,
                    IsHidden = false,
                    IsReadable = true,
                    IsWritable = true,
                    IsSDCard = true,
                    Path = item.VolumePath
                };
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
                return null;
            }
        }

        private async Task<string> FindAllExtStorageInfoPathAsync()
        {
            var client = _client;
            // Older helpers below version 1.71 are not asked at all, and the caller treats the
            // null as a skipped candidate.
            if (client == null || AndroidClient.HelperVersion < 1.71)
                return null;
            var data = await client.SendAsync(new AndroidRequest(StringResources.GetString(22729)), RequestMode.User);
            // Any response that is not a string yields null.
            return data?.responseObject as string;
        }

        /// <summary>
        /// Returns true as soon as one qualifying file is found. A root whose children cannot be
        /// listed ends the whole check with false, even if later roots were not checked yet. Only
        /// the second-level folders use forceRefresh; the roots reuse cached listings.
        /// </summary>
        public async Task<bool> DetermineAccessToNonMediaFilesAsync(bool forceRefresh = false)
        {
            try
            {
                foreach (var element in _collection)
                {
                    if (!await element.RetrieveChildrenAsync(false))
                        return false;

                    // Only visible child folders whose names start with either resource prefix,
                    // ignoring case, are searched, and only one level deep.
                    var folders = element.Children.OfType<DeviceFolder>()
                        .Where(e => !e.IsHidden && !e.IsHighlandHidden
                                    && (e.Name.StartsWith(StringResources.GetString(22759), StringComparison.OrdinalIgnoreCase)
                                        || e.Name.StartsWith(StringResources.GetString(22774), StringComparison.OrdinalIgnoreCase)));

                    foreach (var folder in folders)
                    {
                        if (await folder.RetrieveChildrenAsync(forceRefresh))
                        {
                            // Hidden files are ignored, and the first visible file whose extension
                            // is not in the media list makes the answer true.
                            if (folder.Children.OfType<DeviceFile>().Any(e => !e.IsHidden && IsNonMediaFileExtension(e.Path)))
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
                return false;
            }
        }

        /// <summary>
        /// Compares the lower-cased extension, including its leading dot, against a fixed set of
        /// resource strings. A match returns false; anything else returns true. A null path makes
        /// ToLower throw, which is logged and returns false.
        /// </summary>
        private static bool IsNonMediaFileExtension(string filePath)
        {
            try
            {
                string fileExt = System.IO.Path.GetExtension(filePath).ToLower();
                if (fileExt == StringResources.GetString(22733)
                    || fileExt == StringResources.GetString(22588)
                    || fileExt == StringResources.GetString(22583) || fileExt == StringResources.GetString(22578)
                    || fileExt == StringResources.GetString(22605) || fileExt == StringResources.GetString(22600)
                    || fileExt == StringResources.GetString(22595)
                    || fileExt == StringResources.GetString(22622) || fileExt == StringResources.GetString(22617)
                    || fileExt == StringResources.GetString(22639)
                    || fileExt == StringResources.GetString(22634) || fileExt == StringResources.GetString(22629)
                    || fileExt == StringResources.GetString(22624)
                    || fileExt == StringResources.GetString(22646)
                    || fileExt == StringResources.GetString(22641)
                    || fileExt == StringResources.GetString(22668)
                    || fileExt == StringResources.GetString(22663)
                    || fileExt == StringResources.GetString(22658)
                    || fileExt == StringResources.GetString(22612)
                    || fileExt == StringResources.GetString(22651)
                    || fileExt == StringResources.GetString(22685)
                    || fileExt == StringResources.GetString(22679)
                    || fileExt == StringResources.GetString(22673)
                    || fileExt == StringResources.GetString(22699) || fileExt == StringResources.GetString(22693)
                    || fileExt == StringResources.GetString(22719)
                    || fileExt == StringResources.GetString(22713) || fileExt == StringResources.GetString(22707)
                    || fileExt == StringResources.GetString(22746))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ApplicationInsights.TrackException(ex);
                return false;
            }
        }
    }
}
