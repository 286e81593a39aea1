using System.Globalization;

namespace was.droidtransfer.features;

/// <summary>
/// Formats counts for display with the current culture's group separators, e.g. 1234 as "1,234".
/// </summary>
public static class NumberFormatter
{
    public static string Format(int value) => value.ToString("N0", CultureInfo.CurrentCulture);
    public static string Format(long value) => value.ToString("N0", CultureInfo.CurrentCulture);
    public static string Format(uint value) => value.ToString("N0", CultureInfo.CurrentCulture);
}
