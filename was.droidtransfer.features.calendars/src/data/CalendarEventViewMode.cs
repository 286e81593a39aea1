namespace was.droidtransfer.features.calendars.data;

/// <summary>
/// Diferent modes for displaying events in the calendar
/// </summary>
public enum CalendarEventViewMode
{
    /// <summary>
    /// Day is the zero value, so an unset mode means a single day.
    /// </summary>
    Day,
    Week,
    Month,
    Year,
    Future,
    DistantFuture
}
