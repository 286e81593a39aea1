using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.io.v1;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Group stored under the tag "GROU". It lists its members by contact id rather than holding
    /// the contacts themselves.
    /// </summary>
    public class ContactGroupBox : Box {
        #region member
        /// <summary>
        /// Nothing here stops the same id from being added twice.
        /// </summary>
        private readonly List<Int32> m_contactids = new List<Int32>();
        #endregion

        #region member
        private readonly Int32 m_groupId;
        private String m_displayName = null;
        #endregion

        #region property
        public Int32 Id => m_groupId;
        public String DisplayName {
            get => m_displayName;
            set => m_displayName = value;
        }
        public List<Int32> ContactIds => m_contactids;
        #endregion

        #region constructor
        public ContactGroupBox(Int32 id) : this(id, 0, 0) {
        }
        public ContactGroupBox(Int32 id, Int64 position, Int32 size) : base(ContactBackupWriter.GroupTag, position, size) {
            m_groupId = id;
        }
        #endregion
    }
}
