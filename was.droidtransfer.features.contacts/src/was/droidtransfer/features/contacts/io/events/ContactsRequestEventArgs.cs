/*
 * Event data whose contacts and groups lists start empty and are shared with the sender, so
 * handlers answer a request by filling them in place.
 */
using was.android.connect.common.contact;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.events {
    public class ContactsRequestEventArgs : EventArgs {
        private readonly List<VCardContent> m_contacts = new List<VCardContent>();
        private readonly List<ContactGroup> m_groups = new List<ContactGroup>();

        public List<VCardContent> Contacts => m_contacts;
        public List<ContactGroup> Groups => m_groups;
    }

    public delegate void ContactsRequestEventHandler(object sender, ContactsRequestEventArgs e);
}
