// Replaces the data classes of the maker's phone-client library (was.android.connect.common.*),
// which is not in the tree. Written from what the callers read and set; the stand-in phone
// (StandInPhone.cs) fills them, and its JSON files are these classes serialized.

namespace was.android.connect.common.files
{
    public class FileSummary
    {
        public string Path { get; set; }
        public string DisplayName { get; set; }
        public bool IsFile { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsHidden { get; set; }
        public bool IsReadable { get; set; }
        public bool IsWritable { get; set; }
        public bool IsSDCard { get; set; }
        public long Size { get; set; }
        public DateTime Date { get; set; }
    }

    public class ExternalStorageStatus
    {
        public bool IsAvailable { get; set; }
        public string VolumePath { get; set; }
        public string VolumeName { get; set; }
        public bool IsPermissionGranted { get; set; }
        public bool IsPermissionRequested { get; set; }
    }
}

namespace was.android.connect.common.media
{
    public class MediaEntry
    {
        public long Id { get; set; }
        public string DisplayName { get; set; }
        /// <summary>The file's path on the phone.</summary>
        public string DataPath { get; set; }
        public bool IsInternal { get; set; }
        public long Size { get; set; }
    }

    public class AudioMediaEntry : MediaEntry
    {
        public string Title { get; set; }
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Composer { get; set; }
        public long AlbumId { get; set; }
        public long ArtistId { get; set; }
        /// <summary>Milliseconds.</summary>
        public long Duration { get; set; }
        public int Year { get; set; }
        public int Track { get; set; }
        public int TrackNumber { get; set; }
        public int DiscNumber { get; set; }
        /// <summary>.NET ticks.</summary>
        public long DateAdded { get; set; }
        public List<string> Genres { get; set; }
        public bool IsPodcast { get; set; }
        public bool IsMusic { get; set; }
    }

    public class PhotoMediaEntry : MediaEntry
    {
        public string BucketDisplayName { get; set; }
        public string BucketId { get; set; }
        public int Orientation { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long DateTaken { get; set; }
        /// <summary>Seconds since the Unix epoch.</summary>
        public long DateModified { get; set; }
        /// <summary>Seconds since the Unix epoch.</summary>
        public long DateAdded { get; set; }
    }

    public class VideoMediaEntry : MediaEntry
    {
        public string BucketDisplayName { get; set; }
        public string BucketId { get; set; }
        public long DateTaken { get; set; }
        public long DateModified { get; set; }
        public long DateAdded { get; set; }
    }
}

namespace was.android.connect.common.calllog
{
    /// <summary>Values follow Android's CallLog.Calls.TYPE_* numbers.</summary>
    public enum CallLogType
    {
        Answered = 1,
        Outgoing = 2,
        Missed = 3,
        VoiceMail = 4,
        Rejected = 5,
        Blocked = 6,
        AnsweredExternally = 7
    }

    public class CallLogEntry
    {
        public string Number { get; set; }
        public string DisplayName { get; set; }
        /// <summary>Seconds.</summary>
        public long Duration { get; set; }
        public CallLogType CallLogEntryType { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long Date { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    }
}

namespace was.android.connect.common.clipboard
{
    public enum ClipboardDataType
    {
        Text,
        Html,
        Image,
        PlainText,
        Url
    }

    public class ClipboardData
    {
        /// <summary>Key of the phone's clipboard-changed notification (a subscription parameter).</summary>
        public const string ClipboardChangedNotification = "clipboard.changed";

        public ClipboardDataType DataType { get; set; }
        public string Text { get; set; }
        /// <summary>The content in its type's form: the HTML for Html, the address for Url, else the text.</summary>
        public object Value { get; set; }
        public DateTime DateTime { get; set; }
    }
}

namespace was.android.connect.common.contact
{
    /// <summary>Values follow Android's ContactsContract Phone.TYPE_* numbers.</summary>
    public enum ContactPhoneType
    {
        Unknown = 0,
        Home = 1,
        Mobile = 2,
        Work = 3,
        WorkFax = 4,
        OtherFax = 5,
        Pager = 6,
        Car = 9,
        CompanyMain = 10,
        MainNumber = 12,
        WorkMobile = 17,
        WorkPager = 18,
        CarWork = 19
    }

    public enum ContactEmailType
    {
        Home = 1,
        Work = 2
    }

    public enum ContactAddressType
    {
        Home = 1,
        Work = 2,
        Other = 3
    }

    public class Contact
    {
        public long Id { get; set; }
    }

    public class ContactDetail
    {
        public long Id { get; set; }
        public int PhotoId { get; set; }
        public string DisplayName { get; set; }
        public string Note { get; set; }
        public ContactNickname Nickname { get; set; }
        public ContactOrganization Organization { get; set; }
        public List<ContactAddress> Addresses { get; set; }
        public List<ContactPhone> PhoneNumbers { get; set; }
        public List<ContactEmail> EMails { get; set; }
        public List<ContactWebsite> WebSites { get; set; }
    }

    public class ContactPhone
    {
        public string Number { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
    }

    public class ContactEmail
    {
        public string Address { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
    }

    public class ContactAddress
    {
        public string Street { get; set; }
        public string Neighborhood { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }
        public string PostCode { get; set; }
        public string FullAddress { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
    }

    public class ContactWebsite
    {
        public string WebSiteUrl { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
    }

    public class ContactOrganization
    {
        public string Company { get; set; }
        public string Department { get; set; }
        public string Title { get; set; }
        public string JobDescription { get; set; }
        public string OfficeLocation { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
    }

    public class ContactNickname
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public int Type { get; set; }
    }

    public class ContactGroup
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public List<long> ContactIds { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsVisible { get; set; }
    }
}

namespace was.android.connect.common.messages
{
    public class Conversation
    {
        public long? ThreadId { get; set; }
        public string Address { get; set; }
        public string DisplayName { get; set; }
    }

    public class Message
    {
        public long MessageId { get; set; }
        public string Address { get; set; }
        public string Text { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long Date { get; set; }
        public bool IsMMS { get; set; }
        public bool IsSentMessage { get; set; }
        public List<Part> Parts { get; set; }
    }

    public class Part
    {
        public long PartId { get; set; }
        /// <summary>MIME type, e.g. "text/plain" or "image/jpeg".</summary>
        public string ContentType { get; set; }
    }
}

namespace was.android.connect.common.calendars
{
    public class Calendar
    {
        public long Id { get; set; }
        public string DisplayName { get; set; }
        /// <summary>ARGB.</summary>
        public int Color { get; set; }
    }

    public class CalendarEvent
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Organizer { get; set; }
        public string Timezone { get; set; }
        /// <summary>Milliseconds since the Unix epoch.</summary>
        public long DateStart { get; set; }
        /// <summary>Milliseconds since the Unix epoch; 0 means the end comes from Duration.</summary>
        public long DateEnd { get; set; }
        /// <summary>RFC 2445 duration, e.g. "P3600S".</summary>
        public string Duration { get; set; }
        public bool IsAllDay { get; set; }
        public int Color { get; set; }
        public string ReccuringRule { get; set; }
        public bool HasAlarm { get; set; }
    }
}
