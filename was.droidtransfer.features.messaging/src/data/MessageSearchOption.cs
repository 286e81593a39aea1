/*
 * Search scope: conversations only, or conversations and their messages, each with a display name.
 */
using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.data {
  public enum MessageSearchOption {
    [EnumDisplayName("Conversations")]
    Conversations,

    [EnumDisplayName("All messages")]
    ConversationsAndMessages
  }
}
