/*
 * Footer choices for exports; Standard, not None, is the zero default value.
 */
using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.export {
  public enum MessageFooterStyle {
    [EnumDisplayName("Standard")]
    Standard,
    [EnumDisplayName("Extended")]
    Extended,
    [EnumDisplayName("None")]
    None
  }
}
