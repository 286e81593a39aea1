/*
 * Models a folder on a connected Android device as a lazily loaded, bindable tree node.
 * RetrieveChildrenAsync fetches the listing once through the AndroidClient's GetFiles request,
 * builds DeviceFile and DeviceFolder entries and sorts them folders-first by name. Later lookups,
 * creates, uploads and removals change that cached list in place instead of fetching it again. One
 * static semaphore, shared by every DeviceFolder, guards the child lists across the whole tree.
 * PropertyChanged tells bound views when Children, VisibleChildren or IsDataRetrieved change.
 */
using was.android.communication.client.Streaming;
using was.android.communication.client;
using was.android.connect.common.files;
using was.android.connect.common;
using was.azure.applicationinsights;
using System.Collections;
using System.ComponentModel;

namespace was.droidtransfer.features.files.data;

public class DeviceFolder : IDeviceEntry, IEnumerable<IDeviceEntry>, INotifyPropertyChanged
{
    /// <summary>
    /// Acts as an async lock with a count of one, shared by all instances. It is not reentrant, so
    /// a method must never call RetrieveChildrenAsync or GetEntry while holding it. This is why
    /// GetEntry and CreateSubFolderAsync load or look up entries before they wait on it.
    /// </summary>
    public static readonly SemaphoreSlim _operationSemaphore = new SemaphoreSlim(1);

    private readonly List<IDeviceEntry> _children = new List<IDeviceEntry>();
    private readonly AndroidClient _androidClient;

    public DeviceFolder(string name, string path, AndroidClient androidClient)
    {
        Name = name;
        DevicePath = path;
        _androidClient = androidClient;
    }

    public DeviceFolder(string name, string path, DeviceFolder parent, AndroidClient androidClient) : this(name, path, androidClient)
    {
        Parent = parent;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public bool IsDroidTransferFolder { get; init; }
    public bool IsHidden { get; init; }
    public bool IsReadOnly { get; init; }
    public bool IsRestricted { get; init; }
    public bool IsRoot { get; init; }
    public bool IsDeviceAndroid { get; set; }
    public bool IsView { get; set; }
    public bool IsInternal { get; set; }
    public bool IsVirtual { get; set; }
    public bool IsHighlandHidden { get; init; }
    public string Name { get; }
    public string DevicePath { get; }

    /// <summary>
    /// Built by walking the Parent chain, not from DevicePath, and used as the path in every
    /// request to the phone. For example, a root named "Phone" gives "/Phone" and its child "DCIM"
    /// gives "/Phone/DCIM".
    /// </summary>
    public string VirtualPath
    {
        get
        {
            var parentVirtualPath = Parent?.VirtualPath ?? string.Empty;
            return $"{parentVirtualPath}/{Name}";
        }
    }
    public string FullName => DevicePath;
    public bool SameFolder => Parent?.DevicePath == DevicePath;
    /// <summary>
    /// True when the client is null or not connected, because a null from ?. is not equal to true.
    /// </summary>
    public bool Disconnected => _androidClient?.IsConnected != true;
    public bool IsDataRetrieved { get; private set; }
    public bool IsEmpty => _children.Count == 0;

    public DeviceFolder? Parent { get; }
    public IReadOnlyList<IDeviceEntry> Children => _children.AsReadOnly();
    public IEnumerable<IDeviceEntry> VisibleChildren => _children.Where(e => !e.IsHidden);

    public long Size => 0;

    /// <summary>
    /// The restricted or hidden check comes first, so such a folder shows at 0.5 even before it is
    /// loaded. An unloaded folder shows at 0.7.
    /// </summary>
    public double Opacity
    {
        get
        {
            if (IsRestricted || IsHidden) return 0.5;
            if (!IsDataRetrieved) return 0.7;
            return 1.0;
        }
    }

    /// <summary>
    /// Returns true for restricted folders without asking the phone. It returns false when the
    /// response has an unexpected shape, or when ObjectDisposedException is thrown.
    /// </summary>
    public async Task<bool> RetrieveChildrenAsync(bool forceRefresh = false)
    {
        if (IsRestricted)
            return true;

        if (!forceRefresh && IsDataRetrieved)
            return true;

        try
        {
            await _operationSemaphore.WaitAsync();
            // This second check under the lock lets callers that queued behind a running fetch
            // reuse its result instead of fetching again.
            if (!forceRefresh && IsDataRetrieved)
                return true;

            // The old list is cleared and announced before the request, so views show an empty,
            // unloaded folder while it runs.
            IsDataRetrieved = false;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChildren)));

            _children.Clear();

