/*
 * Reports whether a string is made up only of text elements matched by a resource-loaded pattern,
 * within an element-count limit; null, empty, over-long or failing input gives false.
 */
using System;
using System.Text.RegularExpressions;
namespace was.droidtransfer.features.messaging;

internal static class EmojiValidation
{
    private static readonly Regex EmojiPattern = new Regex(global::StringResources.GetString(31132));
    public static bool IsEmojiOnly(string? text, int maxLength = int.MaxValue)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        try
        {
            // StringInfo counts text elements, so a multi-character sequence counts as one; two
            // elements with maxLength 1 returns false.
            var textInfo = new System.Globalization.StringInfo(text);
            if (textInfo.LengthInTextElements == 0 || textInfo.LengthInTextElements > maxLength)
                return false;
            var matchCount = EmojiPattern.Matches(text).Count;
            // Only the counts are compared, not where the matches fall.
            if (matchCount != textInfo.LengthInTextElements)
                return false;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
