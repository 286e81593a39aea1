/*
 * Names the three contact modes: backup, restore and add.
 */
namespace was.droidtransfer.features.contacts.io.data;

public enum ContactsBackupRestoreMode
{
    Backup,
    Restore,
    Add
}
