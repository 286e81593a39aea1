/*
 * Queues local files for upload to a connected Android client and sends them one at a time,
 * reporting progress and a final list of failed files. Callers pass UploadItem objects to
 * EnqueueItemsAsync. It appends them to a shared queue under a one-slot semaphore and starts the
 * upload loop unless a run is already active. The loop dequeues each item, builds its destination
 * path from DestinationName and ContentType, and streams it with FileNetworkStream.UploadToClient.
 * One lazily created CancellationTokenSource is shared by every enqueue during a run, so
 * CancelOperation can stop it. The run's cleanup resets the source and the busy flag so that a
 * later enqueue starts afresh.
 */
using was.android.communication.client;
using was.droidtransfer.features.data;
using was.droidtransfer.features.photos.data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.android.communication.client.Streaming;

namespace was.droidtransfer.features.photos.upload
{
    /// <summary>
    /// Describes one file to send: its local path, the content type picked from its extension, and
    /// an optional destination album name.
    /// </summary>
    class UploadItem
    {
        /// <summary>
        /// The image types (upper-case extensions, with their MIME type) that go to the phone as images;
        /// every other file goes as the other content type.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes =
            MediaTypeHelper.ImageFileExtensions.ToDictionary(extension => extension.ToUpperInvariant(), extension => "image/" + extension.TrimStart('.'));

        public UploadItem(string sourcePath, string destinationName = null)
        {
            SourcePath = sourcePath;
            string ext = Path.GetExtension(sourcePath);
            // The extension is upper-cased so that ".jpg" and ".JPG" hit the same key; an empty or
            // whitespace path, or an extension outside the table, takes the other content type.
            if (string.IsNullOrWhiteSpace(sourcePath) == false && ext != null && MimeTypes.ContainsKey(ext.ToUpperInvariant()))
            {
                ContentType = StringTable.GetString(11675);
            }
            else
            {
                ContentType = StringTable.GetString(11664);
            }
            DestinationName = destinationName;
        }

        public string SourcePath { get; }
        public string ContentType { get; }
        public string DestinationName { get; }
    }
    class PhotoUploader : ICancelableOperation
    {
        public event ProgressEventHandler ProgressChanged;
        public event ProgressEventHandler ItemProgressChanged;
        public event PhotosOperationHandler UploadCompleted;

        private CancellationTokenSource cancellation;
        private ProgressEventArgs progressArg;
        private bool isUploading;
        private readonly Queue<UploadItem> filesToUpload = new Queue<UploadItem>();
        private readonly object CancellationLock = new object();
        private readonly SemaphoreSlim semaphoreSlim = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Enqueues a single item and, like EnqueueItemsAsync, completes when the run it starts
        /// ends, or at once if a run is already going.
        /// </summary>
        public Task UploadItem(UploadItem item, AndroidClient client) 
        {
            return EnqueueItemsAsync(new[] { item }, client);
        }