            try
            {
                var request = new AndroidRequest(AndroidRequests.GetFiles, new object[] { VirtualPath });
                var response = await _androidClient.SendAsync(request, RequestMode.User);

                // On this path the children stay empty and IsDataRetrieved stays false, so the
                // next call tries again.
                if (response?.responseObject is not IEnumerable<FileSummary> files)
                {
                    ApplicationInsights.TrackTrace($"{GetType().Name}.{nameof(RetrieveChildrenAsync)}(1) request files response type was unexpected.", SeverityLevel.Error);
                    return false;
                }

                foreach (var file in files)
                {
                    // Summaries that are neither a file nor a directory are skipped. Entries not
                    // reported as readable are marked hidden, so they drop out of VisibleChildren.
                    if (file.IsFile)
                    {
                        _children.Add(new DeviceFile(file.DisplayName, file.Path, this, _androidClient)
                        {
                            IsHidden = file.IsHidden || file.IsReadable != true,
                            IsReadOnly = !file.IsWritable,
                            IsRestricted = false,
                            Size = file.Size,
                            Date = file.Date
                        });
                    }
                    else if (file.IsDirectory)
                    {
                        _children.Add(new DeviceFolder(file.DisplayName, file.Path, this, _androidClient)
                        {
                            IsHidden = file.IsHidden || file.IsReadable != true,
                            IsReadOnly = !file.IsWritable,
                            IsRestricted = false
                        });
                    }
                }

                _children.Sort(Cmp);

                IsDataRetrieved = true;
                return true;
            }
            finally
            {
                // Raised on success and on failure alike, so views always pick up the final state.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDataRetrieved)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChildren)));
            }
        }
        catch (ObjectDisposedException)
        {
            // hack because of switching to another page
            return false;
        }
        finally
        {
            _operationSemaphore.Release();
        }
    }

    /// <summary>
    /// Orders folders before files, then by lowercased name. For example, folder "b" comes before
    /// file "A.txt", and file "a.txt" comes before file "B.txt".
    /// </summary>
    private static int Cmp(IDeviceEntry e, IDeviceEntry x)
    {
        if (e is DeviceFolder && x is not DeviceFolder)
            return -1;

        if (e is not DeviceFolder && x is DeviceFolder)
            return 1;

        return e.Name.ToLowerInvariant().CompareTo(x.Name.ToLowerInvariant());
    }

    public Task<DeviceFolder?> GetFolderAsync(string name)
    {
        return GetEntry<DeviceFolder>(name);
    }

    public Task<DeviceFile?> GetFileAsync(string name)
    {
        return GetEntry<DeviceFile>(name);
    }

    /// <summary>
    /// Loads the listing outside the lock, because RetrieveChildrenAsync takes the same semaphore.
    /// Names are matched ignoring case, and only entries of type T count. So if a folder and a file
    /// share a name, GetFileAsync returns only the file.
    /// </summary>
    private async Task<T?> GetEntry<T>(string name) where T : IDeviceEntry
    {
        if (IsRestricted || string.IsNullOrWhiteSpace(name))
            return default;

        if (!IsDataRetrieved && !await RetrieveChildrenAsync())
            return default;

        try { await _operationSemaphore.WaitAsync(); return _children.OfType<T>().FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase)); }
        catch (ObjectDisposedException) { return default; } // hack because of switching to another page
        finally { _operationSemaphore.Release(); }
    }

    /// <summary>
    /// Creates VirtualPath + "/" + name on the phone. Only a response object of exactly true counts
    /// as success.
    /// </summary>
    public async Task<DeviceFolder?> CreateSubFolderAsync(string name)
    {
        if (IsRestricted || IsReadOnly || string.IsNullOrWhiteSpace(name))
            return default;

        if (!IsDataRetrieved && !await RetrieveChildrenAsync())
            return default;

        string path = VirtualPath + @"/" + name;
        var response = await _androidClient.SendAsync(new AndroidRequest(AndroidRequests.CreateDirectory, new object[] { path }), RequestMode.User);
        if (response?.responseObject is not true)
        {
            ApplicationInsights.TrackTrace($"{GetType().Name}.{nameof(CreateSubFolderAsync)}(1) request response type was unexpected.", SeverityLevel.Error);
            return default;
        }

        // If the cache already has a folder of that name, that instance is returned instead of
        // adding a duplicate.
        if (await GetFolderAsync(name) is DeviceFolder folder)
            return folder;

        try
        {
            await _operationSemaphore.WaitAsync();

            // The new folder starts with IsDataRetrieved false, so the phone is asked for its
            // contents the first time it is opened.
            var subFolder = new DeviceFolder(name, path, this, _androidClient)
            {
                IsHidden = false,
                IsReadOnly = false,
                IsRestricted = false
            };
            _children.Add(subFolder);
            _children.Sort(Cmp);
            return subFolder;
        }
        catch (ObjectDisposedException) { return default; } // hack because of switching to another page
        finally { _operationSemaphore.Release(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChildren))); }
    }

    /// <summary>
    /// Deletes on the phone first, then drops this folder from the parent's cache. A folder without
    /// a Parent only gets the phone call.
    /// </summary>
    public async Task<bool> DeleteAsync()
    {
        if (IsRestricted || IsReadOnly)
            return false;

        var response = await _androidClient.SendAsync(new AndroidRequest(AndroidRequests.DeleteDirectory, new object[] { VirtualPath }), RequestMode.User);
        if (response?.responseObject is not true)
        {
            ApplicationInsights.TrackTrace($"{GetType().Name}.{nameof(DeleteAsync)}(1) request response type was unexpected.", SeverityLevel.Error);
            return false;
        }

        if (Parent is not null)
            await Parent.RemoveChildAsync(this);

        return true;
    }

    /// <summary>
    /// path is a local file. It is uploaded as VirtualPath + "/" + its file name, so a file of the
    /// same name in this folder is targeted.
    /// </summary>
    public async Task<bool> AddFileAsync(string path)
    {
        if (IsRestricted || IsReadOnly)
            return false;

        if (string.IsNullOrWhiteSpace(path) || Path.GetFileName(path) is not string fileName)
        {
            ApplicationInsights.TrackTrace($"{GetType().Name}.{nameof(AddFileAsync)}(1) path was unexpected.", SeverityLevel.Error);
            return false;
        }

        var devicePath = VirtualPath + $"/{fileName}";

        if (!await FileNetworkStream.UploadToClient(path, devicePath, _androidClient))
        {
            ApplicationInsights.TrackTrace($"{GetType().Name}.{nameof(AddFileAsync)}(1) request upload attempt failed.", SeverityLevel.Error);
            return false;
        }

        // An entry that is already cached is updated in place. Its size comes from the local file
        // and its date from the local clock, not from the phone.
        if (await GetFileAsync(fileName) is DeviceFile file)
        {
            file.Size = new FileInfo(path).Length;
            file.Date = DateTime.Now;
            return true;
        }

        try
        {
            await _operationSemaphore.WaitAsync();

            // The new entry takes its size from the local file and its date from the local clock.
            // Only VisibleChildren is raised afterwards, not Children.
            var deviceFile = new DeviceFile(fileName, devicePath, this, _androidClient)
            {
                IsHidden = false,
                IsReadOnly = false,
                IsRestricted = false,
                Size = new FileInfo(path).Length,
                Date = DateTime.Now
            };
            _children.Add(deviceFile);
            _children.Sort(Cmp);
            return true;
        }
        catch (ObjectDisposedException) { return false; } // hack because of switching to another page
        finally { _operationSemaphore.Release(); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChildren))); }
    }

    /// <summary>
    /// Does nothing when this folder is restricted or read-only, so a child removed on the phone
    /// can stay listed here.
    /// </summary>
    public async Task RemoveChildAsync(IDeviceEntry child)
    {
        if (IsRestricted || IsReadOnly)
            return;

        // An unloaded folder fetches a fresh listing instead of removing the child. That listing
        // already reflects the phone's current state.
        if (!IsDataRetrieved)
        {
            await RetrieveChildrenAsync();
            return;
        }

        try
        {
            await _operationSemaphore.WaitAsync();
            if (_children.Remove(child))
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VisibleChildren)));
        }
        catch (ObjectDisposedException) { return; } // hack because of switching to another page
        finally { _operationSemaphore.Release(); }
    }

    /// <summary>
    /// Marks the listing stale, so the next RetrieveChildrenAsync asks the phone again.
    /// </summary>
    public void Invalidate() => IsDataRetrieved = false;

    /// <summary>
    /// Raises only Children, not VisibleChildren.
    /// </summary>
    public void NotifyChildrenUpdated() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));

    /// <summary>
    /// Sorts a buffered copy, folders first and then by lowercased name, when enumeration starts.
    /// The order matches Cmp except for the string comparison used.
    /// </summary>
    public IEnumerator<IDeviceEntry> GetEnumerator() => _children.OrderBy(e => e is not DeviceFolder).ThenBy(e => e.Name.ToLowerInvariant()).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => _children.OrderBy(e => e is not DeviceFolder).ThenBy(e => e.Name.ToLowerInvariant()).GetEnumerator();
}
