/*
 * Removes repeated telephone, email and address entries within each contact, editing the contact's
 * own lists in place. The ProcessContacts overloads only loop over their input and call
 * ProcessAllDefinitions, which runs one normalizer for each non-null list. Each normalizer keeps
 * the first entry of every group of equal entries and removes the later ones. The normalizers
 * differ only in their equality test: numbers go through ContactsService.NumberStringsAreEqual,
 * emails compare ignoring case, and addresses go field by field through IsAdrEqual.
 */
using was.std.android.contacts.data;

namespace was.std.android.contacts.services
{
    internal static class ContactService
    {
        public static void ProcessContacts(List<VCardContent> items)
        {
            foreach (var item in items)
            {
                ProcessAllDefinitions(item);
            }
        }

        public static void ProcessContacts(IEnumerable<VCardContent> items)
        {
            foreach (var item in items)
            {
                ProcessAllDefinitions(item);
            }
        }

        public static void ProcessContacts(params VCardContent[] items)
        {
            foreach (var item in items)
            {
                ProcessAllDefinitions(item);
            }
        }

        /// <summary>
        /// Lists that are null are skipped rather than created, so a contact without them stays as
        /// it was.
        /// </summary>
        public static void ProcessAllDefinitions(VCardContent contact)
        {
            if (contact.Tel != null)
                NormalizeTelDefinitionList(contact.Tel);
            if (contact.Email != null)
                NormalizeEmailDefinitionList(contact.Email);
            if (contact.Adr != null)
                NormalizeAdrDefinitionList(contact.Adr);
        }

        private static void NormalizeTelDefinitionList(List<TelDefinition> definitions)
        {
            // With fewer than two entries nothing can repeat, so the list is returned unchanged.
            if (definitions.Count < 2)
                return;

            // Holds the items kept so far, so the first occurrence wins and later matches are
            // removed from definitions in place.
            List<TelDefinition> kept = new(definitions.Count);
            for (int i = 0; i < definitions.Count; ++i)
            {
                var definition = definitions[i];
                if (kept.Find((a) => ContactsService.NumberStringsAreEqual(a.TelephoneNumber, definition.TelephoneNumber)) != null)
                {
                    // The index steps back after a removal so the entry that slid into slot i is
                    // examined next. For [A, A', B] with A' matching A, i goes 1 to 0 to 1, and B
                    // is then checked.
                    definitions.RemoveAt(i--);
                    continue;
                }
                kept.Add(definition);
            }
            return;
        }

        private static void NormalizeEmailDefinitionList(List<EmailDefinition> definitions)
        {
            if (definitions.Count < 2)
                return;

            List<EmailDefinition> kept = new(definitions.Count);
            for (int i = 0; i < definitions.Count; ++i)
            {
                var definition = definitions[i];
                if (kept.Find((a) => string.Equals(a.EmailAddress, definition.EmailAddress, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    definitions.RemoveAt(i--);
                    continue;
                }
                kept.Add(definition);
            }
            return;
        }

        private static void NormalizeAdrDefinitionList(List<AdrDefinition> definitions)
        {
            if (definitions.Count < 2)
                return;

            List<AdrDefinition> kept = new(definitions.Count);
            for (int i = 0; i < definitions.Count; ++i)
            {
                var definition = definitions[i];
                if (kept.Find((a) => IsAdrEqual(a, definition)) != null)
                {
                    definitions.RemoveAt(i--);
                    continue;
                }
                kept.Add(definition);
            }
            return;
        }

        /// <summary>
        /// Two addresses match only when all eight fields pass IsEqual; the first field that
        /// differs ends the check.
        /// </summary>
        private static bool IsAdrEqual(AdrDefinition a1, AdrDefinition a2)
        {
            if (!IsEqual(a1.PoBox, a2.PoBox)) return false;
            if (!IsEqual(a1.ExtendedAddress, a2.ExtendedAddress)) return false;
            if (!IsEqual(a1.StreetAddress, a2.StreetAddress)) return false;
            if (!IsEqual(a1.Locality, a2.Locality)) return false;
            if (!IsEqual(a1.Region, a2.Region)) return false;
            if (!IsEqual(a1.PostCode, a2.PostCode)) return false;
            if (!IsEqual(a1.Country, a2.Country)) return false;
            if (!IsEqual(a1.CountryCode, a2.CountryCode)) return false;
            return true;
        }

        /// <summary>
        /// Each string is trimmed of surrounding whitespace and then of trailing commas, so "Main
        /// St, " becomes "Main St" and then matches "main st" ignoring case. Two blank or null
        /// values count as equal, while a blank value against a filled one does not.
        /// </summary>
        static bool IsEqual(string s1, string s2)
        {
            s1 = s1?.Trim()?.TrimEnd(',');
            s2 = s2?.Trim()?.TrimEnd(',');
            return string.IsNullOrWhiteSpace(s1) switch
            {
                false when !string.IsNullOrWhiteSpace(s2) => string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase),
                true when string.IsNullOrWhiteSpace(s2) => true,
                _ => false,
            };
        }
    }
}
