/*
 * Keeps three calendar options (how events are shown, which events are exported, and what to do
 * when an export is empty) in the app's local settings as integers, and lets the user change them
 * through three selection controls. Static properties read and write those settings. They fall
 * back to a default when the stored value is missing or matches no enum member, and they raise a
 * static PropertyChanged named after the settings key. The constructor copies each stored value
 * into its control's selected index before attaching that control's handler. Each handler then
 * writes the new index back through the matching property, and the info taps show one teaching tip
 * at a time.
 */
using System;
using System.ComponentModel;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using was.droidtransfer.features.calendars.data;
using was.droidtransfer.features.calendars.export;
using Windows.Storage;

namespace was.droidtransfer.features.calendars;

public sealed partial class CalendarsSettingsPage : Page
{

    // ------------------------------------------------------------------------------------------------
    // properties

    public static event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Static, so other code can read the setting without a page instance, and the event is raised
    /// with a null sender.
    /// </summary>
    public static CalendarEventViewMode EventViewMode
    {
        get
        {
            // The `is int` test fails for a missing key (null) or a value of another type, and
            // Enum.IsDefined rejects stored numbers with no matching member, so both cases return
            // Future.
            if (ApplicationData.Current.LocalSettings.Values[ConfigConstants.EVENT_VIEW_MODE_KEY] is int storedValue
                && Enum.IsDefined(typeof(CalendarEventViewMode), storedValue))
            {
                return (CalendarEventViewMode)storedValue;
            }
            return CalendarEventViewMode.Future;
        }
        set
        {
            // The comparison uses the normalized getter result, so an unchanged value causes no
            // write and no event; if storage holds an invalid number and Future is assigned,
            // storage stays as it is.
            if (EventViewMode == value)
            {
                return;
            }
            ApplicationData.Current.LocalSettings.Values[ConfigConstants.EVENT_VIEW_MODE_KEY] = (int)value;
            // The event's property name is the settings key rather than "EventViewMode", so
            // listeners must compare against the ConfigConstants keys.
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(ConfigConstants.EVENT_VIEW_MODE_KEY));
        }
    }

    /// <summary>
    /// Same read and write pattern as EventViewMode, with Filtered as the fallback.
    /// </summary>
    public static CalendarExportMode CalendarExportMode
    {
        get
        {
            if (ApplicationData.Current.LocalSettings.Values[ConfigConstants.EXPORT_SELECTION_KEY] is int storedValue
                && Enum.IsDefined(typeof(CalendarExportMode), storedValue))
            {
                return (CalendarExportMode)storedValue;
            }
            return CalendarExportMode.Filtered;
        }
        set
        {
            if (CalendarExportMode == value)
            {
                return;
            }
            ApplicationData.Current.LocalSettings.Values[ConfigConstants.EXPORT_SELECTION_KEY] = (int)value;
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(ConfigConstants.EXPORT_SELECTION_KEY));
        }
    }

    /// <summary>
    /// Same pattern again, with Ask as the fallback when nothing valid is stored.
    /// </summary>
    public static CalendarEmptyExportAction EmptyExportAction
    {
        get
        {
            if (ApplicationData.Current.LocalSettings.Values[ConfigConstants.EXPORT_EMPTY_ACTION_KEY] is int storedValue
                && Enum.IsDefined(typeof(CalendarEmptyExportAction), storedValue))
            {
                return (CalendarEmptyExportAction)storedValue;
            }
            return CalendarEmptyExportAction.Ask;
        }
        set
        {
            if (EmptyExportAction == value)
            {
                return;
            }
            ApplicationData.Current.LocalSettings.Values[ConfigConstants.EXPORT_EMPTY_ACTION_KEY] = (int)value;
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(ConfigConstants.EXPORT_EMPTY_ACTION_KEY));
        }
    }


    // ------------------------------------------------------------------------------------------------
    // constructor

    public CalendarsSettingsPage()
    {
        // Required caching keeps this page instance across navigations, so the handler
        // subscriptions below are made once per instance.
        NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Required;
        InitializeComponent();

        // The index is set before subscribing, so this initial selection does not call the handler
        // and write the value back; it relies on each enum value equalling its item's position in
        // the control.
        panel_event_view_mode.SelectedIndex = (int)EventViewMode;
        panel_event_view_mode.SelectionChanged += OnEventViewModeSelectionChanged;
        panel_event_export_selection.SelectedIndex = (int)CalendarExportMode;
        panel_event_export_selection.SelectionChanged += OnEventExportSelectionModeSelectionChanged;
        panel_event_empty_export_action.SelectedIndex = (int)EmptyExportAction;
        panel_event_empty_export_action.SelectionChanged += OnEventExportActionEmptySelectionChanged;
    }


    // ------------------------------------------------------------------------------------------------
    // interactions

    private void OnEventViewModeSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        // An index with no matching enum member is ignored, leaving the stored setting unchanged.
        if (Enum.IsDefined(typeof(CalendarEventViewMode), panel_event_view_mode.SelectedIndex))
        {
            EventViewMode = (CalendarEventViewMode)panel_event_view_mode.SelectedIndex;
        }
    }

    private void OnSelectedEventViewModeInfoClicked(object sender, TappedRoutedEventArgs args)
    {
        panel_tip_active(tip_event_view_mode_info);
    }

    private void OnEventExportSelectionModeSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (Enum.IsDefined(typeof(CalendarExportMode), panel_event_export_selection.SelectedIndex))
        {
            CalendarExportMode = (CalendarExportMode)panel_event_export_selection.SelectedIndex;
        }
    }

    private void OnEventExportSelectionModeInfoClicked(object sender, TappedRoutedEventArgs args)
    {
        panel_tip_active(tip_event_export_selection_info);
    }

    private void OnEventExportActionEmptySelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (Enum.IsDefined(typeof(CalendarEmptyExportAction), panel_event_empty_export_action.SelectedIndex))
        {
            EmptyExportAction = (CalendarEmptyExportAction)panel_event_empty_export_action.SelectedIndex;
        }
    }

    private void OnEventExportActionEmptyInfoClicked(object sender, TappedRoutedEventArgs args)
    {
        panel_tip_active(tip_event_empty_export_action_info);
    }

    /// <summary>
    /// Sets every tip's IsOpen to whether it is the tip passed in, so opening one closes the other
    /// two.
    /// </summary>
    private void panel_tip_active(TeachingTip tip)
    {
        tip_event_view_mode_info.IsOpen = tip_event_view_mode_info == tip;
        tip_event_export_selection_info.IsOpen = tip_event_export_selection_info == tip;
        tip_event_empty_export_action_info.IsOpen = tip_event_empty_export_action_info == tip;
    }

}
