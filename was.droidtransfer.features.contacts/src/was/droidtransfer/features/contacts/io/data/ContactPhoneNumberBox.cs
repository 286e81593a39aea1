using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Phone number entry stored under the tag "PHON". The number is kept as text, exactly as
    /// given.
    /// </summary>
    public class ContactPhoneNumberBox : LabelBox {
        #region member
        private String m_number = null;
        #endregion

        #region property
        public String Number {
            get => m_number;
            set => m_number = value;
        }
        #endregion

        #region constructor
        public ContactPhoneNumberBox() : this(0, 0) { }
        public ContactPhoneNumberBox(Int64 position, Int32 size) : base("PHON", position, size) {
        }
        #endregion
    }
}
