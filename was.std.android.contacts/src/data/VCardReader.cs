/*
 * Parses vCard text into a list of VCardContent records, one per card. Both public entry points
 * wrap their input in a StreamReader and pass it to the private ReadAsync. ReadAsync joins folded
 * lines and splits each line at the first value delimiter into a property name with parameters and
 * a set of ';'-separated value components. It then unescapes the components and fills the fields
 * of the card that is currently open, chosen by the property name. A BEGIN line opens a card and
 * an END line closes it, so properties that appear while no card is open are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace was.std.android.contacts.data;

/// <summary>
/// Reads vCard (.vcf) files and converts them to VCardContent objects.
/// </summary>
public static class VCardReader
{
    /// <summary>
    /// Reads a vCard file and returns a collection of VCardContent.
    /// </summary>
    /// <param name="path">Path to the vCard file</param>
    /// <returns>Collection of parsed contacts</returns>
    public static async Task<IEnumerable<VCardContent>> ReadFileAsync(string path)
    {
        // File.OpenText reads the file as UTF-8. The using declaration keeps the reader open until
        // the awaited parse has finished and then closes the file.
        using var reader = File.OpenText(path);
        return await ReadAsync(reader);
    }
    
    /// <summary>
    /// Reads vCard data from a string and returns a collection of VCardContent.
    /// </summary>
    /// <param name="vCardDataString">vCard data as string</param>
    /// <returns>Collection of parsed contacts</returns>
    public static async Task<IEnumerable<VCardContent>> ReadAsync(string vCardDataString)
    {
        // The string is encoded to UTF-8 bytes and read back with the same encoding, so the parser
        // sees the original characters. Because the reader is created with leaveOpen set to true,
        // the memory stream is disposed by its own using declaration rather than by the reader.
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes(vCardDataString));
        using var reader = new StreamReader(stream, Encoding.UTF8, true, -1, true);

        return await ReadAsync(reader);
    }
    
    /// <summary>
    /// Reads vCard data from a StreamReader and returns a collection of VCardContent.
    /// </summary>
    /// <param name="streamReader">Stream reader containing vCard data</param>
    /// <returns>Collection of parsed contacts</returns>
    private static async Task<IEnumerable<VCardContent>> ReadAsync(StreamReader streamReader)
    {
        // Cards are appended in the order they are closed: by END, by a following BEGIN, or by
        // reaching the end of the stream.
        var data = new List<VCardContent>();
        string line;

        // Read the vCard document line by line (supports long lines)
        VCardContent content = null;
        // content is the card being filled. It is null before the first BEGIN and after each END,
        // and every case below checks it, so property lines outside a card are discarded.
        while ((line = await streamReader.ReadLineAsync()) != null)
        {
            // Detect long lines
            while (line.EndsWith(VCFConstants.BreakedLongLineEndPattern))
            {
                // A line that ends with the continuation pattern loses exactly one character and
                // gets the next physical line appended. The loop repeats so that a value folded
                // over several lines becomes one logical line.
                line = line.Remove(line.Length - 1, 1);
                line += await streamReader.ReadLineAsync();
            }

            // Only the first delimiter counts, so any later delimiter characters stay part of the
            // value. Lines without a delimiter, including blank lines, are skipped entirely.
            var foo = line.IndexOf(VCFConstants.VALUE_DELIMITER, StringComparison.Ordinal);

            if (foo >= 0)
            {
                // names[0] is the property name and any further entries are its parameters. The
                // LABEL, TEL, EMAIL and ADR cases scan every entry, including names[0], for their
                // type keywords.
                var names = line[..foo].Split(';');
                // SplitComponents leaves encoded semicolons inside their component, so they are
                // not treated as separators. The regex below then decodes them.
                var values = SplitComponents(line[(foo + 1)..]);

                try
                {
                    for (var i = 0; i < values.Length; i++)
                    {
                        // Backslash, comma and semicolon escapes, and "\n" as a line break, are
                        // restored in one pass, so an escaped backslash before an 'n' stays a
                        // backslash.
                        values[i] = Regex.Replace(values[i], @"\\([\\,;nN])", escape => escape.Groups[1].Value is "n" or "N" ? "\n" : escape.Groups[1].Value);
                    }
                }
                catch (Exception e)
                {
                    // If unescaping throws, the error is only logged. Components decoded before
                    // the failure keep their decoded text, the rest stay raw, and the line is
                    // still processed.
                    Console.WriteLine("Error decoding values: " + e);
                }

                if (names.Length > 0)
                {
                    // The switch matches the property name exactly and case-sensitively. A name in
                    // different letter case or carrying a prefix matches no case and is ignored.
                    switch (names[0])
                    {
                        case VCFConstants.BEGIN:
                            // A BEGIN inside an open card stores the open card first, so a card
                            // without END still ends up in the result as its own entry.
                            if (content != null)
                                data.Add(content);
                            content = new VCardContent();
                            break;

                        case VCFConstants.END:
                            // An END with no open card adds nothing. Resetting content to null
                            // makes lines up to the next BEGIN fall outside any card.
                            if (content != null) data.Add(content);
                            content = null;
                            break;

                        // Each CATEGORIES line replaces any earlier list instead of adding to it,
                        // so only the last such line on a card is kept. The list is
                        // comma-separated, and each ';'-separated component is split on commas.
                        case VCFConstants.CATEGORIES:
                            if (content != null && values.Length > 0)
                            {
                                try
                                {
                                    content.Categories = new List<string>();
                                    content.Categories.AddRange(values.SelectMany(value => value.Split(',')));
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("Error reading categories: " + e);
                                }
                            }
                            break;

                        case VCFConstants.NAME:
                            // Fn receives only the first ';'-separated component. Split
                            // always returns at least one element, so values[0] exists.
                            if (content != null)
                                content.Fn = values[0];
                            break;

                        // Components are read by position. For example, "N:Doe;John" gives family
                        // "Doe" and given "John", while AdditionalNames and the honorific fields
                        // are left unset. A later N line replaces the whole structure.
                        case VCFConstants.N:
                            if (content != null)
                            {
                                var family = "";
                                var given = "";
                                if (values.Length >= 1)
                                    family = values[0];
                                if (values.Length >= 2)
                                    given = values[1];
                                var n = new NDefinition(family, given);

                                if (values.Length >= 3)
                                    n.AdditionalNames = values[2];
                                if (values.Length >= 4)
                                    n.HonorificPrefixes = values[3];
                                if (values.Length >= 5)
                                    n.HonorificSuffixes = values[4];
                                content.N = n;
                            }

                            break;

                        case VCFConstants.LABEL:
                            if (content != null)
                            {
                                // Each LABEL line adds a new entry, so multiple labels accumulate
                                // on the card.
                                var name = new LabelDefinition();

                                // Parameters are matched by case-insensitive substring, and later
                                // checks override earlier ones. A parameter list containing both
                                // the home and work keywords therefore ends as Work, because that
                                // check runs last.
                                foreach (var type in names)
                                {
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_DOM))
                                        name.DeliveryTypeGeo = DeliveryTypeGeo.Dom;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_INTL))
                                        name.DeliveryTypeGeo = DeliveryTypeGeo.Intl;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_POSTAL))
                                        name.DeliveryTypePhysical = DeliveryTypePhysical.Postal;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_PARCEL))
                                        name.DeliveryTypePhysical = DeliveryTypePhysical.Parcel;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_HOME))
                                        name.LocationType = Location.Home;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_WORK))
                                        name.LocationType = Location.Work;
                                }

                                if (values.Length >= 1)
                                    name.Address = values[0];

                                if (content.Label == null)
                                    content.Label = new List<LabelDefinition>();
                                content.Label.Add(name);
                            }
                            break;

                        case VCFConstants.TEL:
                            if (content != null)
                            {
                                // Each TEL line adds one TelDefinition to the card's list.
                                var t = new TelDefinition();
                                foreach (var type in names)
                                {
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_VMSG))
                                        t.IsVoiceMessageCapable = true;

                                    // The location follows the same last-match rule as LABEL,
                                    // checked in the order Home, Work, Car. The capability flags
                                    // below only ever turn on, so several can be true for one
                                    // number.
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_HOME))
                                        t.LocationType = Location.Home;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_WORK))
                                        t.LocationType = Location.Work;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_CAR))
                                        t.LocationType = Location.Car;

                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_VOICE))
                                        t.IsVoice = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_FAX))
                                        t.IsFax = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_CELL))
                                        t.IsCell = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_VIDEO))
                                        t.IsVideo = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_PAGER))
                                        t.IsPager = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_BBS))
                                        t.IsBbs = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_MODEM))
                                        t.IsModem = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_ISDN))
                                        t.IsIsdn = true;
                                    if (ContainsIgnoreCase(type, VCFConstants.TEL_PCS))
                                        t.IsPcs = true;
                                }

                                // The number is the first value component, and any later
                                // components are ignored.
                                if (values.Length >= 1)
                                    t.TelephoneNumber = values[0];

                                if (content.Tel == null)
                                    content.Tel = new List<TelDefinition>();

                                content.Tel.Add(t);
                            }
                            break;

                        case VCFConstants.EMAIL:
                            if (content != null)
                            {
                                var email = new EmailDefinition();
                                foreach (var type in names)
                                {
                                    // The EMAIL_IETF keyword is what marks an address as preferred
                                    // here. The type keywords follow the last-match rule, so X400
                                    // wins over Internet when both appear.
                                    if (ContainsIgnoreCase(type, VCFConstants.EMAIL_IETF))
                                        email.IsPref = true;

                                    if (ContainsIgnoreCase(type, VCFConstants.EMAIL_INTERNET))
                                        email.EmailType = EmailType.Internet;
                                    if (ContainsIgnoreCase(type, VCFConstants.EMAIL_X400))
                                        email.EmailType = EmailType.X400;
                                }

                                if (values.Length >= 1)
                                    email.EmailAddress = values[0];

                                // The list is created on the first EMAIL line of a card and reused
                                // afterwards, so repeated lines append.
                                content.Email ??= new List<EmailDefinition>();
                                content.Email?.Add(email);
                            }
                            break;

                        case VCFConstants.ADR:
                            if (content != null)
                            {
                                var label = "";
                                // These defaults (Dom, Postal, Home) apply whenever no parameter
                                // mentions a delivery or location keyword. label is always passed
                                // as an empty string.
                                var delivType = DeliveryTypeGeo.Dom;
                                var deliveryTypePhysical = DeliveryTypePhysical.Postal;
                                var locType = Location.Home;
                                foreach (var type in names)
                                {
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_DOM))
                                        delivType = DeliveryTypeGeo.Dom;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_INTL))
                                        delivType = DeliveryTypeGeo.Intl;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_POSTAL))
                                        deliveryTypePhysical = DeliveryTypePhysical.Postal;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_PARCEL))
                                        deliveryTypePhysical = DeliveryTypePhysical.Parcel;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_HOME))
                                        locType = Location.Home;
                                    if (ContainsIgnoreCase(type, VCFConstants.LOCATION_WORK))
                                        locType = Location.Work;
                                }

                                var pobox = "";
                                var region = "";
                                var locality = "";
                                var post = "";
                                var postalCode = "";
                                var ext = "";
                                var street = "";

                                // Components are taken by position: 0 pobox, 1 ext, 2 street, 3
                                // locality, 4 region, 5 post, 6 postalCode. For example, ";;Main
                                // St 1;Town;;12345;Land" gives street "Main St 1", locality
                                // "Town", region "", post "12345" and postalCode "Land". Missing
                                // trailing components stay empty.
                                if (values.Length >= 1)
                                    pobox = values[0];
                                if (values.Length >= 2)
                                    ext = values[1];
                                if (values.Length >= 3)
                                    street = values[2];
                                if (values.Length >= 4)
                                    locality = values[3];
                                if (values.Length >= 5)
                                    region = values[4];
                                if (values.Length >= 6)
                                    post = values[5];
                                if (values.Length >= 7)
                                    postalCode = values[6];

                                if (content.Adr == null)
                                    content.Adr = new List<AdrDefinition>();
                                // The arguments are positional and in a different order from the
                                // reading above, so they must match the AdrDefinition
                                // constructor's parameter order exactly.
                                var add = new AdrDefinition(label, delivType, deliveryTypePhysical,
                                    ext, locality, locType, pobox, post, region, street, postalCode);
                                content.Adr.Add(add);
                            }
                            break;

                        case VCFConstants.URL:
                            if (content != null && values.Length > 0)
                            {
                                // URL keeps only the first component, and a later URL line
                                // overwrites an earlier one. TITLE, NOTE, IMPP, ROLE, SORT_STRING,
                                // X_TWITTER, UID and X_ANDROID_CUSTOM below follow the same
                                // single-value, last-line-wins rule.
                                content.UrlString = values[0];
                            }

                            break;

                        case VCFConstants.NICKNAME:
                            if (content != null && values.Length > 0)
                            {
                                // The first component is split on commas and each part is
                                // appended. For example, "NICKNAME:Jo,Jojo" adds "Jo" and "Jojo",
                                // and a second NICKNAME line appends more rather than replacing
                                // them.
                                var nicknames = values[0].Split(',');
                                if (nicknames.Length > 0)
                                {
                                    // The capacity argument is only an initial size hint. The list
                                    // still grows to hold every nickname added.
                                    content.Nickname ??= new List<string>(values.Length);
                                    foreach (var nickname in nicknames)
                                        content.Nickname.Add(nickname);
                                }
                            }

                            break;

                        case VCFConstants.TITLE:
                            if (content != null && values.Length > 0)
                            {
                                content.Title = values[0];
                            }

                            break;

                        // One ORG line adds one organisation, so repeated lines keep every one.
                        case VCFConstants.ORG:
                            if (content != null && values.Length > 0)
                            {
                                content.Org ??= new List<string>();
                                content.Org.Add(values[0]);
                            }

                            break;

                        case VCFConstants.NOTE:
                            if (content != null && values.Length > 0)
                            {
                                content.Note = values[0];
                            }

                            break;

                        case VCFConstants.IMPP:
                            if (content != null && values.Length > 0)
                            {
                                content.Impp = values[0];
                            }

                            break;

                        case VCFConstants.ROLE:
                            if (content != null && values.Length > 0)
                            {
                                content.Role = values[0];
                            }

                            break;

                        case VCFConstants.SORT_STRING:
                            if (content != null && values.Length > 0)
                            {
                                content.SortString = values[0];
                            }

                            break;

                        case VCFConstants.X_TWITTER:
                            if (content != null && values.Length > 0)
                            {
                                content.XTwitter = values[0];
                            }

                            break;

                        case VCFConstants.UID:
                            if (content != null && values.Length > 0)
                            {
                                content.Uid = values[0];
                            }

                            break;

                        case VCFConstants.X_MASTODON:
                            if (content != null && values.Length > 0)
                            {
                                content.X_Mastodon ??= new List<string>();
                                // Like NICKNAME, the first component is comma-split and appended,
                                // so repeated lines accumulate handles. X_XMPP below works the
                                // same way.
                                content.X_Mastodon.AddRange(values[0].Split(','));
                            }

                            break;

                        case VCFConstants.X_XMPP:
                            if (content != null && values.Length > 0)
                            {
                                content.X_Xmpp ??= new List<string>();
                                content.X_Xmpp.AddRange(values[0].Split(','));
                            }

                            break;

                        case VCFConstants.X_ANDROID_CUSTOM:
                            if (content != null && values.Length > 0)
                            {
                                // The raw first component is stored as one string, with no further
                                // splitting.
                                content.AndroidCustomFields = values[0];
                            }

                            break;
                    }
                }
            }
        }

        // A card still open when the input ends, because its END line is missing, is kept rather
        // than dropped.
        if (content != null) data.Add(content);

        return data;
    }
    
    /// <summary>
    /// Checks if a string contains another string, ignoring case.
    /// </summary>
    /// <param name="line">The string to check in</param>
    /// <param name="part">The string to check for</param>
    /// <returns>True if the string contains the other string</returns>
    private static bool ContainsIgnoreCase(string line, string part)
    {
        // The comparison is ordinal and case-insensitive, with no culture-specific rules. Because
        // it tests containment, a keyword matches anywhere inside a parameter, including inside a
        // longer word.
        return line.Contains(part, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Splits a value on ';' while keeping encoded semicolons inside their component.
    /// </summary>
    private static string[] SplitComponents(string value)
    {
        // start marks the beginning of the current component, and i scans forward. Encoded
        // sequences are copied through unchanged and decoded later by the regex in ReadAsync.
        var parts = new List<string>();
        var start = 0;
        var i = 0;
        while (i < value.Length)
        {
            // The encoded escape is tested before the encoded semicolon. That way an escape
            // sequence at position i is consumed whole, and its characters are never read as the
            // start of an encoded semicolon or as a bare separator.
            if (string.CompareOrdinal(value, i, VCFConstants.ENCODED_ESCAPE_CHAR, 0, VCFConstants.ENCODED_ESCAPE_CHAR.Length) == 0)
                i += VCFConstants.ENCODED_ESCAPE_CHAR.Length;
            else if (string.CompareOrdinal(value, i, VCFConstants.ENCODED_SEMICOLON, 0, VCFConstants.ENCODED_SEMICOLON.Length) == 0)
                i += VCFConstants.ENCODED_SEMICOLON.Length;
            else if (value[i] == ';')
            {
                // A bare ';' closes the current component without including the separator itself,
                // and the next component starts right after it.
                parts.Add(value[start..i]);
                start = ++i;
            }
            else
                i++;
        }
        // The last component is always added. For example, "a;b;" gives "a", "b" and "", and an
        // empty value gives one empty string, so callers can always read element 0.
        parts.Add(value[start..]);
        return parts.ToArray();
    }
}
