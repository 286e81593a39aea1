/*
 * Produces sequential attachment file names from a per-instance counter, optionally stamped with
 * the date and time of the current MessageDetail.
 */
using was.droidtransfer.features.messaging.data;

namespace was.droidtransfer.features.messaging.export
{
    public class MessageAttachmentNameGenerator
    {
        int increment = 0;

        #region Properties
        public IMessageDetail MessageDetail { get; set; }

        #endregion

        #region Methods
        public string Generate()
        {
            increment++;
            
            // Unless attachments are named by date and time, only the four-digit counter is used,
            // for example "0003".
            if (!MessagingSettingsPage.AttachmentsDateTimeFileName)
            {
                return increment.ToString("0000");
            }

            var detail = MessageDetail;
            var date = detail?.Date ?? default;

            // With a set date the name is the counter, a dot and IMG_ with a yyyyMMdd_HHmmss
            // stamp; a null MessageDetail or default Date falls back to the counter alone, e.g.
            // "0003".
            return date != default ? $"{increment:0000}. IMG_{date:yyyyMMdd_HHmmss}" : increment.ToString("0000");
        }
        #endregion
    }
}
