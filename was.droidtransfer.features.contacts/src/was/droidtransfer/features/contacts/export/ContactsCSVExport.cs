namespace was.droidtransfer.features.contacts.export;

/// <summary>
/// Outlook is the first member, so an unset CSVExportFormat value means Outlook.
/// </summary>
public enum CSVExportFormat
{
    Outlook, GoogleContacts
}

/// <summary>
/// How VCardExportWorker saves: SingleOperation (the default) walks the contacts one by one,
/// MultipleFiles writes one vCard file per contact into a folder in one batch.
/// </summary>
internal enum ContactExportKind
{
    SingleOperation, MultipleFiles
}
