using System.Globalization;
using System.Linq;
using System.Text;

namespace was.droidtransfer.features.music.sync;

/// <summary>
/// Builds the key that matches a phone track with a library track: title, album and artist,
/// each trimmed, lower-cased, with accents and runs of white space folded, so tags that differ
/// only in case, accents or spacing give the same key.
/// </summary>
internal static class StringNormalization
{
    public static string CreateLibraryKey(string title, string album, string artist) =>
        $"{Normalize(title)}|{Normalize(album)}|{Normalize(artist)}";

    private static string Normalize(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return string.Empty;
        }

        var decomposed = value.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD);
        var kept = decomposed.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark);
        return string.Join(" ", new string(kept.ToArray()).Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));
    }
}
