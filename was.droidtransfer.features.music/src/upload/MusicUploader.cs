/*
 * Queues local file paths and uploads them one at a time to an Android device, placing each under
 * Music/Imports/artist/album/file name taken from the file's music properties. EnqueueFiles adds
 * paths under the semaphore, then starts ProcessQueue unless a loop is already running; a running
 * loop keeps going until the queue is empty, so it also uploads paths added later. CancelOperation
 * cancels the shared token, and the loop's cleanup then drops any pending paths and resets state
 * for the next run.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage;
using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.droidtransfer.features.data;
using was.droidtransfer.features.music.data;

namespace was.droidtransfer.features.music.upload;

internal class MusicUploader : ICancellableOperation {

    public event ProgressEventHandler Progress;
    public event ProgressEventHandler FileProgress;
    public event OperationChangedHandler UploadFinished;

    /// <summary>
    /// Enqueue and dequeue go through sema, while QLock guards cancelSrc and uploading.
    /// </summary>
    private readonly Queue<string> CopyQ = new Queue<string>();
    private readonly object QLock = new object();
    private readonly SemaphoreSlim sema = new SemaphoreSlim(1, 1);

    private CancellationTokenSource cancelSrc;
    private ProgressEventArgs copyProgress;
    private bool uploading;

    public Task UploadFile(string filePath, AndroidClient device)
        => EnqueueFiles(new[] { filePath }, device);

    public async Task EnqueueFiles(IEnumerable<string> paths, AndroidClient device)
    {
        if (!paths.Any()) { return; }

        CancellationToken ct;
        lock (QLock)
        {
            // Every caller shares this source until a loop ends and clears it, so one cancel stops
            // both pending enqueues and the running loop.
            cancelSrc ??= new CancellationTokenSource();
            ct = cancelSrc.Token;
        }

        try
        {
            await sema.WaitAsync(ct);
            try
            {
                // Shared with ProcessQueue, so paths queued while a loop runs raise the same
                // Target that loop reports.
                copyProgress ??= new ProgressEventArgs("", 0, 1);
                foreach (var path in paths)
                {
                    if (ct.IsCancellationRequested) { return; }
                    CopyQ.Enqueue(path);
                    copyProgress.Target += 1;
                }
            }
            finally { sema.Release(); }
        }
        catch (OperationCanceledException) { return; }

        if (ct.IsCancellationRequested) { return; }

        lock (QLock)
        {
            // A loop that is already running will dequeue these paths, so this call returns
            // without waiting for them to upload.
            if (uploading) { return; }
        }

        await ProcessQueue(device, ct);
    }

    private async Task ProcessQueue(AndroidClient device, CancellationToken ct)
    {
        lock (QLock)
        {
            if (uploading) { return; }
            uploading = true;
        }

        var failedPaths = new HashSet<string>();

        try
        {
            // The fallback applies when copyProgress is null, which happens after a finishing loop
            // has reset it.
            var progress    = copyProgress ?? new ProgressEventArgs("", 0, 1) { Progress = 0, Target = CopyQ.Count };
            Progress?.Invoke(this, progress);

            while (CopyQ.Count > 0)
            {
                if (ct.IsCancellationRequested) { return; }

                string path;
                await sema.WaitAsync(ct);
                // Progress counts every dequeued path, including the ones skipped below.
                try { path = CopyQ.Dequeue(); progress.Progress += 1; }
                finally { sema.Release(); }
                if (ct.IsCancellationRequested) { return; }

                // Empty or missing paths are skipped and are not reported as failed.
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) { continue; }

                var fileName = Path.GetFileName(path);
                progress.Status = fileName;
                FileProgress?.Invoke(this, progress);
                if (ct.IsCancellationRequested) { return; }

                // determine save location from the file's music properties
                var savePath = Path.Combine("Music", "Imports");
                var file     = await StorageFile.GetFileFromPathAsync(path);
                if (file != null)
                {
                    var musicProp = await file.Properties.GetMusicPropertiesAsync();
                    if (musicProp != null)
                    {
                        // The album artist wins over the artist. For example, with a blank
                        // AlbumArtist and Artist "AC/DC", Windows gives the segment "AC_DC".
                        // Without music properties, the file lands directly in Music/Imports.
                        if      (!string.IsNullOrWhiteSpace(musicProp.AlbumArtist))  { savePath = Path.Combine(savePath, ToPathSegment(musicProp.AlbumArtist)); }
                        else if (!string.IsNullOrWhiteSpace(musicProp.Artist))       { savePath = Path.Combine(savePath, ToPathSegment(musicProp.Artist)); }
                        else                                                         { savePath = Path.Combine(savePath, ArtistFallbacks.GetUnknownArtist()); }

                        if (!string.IsNullOrWhiteSpace(musicProp.Album))             { savePath = Path.Combine(savePath, ToPathSegment(musicProp.Album)); }
                        else                                                         { savePath = Path.Combine(savePath, Holder012.hpu()); }
                    }
                }
                savePath = Path.Combine(savePath, fileName);

                // A failed upload is recorded and the loop moves on to the next path.
                if (!await FileNetworkStream.UploadToClient(path, savePath, device)) { failedPaths.Add(path); }
            }
        }
        catch (OperationCanceledException) { }
        finally
        {
            lock (QLock)
            {
                // Leftover paths are discarded only on cancel. Everything else is reset, so the
                // next EnqueueFiles gets a fresh token and progress.
                if (ct.IsCancellationRequested) { CopyQ.Clear(); }
                copyProgress = null;
                uploading    = false;
                cancelSrc?.Dispose();
                cancelSrc    = null;
            }
            // Raised on every exit, including cancellation, with the failures gathered so far.
            UploadFinished?.Invoke(this, new StringSequenceHolder(failedPaths));
        }
    }

    private static string ToPathSegment(string value)
    {
        // Invalid file-name characters become '_'. A value that trims to "." or ".." has its dots
        // replaced, so ".." becomes "__". The untrimmed segment is returned.
        var invalid = Path.GetInvalidFileNameChars();
        var segment = new string(value.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        var trimmed = segment.Trim();
        return trimmed == "." || trimmed == ".." ? segment.Replace('.', '_') : segment;
    }

    public void CancelOperation()
    {
        // This does nothing when no run is active, and it cancels only once.
        if (cancelSrc == null) { return; }
        lock (QLock)
        {
            if (cancelSrc != null && !cancelSrc.IsCancellationRequested)
            {
                cancelSrc.Cancel();
            }
        }
    }

}
