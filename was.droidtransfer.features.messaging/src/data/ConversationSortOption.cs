using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.data {
  /// <summary>
  /// Name is zero, so it is the default conversation order.
  /// </summary>
  public enum ConversationSortOption {
    [EnumDisplayName("Name")]
    Name,

    [EnumDisplayName("Most recent message")]
    LastUpdated
  }
}
