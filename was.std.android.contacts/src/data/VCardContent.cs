/*
 * Holds one contact's vCard fields and derives from them the text a contact list shows: a contact
 * name, a display name, initials and a sort key. Each falls back from the structured name N to Fn,
 * then the first email address, then the first phone number, then an empty string. Two static
 * settings, DisplayNameOrder and SortOrder, are shared by every instance and decide whether the
 * family name leads. CompareTo orders contacts by SortName, while Equals and GetHashCode compare
 * names, note, title and the email, address and phone lists. Change notifications are raised only
 * when Org is set and when RetrievePictureAsync loads a photo, through a handler field updated
 * without locks.
 */
using Microsoft.UI.Xaml.Media;
using was.android.communication.client;
using was.android.connect.common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using was.std.android.contacts.services;

namespace was.std.android.contacts.data
{
    /// <summary>
    /// Sorting uses SortName, while equality uses contact data, so two contacts can compare as 0
    /// yet not be Equal, e.g. the same name with different phone lists.
    /// </summary>
    public class VCardContent : IComparable<VCardContent>, IEquatable<VCardContent>, INotifyPropertyChanged
    {

        #region Properties
        /// <summary>
        /// Shared by all instances, so changing it alters DisplayName and Initials of every contact
        /// at once, and raises no PropertyChanged on any of them.
        /// </summary>
        public static VCardNameOrder DisplayNameOrder { get; set; }
        /// <summary>
        /// Shared like DisplayNameOrder but read only by SortName, so a list can be sorted in one
        /// order while names are shown in the other.
        /// </summary>
        public static VCardNameOrder SortOrder { get; set; }

