/*
 * Lets the user pick a date range and turns it into a DateFilterOptions value that covers whole
 * days. The two DateChanged handlers move the other picker whenever a change would leave it empty
 * or put From after To. Listeners get PropertyChanged with the names DateFilterOptions, Clear and
 * PrimaryButtonClick. These are event labels, not all of them property names, so handlers must
 * compare against those strings.
 */
using Microsoft.UI.Xaml.Controls;
using System;
using System.ComponentModel;

namespace was.droidtransfer.features.dialogs;
public sealed partial class DateFilterContentDialog : ContentDialog, INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    private data.DateFilterOptions dateFilterOptions;

    public data.DateFilterOptions DateFilterOptions
    {
        get => dateFilterOptions;
        set
        {
            dateFilterOptions = value;
            // The From picker gets the start and the To picker the end, as the Apply button builds them.
            fromDate.Date = value?.StartDate;
            toDate.Date = value?.EndDate;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DateFilterOptions"));
        }
    }

    public DateFilterContentDialog()
    {
        this.InitializeComponent();

        this.fromDate.MinDate = new(2001, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);
        this.toDate.MinDate = new(2001, 1, 1, 0, 0, 0, 0, TimeSpan.Zero);

        this.fromDate.MaxDate = DateTime.Today;
        // To may reach tomorrow, so picking today in From can still move To one day later.
        this.toDate.MaxDate = DateTime.Today.AddDays(1);

        this.toDate.Date = DateTime.Today;
        this.fromDate.Date = DateTime.Today.AddMonths(-1);
    }

    public void Clear()
    {
        // Resets the field directly, bypassing the setter, so listeners see Clear rather than
        // DateFilterOptions.
        this.dateFilterOptions = null;
        this.toDate.Date = null;
        this.fromDate.Date = null;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Clear"));
    }

    private void FromDate_DateChanged(CalendarDatePicker sender, CalendarDatePickerDateChangedEventArgs args)
    {
        // When From is set and To is empty or earlier, To becomes the day after From; From on the
        // 5th with To on the 3rd moves To to the 6th.
        if (fromDate.Date is { } from &&
            (toDate.Date is not { } to ||
            from > to))
        {
            toDate.Date = from.AddDays(1);
        }
    }

    private void ToDate_DateChanged(CalendarDatePicker sender, CalendarDatePickerDateChangedEventArgs args)
    {
        // The mirror rule: To on the 3rd with From on the 5th moves From to the 2nd.
        if (toDate.Date is { } to &&
            (fromDate.Date is not { } from ||
            to < from))
        {
            fromDate.Date = to.AddDays(-1);
        }
    }

    private void ContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // If either date is empty, the options are reset to null and no PropertyChanged is raised.
        if(fromDate.Date is not { } from ||
            toDate.Date is not { } to)
        {
            dateFilterOptions = null;
            return;
        }

        if(from > to)
        {
            // swap the dates if they're not in the right order.
            (from, to) = (to, from);
        }

        // The end is pushed to the last second of the To day, so To at midnight on the 10th gives
        // 23:59:59 on the 10th.
        dateFilterOptions = new data.DateFilterOptions(from.LocalDateTime, to.AddDays(1).AddSeconds(-1).LocalDateTime);
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PrimaryButtonClick"));
    }

    private void ContentDialog_SecondaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        this.Hide();
    }
}
