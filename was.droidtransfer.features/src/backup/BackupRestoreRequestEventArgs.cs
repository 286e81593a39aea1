/*
 * Event data through which a handler allows a restore; IsPermitted defaults to false.
 */
namespace was.droidtransfer.features.backup; 
public class BackupRestoreRequestEventArgs : EventArgs {
  public bool IsPermitted { get; set; } = false; 
}
