/*
 * Holds one postal address as seven independent string properties, each a plain get and set over
 * its own field. They sit on top of a LabelBox built with a fixed tag, a position and a size.
 */
using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Postal address entry stored under the tag "ADRS". Every part may stay null, and
    /// FullAddress is kept separately from the individual parts.
    /// </summary>
    public class ContactAddressBox : LabelBox {
        #region member
        private String m_street = null;
        private String m_neighborhood = null;
        private String m_city = null;
        private String m_region = null;
        private String m_country = null;
        private String m_postCode = null;
        private String m_fullAddress = null;
        #endregion

        #region property
        /// <summary>
        /// Setters store values as given, so null, empty and untrimmed text all pass through
        /// unchanged.
        /// </summary>
        public String Street {
            get => m_street;
            set => m_street = value;
        }
        public String Neighborhood {
            get => m_neighborhood;
            set => m_neighborhood = value;
        }
        public String City {
            get => m_city;
            set => m_city = value;
        }
        public String Region {
            get => m_region;
            set => m_region = value;
        }
        public String Country {
            get => m_country;
            set => m_country = value;
        }
        public String PostCode {
            get => m_postCode;
            set => m_postCode = value;
        }
        /// <summary>
        /// Setting the parts does not update FullAddress, nor the other way round.
        /// </summary>
        public String FullAddress {
            get => m_fullAddress;
            set => m_fullAddress = value;
        }
        #endregion

        #region constructor
        /// <summary>
        /// Passes position 0 and size 0 to the full constructor.
        /// </summary>
        public ContactAddressBox() : this(0, 0) { }
        public ContactAddressBox(Int64 position, Int32 size) : base("ADRS", position, size) {
        }
        #endregion
    }
}
