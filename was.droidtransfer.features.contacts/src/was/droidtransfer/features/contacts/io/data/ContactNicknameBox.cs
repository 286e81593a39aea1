using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Nickname entry stored under the tag "NICK". A contact keeps at most one.
    /// </summary>
    public class ContactNicknameBox : LabelBox {
        #region member
        private String m_name = null;
        #endregion

        #region property
        public String Name {
            get => m_name;
            set => m_name = value;
        }
        #endregion

        #region constructor
        public ContactNicknameBox() : this(0, 0) { }
        public ContactNicknameBox(Int64 position, Int32 size) : base("NICK", position, size) {
        }
        #endregion
    }
}
