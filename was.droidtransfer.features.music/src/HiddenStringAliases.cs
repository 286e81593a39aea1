/// <summary>
/// The artist pages read hidden strings through two more accessors keyed by 64-bit ids:
/// <c>Localisation.Root.t(id).t</c> and <c>StringTable.ct.h(id, check)</c>. They stay calls into the string
/// table (was.droidtransfer.features.calllogs's <c>StringTable</c>, linked in by the project file). These ids belong to another table whose keys
/// are not in this tree, so like the call proxies they ask for <see cref="HiddenStringProxy.KeyNotInTree"/>. The
/// table's embedded resource is absent, so a lookup throws.
/// </summary>
internal sealed class Localisation
{
    internal static Localisation Root { get; } = new();

    internal Entry t(long id) => new(id);

    internal readonly record struct Entry(long Id)
    {
        internal string t => StringTable.Lookup(HiddenStringProxy.KeyNotInTree);
    }
}

internal static class StringTableAliases
{
    extension(StringTable)
    {
        internal static Accessor ct => default;
    }

    internal readonly struct Accessor
    {
        internal string h(long id, long check) => StringTable.Lookup(HiddenStringProxy.KeyNotInTree);
    }
}
