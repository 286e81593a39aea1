/*
 * Output formats for message export: HTML, PDF, plain text and two CSV variants, each with a
 * display name.
 */
using was.std.common.extensions;

namespace was.droidtransfer.features.messaging.export {
  public enum MessagingExportFormat {
    [EnumDisplayName("HTML")]
    HTML,
    [EnumDisplayName("PDF")]
    PDF,
    [EnumDisplayName("Text")]
    Text,
    [EnumDisplayName("Standard CSV")]
    StandardCSV,
    [EnumDisplayName("Forensic CSV")]
    ForensicCSV,
  }
}
