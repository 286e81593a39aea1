/*
 * Turns contact objects into vCard 3.0 text and writes it to disk. CreateString builds one card
 * property by property, ending each line with CRLF; it uses EncodeVCValue to escape values and
 * UnicodeToUTF8 to turn nulls into empty strings. Every Write and WriteAsync overload calls
 * CreateString and writes the text as UTF-8 without a byte-order mark. The collection overloads
 * put all cards into one file back to back, while WriteMultipleAsync gives each card its own file
 * through the single-card WriteAsync. The class holds no state, and each call opens and disposes
 * its own stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace was.std.android.contacts.data;

/// <summary>Class <c>VCardWriter</c> implements methods to create a VCard object to be addressed or object members in a file.</summary>
public static class VCardWriter
{
    public static void Write(string path, IEnumerable<VCardContent> vCards)
    {
        // FileMode.Create replaces any existing file at path, and FileShare.None keeps other
        // handles from opening it until the stream is disposed at the end of the method.
        using var destFile = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096);
        // UTF8Encoding(false) leaves out the byte-order mark. AutoFlush pushes each card to the
        // file as soon as it is written.
        using var contentWriter = new StreamWriter(destFile, new UTF8Encoding(false)) { AutoFlush = true };
        // Cards are written one after another with no separator, because each string from
        // CreateString already ends with "END:VCARD" and CRLF. An empty sequence leaves an empty
        // file.
        foreach (var vCard in vCards)
        {
            var vCardString = CreateString(vCard);
            contentWriter.Write(vCardString);
        }
    }

    public static void Write(string path, VCardContent vCard)
    {
        using var destFile = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096);
        using var contentWriter = new StreamWriter(destFile, new UTF8Encoding(false)) { AutoFlush = true };
        var vCardString = CreateString(vCard);
        contentWriter.Write(vCardString);
    }

    public static async Task WriteAsync(string path, IEnumerable<VCardContent> vCards)
    {
        // useAsync opens the handle for overlapped I/O, so the awaited writes below do not block a
        // thread.
        using var destFile = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true);
        using var contentWriter = new StreamWriter(destFile, new UTF8Encoding(false)) { AutoFlush = true };
        foreach (var vCard in vCards)
        {
            var vCardString = CreateString(vCard);
            await contentWriter.WriteAsync(vCardString);
        }
    }
    /// <summary>
    /// Same output as the synchronous single-card Write, and the unit WriteMultipleAsync awaits
    /// once per card.
    /// </summary>
    public static async Task WriteAsync(string path, VCardContent vCard)
    {
        using var destFile = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, useAsync: true);
        using var contentWriter = new StreamWriter(destFile, new UTF8Encoding(false)) { AutoFlush = true };
        var vCardString = CreateString(vCard);
        await contentWriter.WriteAsync(vCardString);
    }

    /// <summary>
    /// Writes each card to its own file, at the path savePath gives for the folder and a file name
    /// made from its display name; characters a file name can't hold become '_', and a name
    /// repeated in the batch gets " (2)", " (3)"… appended.
    /// </summary>
    public static async Task WriteMultipleAsync(string folder, IEnumerable<VCardContent> vCards, Func<string, string, string> savePath)
    {
        // Names are compared without regard to case, so "Ann" and "ANN" count as the same file
        // name and the second one gets a suffix.
        var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var vCard in vCards)
        {
            var baseName = string.Concat(vCard.DisplayName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            var name = baseName;
            // Add returns false when the name is taken, so the loop tries suffixes until one is
            // free. Three cards named "Ann" give "Ann", "Ann (2)" and "Ann (3)". If a card is
            // literally named "Ann (2)" and comes later, it becomes "Ann (2) (2)".
            for (var i = 2; !usedNames.Add(name); i++) name = $"{baseName} ({i})";
            // savePath combines the folder and the file name. Cards are written one at a time,
            // each awaited before the next starts.
            await WriteAsync(savePath(folder, name + ".vcf"), vCard);
        }
    }

    public static string CreateString(VCardContent vCard)
    {
        var sb = new StringBuilder(512);
        // Every card opens with these two fixed lines, whatever the contact holds.
        sb.Append(@"BEGIN:VCARD" + "\r\n" + "VERSION:3.0" + "\r\n");
        // The five N components always appear in this order, separated by semicolons. Null parts
        // become empty, so a contact with only family "Lee" and given "Ann" gives "N:Lee;Ann;;;".
        sb.Append(@"N:").Append(UnicodeToUTF8(vCard.N.FamilyName)).Append(';').Append(UnicodeToUTF8(vCard.N.GivenName)).Append(';')
            .Append(UnicodeToUTF8(vCard.N.AdditionalNames)).Append(';').Append(UnicodeToUTF8(vCard.N.HonorificPrefixes)).Append(';')
            .Append(UnicodeToUTF8(vCard.N.HonorificSuffixes)).Append("\r\n");
        sb.Append(@"FN:");
        if (string.IsNullOrWhiteSpace(vCard.Fn))
        {
            // Used only when Fn is blank. Given "Ann" and family "Lee" give "Ann Lee".
            // If both are null the line is "FN: ".
            sb.Append(EncodeVCValue(vCard.N.GivenName)).Append(' ').Append(EncodeVCValue(vCard.N.FamilyName));
        }
        else
        {
            // The value is converted first and then escaped, so a full name "Lee, Ann" is written
            // as "FN:Lee\, Ann".
            sb.Append(EncodeVCValue(UnicodeToUTF8(vCard.Fn)));
        }
        sb.Append("\r\n");
        if (vCard.Categories != null && vCard.Categories.Count > 0)
        {
            // Blank entries are dropped before joining. ["work", " ", "golf"] gives
            // "CATEGORIES:work,golf", and if every entry is blank no line is written.
            var tempCatStr = string.Join(',', vCard.Categories.Where(c => !string.IsNullOrWhiteSpace(c)));
            if (tempCatStr.Length > 0)
                sb.Append("CATEGORIES:").Append(UnicodeToUTF8(tempCatStr)).Append("\r\n");
        }
        // One buffer is reused for every ADR, LABEL, TEL and EMAIL line. Each loop clears it after
        // copying the line into sb, so the trailing-comma check only ever sees the current line.
        var tempSb = new StringBuilder(128);
        if (vCard.Adr != null && vCard.Adr.Count > 0)
        {
            foreach (AdrDefinition address in vCard.Adr)
            {
                tempSb.Append(@"ADR");
                // A TYPE parameter is written only when at least one of the three kinds is set.
                // Each kind that is set adds its enum name in lower case, followed by a comma.
                if (address.LocationType != Location.None || address.DeliveryTypeGeo != DeliveryTypeGeo.None ||
                    address.DeliveryTypePhysical != DeliveryTypePhysical.None)
                {
                    tempSb.Append(@";TYPE=");
                    if (address.LocationType != Location.None)
                    {
                        tempSb.Append(EncodeVCValue(address.LocationType.ToString().ToLower())).Append(',');
                    }
                    if (address.DeliveryTypeGeo != DeliveryTypeGeo.None)
                    {
                        tempSb.Append(EncodeVCValue(address.DeliveryTypeGeo.ToString().ToLower())).Append(',');
                    }
                    if (address.DeliveryTypePhysical != DeliveryTypePhysical.None)
                    {
                        tempSb.Append(EncodeVCValue(address.DeliveryTypePhysical.ToString().ToLower())).Append(',');
                    }
                    // One of the branches above always ran, so the buffer ends in a comma.
                    // Removing it turns "TYPE=a,b," into "TYPE=a,b".
                    if (tempSb[tempSb.Length - 1] == ',') tempSb.Remove(tempSb.Length - 1, 1);
                }
                tempSb.Append(':');
                // The seven address parts always come in this fixed order. Empty parts still keep
                // their semicolons, so an address with only a locality gives ":;;;City;;;".
                tempSb.Append(EncodeVCValue(address.PoBox)).Append(';').Append(EncodeVCValue(address.ExtendedAddress)).Append(';')
                    .Append(EncodeVCValue(address.StreetAddress)).Append(';').Append(EncodeVCValue(address.Locality)).Append(';').Append(EncodeVCValue(address.Region)).Append(';')
                    .Append(EncodeVCValue(address.PostCode)).Append(';').Append(EncodeVCValue(address.Country)).Append("\r\n");
                sb.Append(UnicodeToUTF8(tempSb.ToString()));
                tempSb.Clear();
            }
        }
        if (vCard.Label != null && vCard.Label.Count > 0)
        {
            Location loc;
            DeliveryTypeGeo geo;
            DeliveryTypePhysical phys;
            foreach (LabelDefinition label in vCard.Label)
            {
                // LABEL uses the same TYPE scheme as ADR, but its value is a single escaped
                // address string rather than seven parts.
                tempSb.Append(@"LABEL");
                if (label.LocationType != Location.None || label.DeliveryTypeGeo != DeliveryTypeGeo.None || label.DeliveryTypePhysical != DeliveryTypePhysical.None)
                {
                    tempSb.Append(@";TYPE=");
                    if (label.LocationType != Location.None)
                    {
                        loc = (label.LocationType);
                        tempSb.Append(EncodeVCValue((loc).ToString().ToLower())).Append(',');
                    }
                    if (label.DeliveryTypeGeo != DeliveryTypeGeo.None)
                    {
                        geo = (label.DeliveryTypeGeo);
                        tempSb.Append(EncodeVCValue((geo).ToString().ToLower())).Append(',');
                    }
                    if (label.DeliveryTypePhysical != DeliveryTypePhysical.None)
                    {
                        phys = (label.DeliveryTypePhysical);
                        tempSb.Append(EncodeVCValue((phys).ToString().ToLower())).Append(',');
                    }
                    if (tempSb[tempSb.Length - 1] == ',') tempSb.Remove(tempSb.Length - 1, 1);
                }
                tempSb.Append(':').Append(EncodeVCValue(label.Address)).Append("\r\n");
                sb.Append(UnicodeToUTF8(tempSb.ToString()));
                tempSb.Clear();
            }
        }
        if (vCard.Tel != null && vCard.Tel.Count > 0)
        {
            foreach (TelDefinition tel in vCard.Tel)
            {
                tempSb.Append(@"TEL");
                // Any flag or a location starts the TYPE list. Flags come out in this fixed order
                // in upper case, and the location comes last in lower case, so a number marked
                // cell and voice gives "TEL;TYPE=CELL,VOICE:".
                if (tel.IsBbs || tel.IsCell || tel.IsFax || tel.IsIsdn || tel.IsModem || tel.IsPager || tel.IsPcs || tel.IsVideo ||
                    tel.IsVoice || tel.IsVoiceMessageCapable || tel.LocationType != Location.None)
                {
                    tempSb.Append(@";TYPE=");
                    if (tel.IsBbs) tempSb.Append(@"BBS,");
                    if (tel.IsCell) tempSb.Append(@"CELL,");
                    if (tel.IsFax) tempSb.Append(@"FAX,");
                    if (tel.IsIsdn) tempSb.Append(@"ISDN,");
                    if (tel.IsModem) tempSb.Append(@"MODEM,");
                    if (tel.IsPager) tempSb.Append(@"PAGER,");
                    if (tel.IsPcs) tempSb.Append(@"PCS,");
                    if (tel.IsVideo) tempSb.Append(@"VIDEO,");
                    if (tel.IsVoice) tempSb.Append(@"VOICE,");
                    if (tel.IsVoiceMessageCapable) tempSb.Append(@"MSG,");
                    if (tel.LocationType != Location.None)
                    {
                        tempSb.Append(EncodeVCValue(tel.LocationType.ToString().ToLower())).Append(',');
                    }
                    if (tempSb[tempSb.Length - 1] == ',') tempSb.Remove(tempSb.Length - 1, 1);
                }
                // Non-breaking spaces in the number become plain spaces. A null TelephoneNumber gives
                // an empty value.
                tempSb.Append(':').Append(EncodeVCValue(tel.TelephoneNumber?.Replace('\u00a0', ' '))).Append("\r\n");
                sb.Append(UnicodeToUTF8(tempSb.ToString()));
                tempSb.Clear();
            }
        }
        if (vCard.Email != null && vCard.Email.Count > 0)
        {
            foreach (EmailDefinition email in vCard.Email)
            {
                tempSb.Append(@"EMAIL");
                // EmailType gives at most one TYPE value. PREF is added as a bare parameter after
                // it, for example "EMAIL;TYPE=x;PREF:a@b".
                if (email.EmailType != EmailType.None) tempSb.Append(@";TYPE=").Append(EncodeVCValue(email.EmailType.ToString().ToLower()));
                if (email.IsPref)
                {
                    tempSb.Append(@";PREF");
                }
                tempSb.Append(':').Append(EncodeVCValue(email.EmailAddress)).Append("\r\n");
                sb.Append(UnicodeToUTF8(tempSb.ToString()));
                tempSb.Clear();
            }
        }
        if (vCard.Org != null)
        {
            // One ORG line per non-blank organisation.
            foreach (var org in vCard.Org.Where(o => !string.IsNullOrWhiteSpace(o)))
                sb.Append(@"ORG:").Append(EncodeVCValue(org)).Append("\r\n");
        }
        // A whitespace-only note is treated like a missing one, and no NOTE line is written.
        if (!string.IsNullOrWhiteSpace(vCard.Note))
        {
            sb.Append(@"NOTE:").Append(EncodeVCValue(UnicodeToUTF8(vCard.Note))).Append("\r\n");
        }
        if (!string.IsNullOrWhiteSpace(vCard.Title))
        {
            sb.Append(@"TITLE:").Append(EncodeVCValue(UnicodeToUTF8(vCard.Title))).Append("\r\n");
        }
        if (vCard.Nickname != null)
        {
            // Blank nicknames are dropped and the rest are joined with commas. When nothing is
            // left, no NICKNAME line is written. GENDER below follows the same rule.
            var tempSemiStr = string.Join(',', vCard.Nickname.Where(c => !string.IsNullOrWhiteSpace(c)));
            if (tempSemiStr.Length > 0)
                sb.Append("NICKNAME:").Append(UnicodeToUTF8(tempSemiStr)).Append("\r\n");
        }
        if (vCard.Gender != null)
        {
            var tempCommaStr = string.Join(',', vCard.Gender.Where(c => !string.IsNullOrWhiteSpace(c)));
            if (tempCommaStr.Length > 0)
                sb.Append("GENDER:").Append(UnicodeToUTF8(tempCommaStr)).Append("\r\n");
        }
        if (!string.IsNullOrWhiteSpace(vCard.Timezone))
        {
            sb.Append(@"TZ:").Append(UnicodeToUTF8(EncodeVCValue(vCard.Timezone))).Append("\r\n");
        }
        // Date values are written exactly as stored, only escaped, with no parsing or
        // reformatting. The same holds for birthplace, anniversary and death date.
        if (!string.IsNullOrWhiteSpace(vCard.BirthDay))
        {
            sb.Append(@"BDAY:").Append(EncodeVCValue(vCard.BirthDay)).Append("\r\n");
        }
        if (!string.IsNullOrWhiteSpace(vCard.BirthPlace))
        {
            sb.Append(@"BIRTHPLACE:").Append(EncodeVCValue(vCard.BirthPlace)).Append("\r\n");
        }
        if (!string.IsNullOrWhiteSpace(vCard.AnniversaryDay))
        {
            sb.Append(@"ANNIVERSARY:").Append(EncodeVCValue(vCard.AnniversaryDay)).Append("\r\n");
        }
        if (!string.IsNullOrWhiteSpace(vCard.DeathDay))
        {
            sb.Append(@"DEATHDATE:").Append(EncodeVCValue(vCard.DeathDay)).Append("\r\n");
        }
        if (!string.IsNullOrWhiteSpace(vCard.Role))
        {
            sb.Append(@"ROLE:").Append(EncodeVCValue(vCard.Role)).Append("\r\n");
        }
        if (vCard.PictureData != null && vCard.PictureData.Length > 0)
        {
            // The raw bytes are written as one unbroken Base64 value with no encoding or type
            // parameters. A null or empty array writes no PHOTO line.
            sb.Append(@"PHOTO:").Append(Convert.ToBase64String(vCard.PictureData)).Append("\r\n");
        }
        // The closing line ends with CRLF, which lets callers join several cards into one file
        // without adding anything between them.
        sb.Append(@"END:VCARD" + "\r\n");
        return sb.ToString();
    }
    /// <summary>
    /// Colons are removed, not escaped, and backslashes are doubled before the other escapes are
    /// added so the new backslashes are not doubled again. For example "a;b:c" gives "a\;bc". A line
    /// break becomes "\n", so the value stays on its line. Null or empty input gives an empty string.
    /// </summary>
    private static string EncodeVCValue(string input)
    {
        return !string.IsNullOrEmpty(input)
            ? input.Replace(":", "").Replace(@"\", @"\\").Replace(";", "\\;").Replace(",", @"\,").Replace("\r\n", "\n").Replace("\n", @"\n")
            : string.Empty;
    }

    /// <summary>
    /// Escapes the value the same way as EncodeVCValue, then adds the splitter only when the input
    /// is not empty. ("home", ',') gives "home,", and null gives "" with no splitter.
    /// </summary>
    private static string EncodeVCParamValue(string input, char splitter)
    {
        return !string.IsNullOrEmpty(input)
            ? input.Replace(":", "").Replace(@"\", @"\\").Replace(";", "\\;").Replace(",", @"\,").Replace("\r\n", "\n").Replace("\n", @"\n") + splitter
            : string.Empty;
    }
    /// <summary>
    /// Null gives an empty string, which is why callers can pass missing name parts or values
    /// straight in.
    /// </summary>
    private static string UnicodeToUTF8(string in_value)
    {
        if (in_value == null)
        {
            return string.Empty;
        }

        var unicode = new UnicodeEncoding();
        Encoding utf8 = new UTF8Encoding(false);

        // The text is encoded as UTF-16 bytes, converted to UTF-8 bytes, and then decoded back
        // into a .NET string.
        var strBytes = unicode.GetBytes(in_value);
        var utf8Bytes = Encoding.Convert(unicode, utf8, strBytes);

        return utf8.GetString(utf8Bytes);
    }
}
