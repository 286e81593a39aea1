/*
 * Orders strings so that those containing at least one letter come before those containing none.
 * Within each group, strings are compared ordinally, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.utilities
{
    public class StringAlphaFirstComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            bool xIsStartingWithLetter = IsStartWithLetter(x);
            bool yIsStartingWithLetter = IsStartWithLetter(y);

            if (xIsStartingWithLetter && !yIsStartingWithLetter)
            {
                return -1;
            }
            else if (!xIsStartingWithLetter && yIsStartingWithLetter)
            {
                return 1;
            }

            // Reached when both strings have a letter or neither does; for example, "9a" and "a"
            // both contain letters, so the ordinal comparison decides.
            return String.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }

        static bool IsAllowedWord(string a)
        {
            if (!string.IsNullOrEmpty(a))
            {
                return a.All(c => char.IsLetter(c) || c == ' ' || c == ',');
            }
            return false;
        }

        static bool IsStartWithLetter(string a)
        {
            if (a == null)
            {
                return false;
            }
            // Looks at every character, not just the first, so "1a" counts as having a letter;
            // null counts as letterless.
            return a.Any(c => char.IsLetter(c));
        }
    }
}
