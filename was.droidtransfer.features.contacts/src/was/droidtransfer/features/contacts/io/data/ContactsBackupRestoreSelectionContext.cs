/*
 * Bundles contacts, groups and a restore mode; only the field references are read-only, so the
 * lists can still change.
 */
using was.android.connect.common.contact;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.data {
    public readonly struct ContactsBackupRestoreSelectionContext {
        private readonly List<VCardContent> m_contacts;
        private readonly List<ContactGroup> m_groups;
        private readonly ContactsBackupRestoreMode m_mode;

        public List<VCardContent> Contacts => m_contacts;
        public List<ContactGroup> Groups => m_groups;
        public ContactsBackupRestoreMode Mode => m_mode;

        public ContactsBackupRestoreSelectionContext(ContactsBackupRestoreMode mode, List<VCardContent> contacts, List<ContactGroup> groups) {
            m_contacts = contacts;
            // Sorting reorders the caller's own list; a null contacts list fails here, while a
            // null groups list is simply kept.
            m_contacts.Sort();
            m_groups = groups;
            m_mode = mode;
        }
    }
}