        /// <summary>
        /// Backing delegate for PropertyChanged, read directly by the Org setter and
        /// RetrievePictureAsync with a null check, so nothing happens when no one has subscribed.
        /// </summary>
        private PropertyChangedEventHandler mPropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Lock-free subscribe: read the current delegate, build the combined one, and swap
                // it in only if the field still holds what was read. If another thread changed the
                // field meanwhile, CompareExchange returns the newer value and the loop retries
                // with it, so no concurrent subscription is lost.
                var oldValue = mPropertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = oldValue;
                    var newValue = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    oldValue = Interlocked.CompareExchange(ref mPropertyChanged, newValue, comparand);
                }
                while (oldValue != comparand);
            }

            remove
            {
                // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler
                // that is not subscribed leaves the delegate unchanged.
                var oldValue = mPropertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = oldValue;
                    var newValue = (PropertyChangedEventHandler)Delegate.Remove(comparand, value);
                    oldValue = Interlocked.CompareExchange(ref mPropertyChanged, newValue, comparand);
                }
                while (oldValue != comparand);
            }
        }

        public List<AdrDefinition> Adr { get; set; }
        public List<string> Categories { get; set; }
        public List<string> Class { get; set; }
        public long ContactId { get; set; }

        /// <summary>
        /// Takes the first usable source: full structured name, then Fn, then first email, then
        /// first phone, then an empty string. Unlike DisplayName it ignores DisplayNameOrder and
        /// uses N.FullName as is.
        /// </summary>
        public string ContactName
        {
            get
            {
                if (!N.IsEmpty)
                {
                    return N.FullName;
                }
                else if (!string.IsNullOrWhiteSpace(Fn))
                {
                    return Fn;
                }
                else if (Email != null)
                {
                    // Only the first list entry is consulted; a blank first email is not skipped
                    // in favour of a later one, and the lookup falls through to the phone check
                    // below.
                    var email = Email.FirstOrDefault()?.EmailAddress;
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email;
                    }
                }

                // Reached when N is empty, Fn is blank and the email list is null or its first
                // address is blank.
                if (Tel != null)
                {
                    string phone = Tel.FirstOrDefault()?.TelephoneNumber;
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the name from the parts of N in the order set by DisplayNameOrder; if that yields
        /// nothing, falls back to Fn, first email, first phone, then an empty string.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!N.IsEmpty)
                {
                    var displayName = new StringBuilder();
                    // The family-first form needs a family name to lead with; when it is blank
                    // under LastThenFirst, the family name and suffixes are left out entirely,
                    // since the FirstThenLast branch below is skipped too.
                    if ((DisplayNameOrder == VCardNameOrder.LastThenFirst) && !String.IsNullOrWhiteSpace(N.FamilyName))
                    {
                        displayName.Append(N.FamilyName);
                        if (!String.IsNullOrWhiteSpace(N.HonorificSuffixes)) displayName.Append(' ').Append(N.HonorificSuffixes);
                        // The looked-up separator goes between the family part and the given part.
                        // Example with family "Doe", given "Jane" under LastThenFirst: "Doe", the
                        // separator, then "Jane ", trimmed to end at "Jane".
                        displayName.Append(StringTable.Lookup(9601));
                    }
                    if (!String.IsNullOrWhiteSpace(N.HonorificPrefixes)) displayName.Append(N.HonorificPrefixes).Append(' ');
                    if (!String.IsNullOrWhiteSpace(N.GivenName)) displayName.Append(N.GivenName).Append(' ');
                    if (!String.IsNullOrWhiteSpace(N.AdditionalNames)) displayName.Append(N.AdditionalNames).Append(' ');
                    // FirstThenLast example: given "Jane", additional "Q", family "Doe", suffix
                    // "Jr." gives "Jane Q Doe Jr.".
                    if (DisplayNameOrder == VCardNameOrder.FirstThenLast)
                    {
                        if (!String.IsNullOrWhiteSpace(N.FamilyName)) displayName.Append(N.FamilyName).Append(' ');
                        if (!String.IsNullOrWhiteSpace(N.HonorificSuffixes)) displayName.Append(N.HonorificSuffixes);
                    }

                    // Each part is appended with a trailing space, so this strips trailing spaces
                    // and commas from the end; if nothing is left, the contact falls back to Fn
                    // below.
                    while ((displayName.Length > 0) && ((displayName[^1] == ' ') || (displayName[^1] == ',')))
                    {
                        displayName.Remove(displayName.Length - 1, 1);
                    }
                    if (displayName.Length > 0) return displayName.ToString();
                }

                if (!string.IsNullOrWhiteSpace(Fn))
                {
                    return Fn;
                }
                else if (Email != null)
                {
                    var email = Email.FirstOrDefault()?.EmailAddress;
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email;
                    }
                }

                if (Tel != null)
                {
                    string phone = Tel.FirstOrDefault()?.TelephoneNumber;
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns one or two uppercase characters. With both given and family names it joins their
        /// first characters with a looked-up separator, ordered by DisplayNameOrder; e.g. "jane"
        /// and "doe" under FirstThenLast give "J", separator, "D". Any other order puts the family
        /// initial first.
        /// </summary>
        public string Initials
        {
            get
            {
                if (!N.IsEmpty)
                {
                    if (!string.IsNullOrWhiteSpace(N.GivenName) && !string.IsNullOrWhiteSpace(N.FamilyName))
                    {
                        if (DisplayNameOrder == VCardNameOrder.FirstThenLast)
                        {
                            return $"{N.GivenName[0]}{StringTable.Lookup(9623)}{N.FamilyName[0]}".ToUpperInvariant();
                        }
                        else
                        {
                            return $"{N.FamilyName[0]}{StringTable.Lookup(9623)}{N.GivenName[0]}".ToUpperInvariant();
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(N.GivenName))
                    {
                        // Only one name part is present, so its first character stands alone.
                        return N.GivenName[0].ToString().ToUpperInvariant();
                    }
                    else if (!string.IsNullOrWhiteSpace(N.FamilyName))
                    {
                        return N.FamilyName[0].ToString().ToUpperInvariant();
                    }
                }

                if (!string.IsNullOrWhiteSpace(Fn))
                {
                    // Fn is trimmed first so leading whitespace does not become the initial; e.g.
                    // "  alex" gives "A".
                    return Fn.Trim()[0].ToString().ToUpperInvariant();
                }
                else if (Email != null)
                {
                    var email = Email.FirstOrDefault()?.EmailAddress;
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        // For email and phone the first character of the raw string is used;
                        // ToUpperInvariant leaves non-letters as they are, so a phone "+12" gives
                        // "+".
                        return email[0].ToString().ToUpperInvariant();
                    }
                }

                if (Tel != null)
                {
                    string phone = Tel.FirstOrDefault()?.TelephoneNumber;
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone[0].ToString().ToUpperInvariant();
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// List order matters: derived names read only the first entry, and Equals compares entries
        /// by position.
        /// </summary>
        public List<EmailDefinition> Email { get; set; }
        public string Fn { get; set; }
        public List<LabelDefinition> Label { get; set; }
        public string Mailer { get; set; }
        /// <summary>
        /// Dereferenced without a null check by ContactName, DisplayName, Initials, SortName,
        /// IsEmpty, Equals and ToString, so it must be set before any of them is read.
        /// </summary>
        public NDefinition N { get; set; }
        public long NameRawContactId { get; internal set; }
        public List<string> Nickname { get; set; }
        public string Note { get; set; }

        List<string> mOrg;
        /// <summary>
        /// The only stored data property whose setter raises PropertyChanged; the event carries a
        /// looked-up property name.
        /// </summary>
        public List<string> Org
        {
            get
            {
                return mOrg;
            }

            set
            {
                mOrg = value;
                // Raised after the field is written, so handlers reading Org see the new list; it
                // is raised even when the same list is assigned again.
                mPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.Lookup(9594)));
            }
        }

        public int PhotoId { get; set; }

        /// <summary>
        /// Loads the photo through ContactPhotoLoader and caches it in PictureBitmapImage, so later
        /// calls return without loading. If the loader returns null, the property stays null and
        /// the next call tries again.
        /// </summary>
        public async Task RetrievePictureAsync(AndroidClient androidClient)
        {
            if (PictureBitmapImage == null)
            {
                PictureBitmapImage = await ContactPhotoLoader.LoadContactPhotoAsync(this, androidClient);
                // Notifies after assignment so bound views re-read the picture; raised even when
                // the loader returned null.
                mPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.Lookup(9621)));
            }
        }

        /// <summary>
        /// Set only by RetrievePictureAsync.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage PictureBitmapImage { get; private set; }
        public byte[] PictureData { get; set; }
        public string Revision { get; set; }
        public string Role { get; set; }

        /// <summary>
        /// Like DisplayName but ordered by SortOrder, with a plain space after the family name
        /// instead of the looked-up separator, and honorific prefixes and suffixes moved to the end
        /// so they do not decide list position. Example: prefix "Dr.", given "Jane", family "Doe"
        /// under LastThenFirst gives "Doe Jane Dr.".
        /// </summary>
        public string SortName
        {
            get
            {
                if (!N.IsEmpty)
                {
                    var displayName = new StringBuilder();
                    if ((SortOrder == VCardNameOrder.LastThenFirst) && !String.IsNullOrWhiteSpace(N.FamilyName))
                    {
                        displayName.Append(N.FamilyName).Append(' ');
                    }
                    if (!String.IsNullOrWhiteSpace(N.GivenName)) displayName.Append(N.GivenName).Append(' ');
                    if (!String.IsNullOrWhiteSpace(N.AdditionalNames)) displayName.Append(N.AdditionalNames).Append(' ');
                    if (SortOrder == VCardNameOrder.FirstThenLast)
                    {
                        if (!String.IsNullOrWhiteSpace(N.FamilyName)) displayName.Append(N.FamilyName).Append(' ');
                    }
                    if (!String.IsNullOrWhiteSpace(N.HonorificPrefixes)) displayName.Append(N.HonorificPrefixes);
                    // Prefix and suffix are appended with no space between them, so both present
                    // end the key as e.g. "Dr.Jr.".
                    if (!String.IsNullOrWhiteSpace(N.HonorificSuffixes)) displayName.Append(N.HonorificSuffixes);

                    while ((displayName.Length > 0) && ((displayName[^1] == ' ') || (displayName[^1] == ',')))
                    {
                        displayName.Remove(displayName.Length - 1, 1);
                    }
                    if (displayName.Length > 0) return displayName.ToString();
                }


                // Same fallback chain as DisplayName when the structured name yields no text.
                if (!string.IsNullOrWhiteSpace(Fn))
                {
                    return Fn;
                }
                else if (Email != null)
                {
                    var email = Email.FirstOrDefault()?.EmailAddress;
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email;
                    }
                }

                if (Tel != null)
                {
                    string phone = Tel.FirstOrDefault()?.TelephoneNumber;
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone;
                    }
                }

                return string.Empty;
            }
        }

        public string SortString { get; set; }

        public List<TelDefinition> Tel { get; set; }

        public string Title { get; set; }
        public string Uid { get; set; }

        // Further vCard properties: VCardReader fills the X- and IMPP values, VCardWriter writes
        // the dates, gender and time zone, and ContactMerger carries Sound and the Android fields.
        public string AndroidCustomFields { get; set; }
        public string AnniversaryDay { get; set; }
        public string BirthDay { get; set; }
        public string BirthPlace { get; set; }
        public string DeathDay { get; set; }
        public List<string> Gender { get; set; }
        public string Impp { get; set; }
        public string Sound { get; set; }
        public string Timezone { get; set; }
        public List<string> X_Mastodon { get; set; }
        public List<string> X_Xmpp { get; set; }
        public string XTwitter { get; set; }

        /// <summary>
        /// Parsed on every read from UrlString. It is null when the string is null or empty, and
        /// also when the Uri constructor throws, e.g. for a whitespace-only value, which the setter
        /// stores unchanged.
        /// </summary>
        public Uri Uri
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(UrlString) ? null : new Uri(UrlString);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        string mUrlString;

        /// <summary>
        /// The getter returns the value as normalised by the setter, not necessarily as assigned.
        /// </summary>
        public string UrlString
        {

            get
            {
                return mUrlString;
            }
            set
            {
                mUrlString = value;
                // Null, empty and whitespace values are kept as given and get no prefix.
                if (String.IsNullOrWhiteSpace(mUrlString)) return;

                // A value starting with neither looked-up prefix (case-sensitive check) gets the
                // first one prepended; e.g. "host/page" becomes that prefix followed by
                // "host/page".
                if ((!mUrlString.StartsWith(StringTable.Lookup(9538)) && (!mUrlString.StartsWith(StringTable.Lookup(9567)))))
                {
                    mUrlString = StringTable.Lookup(9538) + mUrlString;
                }
            }
        }

        /// <summary>
        /// A contact counts as empty when it has neither a structured name nor any email address;
        /// Fn, phones and addresses are not checked, so a contact with only a phone number is
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (!N.IsEmpty)
                {
                    return false;
                }
                if ((Email != null) && (Email.Count > 0))
                {
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Orders by SortName using invariant culture, ignoring case. SortName is never null, so a
        /// null other sorts first and this returns a positive value.
        /// </summary>
        public int CompareTo(VCardContent other)
        {
            return string.Compare(SortName, other != null ? other.SortName : null, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Field-by-field equality over structured name, Fn, Note, Title, picture size and the
        /// email, address and phone lists; other properties such as Org, Uid or UrlString take no
        /// part.
        /// </summary>
        public bool Equals(VCardContent other)
        {
            if (other == null)
            {
                return false;
            }

            string structuredNameText = N.FullName;
            // string.Compare here uses the current culture and is case-sensitive, so "Doe" and
            // "doe" differ.
            if (string.Compare(structuredNameText, other.N.FullName) != 0)
            {
                return false;
            }
            if (string.Compare(Fn, other.Fn) != 0)
            {
                return false;
            }
            if (string.Compare(Note, other.Note) != 0)
            {
                return false;
            }
            if (string.Compare(Title, other.Title) != 0)
            {
                return false;
            }
            // Picture bytes are compared by length only, and only when both sides have them; one
            // side null and the other set still passes.
            if ((PictureData != null) && (other.PictureData != null) && (PictureData.Length != other.PictureData.Length))
            {
                return false;
            }

            // A null list and an empty list count as different: null-ness must match before counts
            // are compared.
            if ((Email != null) != (other.Email != null))
            {
                return false;
            }
            if ((Email != null) && (other.Email != null))
            {
                if (Email.Count != other.Email.Count)
                {
                    return false;
                }

                // Entries are compared pairwise by position, so the same emails in a different
                // order make the contacts unequal; each pair is judged by EmailDefinition.Equals.
                for (int i = 0; i < Email.Count; i++)
                {
                    if (!Email[i].Equals(other.Email[i]))
                    {
                        return false;
                    }
                }
            }

            if ((Adr != null) != (other.Adr != null))
            {
                return false;
            }
            if ((Adr != null ) && (other.Adr != null))
            {
                if (Adr.Count != other.Adr.Count)
                {
                    return false;
                }

                for (int i = 0; i < Adr.Count; i++)
                {
                    if (!Adr[i].Equals(other.Adr[i]))
                    {
                        return false;
                    }
                }
            }

            if ((Tel != null ) != (other.Tel != null))
            {
                return false;
            }
            if ((Tel != null) && (other.Tel != null))
            {
                if (Tel.Count != other.Tel.Count)
                {
                    return false;
                }

                for (int i = 0; i < Tel.Count; i++)
                {
                    if (!Tel[i].Equals(other.Tel[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Joins the full structured name, Fn, Note and Title, each followed by a looked-up
        /// separator; null values appear as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{N.FullName}{StringTable.Lookup(9558)}{Fn}{StringTable.Lookup(9558)}{Note}{StringTable.Lookup(9558)}{Title}{StringTable.Lookup(9558)}";
        }

        /// <summary>
        /// The as-cast turns null and objects of other types into null, which the typed Equals
        /// answers with false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as VCardContent);
        }

        public override int GetHashCode()
        {
            // Built only from list counts, which Equals requires to match, so equal contacts always
            // share a hash code.
            return HashCode.Combine(Email?.Count ?? -1, Adr?.Count ?? -1, Tel?.Count ?? -1);
        }
        #endregion
    }
}
