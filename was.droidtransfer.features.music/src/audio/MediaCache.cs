/*
 * Downloads tracks from an Android device into local files under a cache directory, one at a time,
 * in queue order. EnqueueItem marks a track Pending in a status map and adds it to a linked-list
 * queue. CacheIfNeeded then starts a single background loop, CacheMediaItemAsync, which takes
 * items from the front, raises WillCacheItem, streams the file, stores Cached or Failed and raises
 * DidCacheItem. queueLock guards the queue and cacheLock guards the map. cachingItem is how
 * RemoveItem tells the loop to discard the track it is transferring.
 */
namespace was.droidtransfer.features.music.audio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using was.android.communication.client;
    using was.android.communication.client.Streaming;
    using was.android.connect.common;
    using was.android.connect.common.media;
    using was.droidtransfer.features.music.data;

    public class MediaCache
    {
        /// <summary>
        /// Shared by both events; the args carry the track and its status, plus a writable SkipItem
        /// flag that only the loop reads back after WillCacheItem.
        /// </summary>
        public delegate void MediaCacheItemEventHadler(object sender, MediaCacheItemEventArgs e);

        /// <summary>
        /// Raised on the loop before each transfer, with status Pending; a handler that sets
        /// SkipItem makes the loop drop the track without transferring it.
        /// </summary>
        public event MediaCacheItemEventHadler WillCacheItem;

        /// <summary>
        /// Raised after each transfer with Cached or Failed, and also directly from EnqueueItem on
        /// the caller's thread when the track is already Cached.
        /// </summary>
        public event MediaCacheItemEventHadler DidCacheItem;

        private readonly AndroidClient client;

        private readonly string cachePath;
        private bool isCaching;
        /// <summary>
        /// Status per known track: added as Pending on first enqueue, then overwritten with the
        /// loop's outcome.
        /// </summary>
        private readonly Dictionary<TrackDetail, EMediaCacheStatus> cache;
        /// <summary>
        /// Tracks waiting for transfer; a linked list so an item can be put at either end.
        /// </summary>
        private readonly LinkedList<TrackDetail> queue;
        private readonly object queueLock;
        private readonly object cacheLock;

        /// <summary>
        /// Track being transferred; RemoveItem sets it to null so the loop deletes the result
        /// instead of recording it.
        /// </summary>
        private TrackDetail cachingItem;
        public AndroidClient Client => this.client;

        public string CachePath => this.cachePath;

        /// <summary>
        /// These views read a snapshot of the map taken under cacheLock.
        /// </summary>
        public IEnumerable<TrackDetail> PendingItems => this.ItemsWithStatus(EMediaCacheStatus.Pending);
        public int PendingItemCount => this.CountWithStatus(EMediaCacheStatus.Pending);

        public IEnumerable<TrackDetail> CachedItems => this.ItemsWithStatus(EMediaCacheStatus.Cached);
        public int CachedItemCount => this.CountWithStatus(EMediaCacheStatus.Cached);

        public IEnumerable<TrackDetail> FailedItems => this.ItemsWithStatus(EMediaCacheStatus.Failed);
        public int FailedItemCount => this.CountWithStatus(EMediaCacheStatus.Failed);

        private List<TrackDetail> ItemsWithStatus(EMediaCacheStatus status)
        {
            lock (this.cacheLock)
            {
                return this.cache.Where((e) => e.Value == status).Select((e) => e.Key).ToList();
            }
        }

        private int CountWithStatus(EMediaCacheStatus status)
        {
            lock (this.cacheLock)
            {
                return this.cache.Count((e) => e.Value == status);
            }
        }

        /// <summary>
        /// True while a loop is running; set in CacheIfNeeded under cacheLock and cleared in the
        /// loop's finally.
        /// </summary>
        public bool IsCaching
        {
            get => this.isCaching;
            private set => this.isCaching = value;
        }

        /// <summary>
        /// The cache directory is not created here; CachedItemFilePath creates it on the first
        /// transfer.
        /// </summary>
        public MediaCache(AndroidClient client, string cachePath)
        {
            this.client = client ?? throw new ArgumentNullException(nameof(client), "AndroidClient instance provided is null!");
            this.cachePath = cachePath ?? throw new ArgumentNullException(nameof(cachePath), "Cache path provided is null!");
            this.cache = new Dictionary<TrackDetail, EMediaCacheStatus>();
            this.queue = new LinkedList<TrackDetail>();
            this.queueLock = new object();
            this.cacheLock = new object();
            this.IsCaching = false;
        }

        /// <summary>
        /// A Cached track is not queued again and gets DidCacheItem at once; a Pending or Failed
        /// track keeps its status and is queued, so failed tracks can be retried.
        /// </summary>
        public void EnqueueItem(TrackDetail item, bool pushToFront = false)
        {
            lock (this.cacheLock)
            {
                if (this.cache.ContainsKey(item))
                {
                    if (this.cache[item] == EMediaCacheStatus.Cached)
                    {
                        DidCacheItem?.Invoke(this, new MediaCacheItemEventArgs(item, this.cache[item]));
                        return;
                    }
                }
                else
                {
                    this.cache[item] = EMediaCacheStatus.Pending;
                }
            }

            // A track already queued keeps its place, so enqueuing it again with pushToFront does
            // not move it forward.
            if (this.queue.Contains(item)) return;

            lock (this.queueLock)
            {
                if (pushToFront)
                {
                    this.queue.AddFirst(item);
                }
                else
                {
                    this.queue.AddLast(item);
                }

                // Runs while queueLock is held; CacheIfNeeded returns at once when a loop is
                // already running.
                this.CacheIfNeeded();
            }
        }
        /// <summary>
        /// Deletes the local copy and the map entry; if the file cannot be deleted, the entry stays
        /// with its old status.
        /// </summary>
        public void RemoveItem(TrackDetail item)
        {
            if (this.queue.Contains(item))
            {
                lock (this.queueLock)
                {
                    this.queue.Remove(item);
                }
            }

            lock (this.cacheLock)
            {
                if (item == this.cachingItem)
                {
                    this.cachingItem = null;
                }

                if (this.cache.ContainsKey(item))
                {
                    this.ClearCacheItem(item);
                }
            }
        }

        /// <summary>
        /// Leaves cachingItem set, so a transfer in progress still finishes and writes its status
        /// back into the emptied map.
        /// </summary>
        public void Clear()
        {
            lock (this.queueLock)
            {
                this.queue.Clear();
            }

            // Map changes here lock cacheLock, like EnqueueItem and RemoveItem.
            lock (this.cacheLock)
            {
                foreach (var item in this.cache.Keys.ToArray())
                {
                    this.ClearCacheItem(item);
                }
            }
        }

        /// <summary>
        /// Callers hold cacheLock.
        /// </summary>
        private void ClearCacheItem(TrackDetail track)
        {
            if (this.DeleteCachedItem(track))
            {
                this.cache.Remove(track);
            }
        }

        /// <summary>
        /// Returns true when no file remains afterwards, including when the track never got a copy:
        /// a null LocalCopyPath skips the delete and File.Exists(null) is false, so the result is
        /// true. Any exception gives false.
        /// </summary>
        private bool DeleteCachedItem(TrackDetail track)
        {
            try
            {
                var filePath = track?.LocalCopyPath;
                if (!string.IsNullOrWhiteSpace(filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                return !File.Exists(filePath);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The first check avoids taking the lock; the second, under cacheLock, makes sure only one
        /// loop starts. The async void call returns to this caller at its first pending await.
        /// </summary>
        private void CacheIfNeeded()
        {
            if (this.IsCaching) return;
            lock (this.cacheLock)
            {
                if (this.IsCaching) return;
                this.IsCaching = true;
                this.CacheMediaItemAsync();
            }
        }

        private async void CacheMediaItemAsync()
        {
            try
            {
                this.IsCaching = true;
                // Each pass takes the front item under queueLock; the loop ends by returning when
                // the queue is empty.
                while (this.IsCaching)
                {
                    TrackDetail element;
                    lock (this.queueLock)
                    {
                        if (this.queue.Count == 0)
                            return;
                        element = this.queue.First?.Value ?? null;
                        this.queue.RemoveFirst();
                    }

                    if (element == null)
                        continue;

                    var eventArgs = new MediaCacheItemEventArgs(element, EMediaCacheStatus.Pending);
                    this.WillCacheItem?.Invoke(this, eventArgs);
                    if (eventArgs.SkipItem)
                    {
                        // Removing the entry means a later EnqueueItem treats the track as new and
                        // marks it Pending again.
                        lock (this.cacheLock)
                        {
                            this.cache.Remove(element);
                        }
                        continue;
                    }

                    this.cachingItem = element;

                    // Stays Failed unless the stream reports success, including when anything
                    // below throws.
                    var eventStatus = EMediaCacheStatus.Failed;

                    try
                    {
                        // The same request is sent with false in the finally below, so it is
                        // switched back even when the transfer throws.
                        await this.client.SendAsync(new AndroidRequest("IgnoreBackpressure", "ignore", true));
                        // Null when the directory cannot be created or the path cannot be built;
                        // the track is then recorded as Failed.
                        var cacheFilePath = this.CachedItemFilePath(element);
                        if (cacheFilePath != null)
                        {
                            var mediaEntry = new MediaEntry
                            {
                                DataPath = element.Path,
                                Size = element.FileSize
                            };
                            bool transferSuccessful = cacheFilePath != null ? await MediaNetworkStream.StreamFromClient(mediaEntry, cacheFilePath, this.client) : false;
                            if (transferSuccessful)
                            {
                                // Set only on success; DeleteCachedItem later uses this path to
                                // remove the copy.
                                element.LocalCopyPath = cacheFilePath;
                                eventStatus = EMediaCacheStatus.Cached;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }
                    finally
                    {
                        try
                        {
                            await this.client.SendAsync(new AndroidRequest("IgnoreBackpressure", "ignore", false));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }

                    lock (this.cacheLock)
                    {
                        // A null cachingItem means RemoveItem or the outer finally ran during the
                        // transfer; the finished file is deleted and no DidCacheItem is raised.
                        // No status is written back to the map in that case.
                        if (this.cachingItem == null && this.DeleteCachedItem(element))
                        {
                            continue;
                        }
                        // Also reached when cachingItem was cleared but the file could not be
                        // deleted; the status is then stored and DidCacheItem still fires.
                        this.cache[element] = eventStatus;
                    }

                    // Raised outside both locks, on whatever thread resumed the awaits above.
                    this.DidCacheItem?.Invoke(this, new MediaCacheItemEventArgs(element, eventStatus));
                }
            }
            finally
            {
                // Runs on every exit, including an exception thrown by an event handler, so
                // IsCaching never stays true after the loop ends.
                lock (this.queueLock)
                {
                    this.IsCaching = false;
                    this.cachingItem = null;
                    // Restarts for items still queued, such as those left when a handler exception
                    // ended the loop early.
                    if (this.queue.Count > 0)
                    {
                        this.CacheIfNeeded();
                    }
                }
            }
        }

        /// <summary>
        /// Names the file after the current DateTime.Now.Ticks plus the source extension, e.g.
        /// ticks 1234 and track "a/song.mp3" give "1234.mp3" under CachePath. An existing file of
        /// that name is deleted, with up to 3 attempts 500 ms apart; the path is returned even if
        /// all three fail.
        /// </summary>
        private string CachedItemFilePath(TrackDetail track)
        {
            try
            {
                if (!Directory.Exists(this.CachePath))
                {
                    if (!Directory.CreateDirectory(this.CachePath).Exists)
                        return null;
                }

                var destinationFilePath = Path.Combine(this.CachePath, $"{DateTime.Now.Ticks}{Path.GetExtension(track.Path)}");
                var maxAttempt = 3;
                while (maxAttempt > 0)
                {
                    try
                    {
                        if (File.Exists(destinationFilePath))
                        {
                            File.Delete(destinationFilePath);
                        }

                        return destinationFilePath;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        // Blocks the calling thread between attempts.
                        Task.Delay(500).Wait();
                        maxAttempt--;
                    }
                }

                return destinationFilePath;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
