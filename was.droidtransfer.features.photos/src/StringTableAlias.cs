/// <summary>
/// This assembly's hidden-string calls name the obfuscator's table <c>StringTable.GetString</c>. The table is
/// was.droidtransfer.features.calllogs's <c>StringTable</c> (its lookup is <c>Lookup</c>), linked into this assembly by the project file; this
/// names its lookup GetString. Its embedded resource is absent, so a lookup throws.
/// </summary>
internal static class StringTableAlias
{
    extension(StringTable)
    {
        internal static string GetString(int id) => StringTable.Lookup(id);
    }
}
