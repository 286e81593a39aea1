/*
 * Holds one phone number with its location and a set of capability flags. It prints as a location
 * label, an optional cell label and the number. Equality and hashing use only the number after
 * whitespace is removed and plus signs are trimmed from both ends, so location and flags never
 * tell two entries apart.
 */
using System.ComponentModel;

namespace was.std.android.contacts.data
{
    public class TelDefinition: IEquatable<TelDefinition>, INotifyPropertyChanged
    {
        #region LocationType

        /// <summary>
        /// This field has no initializer, so new instances hold the enum's default value, whereas
        /// EmailDefinition starts at Home.
        /// </summary>
        private Location m_Location;

        /// <summary>
        /// Property LocationType of Type Location
        /// </summary>
        public Location LocationType
        {
            get { return m_Location; }
            set
            {
                m_Location = value;
                m_PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LocationType)));
            }
        }
        #endregion
        #region event PropertyChanged

        private PropertyChangedEventHandler? m_PropertyChanged;
        public event PropertyChangedEventHandler? PropertyChanged
        {
            add => Interlocked.Exchange(ref m_PropertyChanged,
                (m_PropertyChanged + value) as PropertyChangedEventHandler);
            remove => Interlocked.Exchange(ref m_PropertyChanged,
                (m_PropertyChanged - value) as PropertyChangedEventHandler);
        }
        #endregion

        #region TelephoneNumber

        private string m_TelephoneNumber;

        /// <summary>
        /// Property TelephoneNumber of Type string
        /// </summary>
        public string TelephoneNumber
        {
            get { return m_TelephoneNumber; }
            set { m_TelephoneNumber = value; }
        }
        #endregion
        public override string ToString()
        {
            var locationType = LocationType == Location.Home ? L_Home.FSO_Home :
                LocationType == Location.Work ? L_Work.FSO_Work :
                LocationType == Location.Car ? L_Car.FSO_Car :
                L_Home.FSO_Home;
            // With IsCell set, the cell label is inserted as a second colon-separated segment
            // before the number. A null number prints as empty.
            return $"{locationType}{(IsCell ? $": {M_Cell.FSO_Cell}" : "")}: {TelephoneNumber ?? ""}";
        }

        /// <summary>
        /// The capability flags are plain fields with no change notification, and none of them
        /// takes part in equality.
        /// </summary>
        public bool IsVoiceMessageCapable = false;
        public bool IsVoice = false;
        public bool IsFax = false;
        public bool IsCell = false;
        public bool IsVideo = false;
        public bool IsPager = false;
        public bool IsBbs = false;
        public bool IsModem = false;
        public bool IsIsdn = false;
        public bool IsPcs = false;

        #region IEquatable<TelDefinition?>

        public bool Equals(TelDefinition? other)
        {
            if (other is null) return false; 

            var cleanThis = NormalizedNumber(TelephoneNumber);
            var cleanOther = NormalizedNumber(other.TelephoneNumber);
            // Example: "+49 30 1234" and "4930 1234" both normalize to "49301234" and are equal. A
            // null number normalizes to "", so it equals an empty one.
            return cleanThis == cleanOther;
        }
        #endregion
        #region Overrides of Object

        public override bool Equals(object? obj)
        {
            return Equals(obj as TelDefinition);
        }

        /// <summary>
        /// Hash of the normalized number, so equal entries hash alike in hashed collections.
        /// </summary>
        public override int GetHashCode() => NormalizedNumber(TelephoneNumber).GetHashCode();

        /// <summary>
        /// Whitespace is removed anywhere in the number, but '+' is trimmed only at the ends. Other
        /// separators such as '-' are kept, so "030-1234" and "030 1234" stay different.
        /// </summary>
        private static string NormalizedNumber(string? number) =>
            string.Concat(number?.Where(c => !char.IsWhiteSpace(c)) ?? "").Trim('+');

        #endregion
    }
}
