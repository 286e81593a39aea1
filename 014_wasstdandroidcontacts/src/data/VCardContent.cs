using Microsoft.UI.Xaml.Media;
using was.android.communication.client;
using was.android.communication.common;
using was.android.connect.common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace was.std.android.contacts.data
{
    /// <summary>
    /// Value equality ignores list order only in the sense that it does not: emails, addresses and
    /// phones must match element by element in the same order. Ordering is case-insensitive over
    /// the invariant culture.
    /// </summary>
    public class VCardContent : IComparable<VCardContent>, IEquatable<VCardContent>, INotifyPropertyChanged
    {

        #region Properties
        /// <summary>
        /// These are static, so one setting applies to every contact. Changing them raises no
        /// PropertyChanged; bound views keep old names until refreshed.
        /// </summary>
        public static VCardNameOrder DisplayNameOrder { get; set; }
        public static VCardNameOrder SortOrder { get; set; }

        private PropertyChangedEventHandler mPropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Lock-free add. Delegates are immutable, so Combine builds a new one, and the
            // exchange only succeeds if no other thread swapped the field since it was read.
            add
            {
                var oldValue = mPropertyChanged;
                PropertyChangedEventHandler comparand;
                do
                {
                    comparand = oldValue;
                    var newValue = (PropertyChangedEventHandler)Delegate.Combine(comparand, value);
                    // If another thread changed the handler in between, the exchange returns that
                    // newer value, and the loop retries with it so neither subscription is lost.
                    oldValue = Interlocked.CompareExchange(ref mPropertyChanged, newValue, comparand);
                }
                while (oldValue != comparand);
            }

            // Same compare-and-swap retry as add. Removing a handler that is not subscribed leaves
            // the field as it was and ends after one pass.
            remove
            {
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

        public List<AdrDefinition> Addresses { get; set; }
        public List<string> Categories { get; set; }
        public List<string> Class { get; set; }
        public long ContactId { get; set; }

        /// <summary>
        /// Fallback chain: structured name first, then the next text value, then the first email,
        /// then the first phone, and finally an empty string, never null.
        /// </summary>
        public string ContactName
        {
            get
            {
                var structuredName = StaticHolder090.ahd(this);
                if (!StaticHolder001.aag(ref structuredName))
                {
                    structuredName = StaticHolder090.ahd(this);
                    return StaticHolder091.ahf(ref structuredName);
                }
                else if (!string.IsNullOrWhiteSpace(StaticHolder092.ahh(this)))
                {
                    return StaticHolder092.ahh(this);
                }
                else if (StaticHolder093.ahj(this) != null)
                {
                    var email = StaticHolder093.ahj(this).FirstOrDefault();
                    // A blank first entry stops the email fallback; later entries in the list are
                    // not tried.
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email;
                    }
                }

                if (StaticHolder094.ahl(this) != null)
                {
                    string phone = StaticHolder094.ahl(this).FirstOrDefault();
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone;
                    }
                }

                return string.Empty;
            }
        }

        public string DisplayName
        {
            get
            {
                var structuredName = StaticHolder090.ahd(this);
                if (!StaticHolder001.aag(ref structuredName))
                {
                    var displayName = new StringBuilder();
                    // The family name leads only in LastThenFirst order and only when it is not
                    // blank. Any order other than the two named ones never adds a family name.
                    if ((StaticHolder095.ahn() == VCardNameOrder.LastThenFirst) && !String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).FamilyName))
                    {
                        displayName.Append(StaticHolder090.ahd(this).FamilyName);
                        if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).HonorificSuffixes)) displayName.Append(' ').Append(StaticHolder090.ahd(this).HonorificSuffixes);
                        displayName.Append(StringTable.ry(9601));
                    }
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).HonorificPrefixes)) displayName.Append(StaticHolder090.ahd(this).HonorificPrefixes).Append(' ');
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).GivenName)) displayName.Append(StaticHolder090.ahd(this).GivenName).Append(' ');
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).AdditionalNames)) displayName.Append(StaticHolder090.ahd(this).AdditionalNames).Append(' ');
                    // In FirstThenLast the family name comes after the given and additional names,
                    // with the suffixes last and no trailing space.
                    if (StaticHolder095.ahn() == VCardNameOrder.FirstThenLast)
                    {
                        if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).FamilyName)) displayName.Append(StaticHolder090.ahd(this).FamilyName).Append(' ');
                        if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).HonorificSuffixes)) displayName.Append(StaticHolder090.ahd(this).HonorificSuffixes);
                    }

                    // Strips whatever trailing spaces or commas the last appended part left. For
                    // example, a family name alone in LastThenFirst order would otherwise end with
                    // the separator.
                    while ((displayName.Length > 0) && ((displayName[^1] == ' ') || (displayName[^1] == ',')))
                    {
                        displayName.Remove(displayName.Length - 1, 1);
                    }
                    // A result made only of spaces and commas is empty by now, so the text, email
                    // and phone fallbacks apply.
                    if (displayName.Length > 0) return displayName.ToString();
                }

                if (!string.IsNullOrWhiteSpace(StaticHolder092.ahh(this)))
                {
                    return StaticHolder092.ahh(this);
                }
                else if (StaticHolder093.ahj(this) != null)
                {
                    var email = StaticHolder093.ahj(this).FirstOrDefault();
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email;
                    }
                }

                if (StaticHolder094.ahl(this) != null)
                {
                    string phone = StaticHolder094.ahl(this).FirstOrDefault();
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone;
                    }
                }

                return string.Empty;
            }
        }

        public string Initials
        {
            get
            {
                var structuredName = StaticHolder090.ahd(this);
                if (!StaticHolder001.aag(ref structuredName))
                {
                    if (!string.IsNullOrWhiteSpace(StaticHolder090.ahd(this).GivenName) && !string.IsNullOrWhiteSpace(StaticHolder090.ahd(this).FamilyName))
                    {
                        if (StaticHolder095.ahn() == VCardNameOrder.FirstThenLast)
                        {
                            // Index 0 exists because the whitespace checks above rule out empty
                            // strings. ToUpperInvariant keeps the result independent of the
                            // current culture.
                            return $"{StaticHolder090.ahd(this).GivenName[0]}{StringTable.ry(9623)}{StaticHolder090.ahd(this).FamilyName[0]}".ToUpperInvariant();
                        }
                        else
                        {
                            return $"{StaticHolder090.ahd(this).FamilyName[0]}{StringTable.ry(9623)}{StaticHolder090.ahd(this).GivenName[0]}".ToUpperInvariant();
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(StaticHolder090.ahd(this).GivenName))
                    {
                        return StaticHolder090.ahd(this).GivenName[0].ToString().ToUpperInvariant();
                    }
                    else if (!string.IsNullOrWhiteSpace(StaticHolder090.ahd(this).FamilyName))
                    {
                        return StaticHolder090.ahd(this).FamilyName[0].ToString().ToUpperInvariant();
                    }
                }

                if (!string.IsNullOrWhiteSpace(StaticHolder092.ahh(this)))
                {
                    // Trim comes before indexing so leading blanks are not taken as the initial.
                    // The whitespace check guarantees at least one character survives.
                    return StaticHolder092.ahh(this).Trim()[0].ToString().ToUpperInvariant();
                }
                else if (StaticHolder093.ahj(this) != null)
                {
                    var email = StaticHolder093.ahj(this).FirstOrDefault();
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email[0].ToString().ToUpperInvariant();
                    }
                }

                if (StaticHolder094.ahl(this) != null)
                {
                    string phone = StaticHolder094.ahl(this).FirstOrDefault();
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone[0].ToString().ToUpperInvariant();
                    }
                }

                return string.Empty;
            }
        }

        public List<EmailDefinition> Email { get; set; }
        public string FormattedName { get; set; }
        public List<LabelDefinition> Label { get; set; }
        public string Mailer { get; set; }
        public NDefinition StructuredName { get; set; }
        public long NameRawContactId { get; internal set; }
        public List<string> Nickname { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Setting Org always raises PropertyChanged, even when the new list is the same as the old
        /// one.
        /// </summary>
        List<string> mOrg;
        public List<string> Org
        {
            get
            {
                return mOrg;
            }

            set
            {
                mOrg = value;
                mPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.ry(9594)));
            }
        }

        public int PhotoId { get; set; }

        /// <summary>
        /// The picture is fetched from the phone only while the stored value is null, so repeated
        /// calls after success cost nothing. The notification follows the assignment, so handlers
        /// see the new value.
        /// </summary>
        public async Task RetrievePictureAsync(AndroidClient androidClient)
        {
            if (StaticHolder109.aip(this) == null)
            {
                StaticHolder111.ait(this, await StaticHolder110.air(this, androidClient));
                mPropertyChanged?.Invoke(this, new PropertyChangedEventArgs(StringTable.ry(9621)));
            }
        }

        public Microsoft.UI.Xaml.Media.Imaging.BitmapImage PictureBitmapImage { get; private set; }
        public byte[] PictureData { get; set; }
        public string Revision { get; set; }
        public string Role { get; set; }

        /// <summary>
        /// Same fallbacks as DisplayName, but driven by the separate SortOrder. Honorifics come
        /// after all name parts, so they do not affect the leading sort key.
        /// </summary>
        public string SortName
        {
            get
            {
                var structuredName = StaticHolder090.ahd(this);
                if (!StaticHolder001.aag(ref structuredName))
                {
                    var displayName = new StringBuilder();
                    if ((StaticHolder096.ahp() == VCardNameOrder.LastThenFirst) && !String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).FamilyName))
                    {
                        displayName.Append(StaticHolder090.ahd(this).FamilyName).Append(' ');
                    }
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).GivenName)) displayName.Append(StaticHolder090.ahd(this).GivenName).Append(' ');
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).AdditionalNames)) displayName.Append(StaticHolder090.ahd(this).AdditionalNames).Append(' ');
                    if (StaticHolder096.ahp() == VCardNameOrder.FirstThenLast)
                    {
                        if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).FamilyName)) displayName.Append(StaticHolder090.ahd(this).FamilyName).Append(' ');
                    }
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).HonorificPrefixes)) displayName.Append(StaticHolder090.ahd(this).HonorificPrefixes);
                    // Suffixes are appended straight after prefixes with no space between them.
                    if (!String.IsNullOrWhiteSpace(StaticHolder090.ahd(this).HonorificSuffixes)) displayName.Append(StaticHolder090.ahd(this).HonorificSuffixes);

                    while ((displayName.Length > 0) && ((displayName[^1] == ' ') || (displayName[^1] == ',')))
                    {
                        displayName.Remove(displayName.Length - 1, 1);
                    }
                    if (displayName.Length > 0) return displayName.ToString();
                }


                if (!string.IsNullOrWhiteSpace(StaticHolder092.ahh(this)))
                {
                    return StaticHolder092.ahh(this);
                }
                else if (StaticHolder093.ahj(this) != null)
                {
                    var email = StaticHolder093.ahj(this).FirstOrDefault();
                    if ((email != null) && !string.IsNullOrWhiteSpace(email))
                    {
                        return email;
                    }
                }

                if (StaticHolder094.ahl(this) != null)
                {
                    string phone = StaticHolder094.ahl(this).FirstOrDefault();
                    if ((phone != null) && !string.IsNullOrWhiteSpace(phone))
                    {
                        return phone;
                    }
                }

                return string.Empty;
            }
        }

        public string SortString { get; set; }

        public List<TelDefinition> Telephones { get; set; }

        public string Title { get; set; }
        public string Uid { get; set; }

        /// <summary>
        /// Never throws: an empty source gives null, and a string the Uri constructor rejects is
        /// caught and also gives null.
        /// </summary>
        public Uri Uri
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(StaticHolder097.ahr(this)) ? null : new Uri(StaticHolder097.ahr(this));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        string mUrlString;

        public string UrlString
        {

            get
            {
                return mUrlString;
            }
            set
            {
                mUrlString = value;
                // Null or blank values are stored unchanged and get no prefix.
                if (String.IsNullOrWhiteSpace(mUrlString)) return;

                // A prefix is added only when the value starts with neither of the two accepted
                // prefixes, so setting an already prefixed value does not double it.
                if ((!mUrlString.StartsWith(StringTable.ry(9538)) && (!mUrlString.StartsWith(StringTable.ry(9567)))))
                {
                    mUrlString = StringTable.ry(9538) + mUrlString;
                }
            }
        }

        /// <summary>
        /// Only the structured name and the email list count here. A contact with just phones,
        /// addresses or a note still reports empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                var structuredName = StaticHolder090.ahd(this);
                if (!StaticHolder001.aag(ref structuredName))
                {
                    return false;
                }
                // An email list that exists but has no entries counts as empty.
                if ((StaticHolder093.ahj(this) != null) && (StaticHolder093.ahj(this).Count > 0))
                {
                    return false;
                }

                return true;
            }
        }
        #endregion

        #region Methods
        public int CompareTo(VCardContent other)
        {
            // A null other is passed to string.Compare as null, which sorts before any string, so
            // a non-null key ranks after a null contact.
            return string.Compare(StaticHolder098.aht(this), other != null ? StaticHolder098.aht(other) : null, StringComparison.InvariantCultureIgnoreCase);
        }

        public bool Equals(VCardContent other)
        {
            if (other == null)
            {
                return false;
            }

            var structuredName = StaticHolder090.ahd(this);
            string structuredNameText = StaticHolder091.ahf(ref structuredName);
            structuredName = ContactNames.wq(other);
            // string.Compare here uses the current culture and is case-sensitive, unlike the
            // invariant, case-insensitive CompareTo. Two contacts may therefore order as equal yet
            // not be Equal.
            if (string.Compare(structuredNameText, StaticHolder091.ahf(ref structuredName)) != 0)
            {
                return false;
            }
            if (string.Compare(StaticHolder092.ahh(this), StaticHolder029.ack(other)) != 0)
            {
                return false;
            }
            if (string.Compare(StaticHolder099.ahv(this), StaticHolder036.acy(other)) != 0)
            {
                return false;
            }
            if (string.Compare(StaticHolder100.ahx(this), OtherTitleReader.xy(other)) != 0)
            {
                return false;
            }
            // Photos are compared only by byte length, and only when both sides have data. If one
            // side has no photo, this check passes.
            if ((StaticHolder101.ahz(this) != null) && (ContactPhotoData.xu(other) != null) && (StaticHolder101.ahz(this).Length != ContactPhotoData.xu(other).Length))
            {
                return false;
            }

            // Exactly one side having a list means not equal. Both null counts as equal, and the
            // next block is skipped.
            if ((StaticHolder102.aib(this) != null) != (ContactEmails.xk(other) != null))
            {
                return false;
            }
            if ((StaticHolder102.aib(this) != null) && (ContactEmails.xk(other) != null))
            {
                if (StaticHolder102.aib(this).Count != ContactEmails.xk(other).Count)
                {
                    return false;
                }

                // Items are paired by index, so the same emails in a different order make the
                // contacts unequal.
                for (int i = 0; i < StaticHolder102.aib(this).Count; i++)
                {
                    if (!StaticHolder103.aid(StaticHolder102.aib(this)[i],ContactEmails.xk(other)[i]))
                    {
                        return false;
                    }
                }
            }

            if ((StaticHolder104.aif(this) != null) != (AddressAccessor.xg(other) != null))
            {
                return false;
            }
            if ((StaticHolder104.aif(this) != null ) && (AddressAccessor.xg(other) != null))
            {
                if (StaticHolder104.aif(this).Count != AddressAccessor.xg(other).Count)
                {
                    return false;
                }

                // Addresses are paired by index, like the emails.
                for (int i = 0; i < StaticHolder104.aif(this).Count; i++)
                {
                    if (!StaticHolder105.aih(StaticHolder104.aif(this)[i],AddressAccessor.xg(other)[i]))
                    {
                        return false;
                    }
                }
            }

            if ((StaticHolder106.aij(this) != null ) != (ContactPhones.xc(other) != null))
            {
                return false;
            }
            if ((StaticHolder106.aij(this) != null) && (ContactPhones.xc(other) != null))
            {
                if (StaticHolder106.aij(this).Count != ContactPhones.xc(other).Count)
                {
                    return false;
                }

                // Phones are paired by index, like the emails and addresses.
                for (int i = 0; i < StaticHolder106.aij(this).Count; i++)
                {
                    if (!StaticHolder107.ail(StaticHolder106.aij(this)[i],ContactPhones.xc(other)[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public override string ToString()
        {
            var structuredName = StaticHolder090.ahd(this);
            return $"{StaticHolder091.ahf(ref structuredName)}{StringTable.ry(9558)}{StaticHolder092.ahh(this)}{StringTable.ry(9558)}{StaticHolder099.ahv(this)}{StringTable.ry(9558)}{StaticHolder100.ahx(this)}{StringTable.ry(9558)}";
        }

        public override bool Equals(object obj)
        {
            // A non-VCardContent argument becomes null through the as cast.
            return StaticHolder108.ain(this,obj as VCardContent);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
