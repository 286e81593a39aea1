/*
 * Holds one email address with its type, preference flag and location, and renders it as a
 * location label followed by the address. Equality rests on the address alone: Equals and
 * GetHashCode ignore type, preference and location. Two entries that differ only in those
 * therefore count as duplicates.
 */
using System.ComponentModel;

namespace was.std.android.contacts.data
{
    public class EmailDefinition: IEquatable<EmailDefinition>, INotifyPropertyChanged
    {
        
        #region EmailType

        private EmailType m_EmailType;

        /// <summary>
        /// Property EmailType of Type EmailType
        /// </summary>
        public EmailType EmailType
        {
            get { return m_EmailType; }
            set { m_EmailType = value; }
        }
        #endregion

        /// <summary>
        /// Plain public field: changing it raises no PropertyChanged and does not affect equality.
        /// </summary>
        public bool IsPref;

        #region LocationType

        /// <summary>
        /// New instances start at Home unless LocationType is set.
        /// </summary>
        private Location m_Location = Location.Home;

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
        #region EmailAddress

        private string m_Email;

        /// <summary>
        /// Property Email of Type string
        /// </summary>
        public string EmailAddress
        {
            get { return m_Email; }
            set { m_Email = value; }
        }
        #endregion
        public override string ToString() 
        {
            // Home, Work and Car each get their own label text; any other Location value falls
            // back to the Home label.
            var locationType = LocationType == Location.Home ? L_Home.FSO_Home :
                LocationType == Location.Work ? L_Work.FSO_Work :
                LocationType == Location.Car ? L_Car.FSO_Car :
                L_Home.FSO_Home;
            // A null address still prints, as the label followed by a colon and a space.
            return $"{locationType}: {EmailAddress}";
        }
        #region Equals (IEquatable<EmailDefinition?> Implementation)

        public bool Equals(EmailDefinition? other)
        {
            if (other is null) return false;

            // String == is an ordinal, case-sensitive comparison, so addresses that differ only in
            // letter case are not equal. Two null addresses are equal.
            return EmailAddress == other.EmailAddress;
        }

        #endregion

        #region Equals, GetHashCode Overrides

        public override bool Equals(object? obj)
        {
            return Equals(obj as EmailDefinition);
        }

        /// <summary>
        /// Hash of EmailAddress only, consistent with Equals; a null address hashes to zero.
        /// </summary>
        public override int GetHashCode() => EmailAddress?.GetHashCode() ?? 0;

        #endregion

    }
}
