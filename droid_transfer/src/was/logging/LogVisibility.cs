namespace was.logging;

/// <summary>
/// Who a log line is for. The log window shows Advanced lines, Debug lines only while its Verbose
/// box is checked, and never Verbose lines.
/// </summary>
public enum LogVisibility
{
	Advanced,
	Verbose,
	Debug
}
