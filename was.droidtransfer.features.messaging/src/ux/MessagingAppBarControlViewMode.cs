/*
 * Views the messaging app bar can be set to show.
 */
namespace was.droidtransfer.features.messaging.ux {
  public enum MessagingAppBarControlViewMode {
    Conversation,
    VisualAttachments,
    AttachmentPreview
  }

}
