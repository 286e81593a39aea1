using System;
using Microsoft.UI.Xaml.Controls;
using was.droidtransfer.features.calllogs.data;
using Windows.Storage;

namespace was.droidtransfer.features.calllogs;

/// <summary>
/// The call-log settings: the order of the call-log list, which the feature page sorts by.
/// </summary>
public sealed partial class CallLogsSettingsPage : Page
{
    private const string SortTypeKey = "CallLogsSortType";

    /// <summary>
    /// Stored in the app's local settings; a missing or unknown value gives Name.
    /// </summary>
    public static CallLogSortType SortType
    {
        get
        {
            if (ApplicationData.Current.LocalSettings.Values[SortTypeKey] is int storedValue
                && Enum.IsDefined(typeof(CallLogSortType), storedValue))
            {
                return (CallLogSortType)storedValue;
            }
            return CallLogSortType.Name;
        }
        set => ApplicationData.Current.LocalSettings.Values[SortTypeKey] = (int)value;
    }

    public CallLogsSettingsPage()
    {
        NavigationCacheMode = Microsoft.UI.Xaml.Navigation.NavigationCacheMode.Required;
        InitializeComponent();

        // Set before the handler is attached, so loading the stored value does not write it back.
        SortTypeComboBox.SelectedIndex = (int)SortType;
        SortTypeComboBox.SelectionChanged += OnSortTypeSelectionChanged;
    }

    private void OnSortTypeSelectionChanged(object sender, SelectionChangedEventArgs args)
    {
        if (Enum.IsDefined(typeof(CallLogSortType), SortTypeComboBox.SelectedIndex))
        {
            SortType = (CallLogSortType)SortTypeComboBox.SelectedIndex;
        }
    }
}
