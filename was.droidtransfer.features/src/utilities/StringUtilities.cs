/*
 * Extension methods for case-insensitive containment and equality tests on strings. Passing
 * ignoreCase as false throws NotImplementedException. The one exception is EqualsInvariant, where
 * a null or identical value returns before that check.
 */
using System;
using System.Text.RegularExpressions;

namespace was.droidtransfer.features.utilities
{
    public static class StringUtilities
    {
        public static bool ContainsInvariant(this string aString, string value, bool ignoreCase = true)
        {
            if(!ignoreCase)
            {
                throw new NotImplementedException("Case Sensitive is not implemented yet!");
            }

            // Escaping makes value match literally, so characters such as '.' or '*' are not read
            // as pattern syntax.
            string regexRule = Regex.Escape(value);

            return Regex.IsMatch(aString, regexRule, RegexOptions.IgnoreCase);
        }

        public static bool EqualsInvariant(this string aString, string value, bool ignoreCase = true)
        {
            if (value == null)
            {
                // A null value counts as equal to both a null aString and an empty one.
                return string.IsNullOrEmpty(aString);
            }

            if (aString == value)
            {
                return true;
            }
            
            if (!ignoreCase)
            {
                throw new NotImplementedException("Case Sensitive is not implemented yet!");
            }

            // Strings of different lengths return false before any case folding. Otherwise an
            // invariant lowercase match is tried first, then a culture-sensitive comparison that
            // ignores case.
            if (aString.Length != value.Length)
            {
                return false;
            }
            
            if(aString.ToLowerInvariant() == value.ToLowerInvariant())
            {
                return true;
            }
            
            return string.Compare(aString, value, ignoreCase) == 0;
        }
    }
}
