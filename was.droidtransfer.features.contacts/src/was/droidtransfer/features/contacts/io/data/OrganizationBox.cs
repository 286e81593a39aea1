/*
 * Holds a contact's organization details as five independent settable strings over a LabelBox
 * built with a fixed tag, a position and a size.
 */
using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Organization entry stored under the tag "ORGA". Every field is optional and may stay null.
    /// </summary>
    public class OrganizationBox : LabelBox {
        #region member
        /// <summary>
        /// No field depends on another, so a title may be set without a company.
        /// </summary>
        private String m_company = null;
        private String m_title = null;
        private String m_department = null;
        private String m_jobDescription = null;
        private String m_officeLocation = null;
        #endregion

        #region property
        /// <summary>
        /// Setters store values as given, including null, empty or untrimmed text.
        /// </summary>
        public String Company {
            get => m_company;
            set => m_company = value;
        }
        public String Title {
            get => m_title;
            set => m_title = value;
        }
        public String Department {
            get => m_department;
            set => m_department = value;
        }
        public String JobDescription {
            get => m_jobDescription;
            set => m_jobDescription = value;
        }
        public String OfficeLocation {
            get => m_officeLocation;
            set => m_officeLocation = value;
        }
        #endregion

        #region constructor
        /// <summary>
        /// Passes position 0 and size 0 to the full constructor.
        /// </summary>
        public OrganizationBox() : this(0, 0) { }
        public OrganizationBox(Int64 position, Int32 size) : base("ORGA", position, size) {
        }
        #endregion
    }
}
