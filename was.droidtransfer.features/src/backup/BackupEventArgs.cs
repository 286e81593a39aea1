using System;

namespace was.droidtransfer.features.backup;

/// <summary>
/// Backup arguments
/// </summary>
public class BackupEventArgs : EventArgs
{
    private readonly string _Destination;
    private readonly bool _IsCancelled;

    /// <summary>
    /// Destination path if not cancelled
    /// </summary>
    public string Destination => _Destination;
    /// <summary>
    /// State of backup if true was cancelled otherwise successful or other error occured
    /// </summary>
    public bool IsCancelled => _IsCancelled;

    /// <summary>
    /// Both default, so a parameterless instance means not cancelled with a null destination.
    /// </summary>
    public BackupEventArgs(string destination = null, bool isCancelled = false)
    {
        // Destination is stored as given, with no check against the cancelled flag.
        _Destination = destination;
        _IsCancelled = isCancelled;
    }
}
