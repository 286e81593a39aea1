namespace was.logging;

/// <summary>
/// The program's log: each added line is raised to the subscribers (the log window) while logging
/// is enabled.
/// </summary>
public static class Logging
{
	public static bool LoggingEnabled { get; set; }

	public static event EventHandler<LogItem>? OnNewLogAdded;

	public static void AddLogItem(string message, LogVisibility visibility = LogVisibility.Advanced) =>
		_add(new LogItem(message, LogLevel.Information, visibility));

	public static void AddWarningLogItem(string message, LogVisibility visibility = LogVisibility.Advanced) =>
		_add(new LogItem(message, LogLevel.Warning, visibility));

	public static void AddExceptionLogItem(string message, LogVisibility visibility = LogVisibility.Advanced) =>
		_add(new LogItem(message, LogLevel.Exception, visibility));

	private static void _add(LogItem item)
	{
		if (!LoggingEnabled) return;
		OnNewLogAdded?.Invoke(null, item);
	}
}
