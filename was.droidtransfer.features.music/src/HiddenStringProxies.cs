/// <summary>
/// The obfuscator's call proxies that hand back text (the unknown artist, album and title labels, the sync progress
/// texts, the track-metadata defaults). They stand for hidden strings: their meaning comes from the call sites, the key
/// each one hands to the string table is not in this tree. They stay lookups in the string table (was.droidtransfer.features.calllogs's
/// <c>StringTable</c>, linked in by the project file) and ask it for <see cref="KeyNotInTree"/>. The table's embedded
/// resource is absent, so like every hidden-string lookup they throw.
/// </summary>
internal static class HiddenStringProxy
{
    internal const int KeyNotInTree = -1;

    internal static string Lookup() => StringTable.Lookup(KeyNotInTree);
}

/// <summary>The unknown-artist label (called glu where the proxy names it).</summary>
internal static class ArtistFallbacks { internal static string GetUnknownArtist() => HiddenStringProxy.Lookup(); }

/// <summary>The unknown-album label of the track list.</summary>
internal static class UnknownLabels { internal static string gly() => HiddenStringProxy.Lookup(); }

internal static class UnknownGenreProvider { internal static string fyr() => HiddenStringProxy.Lookup(); }
internal static class UnknownYearProvider { internal static string fyx() => HiddenStringProxy.Lookup(); }
internal static class Holder012 { internal static string hpu() => HiddenStringProxy.Lookup(); }
internal static class Holder020 { internal static string hqk() => HiddenStringProxy.Lookup(); }
internal static class Holder021 { internal static string hqm() => HiddenStringProxy.Lookup(); }
internal static class Holder122 { internal static string hyg() => HiddenStringProxy.Lookup(); }
internal static class Holder123 { internal static string hyi() => HiddenStringProxy.Lookup(); }
internal static class Holder192 { internal static string idq() => HiddenStringProxy.Lookup(); }
internal static class Holder204 { internal static string ieo() => HiddenStringProxy.Lookup(); }
internal static class Holder210 { internal static string ifa() => HiddenStringProxy.Lookup(); }
internal static class Holder274 { internal static string ijy() => HiddenStringProxy.Lookup(); }
internal static class Holder283 { internal static string ikq() => HiddenStringProxy.Lookup(); }
internal static class Holder348 { internal static string ipr() => HiddenStringProxy.Lookup(); }
internal static class Holder136 { internal static string hzi() => HiddenStringProxy.Lookup(); }
internal static class Holder138 { internal static string hzm() => HiddenStringProxy.Lookup(); }
internal static class Holder140 { internal static string hzq() => HiddenStringProxy.Lookup(); }
internal static class Holder142 { internal static string hzu() => HiddenStringProxy.Lookup(); }
internal static class Holder144 { internal static string hzy() => HiddenStringProxy.Lookup(); }
internal static class Holder146 { internal static string iac() => HiddenStringProxy.Lookup(); }
internal static class Holder148 { internal static string iag() => HiddenStringProxy.Lookup(); }
internal static class Holder150 { internal static string iak() => HiddenStringProxy.Lookup(); }
internal static class Holder152 { internal static string iao() => HiddenStringProxy.Lookup(); }
internal static class Holder154 { internal static string ias() => HiddenStringProxy.Lookup(); }
internal static class Holder156 { internal static string iaw() => HiddenStringProxy.Lookup(); }
internal static class Holder157 { internal static string iay() => HiddenStringProxy.Lookup(); }
internal static class Holder158 { internal static string iba() => HiddenStringProxy.Lookup(); }
internal static class Holder159 { internal static string ibc() => HiddenStringProxy.Lookup(); }
internal static class Holder160 { internal static string ibe() => HiddenStringProxy.Lookup(); }
internal static class Holder161 { internal static string ibg() => HiddenStringProxy.Lookup(); }
internal static class Holder162 { internal static string ibi() => HiddenStringProxy.Lookup(); }
internal static class Holder163 { internal static string ibk() => HiddenStringProxy.Lookup(); }
internal static class Holder164 { internal static string ibm() => HiddenStringProxy.Lookup(); }
internal static class Holder165 { internal static string ibo() => HiddenStringProxy.Lookup(); }
