using System.Resources;

/// <summary>
/// This assembly's hidden-string calls name the obfuscator's table <c>ResourceStrings</c> (<c>cxg</c>, <c>Get</c>).
/// The table in this tree is was.droidtransfer.features.calllogs's <c>StringTable</c>, linked into this assembly by the project file;
/// these are aliases of its lookup. Its embedded resource is absent, so a lookup throws.
/// </summary>
internal static class ResourceStrings
{
    internal static string cxg(int id) => StringTable.Lookup(id);
    internal static string Get(int id) => StringTable.Lookup(id);
}

/// <summary>
/// The obfuscator's holder of hidden strings read by member name (<c>U.Cacd</c> in BackupWriter). No table id
/// is known for it, and its text is not in the tree, so it reads as every hidden string here does: it throws.
/// </summary>
internal static class U
{
    internal static string Cacd => throw new MissingManifestResourceException("The obfuscator's string table is not in this build.");
}
