/*
 * Kinds of content a message item can hold, including date separators.
 */
namespace was.droidtransfer.features.messaging.data {
  public enum MessageContentType {
    None,
    Text,
    Image,
    Video,
    Audio,
    Contact,
    Document,
    DateSeparator
  }
}
