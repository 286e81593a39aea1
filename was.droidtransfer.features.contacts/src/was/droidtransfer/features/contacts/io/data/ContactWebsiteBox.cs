/*
 * Holds one website URL as a settable string, starting null, on top of a LabelBox created with a
 * fixed tag, a position and a size.
 */
using was.droidtransfer.features.backup;

namespace was.droidtransfer.features.contacts.io.data {
    /// <summary>
    /// Website entry stored under the tag "WEBS".
    /// </summary>
    public class ContactWebsiteBox : LabelBox {
        #region member
        private string m_url = null;
        #endregion

        #region property
        public string Url {
            get => m_url;
            set => m_url = value;
        }
        #endregion

        #region constructor
        /// <summary>
        /// Defaults position and size to 0.
        /// </summary>
        public ContactWebsiteBox() : this(0, 0) { }
        public ContactWebsiteBox(Int64 position, Int32 size) : base("WEBS", position, size) {
        }
        #endregion
    }
}
