// Replaces the maker's licence service DNA (was.winui.dna), called by 002 and 009, and its Map
// extension (011). This stand-in always refuses: the product is never licensed and nothing can make
// it so. The settings the app hands in (product name, keys, prefixes, store URL) are kept, but no
// key, setting or call turns the status to licensed.
namespace was.winui.dna;

public class DNA
{
    public static string ProductName { get; set; }
    public static List<string> ProductKeyList { get; set; }
    public static List<string> ActivationCodePrefixList { get; set; }
    public static List<string> OldActivationCodePrefixList { get; set; }
    public static bool IsUserAuthenticated { get; set; }
    public static string StoreURL { get; set; }

    /// <summary>There is no enterprise licence without a licence.</summary>
    public static bool IsEnterprise => false;

    /// <summary>The licence status; always false (not licensed).</summary>
    public static bool FetchCurrentDNAStatus() => false;

    /// <summary>The locally stored licence status; always false (not licensed).</summary>
    public static bool FetchCurrentLocalDNAStatus() => false;
}

public static class DNAExtensions
{
    /// <summary>Hands the value to the action (011: a window handle to a picker's initialiser).</summary>
    public static void Map<T>(this T value, Action<T> action) => action(value);
}
