/*
 * Holds the contacts settings: four options kept in the app's local settings store and exposed as
 * static properties, so other code can read them without a page instance. Each setter does nothing
 * when the value is unchanged. Otherwise it writes the value and raises the static PropertyChanged
 * event with a null sender, and the two name-order setters also pass the value to VCardContent.
 * The constructor loads the stored sort order and CSV format into their combo boxes by index, then
 * hooks SelectionChanged so valid selections are written back through the setters. Two tap
 * handlers switch between info popups.
 */
namespace was.droidtransfer.features.contacts;

using System;
using System.ComponentModel;
using Windows.Storage;
using was.droidtransfer.features.contacts.export;
using was.std.android.contacts.data;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Navigation;

public sealed partial class ContactsSettingsPage : Page
{

    #region Events

    /// <summary>
    /// Static, so listeners get null as sender and can tell the settings apart only by
    /// PropertyName.
    /// </summary>
    public static event PropertyChangedEventHandler? PropertyChanged;

    #endregion

    #region Properties

    /// <summary>
    /// gets/sets the ContactsDisplayNameOrder
    /// </summary>
    public static VCardNameOrder ContactsDisplayNameOrder
    {
        get
        {
            // Stored as int; a missing, non-int or out-of-range value falls back to FirstThenLast
            // rather than throwing.
            if (ApplicationData.Current.LocalSettings.Values["Contacts_DisplayNameOrder"] is int order && Enum.IsDefined(typeof(VCardNameOrder), order))
                return (VCardNameOrder)order;

            return VCardNameOrder.FirstThenLast;

        }
        set
        {
            // Comparing with the stored value makes a repeated assignment do nothing: no write, no
            // VCardContent update and no event.
            if (value == ContactsDisplayNameOrder)
                return;

            ApplicationData.Current.LocalSettings.Values["Contacts_DisplayNameOrder"] = (int)value;

            // Keeps VCardContent's static setting in step with the stored one, only when the value
            // actually changed.
            VCardContent.DisplayNameOrder = value;

            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("ContactsDisplayNameOrder"));

        }
    }

    /// <summary>
    /// gets/sets the ContactsSortOrder
    /// </summary>
    public static VCardNameOrder ContactsSortOrder
    {
        get
        {
            if (ApplicationData.Current.LocalSettings.Values["Contacts_SortOrder"] is int order && Enum.IsDefined(typeof(VCardNameOrder), order))
                return (VCardNameOrder)order;

            return VCardNameOrder.FirstThenLast;

        }
        set
        {
            if (value == ContactsSortOrder)
                return;

            ApplicationData.Current.LocalSettings.Values["Contacts_SortOrder"] = (int)value;

            // Passes the new sort order to VCardContent along with the stored int.
            VCardContent.SortOrder = value;

            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("ContactsSortOrder"));

        }
    }

    /// <summary>
    /// gets/sets the MergeVCards
    /// </summary>
    public static bool MergeVCards
    {
        get
        {
            // A missing or non-bool entry reads as false, so merging stays off until it is turned
            // on.
            return ApplicationData.Current.LocalSettings.Values["Contacts_MergeVCards"] is bool merge && merge;

        }
        set
        {
            if (value == MergeVCards)
                return;

            ApplicationData.Current.LocalSettings.Values["Contacts_MergeVCards"] = value;

            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("MergeVCards"));

        }
    }

    /// <summary>
    /// gets/sets the CSVExportFormat
    /// </summary>
    public static CSVExportFormat CSVExportFormat
    {
        get
        {
            if (ApplicationData.Current.LocalSettings.Values["Contacts_CSVExportFormat"] is int format && Enum.IsDefined(typeof(CSVExportFormat), format))
                return (CSVExportFormat)format;

            // Default whenever nothing valid is stored, for example on first run.
            return CSVExportFormat.GoogleContacts;

        }
        set
        {
            if (value == CSVExportFormat)
                return;

            // Only stored; unlike the name orders, nothing else is updated here.
            ApplicationData.Current.LocalSettings.Values["Contacts_CSVExportFormat"] = (int)value ;

            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs("CSVExportFormat"));

        }
    }
    #endregion
    public ContactsSettingsPage()
    {
        // Required keeps this page instance cached and reused across navigations, so this setup is
        // not repeated on each visit.
        NavigationCacheMode = NavigationCacheMode.Required;
        InitializeComponent();

        PropertyChanged += OnPropertyChanged;

        // The combo index is the enum's int value, so the XAML item order must match
        // VCardNameOrder. It is set before SelectionChanged is hooked, so loading the initial
        // value does not trigger a write back.
        profileCardOrder.SelectedIndex = (int)ContactsSortOrder;
        profileCardOrder.SelectionChanged += OnContactsOrderChanged;

        csvFormat.SelectedIndex = (int)CSVExportFormat;
        csvFormat.SelectionChanged += OnCSVFormatChanged;
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A display-order change reloads the stored sort order into the combo; any other property
        // name is ignored.
        if (e.PropertyName == "ContactsDisplayNameOrder")
            profileCardOrder.SelectedIndex = (int)ContactsSortOrder;
    }

    private void OnContactsOrderChanged(object sender, SelectionChangedEventArgs _)
    {
        // Indices that aren't defined enum values are ignored, leaving the setting unchanged.
        if (Enum.IsDefined(typeof(VCardNameOrder), profileCardOrder.SelectedIndex))
            ContactsSortOrder = (VCardNameOrder)profileCardOrder.SelectedIndex;
    }

    private void ShowCSVInfo(object sender, TappedRoutedEventArgs e)
    {
        // Closing the vCard popup first means at most one info popup is open.
        vCardInfo.IsOpen = false;
        csvInfo.IsOpen = true;
    }

    private void OnCSVFormatChanged(object sender, SelectionChangedEventArgs _)
    {
        // Same index-to-enum mapping as the sort combo; undefined indices are skipped.
        if (Enum.IsDefined(typeof(CSVExportFormat), csvFormat.SelectedIndex))
            CSVExportFormat = (CSVExportFormat)csvFormat.SelectedIndex;
    }

    private void ShowVCardInfo(object sender, TappedRoutedEventArgs e)
    {
        csvInfo.IsOpen = false;
        vCardInfo.IsOpen = true;
    }
}
