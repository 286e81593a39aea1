/*
 * Names the device feature areas that a feature page can stand for.
 */
namespace was.droidtransfer.features;

public enum EDeviceFunctionality
{
    Music, Photos, Contacts, Calendars, Notes, Messages, VoiceMail, Files, 
    Books, CallLogs, Internet, Reminders, BackupExplorer, Podcasts, Clipboard
}
