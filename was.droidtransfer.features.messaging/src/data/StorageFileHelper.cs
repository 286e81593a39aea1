/*
 * Manages files in one named subfolder of the app's temporary folder: it writes bytes to a file,
 * creates an empty file, looks up an existing non-empty file, and deletes everything in the
 * subfolder. Each of these public methods waits on one shared semaphore before touching the
 * folder, so they run one at a time. Exceptions are swallowed, and the file methods return null on
 * failure. The subfolder is created on first use and reopened on later calls.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;

namespace was.droidtransfer.features.messaging.data;

internal static class StorageFileHelper {
  /// <summary>
  /// The count of one lets only one caller hold the lock, and each finally releases it so a failed
  /// step cannot leave it held.
  /// </summary>
  static readonly SemaphoreSlim fileLock = new SemaphoreSlim(1,1);

  public static async Task<string> WriteBytesToFileAsync(byte[] data,string fileName) {
    // Empty data returns null before the lock is taken, so no file is created.
    if (data.Length == 0) return null;
    await fileLock.WaitAsync();
    try {
      StorageFolder folder=await GetTempSubfolderAsync();
      // ReplaceExisting overwrites any earlier file with the same name.
      StorageFile file=await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
      using (var stream = await file.OpenStreamForWriteAsync())
        await stream.WriteAsync(data);
      return file.Path;
    }
    catch (Exception) {
      return null;
    }
    finally {
      fileLock.Release();
    }
  }
  public static async Task<string> CreateFileAndGetPathAsync(string fileName) {
    await fileLock.WaitAsync();
    try {
      StorageFolder folder=await GetTempSubfolderAsync();
      StorageFile file=await folder.CreateFileAsync(fileName, CreationCollisionOption.ReplaceExisting);
      return file.Path;
    }
    catch (Exception) {
      return null;
    }
    finally {
      fileLock.Release();
    }
  }
  public static async Task ClearTempFolderAsync() {
    await fileLock.WaitAsync();
    try {
      StorageFolder folder=await GetTempSubfolderAsync();
      var items=await folder.GetItemsAsync();
      foreach (var item in items) {
        // If one deletion throws, the loop ends and the remaining items are left in place.
        await item.DeleteAsync(StorageDeleteOption.PermanentDelete);
      }
    }
    catch (Exception) {
    }
    finally {
      fileLock.Release();
    }
  }
  /// <summary>
  /// Public callers reach this only while holding the lock. OpenIfExists makes repeated calls reuse
  /// the same folder.
  /// </summary>
  static async Task<StorageFolder> GetTempSubfolderAsync() {
    StorageFolder folder=await ApplicationData.Current.TemporaryFolder.CreateFolderAsync(StringResources.GetString(13035), CreationCollisionOption.OpenIfExists);
    return folder;
  }
  public static async Task<string> GetExistingFilePathAsync(string fileName) {
    await fileLock.WaitAsync();
    try {
      StorageFolder folder=await GetTempSubfolderAsync();
      IStorageItem item=await folder.TryGetItemAsync(fileName);
      StorageFile file=item as StorageFile;
      bool exists=file!=null;
      if (exists) {
        // A zero-byte file, such as one made by CreateFileAndGetPathAsync and never written,
        // counts as missing.
        exists=(await file.GetBasicPropertiesAsync()).Size>0;
      }
      return exists?file.Path:null;
    }
    catch (Exception) {
      return null;
    }
    finally {
      fileLock.Release();
    }
  }
}
