/*
 * Builds CSV text with one fixed header row of 34 column names and one row per contact, then
 * writes it to a file as UTF-8 with a byte-order mark. Both write methods build the whole string
 * in memory through BuildDetailedCsv and then write it in one call. The header and row methods
 * must agree on the count and order of cells. Each row places a contact's e-mails, phones and
 * addresses into fixed slots by location type: a leftover value may fill the single Other slot,
 * and values that find no slot are not written.
 */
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
/// Exporter of contacts to a CSV file with a fixed set of columns.
/// </summary>
internal static class DetailedCsvExporter
{
    /// <summary>
    /// Synchronously exports contacts to a CSV file.
    /// </summary>
    /// <param name="filePath">Path to the output file</param>
    /// <param name="contacts">Collection of contacts to export</param>
    public static void WriteDetailedCsv(string filePath, IEnumerable<VCardContent> contacts)
    {
        // FileMode.Create truncates an existing file, FileShare.None keeps other openers out until
        // disposal, and the last argument false selects synchronous file I/O.
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, false);
        // UTF8Encoding(true) makes the writer emit the UTF-8 byte-order mark before the first
        // character.
        using var writer = new StreamWriter(stream, new UTF8Encoding(true)) { AutoFlush = true };

        // The text is built after the file is opened, so if building throws, the file has already
        // been created or truncated and is left empty.
        string contentsToSave = BuildDetailedCsv(contacts);

