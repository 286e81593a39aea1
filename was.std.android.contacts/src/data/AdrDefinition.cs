/*
 * Holds one postal address as an immutable value: all eleven fields have private setters, and the
 * constructor is the only code that assigns them. Equality compares every field. Strings are
 * matched ordinally, with null counted as empty. GetHashCode folds the same fields into a
 * 397-multiplier hash after removing whitespace, so equal addresses always hash alike.
 * Property-change notification goes through a hand-written event accessor that keeps the combined
 * delegate in one backing field.
 */
using System;
using System.ComponentModel;
using System.Linq;


namespace was.std.android.contacts.data
{
    public class AdrDefinition : IEquatable<AdrDefinition>, INotifyPropertyChanged
    {
        #region event PropertyChanged

        /// <summary>
        /// Backing delegate for PropertyChanged. It stays null until a handler is added, which is
        /// why the setters raise the event with ?.Invoke.
        /// </summary>
        private PropertyChangedEventHandler? m_PropertyChanged;
        public event PropertyChangedEventHandler? PropertyChanged
        {
            // Delegate addition builds a new combined delegate instead of changing the old one,
            // and Interlocked.Exchange stores it in the field. Adding null leaves the invocation
            // list as it was.
            add => Interlocked.Exchange(ref m_PropertyChanged,
                (m_PropertyChanged + value) as PropertyChangedEventHandler);
            // Subtraction removes the last matching registration. Removing the final handler gives
            // null, which puts the field back in its no-subscriber state.
            remove => Interlocked.Exchange(ref m_PropertyChanged,
                (m_PropertyChanged - value) as PropertyChangedEventHandler);
        }
        #endregion
        #region Country

        /// <summary>
        /// The field starts as empty, but the constructor overwrites it with whatever is passed,
        /// null included, because no argument is checked.
        /// </summary>
        private string m_Country = String.Empty;

