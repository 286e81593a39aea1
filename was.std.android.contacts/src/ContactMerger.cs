/*
 * Collapses contacts that share a name key into one entry each, rewriting the caller's list in
 * place. MergeDuplicates walks the list once and keeps the first contact seen for each key from
 * GetVCardName. Every later contact with that key goes to MergeVCard, with the first contact as
 * survivor. MergeVCard folds the telephone, address, email and nickname lists through MergeItems,
 * then fills scalar fields the survivor lacks. Each folded duplicate ends with its merged lists
 * set to null.
 */
using System.Linq;
using was.std.android.contacts.data;

namespace was.std.android.contacts
{
    static class ContactMerger
    {
        public static void MergeDuplicates(List<VCardContent> contacts)
        {
            // An empty list returns at once, leaving it untouched.
            if (contacts.Count == 0) return;

            Dictionary<string, VCardContent> survivors = [];
            foreach (var item in contacts)
            {
                string nameKey = GetVCardName(item);
                if (!survivors.ContainsKey(nameKey))
                {
                    survivors.Add(nameKey, item);
                    continue;
                }
                // A repeated entry is folded into the survivor, nicknames included.
                MergeVCard(item, survivors[nameKey]);
            }
            // The list is rebuilt from the dictionary only after the loop, so the foreach over
            // contacts never sees the list change under it.
            contacts.Clear();
            contacts.AddRange(survivors.Values);
        }

        /// <summary>
        /// Builds the key from the lowercased given name followed by the family name, with all
        /// whitespace removed, so "Mary Ann" with "Lee" and "maryann" with "LEE" both give
        /// "maryannlee". When both names are blank, the first non-blank nickname is used. Failing
        /// that, the current clock ticks become the key, which keeps such a contact apart from
        /// named ones.
        /// </summary>
        static string GetVCardName(VCardContent item)
        {
            var nameKey = (string.IsNullOrWhiteSpace(item.N.GivenName) ? string.Empty : item.N.GivenName.ToLower())
                            + (string.IsNullOrWhiteSpace(item.N.FamilyName) ? string.Empty : item.N.FamilyName.ToLower());
            if (string.IsNullOrWhiteSpace(nameKey))
            {
                if (item.Nickname != null && item.Nickname.Count > 0 && item.Nickname[0] != null && !string.IsNullOrWhiteSpace(item.Nickname[0]))
                    nameKey = item.Nickname[0].ToLower();
                else
                    nameKey = DateTime.Now.Ticks.ToString();
            }
            return new string([.. nameKey.Where(a => !char.IsWhiteSpace(a))]);
        }

        static void MergeVCard(VCardContent duplicate, VCardContent survivor)
        {
            MergeVCardTels(duplicate, survivor);
            MergeVCardAdrs(duplicate, survivor);
            MergeVCardEmails(duplicate, survivor);
            MergeVCardNickName(duplicate, survivor);
            MergeVCardOther(duplicate, survivor);
        }

        /// <summary>
        /// Appends each item of inv that target lacks, using IEquatable equality. When target
        /// starts empty, all of inv is copied without comparison. inv is cleared in the finally
        /// block, so the duplicate loses its items even if the copy throws.
        /// </summary>
        static void MergeItems<T>(List<T> inv, List<T> target) where T : IEquatable<T>
        {
            if (inv == null || inv.Count == 0) return;
            if (target == null) target = [];

            try
            {
                if (target.Count == 0)
                {
                    target.AddRange(inv);
                    return;
                }
                foreach (var item in inv)
                {
                    if (target.Any(i => i.Equals(item))) continue;
                    target.Add(item);
                }
            }
            finally { inv.Clear(); }
        }

        static void MergeVCardTels(VCardContent duplicate, VCardContent survivor)
        {
            if (duplicate.Tel == null || duplicate.Tel.Count == 0) return;
            // The ??= gives the survivor a list first, so MergeItems always receives a non-null
            // target here.
            MergeItems(duplicate.Tel, survivor.Tel ??= new List<TelDefinition>());
            duplicate.Tel = null;
        }

        static void MergeVCardAdrs(VCardContent duplicate, VCardContent survivor)
        {
            if (duplicate.Adr == null || duplicate.Adr.Count == 0) return;
            MergeItems(duplicate.Adr, survivor.Adr ??= new List<AdrDefinition>());
            duplicate.Adr = null;
        }

        static void MergeVCardEmails(VCardContent duplicate, VCardContent survivor)
        {
            if (duplicate.Email == null || duplicate.Email.Count == 0) return;
            MergeItems(duplicate.Email, survivor.Email ??= new List<EmailDefinition>());
            duplicate.Email = null;
        }

        static void MergeVCardNickName(VCardContent duplicate, VCardContent survivor)
        {
            if (duplicate.Nickname == null || duplicate.Nickname.Count == 0) return;
            MergeItems(duplicate.Nickname, survivor.Nickname ??= new List<string>());
            duplicate.Nickname = null;
        }

        static void MergeVCardOther(VCardContent duplicate, VCardContent survivor)
        {
            // Revision, PictureData and AndroidCustomFields are taken only when the survivor's value is
            // zero, null or empty.
            if (string.IsNullOrEmpty(survivor.Revision) && !string.IsNullOrEmpty(duplicate.Revision)) survivor.Revision = duplicate.Revision;
            if (survivor.PictureData == null && duplicate.PictureData != null) survivor.PictureData = duplicate.PictureData;
            // Sound is the one field combined rather than only filled. A value that differs when
            // compared ignoring case is appended after a semicolon, so "a.ogg" plus "b.ogg"
            // becomes "a.ogg;b.ogg".
            if (!string.IsNullOrEmpty(duplicate.Sound) && !string.Equals(duplicate.Sound, survivor.Sound, StringComparison.OrdinalIgnoreCase)) survivor.Sound = string.IsNullOrEmpty(survivor.Sound) ? duplicate.Sound : $"{survivor.Sound};{duplicate.Sound}";
            if (!string.IsNullOrEmpty(duplicate.AndroidCustomFields) && string.IsNullOrEmpty(survivor.AndroidCustomFields)) survivor.AndroidCustomFields = duplicate.AndroidCustomFields;
        }
    }
}
