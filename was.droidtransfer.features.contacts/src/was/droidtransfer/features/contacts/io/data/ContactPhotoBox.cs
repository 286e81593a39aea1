using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.io.v1;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Photo stored under the tag "IMAG". It is linked to a contact by id, and the image
    /// itself sits in DataBox, which stays null until set.
    /// </summary>
    public class ContactPhotoBox : Box {
        #region member
        private readonly Int32 m_contactId;
        private Box m_dataBox = null;
        #endregion

        #region property
        public Int32 Id => m_contactId;
        public Box DataBox {
            get => m_dataBox;
            set => m_dataBox = value;
        }
        #endregion

        #region constructor
        public ContactPhotoBox(Int32 id) : this(id, 0, 0) {
        }
        public ContactPhotoBox(Int32 id, Int64 position, Int32 size) : base(ContactBackupWriter.ImageTag, position, size) {
            m_contactId = id;
        }
        #endregion
    }
}
