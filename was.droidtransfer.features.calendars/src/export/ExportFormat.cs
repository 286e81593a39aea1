#pragma warning disable CS9107

namespace was.droidtransfer.features.calendars.export;

internal enum ExportFormat
{
   /// <summary>
   /// Full is the zero value, so an unset format means Full.
   /// </summary>
   Full,
   Partial
}
