using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Base of the labelled entries of a contact (address, e-mail, nickname, phone, website,
    /// organization): the Android type number and its custom label, as the backup stores them
    /// before each entry's own fields.
    /// </summary>
    public class LabelBox : Box {
        public Int32 LabelType { get; set; }
        public String Label { get; set; }

        public LabelBox(String type, Int64 position, Int32 size) : base(type, position, size) {
        }
    }
}
