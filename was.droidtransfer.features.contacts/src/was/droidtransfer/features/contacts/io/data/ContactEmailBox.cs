using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// E-mail entry stored under the tag "MAIL". Its label comes from LabelBox.
    /// </summary>
    public class ContactEmailBox : LabelBox {
        #region member
        private String m_address = null;
        #endregion

        #region property
        public String Address {
            get => m_address;
            set => m_address = value;
        }
        #endregion

        #region constructor
        public ContactEmailBox() : this(0, 0) { }
        public ContactEmailBox(Int64 position, Int32 size) : base("MAIL", position, size) {
        }
        #endregion
    }
}
