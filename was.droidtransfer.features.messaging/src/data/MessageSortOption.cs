/*
 * Chronological sort order for messages, each value carrying a display name.
 */
using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.data {
  public enum MessageSortOption {
    [EnumDisplayName("Oldest to newest")]
    OldestToNewest,

    [EnumDisplayName("Newest to oldest")]
    NewestToOldest
  }
}
