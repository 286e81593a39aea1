using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using was.droidtransfer.features.utilities;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.export;

/// <summary>
/// Exporter of contacts to a CSV file whose e-mail, phone, address and organization columns are sized to the contacts.
/// </summary>
internal static class ContactCsvExporter
{
    /// <summary>
    /// Synchronously exports contacts to a CSV file.
    /// </summary>
    /// <param name="filePath">Path to the output file</param>
    /// <param name="contacts">Collection of contacts to export</param>
    public static void WriteContactsCsv(string filePath, IEnumerable<VCardContent> contacts)
    {
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, false);
        using var writer = new StreamWriter(stream, new UTF8Encoding(true)) { AutoFlush = true };

        string contentsToSave = BuildContactsCsv(contacts);

        writer.Write(contentsToSave);
    }

    /// <summary>
    /// Asynchronously exports contacts to a CSV file.
    /// </summary>
    /// <param name="filePath">Path to the output file</param>
    /// <param name="contacts">Collection of contacts to export</param>
    /// <returns>Task representing the asynchronous operation</returns>
    public static async Task WriteContactsCsvAsync(string filePath, IEnumerable<VCardContent> contacts)
    {
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
        using var writer = new StreamWriter(stream, new UTF8Encoding(true)) { AutoFlush = true };

        string contentsToSave = BuildContactsCsv(contacts);

        await writer.WriteAsync(contentsToSave);
    }

    /// <summary>
    /// Converts contacts to a CSV formatted string.
    /// </summary>
    /// <param name="contacts">Collection of contacts to convert</param>
    /// <returns>CSV formatted string representation</returns>
    public static string BuildContactsCsv(IEnumerable<VCardContent> contacts)
    {
        // The sequence is enumerated three times, by Any, by the counting pass and by the row
        // loop, so it must yield the same contacts in the same order each time or rows will not
        // line up with the header.
        var csv = new StringBuilder();
        // Every row pads to these counts, so a contact with fewer e-mails, phones, addresses or
        // organizations gets empty cells and all rows keep the header's width.
        var telStat = GetTelStats(contacts);

        AppendCSVTelHeader(csv, telStat);

        foreach (var contact in contacts)
        {
            AppendCSVTelEntry(contact, csv, telStat);
        }

        return csv.ToString();
    }

    /// <summary>
    /// Appends the CSV header line.
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="telStat">Column counts</param>
    private static void AppendCSVTelHeader(StringBuilder sb, ColumnCounts telStat)
    {
        sb.Append("Name,Given Name,Middle Name,Family Name,Title,Suffix,Nickname,Notes");

        for (int i = 1; i <= telStat.EmailCount; i++)
        {
            // Each e-mail takes two columns, Type then Value, and the row loop must append the
            // same two in the same order.
            sb.AppendFormat(",E-mail {0} - Type,E-mail {0} - Value", i);
        }

        for (int i = 1; i <= telStat.TelCount; i++)
        {
            sb.AppendFormat(",Phone {0} - Type,Phone {0} - Value", i);
        }

        for (int i = 1; i <= telStat.AdrCount; i++)
        {
            // Nine columns per address; the filled and empty branches in the row writer must both
            // produce this many cells.
            sb.AppendFormat(",Address {0} - Type,Address {0} - Label,Address {0} - Street,Address {0} - City,Address {0} - POBox,Address {0} - Region,Address {0} - Postal Code,Address {0} - Country,Address {0} - Extended Address", i);
        }

        for (int i = 1; i <= telStat.OrgCount; i++)
        {
            sb.AppendFormat(",Organization {0} - Org", i);
        }

        for (int i = 1; i <= telStat.UrlCount; i++)
        {
            sb.AppendFormat(",Website {0} - Value", i);
        }

        sb.Append("\r\n");
    }

    /// <summary>
    /// Calculates how many columns of each kind the contacts need.
    /// </summary>
    /// <param name="contacts">Collection of contacts to analyze</param>
    /// <returns>Column counts</returns>
    private static ColumnCounts GetTelStats(IEnumerable<VCardContent> contacts)
    {
        var telStat = new ColumnCounts();

        // Null or empty input yields all-zero counts, so only the fixed name columns appear; a
        // null sequence still throws in the row loop that follows.
        if (contacts == null || !contacts.Any())
            return telStat;

        foreach (var c in contacts)
        {
            if (c.Email != null && c.Email.Count > telStat.EmailCount)
                telStat.EmailCount = c.Email.Count;
            if (c.Tel != null && c.Tel.Count > telStat.TelCount)
                telStat.TelCount = c.Tel.Count;
            if (c.Adr != null && c.Adr.Count > telStat.AdrCount)
                telStat.AdrCount = c.Adr.Count;
            if (c.Org != null && c.Org.Count > telStat.OrgCount)
                telStat.OrgCount = c.Org.Count;
            // Website is a single optional column, present only when at least one contact has a
            // non-blank URL.
            if (telStat.UrlCount == 0 && !string.IsNullOrWhiteSpace(c.UrlString))
                telStat.UrlCount = 1;
        }

        return telStat;
    }

    /// <summary>
    /// Appends a CSV line for a contact.
    /// </summary>
    /// <param name="c">Contact to process</param>
    /// <param name="sb">StringBuilder to append to</param>
    /// <param name="telStat">Column counts</param>
    private static void AppendCSVTelEntry(VCardContent c, StringBuilder sb, ColumnCounts telStat)
    {
        sb.Append(CSVUtilities.FormatValue(c.DisplayName));
        sb.Append(',').Append(CSVUtilities.FormatValue(c.N.GivenName));
        sb.Append(',').Append(CSVUtilities.FormatValue(c.N.AdditionalNames));
        sb.Append(',').Append(CSVUtilities.FormatValue(c.N.FamilyName));
        sb.Append(',').Append(CSVUtilities.FormatValue(c.N.HonorificPrefixes));
        sb.Append(',').Append(CSVUtilities.FormatValue(c.N.HonorificSuffixes));
        // Only the first nickname is exported; a null list gives an empty cell.
        sb.Append(',').Append(CSVUtilities.FormatValue(c.Nickname?.FirstOrDefault()));
        sb.Append(',').Append(CSVUtilities.FormatValue(c.Note));

        for (int i = 0; i < telStat.EmailCount; i++)
        {
            // The null-conditional comparison is false when Email is null, so a contact without
            // e-mails falls to the padding branch.
            if (c.Email?.Count > i)
            {
                sb.Append(',').Append(GetAdrLocationTypeString(c.Email[i].LocationType));
                sb.Append(',').Append(CSVUtilities.FormatValue(c.Email[i].EmailAddress));
            }
            else
            {
                sb.Append(",,");
            }
        }

        for (int i = 0; i < telStat.TelCount; i++)
        {
            if (c.Tel?.Count > i)
            {
                sb.Append(',').Append(GetAdrLocationTypeString(c.Tel[i].LocationType));
                sb.Append(',').Append(CSVUtilities.FormatValue(c.Tel[i].TelephoneNumber));
            }
            else
            {
                sb.Append(",,");
            }
        }

        for (int i = 0; i < telStat.AdrCount; i++)
        {
            if (c.Adr?.Count > i)
            {
                // The empty append after the type leaves the Label column blank.
                sb.Append(',').Append(GetAdrLocationTypeString(c.Adr[i].LocationType));
                sb.Append(',');
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Adr[i].StreetAddress));
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Adr[i].Locality));
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Adr[i].PoBox));
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Adr[i].Region));
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Adr[i].PostCode));
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Adr[i].Country));
                sb.Append(',').Append(CSVUtilities.FormatValue(c.Adr[i].ExtendedAddress));
            }
            else
            {
                sb.Append(",,,,,,,,,");
            }
        }

        for (int i = 0; i < telStat.OrgCount; i++)
        {
            if (c.Org?.Count > i)
            {
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.Org[i]));
            }
            else
            {
                sb.Append(',');
            }
        }

        if (telStat.UrlCount == 1)
        {
            if (!string.IsNullOrWhiteSpace(c.UrlString))
            {
                sb.Append(',');
                sb.Append(CSVUtilities.FormatValue(c.UrlString));
            }
            else
            {
                sb.Append(',');
            }
        }

        sb.Append("\r\n");
    }

    /// <summary>
    /// Gets the string representation of a location type.
    /// </summary>
    /// <param name="locationType">Location type</param>
    /// <returns>String representation of the location type</returns>
    private static string GetAdrLocationTypeString(Location locationType)
    {
        string d;

        // Any location other than Home or Work, including later enum values, is Other.
        switch (locationType)
        {
            case Location.Home:
                d = "Home";
                break;
            case Location.Work:
                d = "Work";
                break;
            default:
                d = "Other";
                break;
        }

        return d;
    }

    /// <summary>
    /// Largest number of values of each kind found in the exported contacts.
    /// </summary>
    internal struct ColumnCounts
    {
        /// <summary>
        /// Each count is the maximum over all contacts, never a total; a contact with three e-mails
        /// among many with one still gives EmailCount 3.
        /// </summary>
        public int EmailCount { get; set; }

        public int TelCount { get; set; }

        public int AdrCount { get; set; }

        public int OrgCount { get; set; }

        public int UrlCount { get; set; }
    }
}
