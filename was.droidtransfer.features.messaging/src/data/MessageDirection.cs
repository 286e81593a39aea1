/*
 * Whether a message was received, transmitted, or is a status entry.
 */
namespace was.droidtransfer.features.messaging.data {
  public enum MessageDirection {
    Receive,
    Transmit,
    Status
  }
}