        /// <summary>
        /// Property Country of Type string
        /// </summary>
        public string Country
        {
            get { return m_Country; }
            private set
            {
                m_Country = value;
                // Country and LocationType are the only properties in this class that raise
                // PropertyChanged; the other setters just store the value.
                m_PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Country)));
            }
        }
        #endregion

        #region CountryCode

        private string m_CountryCode;

        /// <summary>
        /// Property CountryCode of Type string
        /// </summary>
        public string CountryCode
        {
            get { return m_CountryCode; }
            private set
            {
                m_CountryCode = value;
            }
        }
        #endregion

        #region DeliveryTypeGeo

        private DeliveryTypeGeo m_DeliveryTypeGeo;

        /// <summary>
        /// Property DeliveryTypeGeo of Type DeliveryTypeGeo
        /// </summary>
        public DeliveryTypeGeo DeliveryTypeGeo
        {
            get { return m_DeliveryTypeGeo; }
            private set
            {
                m_DeliveryTypeGeo = value;
            }
        }
        #endregion
        #region DeliveryTypePhysical

        private DeliveryTypePhysical m_DeliveryTypePhysical;

        /// <summary>
        /// Property DeliveryTypePhysical of Type DeliveryTypePhysical
        /// </summary>
        public DeliveryTypePhysical DeliveryTypePhysical
        {
            get { return m_DeliveryTypePhysical; }
            private set
            {
                m_DeliveryTypePhysical = value;
            }
        }
        #endregion
        #region ExtendedAddress

        private string m_ExtendedAddress;

        /// <summary>
        /// Property ExtendedAddress of Type string
        /// </summary>
        public string ExtendedAddress
        {
            get { return m_ExtendedAddress; }
            private set
            {
                m_ExtendedAddress = value;
            }
        }
        #endregion
        #region Locality

        private string m_Locality;

        /// <summary>
        /// Property Locality of Type string
        /// </summary>
        public string Locality
        {
            get { return m_Locality; }
            private set
            {
                m_Locality = value; 
            }
        }
        #endregion
        #region Location

        private Location m_Location = Location.Home;

        /// <summary>
        /// Property Location of Type Location
        /// </summary>
        public Location LocationType
        {
            get { return m_Location; }
            private set
            {
                m_Location = value;
                m_PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LocationType)));
            }
        }
        #endregion
        #region PoBox

        private string m_PoBox;

        /// <summary>
        /// Property PoBox of Type string
        /// </summary>
        public string PoBox
        {
            get { return m_PoBox; }
            private set
            {
                m_PoBox = value; 
            }
        }
        #endregion
        #region PostCode

        private string m_PostCode;

        /// <summary>
        /// Property PostCode of Type string
        /// </summary>
        public string PostCode
        {
            get { return m_PostCode; }
            private set
            {
                m_PostCode = value;
            }
        }
        #endregion
        #region Region

        private string m_Region;

        /// <summary>
        /// Property Region of Type string
        /// </summary>
        public string Region
        {
            get { return m_Region; }
            private set
            {
                m_Region = value;
            }
        }
        #endregion
        #region StreetAddress

        private string m_StreetAddress;

        /// <summary>
        /// Property StreetAddress of Type string
        /// </summary>
        public string StreetAddress
        {
            get { return m_StreetAddress; }
            private set
            {
                m_StreetAddress = value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Assigns every field through its private setter. Strings are stored as given, so null and
        /// empty stay distinct in the fields even though Equals and GetHashCode treat them alike.
        /// </summary>
        public AdrDefinition(string countryCode, 
            DeliveryTypeGeo deliveryTypeGeo, 
            DeliveryTypePhysical deliveryTypePhysical, 
            string extendedAddress, 
            string locality, 
            Location locationType,
            string poBox, 
            string postCode, 
            string region,
            string streetAddress,
            string country)
        {
            CountryCode = countryCode;
            DeliveryTypeGeo = deliveryTypeGeo;
            DeliveryTypePhysical = deliveryTypePhysical;
            ExtendedAddress = extendedAddress;
            Locality = locality;
            LocationType = locationType;
            PoBox = poBox;
            PostCode = postCode;
            Region = region;
            StreetAddress = streetAddress; 
            Country = country;
        }



        /// <summary>
        /// Equality compares every field; null and empty strings are treated alike.
        /// </summary>
        public bool Equals(AdrDefinition? other)
        {
            // A null argument is never equal. Below, ReferenceEquals skips the field-by-field walk
            // when both sides are the same instance.
            if (other is null) return false;
            
            // Fields are compared by their text, so "12 Main St" and "12MainSt" differ even
            // though GetHashCode strips whitespace.
            return ReferenceEquals(this, other) || 
                   (SameText(CountryCode, other.CountryCode) &&
                    SameText(Country, other.Country) &&
                    DeliveryTypeGeo == other.DeliveryTypeGeo &&
                    DeliveryTypePhysical == other.DeliveryTypePhysical &&
                    SameText(ExtendedAddress, other.ExtendedAddress) &&
                    SameText(Locality, other.Locality) &&
                    LocationType == other.LocationType &&
                    SameText(PoBox, other.PoBox) &&
                    SameText(PostCode, other.PostCode) &&
                    SameText(Region, other.Region) &&
                    SameText(StreetAddress, other.StreetAddress));
        }

        /// <summary>
        /// The match is ordinal, so letter case matters: "Berlin" and "berlin" differ. Null is
        /// mapped to empty first, so SameText(null, "") is true.
        /// </summary>
        private static bool SameText(string? a, string? b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
        }

        #endregion
        public override int GetHashCode()
        {
            // Each field is folded in as hash = hash * 397 ^ part, in a fixed order. The
            // multiplication may run past the int range, which the default unchecked arithmetic
            // lets wrap. Example with all strings empty and the enums cast to 1, 2 and 0: 0*397^1
            // = 1, then 1*397^2 = 399, then 399*397^0 = 158403.
            int hash = 0;
            // Null and empty strings are skipped entirely, matching SameText, which treats them as
            // equal. A whitespace-only field is not skipped and contributes the hash of an empty
            // string.
            if (!string.IsNullOrEmpty(CountryCode))
                hash = (hash * 397) ^ string.Concat(CountryCode.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            if (!string.IsNullOrEmpty(Country))
                hash = (hash * 397) ^ string.Concat(Country.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            // Enum fields are always folded in by their underlying integer value, so even default
            // values shift the running hash.
            hash = (hash * 397) ^ (int)DeliveryTypeGeo;
            hash = (hash * 397) ^ (int)DeliveryTypePhysical;
            if (!string.IsNullOrEmpty(ExtendedAddress))
                hash = (hash * 397) ^ string.Concat(ExtendedAddress.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            if (!string.IsNullOrEmpty(Locality))
                hash = (hash * 397) ^ string.Concat(Locality.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            hash = (hash * 397) ^ (int)LocationType;
            if (!string.IsNullOrEmpty(PoBox))
                hash = (hash * 397) ^ string.Concat(PoBox.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            if (!string.IsNullOrEmpty(PostCode))
                    hash = (hash * 397) ^ string.Concat(PostCode.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            if (!string.IsNullOrEmpty(Region))
                hash = (hash * 397) ^ string.Concat(Region.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            if (!string.IsNullOrEmpty(StreetAddress))
                hash = (hash * 397) ^ string.Concat(StreetAddress.Where(c=>!char.IsWhiteSpace(c))).GetHashCode();
            return hash;
        }

        /// <summary>
        /// Any object that is not an AdrDefinition becomes null through the as cast, and the typed
        /// Equals returns false for it.
        /// </summary>
        public override bool Equals(object? obj)
        {
            return Equals(obj as AdrDefinition);
        }
    }
}
