/*
 * Delegate types for backup events and backup restore requests.
 */
namespace was.droidtransfer.features.backup;

public delegate void BackupEventHandler(Object sender, BackupEventArgs e);
public delegate void BackupRestoreRequestEventHandler(object sender, BackupRestoreRequestEventArgs e);
