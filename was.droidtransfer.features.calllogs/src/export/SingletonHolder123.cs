namespace was.droidtransfer.features.calllogs.export;

/// <summary>
/// The obfuscator's call proxy for the text between a contact's name and the extension of a
/// call-log file (CallLogExportWorker); its target is not in the tree. It hands on the page's own
/// label for one call log (the "callLog" resource string).
/// </summary>
internal static class SingletonHolder123
{
    public static string GetText() => "callLog".ResourceString();
}
