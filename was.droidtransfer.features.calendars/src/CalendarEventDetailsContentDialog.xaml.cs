/*
 * Stores an Ical.Net calendar event for a WinUI dialog and puts the event object itself into the
 * dialog's Title.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;

namespace was.droidtransfer.features.calendars;

public sealed partial class CalendarEventDetailsContentDialog : ContentDialog
{
    private CalendarEvent? _calendarEvent;

    public CalendarEvent? CalendarEvent
    {
        get => _calendarEvent;
        set
        {
            // Assigning the same event again does nothing; null clears the field but keeps the
            // previous Title.
            if (value == _calendarEvent) return;
            _calendarEvent = value;
            if (value == null) return;
            Title = value;
        }
    }

    public CalendarEventDetailsContentDialog()
    {
        InitializeComponent();
    }

    public CalendarEventDetailsContentDialog(XamlRoot root, CalendarEvent? calendarEvent)
    {
        XamlRoot = root;
        InitializeComponent();
        // Set through the property after InitializeComponent, so markup values cannot overwrite
        // the Title.
        CalendarEvent = calendarEvent;
    }
}
