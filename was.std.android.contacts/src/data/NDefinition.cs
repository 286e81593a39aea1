/*
 * Holds a person's name parts as a value type. Equality and sort order come from family name, then
 * given name. The prefix, additional-name and suffix fields feed FullName and IsEmpty but never
 * equality or hashing.
 */
namespace was.std.android.contacts.data
{
    public struct NDefinition: IEquatable<NDefinition>, IComparable<NDefinition>
    {
        public readonly string FamilyName;
        public readonly string GivenName;
        /// <summary>
        /// Unlike the two readonly names, these three are mutable fields that may be set after
        /// construction. In a default or freshly constructed value they are null.
        /// </summary>
        public string AdditionalNames;
        public string HonorificPrefixes;
        public string HonorificSuffixes;

        public string FullName
        {
            get
            {
                var names = new[] { HonorificPrefixes, GivenName, AdditionalNames, FamilyName, HonorificSuffixes };
                // OfType<string> drops null parts. For example, prefix null, given "Ann",
                // additional null, family "Lee" and suffix null give "Ann Lee". Empty strings are
                // not dropped and still take a separator.
                return string.Join(' ', names.OfType<string>());
            }
        }



        public NDefinition(string familyName, string givenName)
        {
            FamilyName = familyName;
            GivenName = givenName;
        }
        #region Equals
        public readonly bool Equals(NDefinition other)
        {
            return string.Equals(FamilyName, other.FamilyName) && string.Equals(GivenName, other.GivenName);
        }

        public static bool operator ==(NDefinition a, NDefinition b) => a.Equals(b);

        public static bool operator !=(NDefinition a, NDefinition b) => !(a == b);

        public readonly int CompareTo(NDefinition other)
        {
            var compare = string.Compare(FamilyName, other.FamilyName, StringComparison.Ordinal);
            // Compares family names ordinally first and given names only on a tie. A null name
            // sorts before any non-null one.
            return compare != 0 ? compare : string.Compare(GivenName, other.GivenName, StringComparison.Ordinal);
        }

        /// <summary>
        /// True for default(NDefinition), where every field is null. Whitespace-only parts also
        /// count as empty.
        /// </summary>
        public readonly bool IsEmpty => 
            string.IsNullOrWhiteSpace(FamilyName) &&
            string.IsNullOrWhiteSpace(GivenName) &&
            string.IsNullOrWhiteSpace(AdditionalNames) &&
            string.IsNullOrWhiteSpace(HonorificPrefixes) &&
            string.IsNullOrWhiteSpace((HonorificSuffixes));

        #endregion

        #region Equals, GetHashCode Overrides

        public override readonly bool Equals(object? obj)
        {
            return obj is NDefinition other && this == other;
        }


        public override readonly int GetHashCode()
        {
            // Hashes the same two fields that Equals compares, with null hashing as zero, so equal
            // values hash alike.
            return (FamilyName?.GetHashCode() ?? 0) * 397 ^ (GivenName?.GetHashCode() ?? 0);
        }

        #endregion
    }
    
}
