/*
 * A WinUI page that is its own binding source and shows one call log, narrowed by a date range,
 * with a message when no logs exist. The host sets CallLog, HasCallLogs, DateFilterOptions and
 * SearchTerm. Each setter raises change events for the computed Entries and NoCallLogsFoundText,
 * so bound controls query them again. The clear buttons only raise events, so the host must reset
 * the filter or search term and assign the new value back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using was.android.connect.common.calllog;
using was.droidtransfer.features.calllogs.data;
using was.droidtransfer.features.calllogs.Extensions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.calllogs;

public sealed partial class CallLogsContentPage : Page, INotifyPropertyChanged
{
    #region Fields

    private CallLog? callLog;
    private bool hasCallLogs;
    private DateFilterOptions dateFilterOptions = new();
    private string searchTerm = string.Empty;

    #endregion

    #region Properties

    public CallLog? CallLog
    {
        get => callLog;
        set
        {
            // Assigning the value already held raises no events.
            if (value == callLog) return;
            callLog = value;
            PropertyChanged?.Invoke(this, new(nameof(CallLog)));
            // Entries and NoCallLogsFoundText have no backing field, so they are announced here
            // for bindings to read them again.
            PropertyChanged?.Invoke(this, new(nameof(Entries)));
            PropertyChanged?.Invoke(this, new(nameof(NoCallLogsFoundText)));
        }
    }

    /// <summary>
    /// This is a deferred query, so each enumeration filters again with the current
    /// DateFilterOptions; a null CallLog gives an empty sequence.
    /// </summary>
    public IEnumerable<CallLogEntry> Entries => CallLog?.Entries.Where(IsInSearchResult) ?? Enumerable.Empty<CallLogEntry>();

    public DateFilterOptions DateFilterOptions
    {
        get => dateFilterOptions;
        set
        {
            if (value == dateFilterOptions) return;
            dateFilterOptions = value;
            PropertyChanged?.Invoke(this, new(nameof(DateFilterOptions)));
            PropertyChanged?.Invoke(this, new(nameof(Entries)));
            PropertyChanged?.Invoke(this, new(nameof(NoCallLogsFoundText)));
        }
    }

    public string SearchTerm
    {
        get => searchTerm;
        set
        {
            if (value == searchTerm) return;
            searchTerm = value;
            PropertyChanged?.Invoke(this, new(nameof(SearchTerm)));
            PropertyChanged?.Invoke(this, new(nameof(Entries)));
            PropertyChanged?.Invoke(this, new(nameof(NoCallLogsFoundText)));
        }
    }

    public bool HasCallLogs
    {
        get => hasCallLogs;
        set
        {
            if (value == hasCallLogs) return;
            hasCallLogs = value;
            PropertyChanged?.Invoke(this, new(nameof(HasCallLogs)));
            // HasCallLogs does not change Entries, so only the message is announced.
            PropertyChanged?.Invoke(this, new(nameof(NoCallLogsFoundText)));
        }
    }

    public string NoCallLogsFoundText
    {
        get
        {
            // The message is empty while a log is loaded or HasCallLogs is true.
            if (CallLog != null || HasCallLogs) return string.Empty;

            // The date range shows only when both bounds are set; with one bound or none, the text
            // falls back to the shorter forms below.
            if (DateFilterOptions.StartDate is not null && DateFilterOptions.EndDate is not null)
            {
                return string.IsNullOrEmpty(SearchTerm)
                    ? $"No call logs found between {DateFilterOptions.StartDate.Value.ToShortDateString()} and {DateFilterOptions.EndDate.Value.ToShortDateString()}"
                    : $"No call logs found for search term '{SearchTerm}' between {DateFilterOptions.StartDate.Value.ToShortDateString()} and {DateFilterOptions.EndDate.Value.ToShortDateString()}";
            }

            return string.IsNullOrEmpty(SearchTerm) ? "No call logs found" : $"No call logs found for search term '{SearchTerm}'";
        }
    }

    #endregion

    #region Events

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? ClearDateFilterRequested;
    public event EventHandler? ClearSearchTermRequested;

    #endregion

    #region Constructors

    public CallLogsContentPage()
    {
        // DataContext is set before InitializeComponent, so the elements built there take the page
        // as their binding source.
        DataContext = this;
        InitializeComponent();
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// Nothing is cleared here; the host that owns DateFilterOptions handles the event.
    /// </summary>
    private void ClearDateFilter_Clicked(object sender, RoutedEventArgs eventArgs) => ClearDateFilterRequested?.Invoke(this, EventArgs.Empty);

    private void ClearSearchTerm_Clicked(object sender, RoutedEventArgs eventArgs) => ClearSearchTermRequested?.Invoke(this, EventArgs.Empty);

    #endregion

    #region Functions

    /// <summary>
    /// An entry is kept when its date, converted by DateAsDateTime, falls inside the current
    /// DateFilterOptions range.
    /// </summary>
    private bool IsInSearchResult(CallLogEntry entry) => DateFilterOptions.IsInRange(entry.DateAsDateTime());

    #endregion
}
