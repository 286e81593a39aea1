/*
 * Shows the app's log messages in a separate window that stays on top. The constructor subscribes
 * to the static Logging.OnNewLogAdded event, and each item's text goes into the list view through
 * a LoggingListViewWriter. Verbose items are always dropped, and Debug items pass only while the
 * verbose checkbox is on. Closing the window only hides it, so the log history survives. The save
 * button writes the collected text to a file in a folder the user picks.
 */
using droid_transfer;
using droid_transfer.Properties;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel;
using Windows.Graphics;
using Windows.Storage;
using WinRT.Interop;
using Path = System.IO.Path;

namespace was.logging;

public sealed partial class LogWindow : Window, INotifyPropertyChanged
{
	public new event PropertyChangedEventHandler? PropertyChanged;

	private readonly LoggingListViewWriter _listViewWriter;
	/// <summary>
	/// Read by the log handler: Debug items are shown only while this is true.
	/// </summary>
	private bool _verbose = false;

	public LogWindow()
	{
		var height = 900;
		var width = 700;

		InitializeComponent();
		AppWindow.Resize(new SizeInt32(width, height));
		Title = Strings.LoggingWindowTitle;

		var appWindowPresenter = OverlappedPresenter.Create();
		appWindowPresenter.IsAlwaysOnTop = true;
		appWindowPresenter.IsMaximizable = false;
		appWindowPresenter.IsMinimizable = true;
		appWindowPresenter.IsResizable = true;
		appWindowPresenter.PreferredMaximumWidth = 1080;
		appWindowPresenter.PreferredMaximumHeight = 960;
		appWindowPresenter.PreferredMinimumWidth = 480;
		appWindowPresenter.PreferredMinimumHeight = 320;
		appWindowPresenter.SetBorderAndTitleBar(true, true);

		AppWindow.SetPresenter(appWindowPresenter);
		AppWindow.SetIcon(Path.Combine(Package.Current.InstalledLocation.Path, "droidtransfer.ico"));
		AppWindow.Closing += (s, e) =>
		{
			// Cancelling the close keeps the window and its event subscription alive so it can be
			// shown again; without it the window would be destroyed while still subscribed.
			e.Cancel = true;
			Hide();
		};

		// The writer must exist before subscribing, because the handler writes through it.
		_listViewWriter = new LoggingListViewWriter(listViewLogs);
		Logging.OnNewLogAdded += _logging_OnNewLogAdded;

		checkBoxVerbose.Visibility = Visibility.Visible;
		listViewLogs.SelectionMode = ListViewSelectionMode.None;
	}

	public void Hide()
	{
		AppWindow.Hide();
	}

	private void _logging_OnNewLogAdded(object? sender, LogItem e)
	{
		// Verbose items never reach this window, even with the checkbox on; only Debug items
		// depend on it.
		if (e.Visibility == LogVisibility.Verbose) return;
		if (e.Visibility == LogVisibility.Debug && !_verbose) return;
		_listViewWriter.WriteLine(e.ToString());
	}

	private void _buttonClear_Click(object sender, RoutedEventArgs e)
	{
		_listViewWriter.Clear();
	}

	private void _checkBoxVerbose_Checked(object sender, RoutedEventArgs e)
	{
		_verbose = true;
		Logging.AddWarningLogItem(Strings.VerboseLoggingEnabled);
	}

	private void _checkBoxVerbose_Unchecked(object sender, RoutedEventArgs e)
	{
		_verbose = false;
		Logging.AddWarningLogItem(Strings.VerboseLoggingDisabled);
	}

	private void _checkBoxAutoScroll_Checked(object sender, RoutedEventArgs e)
	{
		// ItemsPanelRoot can be null before the list has rendered, or not an ItemsStackPanel; then
		// the toggle changes nothing and logs nothing.
		var panel = listViewLogs?.ItemsPanelRoot as ItemsStackPanel;
		if (panel == null) return;

		panel.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView;
		// Logged at Debug, so this notice appears only while verbose is on.
		Logging.AddWarningLogItem(Strings.AutoScrollEnabled, LogVisibility.Debug);
	}

	private void _checkBoxAutoScroll_Unchecked(object sender, RoutedEventArgs e)
	{
		var panel = listViewLogs?.ItemsPanelRoot as ItemsStackPanel;
		if (panel == null) return;

		panel.ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepScrollOffset;
		Logging.AddWarningLogItem(Strings.AutoScrollDisabled, LogVisibility.Debug);
	}

	private async void _buttonSave_Click(object sender, RoutedEventArgs e)
	{
		// The picker needs this window's id to own its dialog.
		var hWnd = WindowNative.GetWindowHandle(this);
		var windowId = Win32Interop.GetWindowIdFromWindow(hWnd);
		var folderPicker = new FolderPicker(windowId)
		{
			SuggestedStartLocation = PickerLocationId.DocumentsLibrary
		};
		PickFolderResult? pickFolderResult = await folderPicker.PickSingleFolderAsync();
		// A null result means the user cancelled, so nothing is written.
		if (pickFolderResult != null)
		{
			var folder = await StorageFolder.GetFolderFromPathAsync(pickFolderResult.Path);
			// The file name is fixed, and ReplaceExisting overwrites an earlier save in the same
			// folder.
			var logFile = await folder.CreateFileAsync("Droid Transfer Log.txt", CreationCollisionOption.ReplaceExisting);
			await FileIO.WriteTextAsync(logFile, _listViewWriter.ToString());
			await Windows.System.Launcher.LaunchFolderAsync(folder);
		}
	}
}
