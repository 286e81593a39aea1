namespace was.droidtransfer.features.calendars.export;

/// <summary>
/// What to do when there are no entries that match the filter criteria and we try to export them.
/// </summary>
public enum CalendarEmptyExportAction
{
   /// <summary>
   /// Ask the user what to do.
   /// </summary>
	Ask,

   /// <summary>
   /// Save the file anyway. 
   /// </summary>
   SaveAnyway,

   /// <summary>
   /// Save all entries, ignoring filters.
   /// </summary>
	SaveAllEntries,

   /// <summary>
   /// Skip saving the file.
   /// </summary>
	Skip,
}
