/*
 * Copies queued music containers from a connected Android device into a local folder, one track at
 * a time, and reports progress, cancellation and a final status through the copy events of its
 * base worker. ExportAllAsync turns the device's background mode on, drains the queue through
 * ExportContainersAsync, and turns background mode off again even if the export throws. Each track
 * raises a start event through StartTrack, which is where a user can cancel. ExportTrackAsync then
 * works out the target path, streams the media to disk and optionally saves album artwork. Success
 * and failure counters and the running item number are shared state that every step updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common;
using was.android.connect.common.media;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.utilities;
using was.azure.applicationinsights;
using static was.android.connect.common.AndroidJsonRequests;
using static was.android.connect.common.AndroidJsonRequests.EMethodName;

using Queue = System.Collections.Generic.Queue<was.droidtransfer.features.music.export.MusicExportContainer>;

#pragma warning disable RCS1235, S3358

namespace was.droidtransfer.features.music.export;

internal class MusicExportWorker : CollectionOperationWorker<MusicExportContainer>, ICancellableOperation
{
    private readonly AndroidClient _client;

    /// <summary>
    /// Enumerates the containers twice, once to fill the queue and once to total the track counts
    /// used for progress.
    /// </summary>
    public MusicExportWorker(AndroidClient client, IEnumerable<MusicExportContainer> containers)
    {
        _client = client;
        ItemQueue = new Queue(containers);
        TotalItemCount = containers.Sum(container => container.Count);
        NumberOfItemsCopied = 0;
    }

    public async Task ExportAllAsync(string destinationPath, MusicExportOptions options)
    {
        // Reset status
        SuccessCount = 0;
        FailureCount = 0;
        DestinationPath = destinationPath;
        // A blank destination marks the run as cancelled up front, so the export loop never starts
        // and the final event reports Cancelled.
        RequestCancelOperation = string.IsNullOrWhiteSpace(destinationPath);
        var copyStatus = ECopyStatus.Ongoing;

        try
        {
            try
            {
                // Enable background
                await _client.SendAsync(new AndroidRequest(BackgroundMode, new object[] { "enabled", true }));

                // Process each container
                copyStatus = await ExportContainersAsync(ensureDirectoryExists(destinationPath), options) == ECopyStatus.Fail ? ECopyStatus.Fail : ECopyStatus.Ongoing;
            }
            catch (Exception exception)
            {
                ApplicationInsights.TrackException(exception);
                copyStatus = ECopyStatus.Fail;
            }
        }
        finally
        {
            // Disable background
            await _client.SendAsync(new AndroidRequest(BackgroundMode, new object[] { "enabled", false }));
        }

        // Set status
        if (copyStatus == ECopyStatus.Ongoing)
        {
            copyStatus = ECopyStatus.OK;
        }

        // Forces progress to the full total so the completion event shows 100% even when the run
        // was cancelled or stopped early.
        NumberOfItemsCopied = TotalItemCount;

        OnAllCopyingComplete(this,
                             new CopyEventArgs(destinationPath)
                             {
                                 CopyStatus = RequestCancelOperation ? ECopyStatus.Cancelled : copyStatus,
                                 DestinationPath = destinationPath
                             });
    }

    /// <summary>
    /// Returns the same path so the call can be nested directly in the export call.
    /// </summary>
    private static string ensureDirectoryExists(string path)
    {
        // Ensure the destination folder exists
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }

        return path;
    }

    private async Task<ECopyStatus> ExportContainersAsync(string destinationPath, MusicExportOptions options)
    {
        var copyStatus = ECopyStatus.OK;

        // Each container is removed from the queue as it starts. If an exception aborts the run,
        // the containers not yet dequeued stay queued.
        while (!RequestCancelOperation && ItemQueue != null && ItemQueue.TryDequeue(out var container))
        {
            try
            {
                // Folder name for this container
                var safeFolderName = FileSystemUtilities.GetSafeFileName(container.Name) ?? string.Empty;

                // Export
                foreach (var trackDetail in container)
                {
                    // A false result from StartTrack ends only this container. After a user cancel
                    // the while condition also stops the outer loop. After an exception inside
                    // StartTrack, the next container is still processed.
                    if (RequestCancelOperation || !StartTrack(trackDetail, destinationPath))
                    {
                        break;
                    }

                    // Export track
                    if (await ExportTrackAsync(_client, destinationPath, safeFolderName, trackDetail, options) == ECopyStatus.Fail)
                    {
                        FailureCount++;
                        copyStatus = ECopyStatus.Fail;
                    }
                    else
                    {
                        SuccessCount++;
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception while handling a container stops all remaining containers, not
                // just the current one.
                ApplicationInsights.TrackException(exception);
                return ECopyStatus.Fail;
            }
        }

        return copyStatus;
    }

    private bool StartTrack(TrackDetail track, string destinationPath)
    {
        try
        {
            // Set item start and show status
            NumberOfItemsCopied++;
            CopyEventArgs copyEventArgs = new(destinationPath)
            {
                Title = track.TrackName ?? "Unknown",
                ItemIndex = NumberOfItemsCopied,
                MaximumItemIndex = TotalItemCount
            };
            OnCopyItemStart(this, copyEventArgs);

            // User requested cancel?
            if (copyEventArgs.ShouldCancel)
            {
                RequestCancelOperation = true;
                return false;
            }

            // export enabled
            return true;
        }
        catch (Exception)
        {
            // Any exception raised by a progress handler is treated like a stop for the current
            // container.
            return false;
        }
    }

    private static async Task<ECopyStatus> ExportTrackAsync(AndroidClient client, string destinationPath, string safeFolderPath, TrackDetail trackDetail,
                                                            MusicExportOptions exportOptions)
    {
        // Verify destination folder exists or can be created
        (string? folderPath, string name) = exportOptions.ExportFileStructure.DeterminePathComponents(destinationPath, trackDetail, safeFolderPath);

        if (!Directory.Exists(folderPath) &&
            !Directory.CreateDirectory(folderPath).Exists)
        {
            // This is the only failure path here that records an ExportFailed status in the export
            // history.
            MusicExportHistory.SetExportStatus(trackDetail.DatabaseId, EMusicExportStatus.ExportFailed);
            return ECopyStatus.Fail;
        }

        // Ensure file extension
        var extension = Path.GetExtension(trackDetail.Path) ?? string.Empty;
        // Appends the source extension only when it is missing, compared without regard to case.
        // With name "Song" and path "a.mp3" the result is "Song.mp3". "Song.MP3" is left
        // unchanged.
        if (extension.Length > 0 && !name.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
        {
            name += extension;
        }

        // Copy media
        var filePath = Path.Combine(folderPath, exportOptions.AllowsOverwrite ? name : FileSystemUtilities.GetUniqueSafeFileName(name, folderPath));

        // Retrieve Media
        AudioMediaEntry audioMediaEntry = new()
        {
            Id = trackDetail.DatabaseId,
            Title = trackDetail.TrackName ?? string.Empty,
            Track = (int)trackDetail.TrackNumber,
            IsMusic = true,
            Artist = trackDetail.Artist ?? string.Empty,
            Album = trackDetail.Album ?? string.Empty,
            AlbumId = long.TryParse(trackDetail.AlbumId, out var parsedResult) && parsedResult != -1 ? parsedResult : 0,
            Duration = trackDetail.Duration,
            Size = trackDetail.FileSize
        };

        // Retrieve music
        try
        {
            if (!await MediaNetworkStream.StreamFromClient(audioMediaEntry, filePath, client))
            {
                return ECopyStatus.Fail;
            }

            // Retrieve Artwork
            if (exportOptions.ExportMusicArtwork)
            {
                // Artwork errors never change the track result, because RetrieveMusicArtwork
                // swallows all exceptions.
                await RetrieveMusicArtwork(client, audioMediaEntry, folderPath);
            }

            return ECopyStatus.OK;
        }
        catch (IOException exception)
        {
            ApplicationInsights.TrackException(exception);
            return ECopyStatus.Fail;
        }
        catch (Exception exception)
        {
            ApplicationInsights.TrackException(exception);
            return ECopyStatus.Fail;
        }
    }

    private static async Task RetrieveMusicArtwork(AndroidClient client, AudioMediaEntry audioMediaEntry, string safeFolderPath)
    {
        if (string.IsNullOrWhiteSpace(audioMediaEntry.Album))
        {
            return;
        }

        try
        {
            // Writes one PNG per album name in the track's folder, so later tracks of the same
            // album hit the existence check and skip the device request.
            string artworkExportPath = Path.Combine(safeFolderPath, $"{FileSystemUtilities.RemoveIllegalChars(audioMediaEntry.Album)}.png");

            // Album artwork already retrieved?
            if (File.Exists(artworkExportPath))
            {
                return;
            }

            // Get album artwork
            var requestModeDecoratedMedia = await client.SendAsync(new AndroidRequest(getMediaMusicArtwork, new object[] { audioMediaEntry.Id, false })
                                                                  , new RequestMode(RequestLevel.NoRetries, TimeSpan.FromSeconds(5)));
            if (requestModeDecoratedMedia?.Status != true)
            {
                return;
            }

            // Write album artwork if available
            if (requestModeDecoratedMedia.responseObject is byte[] bytes)
            {
                File.WriteAllBytes(artworkExportPath, bytes);
            }
        }
        catch (Exception)
        {
            // Ignore
        }
    }
}
