/*
 * Five export font sizes declared smallest to largest, so their underlying values 0 to 4 rise with
 * size.
 */
using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.export {
  public enum MessageFontSizeStyle {
    [EnumDisplayName("Smallest")]
    Smallest,
    [EnumDisplayName("Small")]
    Small,
    [EnumDisplayName("Medium")]
    Medium,
    [EnumDisplayName("Large")]
    Large,
    [EnumDisplayName("Largest")]
    Largest
  }
}