        public async Task EnqueueItemsAsync(IEnumerable<UploadItem> items, AndroidClient client)
        {
            // An empty sequence does nothing: no token is created and no run starts.
            if (items.Any())
            {
                CancellationToken cancelToken;

                // Every enqueue during a run shares that run's token, so one CancelOperation stops
                // them all; the source goes back to null only in the run's cleanup.
                lock (CancellationLock)
                {
                    if (cancellation == null)
                    {
                        cancellation = new CancellationTokenSource();
                    }
                    cancelToken = cancellation.Token;
                }


                try
                {
                    // The semaphore keeps this enqueue from interleaving with the loop's Dequeue;
                    // if the token is already cancelled, WaitAsync throws and these items are
                    // dropped.
                    await semaphoreSlim.WaitAsync(cancelToken);
                    try
                    {
                        if (progressArg == null)
                        {
                            progressArg = new ProgressEventArgs("", 0, 1);
                        }
                        foreach (var item in items)
                        {
                            if (cancelToken.IsCancellationRequested)
                            {
                                return;
                            }
                            filesToUpload.Enqueue(item);
                            // Target grows on the same object the running loop reports, so the
                            // total shown rises while an upload is underway.
                            progressArg.Target++;
                        }
                    }
                    finally
                    {
                        semaphoreSlim.Release();
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // When a run is active, the new items are left to its loop, and this call returns
                // without waiting for them.
                lock (CancellationLock)
                {
                    if (isUploading)
                    {
                        return;
                    }
                }
                await StartFileUploadQueueAsync(client, cancelToken);
            }
        }

        private async Task StartFileUploadQueueAsync(AndroidClient client, CancellationToken cancelToken)
        {
            // The check-and-set under the lock lets only one loop run at a time, even if two
            // enqueues race past the earlier check.
            lock (CancellationLock)
            {
                if (isUploading)
                {
                    return;
                }
                isUploading = true;
            }

            HashSet<string> filesFailed = new HashSet<string>();
            bool queueSeenEmpty = false;
            try
            {
                try
                {
                    // progressArg is null only when a finished run has reset it; a fresh object
                    // then counts what is still queued.
                    ProgressEventArgs progress = progressArg;
                    if (progress == null)
                    {
                        progress = new ProgressEventArgs("", 0, 1);
                        progress.Progress = 0;
                        progress.Target = filesToUpload.Count;
                    }
                    ProgressChanged?.Invoke(this, progress);

                    while (filesToUpload.Count > 0)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            return;
                        }
                        UploadItem item;
                        // A cancel here throws OperationCanceledException, which is caught below,
                        // so queueSeenEmpty stays false.
                        await semaphoreSlim.WaitAsync(cancelToken);
                        try
                        {
                            item = filesToUpload.Dequeue();
                            progress.Progress++;
                        }
                        finally
                        {
                            semaphoreSlim.Release();
                        }
                        if (cancelToken.IsCancellationRequested)
                        {
                            return;
                        }
                        string file = item.SourcePath;
                        // track failed uploads
                        if (!string.IsNullOrEmpty(file))
                        {
                            // Items with an empty path still advance Progress but are not sent.
                            string filename = Path.GetFileName(file);
                            progress.Status = filename;
                            ItemProgressChanged?.Invoke(this, progress);

                            if (cancelToken.IsCancellationRequested)
                            {
                                return;
                            }

                            // Files land under DestinationName/all, plus the content-type folder
                            // unless it is blank or "all". Without a destination album (no single
                            // album selected) they land under all/.
                            string fullFinalName = string.IsNullOrWhiteSpace(item.ContentType) || item.ContentType == "all" ? Path.Combine(item.DestinationName ?? string.Empty, "all", filename) :
                                Path.Combine(item.DestinationName ?? string.Empty, "all", item.ContentType, filename);

                            // For example, DestinationName "Trip" gives Path.Combine("Trip",
                            // "all", ContentType, "a.jpg"). A null DestinationName becomes "",
                            // which Path.Combine skips. A false result records the local path and
                            // the loop moves on.
                            if (await FileNetworkStream.UploadToClient(file, fullFinalName, client) == false)
                            {
                                filesFailed.Add(file);
                            }
                        }
                    }
                    // This is reached only when the loop ends on an empty queue, not through a
                    // cancel return or an exception.
                    queueSeenEmpty = true;
                }
                catch (OperationCanceledException) 
                {
                    // don't continue the upload
                }
            } 
            finally
            {
                bool drainAgain;
                // Resetting under the lock lets the next enqueue create a fresh token and start a
                // new run; items still queued after a cancel are dropped with it.
                lock (CancellationLock)
                {
                    if (cancelToken.IsCancellationRequested) filesToUpload.Clear();
                    progressArg = null;
                    isUploading = false;
                    // Items enqueued after the loop saw an empty queue found the flag still set and
                    // were left to this run: a new run drains them with the same token.
                    drainAgain = queueSeenEmpty && filesToUpload.Count > 0 && !cancelToken.IsCancellationRequested;
                    // The source is kept when draining again, because the next run reuses its
                    // token.
                    if (!drainAgain)
                    {
                        cancellation?.Dispose();
                        cancellation = null;
                    }
                }
                // This is raised once per run, cancelled or not, with the failed paths; a drain
                // run raises it again for its own items.
                UploadCompleted?.Invoke(this, new StringList(Enumerable.ToHashSet(filesFailed)));
                if (drainAgain)
                {
                    // The recursive call sets isUploading again under the lock; if an enqueue has
                    // already started its own run, this call returns at once.
                    await StartFileUploadQueueAsync(client, cancelToken);
                }
            }
        }

        public void CancelOperation()
        {
            // The unlocked null check is only a quick exit; the recheck under the lock covers the
            // run's cleanup disposing the source in between.
            if (cancellation == null)
            {
                return;
            }
            lock (CancellationLock)
            {
                // Cancel runs at most once per source. The source stays until the run's cleanup
                // resets it, so enqueues made meanwhile get the cancelled token and drop their
                // items.
                if (cancellation != null && !cancellation.IsCancellationRequested)
                {
                    cancellation.Cancel();
                }
            }
        }
    }
}
