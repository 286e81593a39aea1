using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace was.logging;

public sealed class LoggingListViewWriterLogEntry
{
	public string Text { get; init; } = string.Empty;
	public Brush? Brush { get; init; }
	public bool AllowsTextSelection { get; init; } = true;
}

/// <summary>
/// Writes log lines into a ListView, one entry per line, and gives them back as text for saving.
/// </summary>
public sealed class LoggingListViewWriter
{
	private readonly ObservableCollection<LoggingListViewWriterLogEntry> _entries = new();
	private readonly ListView _listView;

	public LoggingListViewWriter(ListView listView)
	{
		_listView = listView;
		_listView.ItemsSource = _entries;
	}

	public void WriteLine(string line)
	{
		_entries.Add(new LoggingListViewWriterLogEntry { Text = line, Brush = _listView.Foreground });
	}

	public void Clear() => _entries.Clear();

	public override string ToString() => string.Join(Environment.NewLine, _entries.Select(e => e.Text));
}
