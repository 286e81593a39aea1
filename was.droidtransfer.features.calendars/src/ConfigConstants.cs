namespace was.droidtransfer.features.calendars;

/// <summary>
/// The keys under which the calendar settings are stored in the local settings; CalendarsSettingsPage
/// also raises PropertyChanged with them as the property name.
/// </summary>
internal static class ConfigConstants
{
    public const string EVENT_VIEW_MODE_KEY = "CalendarsEventViewMode";
    public const string EXPORT_SELECTION_KEY = "CalendarsExportSelection";
    public const string EXPORT_EMPTY_ACTION_KEY = "CalendarsExportEmptyAction";
}
