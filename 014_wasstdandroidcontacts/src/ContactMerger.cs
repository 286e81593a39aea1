using System.Linq;
using was.std.android.contacts.data;

namespace was.std.android.contacts
{
    static class ContactMerger
    {
        /// <summary>
        /// Collapses entries sharing a name key into the first one seen, then refills the caller's
        /// list with the survivors only.
        /// </summary>
        public static void MergeDuplicates(List<VCardContent> l_all_vcards)
        {
            if (l_all_vcards.Count == 0) return;

            Dictionary<string, VCardContent> dict_rmv = [];
            foreach (var item in l_all_vcards)
            {
                string v_n_key = GetVCardName(item);
                if (!dict_rmv.ContainsKey(v_n_key))
                {
                    dict_rmv.Add(v_n_key, item);
                    continue;
                }
                // A repeated entry is folded into the survivor only when it has no nicknames.
                if (item.Nickname == null || item.Nickname.Count == 0)
                {
                    MergeVCard(item, dict_rmv[v_n_key]);
                }
            }
            l_all_vcards.Clear();
            l_all_vcards.AddRange(dict_rmv.Values);
        }

        static string GetVCardName(VCardContent item)
        {
            // The key is the lowercased given name followed by the family name, e.g. "Ann" + "Lee"
            // gives "annlee".
            var v_n_key = (string.IsNullOrWhiteSpace(item.N.GivenName) ? string.Empty : item.N.GivenName.ToLower())
                            + (string.IsNullOrWhiteSpace(item.N.FamilyName) ? string.Empty : item.N.FamilyName.ToLower());
            if (string.IsNullOrWhiteSpace(v_n_key))
            {
                if (item.Nickname != null && item.Nickname.Count > 0 && item.Nickname[0] != null && !string.IsNullOrWhiteSpace(item.Nickname[0]))
                    v_n_key = item.Nickname[0].ToLower();
                else
                    v_n_key = DateTime.Now.Ticks.ToString();
            }
            // Whitespace is stripped so that "Ann Lee" and "AnnLee" produce the same key.
            return new string([.. v_n_key.Where(a => !char.IsWhiteSpace(a))]);
        }

        static void MergeVCard(VCardContent v_item, VCardContent v_dict)
        {
            MergeVCardTels(v_item, v_dict);
            MergeVCardAdrs(v_item, v_dict);
            MergeVCardEmails(v_item, v_dict);
            MergeVCardNickName(v_item, v_dict);
            MergeVCardOther(v_item, v_dict);
        }

        /// <summary>
        /// Appends the items of inv that are not already present by IEquatable equality, then
        /// always empties inv.
        /// </summary>
        static void MergeItems<T>(List<T> inv, List<T> inv_dict) where T : IEquatable<T>
        {
            if (inv == null || inv.Count == 0) return;
            if (inv_dict == null) inv_dict = [];

            try
            {
                // An empty target takes everything as is, so duplicates within inv itself stay at
                // this step.
                if (inv_dict.Count == 0)
                {
                    inv_dict.AddRange(inv);
                    return;
                }
                foreach (var item in inv)
                {
                    if (inv_dict.Any(i => i.Equals(item))) continue;
                    inv_dict.Add(item);
                }
            }
            finally { inv.Clear(); }
        }

        static void MergeVCardTels(VCardContent v_item, VCardContent v_dict)
        {
            if (v_item.Tel == null || v_item.Tel.Count == 0) return;
            // The ??= stores the new list on the survivor first, so the merge writes into the
            // survivor's own list.
            MergeItems(v_item.Tel, v_dict.Tel ??= new List<TelDefinition>());
            v_item.Tel = null;
        }

        static void MergeVCardAdrs(VCardContent v_item, VCardContent v_dict)
        {
            if (v_item.Adr == null || v_item.Adr.Count == 0) return;
            MergeItems(v_item.Adr, v_dict.Adr ??= new List<AdrDefinition>());
            v_item.Adr = null;
        }

        static void MergeVCardEmails(VCardContent v_item, VCardContent v_dict)
        {
            if (v_item.Email == null || v_item.Email.Count == 0) return;
            MergeItems(v_item.Email, v_dict.Email ??= new List<EmailDefinition>());
            v_item.Email = null;
        }

        static void MergeVCardNickName(VCardContent v_item, VCardContent v_dict)
        {
            if (v_item.Nickname == null || v_item.Nickname.Count == 0) return;
            MergeItems(v_item.Nickname, v_dict.Nickname ??= new List<string>());
            v_item.Nickname = null;
        }

        static void MergeVCardOther(VCardContent v_item, VCardContent v_dict)
        {
            // Revision, PictureData and AndroidCustomFields are taken only when the survivor's value is
            // zero, null or empty.
            if (string.IsNullOrEmpty(v_dict.Revision) && !string.IsNullOrEmpty(v_item.Revision)) v_dict.Revision = v_item.Revision;
            if (v_dict.PictureData == null && v_item.PictureData != null) v_dict.PictureData = v_item.PictureData;
            // Distinct sounds are joined with ';', e.g. "a.wav" then "b.wav" gives "a.wav;b.wav";
            // a case-insensitive match is skipped.
            if (!string.IsNullOrEmpty(v_item.Sound) && !string.Equals(v_item.Sound, v_dict.Sound, StringComparison.OrdinalIgnoreCase)) v_dict.Sound = string.IsNullOrEmpty(v_dict.Sound) ? v_item.Sound : $"{v_dict.Sound};{v_item.Sound}";
            if (!string.IsNullOrEmpty(v_item.AndroidCustomFields) && string.IsNullOrEmpty(v_dict.AndroidCustomFields)) v_dict.AndroidCustomFields = v_item.AndroidCustomFields;
        }
    }
}
