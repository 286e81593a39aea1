/*
 * Lets the user pick which contacts from a supplied context go into a backup, restore or add.
 * Assigning Context, which OnNavigatedTo does from the navigation parameter, fills the list and
 * group combo box, selects every contact and sets the mode's texts; leaving the page assigns null,
 * which empties them. Chosen contacts are kept as IDs in a set that list selection events update,
 * so a choice survives group and search filtering that swaps the list's items. The host reads
 * SelectedContacts after ConfirmRequested or leaves on BackRequested, while name order choices go
 * to the shared contacts settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using was.azure.applicationinsights;
using was.android.connect.common.contact;
using was.droidtransfer.features.contacts.io.data;
using was.droidtransfer.settings.internationalization;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.controls;

public sealed partial class ContactsBackupRestoreSelectionPage : Page, INotifyPropertyChanged
{
	public event PropertyChangedEventHandler? PropertyChanged;
	/// <summary>
	/// Raised by the confirm button; the host is expected to read SelectedContacts at that point.
	/// </summary>
	public event EventHandler? ConfirmRequested;
	public event EventHandler? BackRequested;

	private ContactsBackupRestoreSelectionContext? _context;
	/// <summary>
	/// Selected contact IDs, including contacts hidden by the current filter, so the selection is
	/// not lost when the list's items are replaced.
	/// </summary>
	private readonly HashSet<long> _selectedIds = [];

	public ContactsBackupRestoreSelectionContext? Context
	{
		get => _context;
		// Every assignment, including null, rebuilds the view.
		set
		{
			_context = value;
			InitializeView();
		}
	}

	public List<VCardContent> SelectedContacts
	{
		get
		{
			if(_context == null) return [];
			// Keeps the order of the context's Contacts, not the sorted list order, and includes
			// selected contacts that the current filter hides.
			List<VCardContent> contacts = [.. _context.Value.Contacts.Where(c => _selectedIds.Contains(c.ContactId))];
			return contacts;
		}
	}

	public bool HasValidSelection => _selectedIds.Count > 0;

	public ContactsBackupRestoreSelectionPage()
	{
		InitializeComponent();
	}

	protected override void OnNavigatedTo(NavigationEventArgs e)
	{
		base.OnNavigatedTo(e);
		// The settings event is static and shared, so the handler is removed in OnNavigatedFrom to stop it
		// calling into a page that has gone.
		ContactsSettingsPage.PropertyChanged += OnSettingsChanged;
		// A parameter of another type leaves Context as it is, which is null after
		// OnNavigatedFrom.
		if(e.Parameter is ContactsBackupRestoreSelectionContext context) Context = context;
	}

	protected override void OnNavigatedFrom(NavigationEventArgs e)
	{
		base.OnNavigatedFrom(e);
		// Assigning null clears the list and combo box through InitializeView.
		Context = null;
		ContactsSettingsPage.PropertyChanged -= OnSettingsChanged;
	}

	private void InitializeView()
	{
		try
		{
			if(_context == null)
			{
				_listView.ItemsSource = null;
				_listView.Items.Clear();
				_sourceComboBox.ItemsSource = null;
				_sourceComboBox.Items.Clear();
				return;
			}
			ContactsBackupRestoreSelectionContext context = _context.Value;
			_listView.ItemsSource = context.Contacts;
			// The SelectionChanged this raises adds every contact's ID to the selection set, so
			// all contacts start selected.
			_listView.SelectAll();
			_sourceComboBox.ItemsSource = context.Groups;
			// Picks the first group, or no selection when the list is empty: with 0 groups
			// Math.Min(-1, 0) is -1, and with 3 groups Math.Min(2, 0) is 0.
			_sourceComboBox.SelectedIndex = Math.Min(_sourceComboBox.Items.Count - 1, 0);
			switch(context.Mode)
			{
				case ContactsBackupRestoreMode.Backup:
					_titleText.Text = "Backup contacts";
					_subtitleText.Text = "Select which contacts want to back up";
					_confirmText.Text = "Create backup";
					_selectAllText.Text = "All";
					_sourceText.Text = "Source";
					break;
				case ContactsBackupRestoreMode.Restore:
					_titleText.Text = "Restore contacts";
					_subtitleText.Text = "Select which contacts want to restore";
					_confirmText.Text = "Restore contacts";
					_selectAllText.Text = "All";
					_sourceText.Text = "Version";
					break;
				case ContactsBackupRestoreMode.Add:
					_titleText.Text = ContactsStrings.BackupRestoreTitle;
					_subtitleText.Text = ContactsStrings.BackupRestoreSubtitle;
					_confirmText.Text = ContactsStrings.BackupCreateButton;
					_selectAllText.Text = Strings.ButtonAll;
					_sourceText.Text = ContactsStrings.BackupRestoreSearch;
					break;
			}
		}
		finally
		{
			// In the finally block so this runs on the early null-context return as well; the
			// index change can raise OnNameOrderRadioButtonsSelectionChanged.
			_nameOrderRadioButtons.SelectedIndex = 0;
			if(ContactsSettingsPage.ContactsDisplayNameOrder == VCardNameOrder.FirstThenLast)
			{
				_firstNameRadioButton.IsChecked = true;
				_lastNameRadioButton.IsChecked = false;
			}
			else
			{
				_lastNameRadioButton.IsChecked = true;
				_firstNameRadioButton.IsChecked = false;
			}
		}
	}

	/// <summary>
	/// Index 0 locks the combo box and list and adds every context contact to the selection; any
	/// other index unlocks them.
	/// </summary>
	private void OnNameOrderRadioButtonsSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		ApplicationInsights.TrackEvent("NameImportOrderPerformed", new Dictionary<string, string> {["type"] = _nameOrderRadioButtons.SelectedIndex == 0 ? "chip_selected" : "combo_selected"});
		if(_nameOrderRadioButtons.SelectedIndex == 0)
		{
			_sourceComboBox.IsEnabled = false;
			_listView.IsEnabled = false;
			if(_context == null) return;
			foreach(VCardContent item in _context.Value.Contacts)
			{
				// Add returns false for an ID that is already selected, so only newly added
				// contacts are selected in the list, and only if they are among its current items.
				if(_selectedIds.Add(item.ContactId) && _listView.Items.Contains(item))
				{
					_listView.SelectedItems.Add(item);
				}
			}
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedContacts"));
		}
		else
		{
			_sourceComboBox.IsEnabled = true;
			_listView.IsEnabled = true;
		}
	}

	private void OnSelectAllClick(object sender, RoutedEventArgs e)
	{
		ApplicationInsights.TrackEvent("ContactBackupRestoreSelectAllPerformed");
		_listView.SelectAll();
	}

	private void OnSelectNoneClick(object sender, RoutedEventArgs e)
	{
		ApplicationInsights.TrackEvent("Contact_Restore_SelectNonePerformed");
		_listView.SelectedItems.Clear();
	}

	/// <summary>
	/// Keeps the ID set in step with the list; removed items come from user deselection as well as
	/// from item changes.
	/// </summary>
	private void OnListSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		foreach(VCardContent item in e.AddedItems.OfType<VCardContent>())
		{
			_selectedIds.Add(item.ContactId);
		}
		foreach(VCardContent item in e.RemovedItems.OfType<VCardContent>())
		{
			_selectedIds.Remove(item.ContactId);
		}
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelectedContacts"));
	}

	private void OnGroupSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		UpdateContacts();
	}

	private void OnSearchTextChanged(object sender, TextChangedEventArgs e)
	{
		UpdateContacts();
	}

	private void UpdateContacts()
	{
		if(_context == null) return;
		ContactsBackupRestoreSelectionContext context = _context.Value;
		IEnumerable<VCardContent> filteredContacts = context.Contacts;
		// The group at index 0 applies no filter; the combo box's index maps straight into
		// context.Groups because that list is its ItemsSource.
		if(_sourceComboBox.SelectedIndex > 0)
		{
			ContactGroup group = context.Groups[_sourceComboBox.SelectedIndex];
			// Matches on NameRawContactId, not ContactId, and a group with null ContactIds lets
			// every contact through.
			filteredContacts = filteredContacts.Where(c => group.ContactIds?.Contains(c.NameRawContactId) ?? true);
		}
		if(!string.IsNullOrWhiteSpace(_searchBox.Text))
		{
			filteredContacts = filteredContacts.Where(ContainsSearchText);
		}
		List<VCardContent> sorted = [.. filteredContacts];
		// Uses VCardContent's own default ordering.
		sorted.Sort();
		// Detached while the items are replaced so that the removals this causes do not drop IDs
		// from the selection set; the selection is then rebuilt from the set.
		_listView.SelectionChanged -= OnListSelectionChanged;
		_listView.ItemsSource = sorted;
		_listView.SelectedItems.Clear();
		foreach(VCardContent contact in _listView.Items.OfType<VCardContent>())
		{
			if(_selectedIds.Contains(contact.ContactId)) _listView.SelectedItems.Add(contact);
		}
		_listView.SelectionChanged += OnListSelectionChanged;
	}

	private bool ContainsSearchText(VCardContent contact)
	{
		return contact.ContactName.Contains(_searchBox.Text, StringComparison.OrdinalIgnoreCase);
	}

	private void OnAllRadioButtonsChecked(object sender, RoutedEventArgs e)
	{
		ApplicationInsights.TrackEvent("NameImportOrderFirstLastPerformed");
		// Writes both the sort and display order to the shared settings.
		ContactsSettingsPage.ContactsSortOrder = VCardNameOrder.FirstThenLast;
		ContactsSettingsPage.ContactsDisplayNameOrder = VCardNameOrder.FirstThenLast;
	}

	private void OnNoneRadioButtonsChecked(object sender, RoutedEventArgs e)
	{
		ApplicationInsights.TrackEvent("NameImportOrderLastFirstPerformed");
		ContactsSettingsPage.ContactsSortOrder = VCardNameOrder.LastThenFirst;
		ContactsSettingsPage.ContactsDisplayNameOrder = VCardNameOrder.LastThenFirst;
	}

	private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
	{
		// Rebuilds the filtered list only when the ShowContactsCategories setting changes.
		if(e.PropertyName == "ShowContactsCategories") UpdateContacts();
	}

	private void OnCancelClick(object sender, RoutedEventArgs e)
	{
		ApplicationInsights.TrackEvent("ContactsBackupRestoreCancelPerformed");
		BackRequested?.Invoke(this, EventArgs.Empty);
	}

	private void OnConfirmClick(object sender, RoutedEventArgs e)
	{
		ApplicationInsights.TrackEvent("ContactsBackupRestoreConfirmPerformed");
		ConfirmRequested?.Invoke(this, EventArgs.Empty);
	}
}
