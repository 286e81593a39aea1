/*
 * Groups one contact's data for the backup format. The display name, note and the single nickname,
 * organization and photo references can be swapped, while the id is fixed at construction and the
 * tag is taken from ContactBackupWriter.ContactTag.
 */
using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.io.v1;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// A single contact stored under the tag "CONT". It owns lists for phones, e-mails, websites
    /// and addresses, which start empty and are never replaced.
    /// </summary>
    public class ContactBox : Box {
        #region member
        private readonly List<ContactPhoneNumberBox> m_phoneNumbers = [];
        private readonly List<ContactEmailBox> m_emailAddresses = [];
        private readonly List<ContactWebsiteBox> m_websites = [];
        private readonly List<ContactAddressBox> m_addresses = [];
        #endregion

        #region member
        /// <summary>
        /// Only the constructor sets it, so a contact's id never changes after creation.
        /// </summary>
        private readonly Int32 m_contactId;
        private String m_displayName = null;
        /// <summary>
        /// Nickname, organization and photo are single references where null means absent; setting
        /// one drops the earlier object.
        /// </summary>
        private ContactNicknameBox m_nickname = null;
        private String m_note = null;
        private OrganizationBox m_organization = null;
        private ContactPhotoBox m_photo = null;
        #endregion

        #region property
        public Int32 Id => m_contactId;
        public String DisplayName {
            get => m_displayName;
            set => m_displayName = value;
        }

        public ContactNicknameBox Nickname {
            get => m_nickname;
            set => m_nickname = value;
        }
        public String Note {
            get => m_note;
            set => m_note = value;
        }
        public OrganizationBox Organization {
            get => m_organization;
            set => m_organization = value;
        }
        public ContactPhotoBox Photo {
            get => m_photo;
            set => m_photo = value;
        }
        /// <summary>
        /// Each getter returns the owned list itself, so callers add and remove entries in place
        /// and every holder of this contact sees the change.
        /// </summary>
        public List<ContactPhoneNumberBox> PhoneNumbers => m_phoneNumbers;
        public List<ContactEmailBox> EmailAddresses => m_emailAddresses;
        public List<ContactWebsiteBox> Websites => m_websites;
        public List<ContactAddressBox> Addresses => m_addresses;
        #endregion

        #region constructor
        /// <summary>
        /// Passes position 0 and size 0 to the full constructor.
        /// </summary>
        public ContactBox(Int32 id) : this(id, 0, 0) {
        }
        public ContactBox(Int32 id, Int64 position, Int32 size) : base(ContactBackupWriter.ContactTag, position, size) {
            m_contactId = id;
        }
        #endregion
    }
}
