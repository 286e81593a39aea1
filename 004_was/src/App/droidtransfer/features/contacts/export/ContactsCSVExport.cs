namespace App.droidtransfer.features.contacts.export;

/// <summary>
/// Outlook is the first member, so an unset CSVExportFormat value means Outlook.
/// </summary>
public enum CSVExportFormat
{
    Outlook, GoogleContacts
}

internal enum ContactExportKind
{
    Standard, Extended
}
