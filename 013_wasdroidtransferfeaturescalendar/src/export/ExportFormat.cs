#pragma warning disable CS9107

namespace was.droidtransfer.features.calendars.export;

internal enum ExportFormat
{
   /// <summary>
   /// Primary is the zero value, so an unset format means Primary.
   /// </summary>
   Primary,
   Secondary
}