        writer.Write(contentsToSave);
    }

    /// <summary>
    /// Asynchronously exports contacts to a CSV file.
    /// </summary>
    /// <param name="filePath">Path to the output file</param>
    /// <param name="contacts">Collection of contacts to export</param>
    /// <returns>Task representing the asynchronous operation</returns>
    public static async Task WriteDetailedCsvAsync(string filePath, IEnumerable<VCardContent> contacts)
    {
        // The last argument true asks for asynchronous file I/O so that WriteAsync does not block
        // a thread on the disk.
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true);
        using var writer = new StreamWriter(stream, new UTF8Encoding(true)) { AutoFlush = true };

        string contentsToSave = BuildDetailedCsv(contacts);

        await writer.WriteAsync(contentsToSave);
    }

    /// <summary>
    /// Converts contacts to a CSV formatted string.
    /// </summary>
    /// <param name="contacts">Collection of contacts to convert</param>
    /// <returns>CSV formatted string representation</returns>
    public static string BuildDetailedCsv(IEnumerable<VCardContent> contacts)
    {
        var csv = new StringBuilder();

        AppendCSVTelHeader(csv);

        // An empty sequence yields a file with only the header line, and a null sequence throws in
        // the foreach.
        foreach (var contact in contacts)
        {
            AppendCSVTelEntry(contact, csv);
        }

        return csv.ToString();
    }

    /// <summary>
    /// Appends the CSV header line.
    /// </summary>
    /// <param name="sb">StringBuilder to append to</param>
    private static void AppendCSVTelHeader(StringBuilder sb)
    {
        // The header has 34 names, and every row must give exactly these cells in exactly this
        // order.
        sb.Append("Given Name,Additional Names,Family Name,Honorific Prefix,Honorific Suffix,Nickname,E-mail 1 - Value,E-mail 2 - Value,E-mail 3 - Value,Home Phone - Value,Home Phone 1 - Value,Work Phone - Value,Work Phone 1 - Value,Mobile Phone - Value,Phone 1 - Value,Role,Organization Name,Work Address - Street,Work Address - City,Work Address - Region,Work Address - Postal Code,Work Address - Country,Home Address - Street,Home Address - City,Home Address - Region,Home Address - Postal Code,Home Address - Country,Other Address - Street,Other Address - City,Other Address - Region,Other Address - Postal Code,Other Address - Country,Website 1 - Value,Notes\r\n");
    }

    /// <summary>
    /// Appends a CSV line for a contact.
    /// </summary>
    /// <param name="c">Contact to process</param>
    /// <param name="sb">StringBuilder to append to</param>
    private static void AppendCSVTelEntry(VCardContent c, StringBuilder sb)
    {
        // Each cell after the first is written with a leading comma, so a row never ends with a
        // trailing separator.
        sb.Append(CSVUtilities.FormatValue(c.N.GivenName));
        sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.N.AdditionalNames));
        sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.N.FamilyName));
        sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.N.HonorificPrefixes));
        sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.N.HonorificSuffixes));
        // A null Nickname collection gives a null value here through the null-conditional chain,
        // and only the first nickname is exported.
        sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.Nickname?.Cast<string>()?.FirstOrDefault()));

        // The flag avoids dereferencing a null Email list in the loop, where each missing address
        // still produces an empty cell.
        bool v = c.Email != null && c.Email.Count > 0;
        TelDefinition tel_c = null;
        TelDefinition tel_o = null;
        List<TelDefinition> telOther;

        // The loop always writes exactly three cells. With five e-mails, only indexes 0 to 2 are
        // written and the other two are dropped.
        for (int j = 0; j < 3; j++)
        {
            if (v && c.Email.Count > j)
            {
                sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.Email[j].EmailAddress));
            }
            else
            {
                sb.Append(',');
            }
        }

        // The first phone with IsCell goes only to the Mobile Phone column and is excluded from
        // the Home, Work and Other candidates, so it is never written twice.
        tel_c = c.Tel?.Where(d => d.IsCell).FirstOrDefault();
        // Home phones fill Home Phone and Home Phone 1. With four home phones, the first two are
        // written, the third becomes the Other candidate, and the fourth is dropped.
        telOther = c.Tel?.Where(d => (d.LocationType == Location.Home && !(d == tel_c))).ToList() ?? [];
        for (int j = 0; j < 2; j++)
        {
            if (telOther.Count > j)
            {
                sb.AppendFormat(",{0}", CSVUtilities.FormatValue(telOther[j].TelephoneNumber));
            }
            else
            {
                sb.Append(',');
            }
        }
        // tel_o is still null at this point, so a third home phone always takes the Phone 1 slot.
        if (tel_o == null && telOther.Count > 2)
        {
            tel_o = telOther[2];
        }

        telOther = c.Tel?.Where(d => (d.LocationType == Location.Work && !(d == tel_c))).ToList() ?? [];

        for (int j = 0; j < 2; j++)
        {
            if (telOther.Count > j)
            {
                sb.AppendFormat(",{0}", CSVUtilities.FormatValue(telOther[j].TelephoneNumber));
            }
            else
            {
                sb.Append(',');
            }
        }
        // A third work phone is used only when no third home phone already took the Phone 1 slot.
        if (tel_o == null && telOther.Count > 2)
        {
            tel_o = telOther[2];
        }
        // Mobile Phone comes before Phone 1, matching the header order.
        if (tel_c != null)
        {
            sb.AppendFormat(",{0}", CSVUtilities.FormatValue(tel_c.TelephoneNumber));
        }
        else
        {
            sb.Append(',');
        }
        if (tel_o == null)
        {
            // Fallback for Phone 1: the first phone that is neither Home nor Work and is not the
            // mobile.
            tel_o = c.Tel?.Where(d => (d.LocationType != Location.Home && d.LocationType != Location.Work && !(d == tel_c))).FirstOrDefault();
        }
        if (tel_o != null)
        {
            sb.AppendFormat(",{0}", CSVUtilities.FormatValue(tel_o.TelephoneNumber));
        }
        else
        {
            sb.Append(',');
        }

        string org;
        string role;

        org = c.Org?.FirstOrDefault();
        role = c.Role;
        // Role is written before the organization to match the header's "Role,Organization Name"
        // order, and only the first Org entry is used.
        sb.AppendFormat(",{0},{1}", CSVUtilities.FormatValue(role),CSVUtilities.FormatValue(org));

        AdrDefinition adrOther_c = null;
        // Only street, city, region, postal code and country are written, five cells per address.
        // The PO box and extended address are not exported in this format.
        var adrWork_d = c.Adr?.Where(d => d.LocationType == Location.Work).ToList() ?? [];
        if (adrWork_d.Count > 0)
        {
            sb.AppendFormat(",{0},{1},{2},{3},{4}", CSVUtilities.FormatValue(adrWork_d[0].StreetAddress),
                                                        CSVUtilities.FormatValue(adrWork_d[0].Locality),
                                                        CSVUtilities.FormatValue(adrWork_d[0].Region),
                                                        CSVUtilities.FormatValue(adrWork_d[0].PostCode),
                                                        CSVUtilities.FormatValue(adrWork_d[0].Country));
        }
        else
        {
            sb.Append(",,,,,");
        }
        if (adrWork_d.Count > 1)
        {
            // A second work address becomes the Other Address candidate before any home address is
            // considered.
            adrOther_c = adrWork_d[1];
        }

        var adrHome_c = c.Adr?.Where(d => d.LocationType == Location.Home).ToList() ?? [];
        if (adrHome_c.Count > 0)
        {
            sb.AppendFormat(",{0},{1},{2},{3},{4}", CSVUtilities.FormatValue(adrHome_c[0].StreetAddress),
                                                        CSVUtilities.FormatValue(adrHome_c[0].Locality), 
                                                        CSVUtilities.FormatValue(adrHome_c[0].Region), 
                                                        CSVUtilities.FormatValue(adrHome_c[0].PostCode), 
                                                        CSVUtilities.FormatValue(adrHome_c[0].Country));
        }
        else
        {
            sb.Append(",,,,,");
        }
        if (adrOther_c == null && adrHome_c.Count > 1)
        {
            // A second home address becomes the Other candidate only when no second work address
            // was found.
            adrOther_c = adrHome_c[1];
        }
        if (adrOther_c == null)
        {
            // Fallback for Other Address: the first address that is neither Home nor Work.
            adrOther_c = c.Adr?.Where(d => (d.LocationType != Location.Home && d.LocationType != Location.Work)).FirstOrDefault();
        }
        if (adrOther_c != null)
        {
            sb.AppendFormat(",{0},{1},{2},{3},{4}", CSVUtilities.FormatValue(adrOther_c.StreetAddress),
                                                    CSVUtilities.FormatValue(adrOther_c.Locality),
                                                    CSVUtilities.FormatValue(adrOther_c.Region),
                                                    CSVUtilities.FormatValue(adrOther_c.PostCode),
                                                    CSVUtilities.FormatValue(adrOther_c.Country));
        }
        else
        {
            sb.Append(",,,,,");
        }

        // Only null is tested, so an empty or whitespace URL is still passed to FormatValue and
        // written as a cell.
        if (c.UrlString != null)
        {
            sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.UrlString));
        }
        else
        {
            sb.Append(",");
        }
        // Notes is the last header column, and the CRLF ending matches the header line.
        sb.AppendFormat(",{0}", CSVUtilities.FormatValue(c.Note));
        sb.Append("\r\n");
    }
}
