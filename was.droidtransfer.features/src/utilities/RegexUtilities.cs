/*
 * Turns a search term into a .NET regex pattern string in which each foldable letter becomes a
 * bracketed class of its accented and related forms, so that one pattern finds spelling variants
 * of the term. The term is lowercased first and read one UTF-16 char at a time. Each char yields
 * exactly one class, literal or escaped char, so the pattern has as many positions as the input
 * has chars. The method only builds the string; compiling and matching are left to the caller.
 */
using System.Text;

namespace was.droidtransfer.features.utilities;

public static class RegexUtilities
{
    /// <summary>
    ///     Creates a regex pattern that matches the specified search term, ignoring diacritics and character
    ///     variations between French and German languages.
    /// </summary>
    /// <param name="searchTerm">The search term to create the pattern for.</param>
    /// <returns>A regex pattern string that can be used with Regex class.</returns>
    public static string CreateInvariantSearchPattern(string searchTerm)
    {
        var patternBuilder = new StringBuilder();

        // ToLower uses the current culture, and every class below lists only lowercase forms, so
        // text with capitals such as "Été" matches only if the caller adds a case-insensitive
        // option. A null term throws here. An empty term gives an empty pattern, which matches at
        // every position of any input.
        foreach (var c in searchTerm.ToLower())
            switch (c)
            {
                // A base letter and all of its variants share one class, so any of them in the
                // term yields the same pattern. For example, "Café" gives
                // "[cçćĉċč][aàáâãäåæāăą]f[eèéêëðēĕėęě]", since 'f' has no case and falls through
                // to the default branch.
                case 'a':
                case 'à':
                case 'á':
                case 'â':
                case 'ã':
                case 'ä':
                case 'å':
                // The ligatures 'æ' and 'œ' are grouped with a single vowel, so each matches one
                // char like any other member of its class.
                case 'æ':
                case 'ā':
                case 'ă':
                case 'ą':
                    patternBuilder.Append("[aàáâãäåæāăą]");
                    break;

                case 'c':
                case 'ç':
                case 'ć':
                case 'ĉ':
                case 'ċ':
                case 'č':
                    patternBuilder.Append("[cçćĉċč]");
                    break;

                case 'd':
                case 'ď':
                case 'đ':
                    patternBuilder.Append("[dďđ]");
                    break;

                case 'e':
                case 'è':
                case 'é':
                case 'ê':
                case 'ë':
                case 'ð':
                case 'ē':
                case 'ĕ':
                case 'ė':
                case 'ę':
                case 'ě':
                    patternBuilder.Append("[eèéêëðēĕėęě]");
                    break;

                case 'g':
                case 'ĝ':
                case 'ğ':
                case 'ġ':
                case 'ģ':
                    patternBuilder.Append("[gĝğġģ]");
                    break;

                case 'h':
                case 'ĥ':
                case 'ħ':
                    patternBuilder.Append("[hĥħ]");
                    break;

                case 'i':
                case 'ì':
                case 'í':
                case 'î':
                case 'ï':
                case 'ĩ':
                case 'ī':
                case 'ĭ':
                case 'į':
                case 'ı':
                case 'ĳ':
                    patternBuilder.Append("[iìíîïĩīĭįıĳ]");
                    break;

                case 'j':
                case 'ĵ':
                    patternBuilder.Append("[jĵ]");
                    break;

                case 'k':
                case 'ķ':
                case 'ĸ':
                    patternBuilder.Append("[kķĸ]");
                    break;

                case 'l':
                case 'ĺ':
                case 'ļ':
                case 'ľ':
                case 'ŀ':
                case 'ł':
                    patternBuilder.Append("[lĺļľŀł]");
                    break;

                case 'n':
                case 'ñ':
                case 'ń':
                case 'ņ':
                case 'ň':
                    patternBuilder.Append("[nñńņň]");
                    break;

                case 'o':
                case 'ò':
                case 'ó':
                case 'ô':
                case 'õ':
                case 'ö':
                case 'ø':
                case 'ō':
                case 'ŏ':
                case 'ő':
                case 'œ':
                    patternBuilder.Append("[oòóôõöøōŏőœ]");
                    break;

                case 'p':
                case 'þ':
                    patternBuilder.Append("[pþ]");
                    break;

                case 'r':
                case 'ŕ':
                case 'ŗ':
                case 'ř':
                    patternBuilder.Append("[rŕŗř]");
                    break;

                // Because one char maps to one class, 'ß' stands for a single letter: "straße"
                // yields a pattern that matches "straße" and "strase" but not the two-letter
                // spelling "strasse".
                case 's':
                case 'ß':
                case 'ś':
                case 'ŝ':
                case 'ş':
                case 'š':
                case 'ſ':
                    patternBuilder.Append("[sßśŝşšſ]");
                    break;

                case 't':
                case 'ţ':
                case 'ť':
                case 'ŧ':
                    patternBuilder.Append("[tţťŧ]");
                    break;

                case 'u':
                case 'ù':
                case 'ú':
                case 'û':
                case 'ü':
                case 'ũ':
                case 'ū':
                case 'ŭ':
                case 'ů':
                case 'ű':
                case 'ų':
                    patternBuilder.Append("[uùúûüũūŭůűų]");
                    break;

                case 'w':
                case 'ŵ':
                    patternBuilder.Append("[wŵ]");
                    break;

                case 'y':
                case 'ý':
                case 'ÿ':
                case 'ŷ':
                    patternBuilder.Append("[yýÿŷ]");
                    break;

                case 'z':
                case 'ź':
                case 'ż':
                case 'ž':
                    patternBuilder.Append("[zźżž]");
                    break;

                // Letters, digits and underscore are copied bare because a backslash before them
                // could form a regex escape such as \d or \w. Every other char, including spaces
                // and regex metacharacters, gets a backslash so it matches literally; for example,
                // "a.b" becomes "[aàáâãäåæāăą]\.b".
                default:
                    // For any other character, just escape it for regex
                    if (c == '_' || char.IsLetterOrDigit(c))
                        patternBuilder.Append(c);
                    else
                        patternBuilder.Append($"\\{c}");
                    break;
            }

        // The pattern has no anchors, so it matches the term anywhere inside a longer string.
        return patternBuilder.ToString();
    }
}
