/*
 * Holds one log line with its level and visibility, stamped with the local time when it is
 * created, and formats it for display.
 */
namespace was.logging;

public enum LogLevel
{
	Information,
	Warning,
	Exception
}

public sealed class LogItem
{
	public DateTime Time { get; } = DateTime.Now;
	public string Message { get; }
	public LogLevel Level { get; }
	public LogVisibility Visibility { get; }

	public LogItem(string message, LogLevel level, LogVisibility visibility)
	{
		Message = message;
		Level = level;
		Visibility = visibility;
	}

	public override string ToString()
	{
		var prefix = Level switch
		{
			LogLevel.Warning => "WARNING: ",
			LogLevel.Exception => "EXCEPTION: ",
			_ => string.Empty
		};
		// For example, a warning made at 14:05:09.042 renders as "14:05:09.042 WARNING: text".
		return $"{Time:HH:mm:ss.fff} {prefix}{Message}";
	}
}
