namespace was.droidtransfer.features.calendars.export;

/// <summary>
/// The mode we are using to export the file.
/// </summary>
public enum CalendarExportMode
{
   /// <summary>
   /// Export everything except entries filtered out by the user.
   /// </summary>
   Filtered,
   
   /// <summary>
   /// Export everything that can be exported regardless of filters.
   /// </summary>
   Full,
}
