using was.droidtransfer.features.utilities;
using Xunit;

namespace Tests.Features;

/// <summary>The CSV and file-name helpers the exporters (call logs, contacts, messages, calendars) write through.</summary>
public class ExportUtilitiesTests
{
    [Fact]
    public void CsvValuesAreQuotedWhereTheyWouldBreakTheRow()
    {
        Assert.Equal("plain", CSVUtilities.FormatValue("plain"));
        Assert.Equal("\"a, b\"", CSVUtilities.FormatValue("a, b"));
        Assert.Equal("\"say \"\"hi\"\", ok\"", CSVUtilities.FormatValue("say \"hi\", ok"));
        Assert.Equal(string.Empty, CSVUtilities.FormatValue("  "));
        // A line break stays inside the quoted field, so the row is not split in two.
        Assert.Equal($"\"line 1{Environment.NewLine}line 2\"", CSVUtilities.FormatValue("line 1\r\nline 2"));
    }

    [Fact]
    public void SavePathIsSafeAndDoesNotOverwriteUnlessAllowed()
    {
        var folder = Directory.CreateTempSubdirectory("features009-").FullName;
        try
        {
            var first = FileSystemUtilities.GetSafeSavePath(folder, " call/log.csv ", false);
            Assert.Equal(Path.Combine(folder, "call_log.csv"), first);
            File.WriteAllText(first, "x");

            Assert.Equal(Path.Combine(folder, "call_log-1.csv"), FileSystemUtilities.GetSafeSavePath(folder, "call/log.csv", false));
            Assert.Equal(first, FileSystemUtilities.GetSafeSavePath(folder, "call/log.csv", true));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
