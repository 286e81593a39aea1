/*
 * Keeps an in-memory, lock-guarded map from track database id to export status, where an absent id
 * means NotExported. Setters raise StatusUpdated only when the stored status actually changes.
 */
using System;
using System.Collections.Generic;

namespace was.droidtransfer.features.music.export;

public static class MusicExportHistory
{
    private static readonly object _lock = new();
    private static readonly Dictionary<long, EMusicExportStatus> _history = new();

    public static event EventHandler<(long Id, EMusicExportStatus Status)>? StatusUpdated;

    public static void SetExportStatus(data.TrackDetail trackDetail, EMusicExportStatus exportStatus)
        => SetExportStatus(trackDetail.DatabaseId, exportStatus);

    public static void SetExportStatus(long trackId, EMusicExportStatus exportStatus)
    {
        lock (_lock)
        {
            // NotExported is stored as absence, so removing an id that was never present changes
            // nothing and raises no event.
            if (exportStatus == EMusicExportStatus.NotExported)
            {
                if (!_history.Remove(trackId))
                    return;
            }
            else
            {
                // Re-entering the same lock here is allowed because C# locks are reentrant on one
                // thread.
                if (GetExportStatus(trackId) == exportStatus)
                    return;

                _history[trackId] = exportStatus;
            }
        }

        // Raised after the lock is released, with a null sender.
        StatusUpdated?.Invoke(null, (trackId, exportStatus));
    }

    public static EMusicExportStatus GetExportStatus(data.TrackDetail trackDetail)
        => GetExportStatus(trackDetail.DatabaseId);

    public static EMusicExportStatus GetExportStatus(long trackId)
    {
        lock (_lock)
        {
            return _history.TryGetValue(trackId, out var exportStatus)
                ? exportStatus : EMusicExportStatus.NotExported;
        }
    }

    /// <summary>
    /// Raises no StatusUpdated events for the removed entries.
    /// </summary>
    public static void Clear()
    {
        lock (_lock)
        {
            _history.Clear();
        }
    }
}
