/*
 * Layout choices for message exports, each with a display name.
 */
using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.export {
  public enum MessageExportLayout {
    [EnumDisplayName("Standard")]
    Standard,
    [EnumDisplayName("Compact")]
    Compact
  }
}
