using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.csv
{
    class VCardCsvImporter
    {
        internal static async Task<List<VCardContent>> ParseFileAsync(string csvFileName)
        {
            using (StreamReader reader = new StreamReader(csvFileName))
            {
                string line = await reader.ReadLineAsync();

                // A missing or blank header line yields an empty list, since no column positions
                // can be found without it.
                if (line == null || string.IsNullOrWhiteSpace(line))
                    return new List<VCardContent>();

                // Only the header is lower-cased before lookup, so column matching ignores the
                // header's case while the data rows keep their original case.
                string[] header = CsvParser.SplitFields(line.ToLower());

                // Array.IndexOf returns -1 for a column the header lacks; every reader below
                // receives that -1 as it stands, so an absent column has to be tolerated there.
                int out_2__first_name_index = Array.IndexOf(header, StringTable.Lookup(21123));
                int out_2__middle_name_index = Array.IndexOf(header, StringTable.Lookup(21063));
                int out_2__last_name_index = Array.IndexOf(header, StringTable.Lookup(21043));
                int out_2__prefix_index = Array.IndexOf(header, StringTable.Lookup(21037));
                int out_2__suffix_index = Array.IndexOf(header, StringTable.Lookup(21022));
                int out_2__nickname_index = Array.IndexOf(header, StringTable.Lookup(21486));
                int out_2__email_1_value_index = Array.IndexOf(header, StringTable.Lookup(21465));
                int out_2__email_2_value_index = Array.IndexOf(header, StringTable.Lookup(21462));
                int out_2__email_3_value_index = Array.IndexOf(header, StringTable.Lookup(21433));
                int out_2__home_phone_1_index = Array.IndexOf(header, StringTable.Lookup(21416));
                int out_2__home_phone_2_index = Array.IndexOf(header, StringTable.Lookup(21413));
                int out_2__business_phone_1_index = Array.IndexOf(header, StringTable.Lookup(21392));
                int out_2__business_phone_2_index = Array.IndexOf(header, StringTable.Lookup(21377));
                int out_2__mobile_phone_index = Array.IndexOf(header, StringTable.Lookup(21360));
                int out_2__other_phone_index = Array.IndexOf(header, StringTable.Lookup(21359));
                int out_2__organization_1_title_index = Array.IndexOf(header, StringTable.Lookup(21339));
                int out_2__organization_1_name_index = Array.IndexOf(header, StringTable.Lookup(21333));
                int out_2__address_1_street_index = Array.IndexOf(header, StringTable.Lookup(21325));
                int out_2__address_1_city = Array.IndexOf(header, StringTable.Lookup(21309));
                int out_2__address_1_region = Array.IndexOf(header, StringTable.Lookup(21294));
                int out_2__address_1_postal_code = Array.IndexOf(header, StringTable.Lookup(21279));
                int out_2__address_1_country = Array.IndexOf(header, StringTable.Lookup(21250));
                int out_2__address_2_street_index = Array.IndexOf(header, StringTable.Lookup(23786));
                int out_2__address_2_city = Array.IndexOf(header, StringTable.Lookup(23782));
                int out_2__address_2_region = Array.IndexOf(header, StringTable.Lookup(23760));
                int out_2__address_2_postal_code = Array.IndexOf(header, StringTable.Lookup(23757));
                int out_2__address_2_country = Array.IndexOf(header, StringTable.Lookup(23740));
                int out_2__address_3_street_index = Array.IndexOf(header, StringTable.Lookup(23712));
                int out_2__address_3_city = Array.IndexOf(header, StringTable.Lookup(23711));
                int out_2__address_3_region = Array.IndexOf(header, StringTable.Lookup(23636));
                int out_2__address_3_postal_code = Array.IndexOf(header, StringTable.Lookup(23595));
                int out_2__address_3_country = Array.IndexOf(header, StringTable.Lookup(23904));
                int out_2__website_1_value_index = Array.IndexOf(header, StringTable.Lookup(23895));
                int out_2__note_index = Array.IndexOf(header, StringTable.Lookup(23865));
                var output__result = new List<VCardContent>();

                while (true)
                {
                    // A null from ReadLineAsync at end of file becomes an empty string, which the
                    // blank-line check below then skips.
                    line = await reader.ReadLineAsync() ?? string.Empty;

                    // A quoted field may span several physical lines; keep reading until quotes balance.
                    while (HasOpenQuote(line) && !reader.EndOfStream)
                        line += "\n" + await reader.ReadLineAsync();

                    // Blank rows are skipped but do not end the loop; only EndOfStream does.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        string[] element = CsvParser.SplitFields(line);

                        var out_2__vcardcontent = new VCardContent
                        {
                            N = new NDefinition(CsvParser.GetFieldOrEmpty(ref element, out_2__last_name_index), CsvParser.GetFieldOrEmpty(ref element, out_2__first_name_index))
                            {
                                AdditionalNames = CsvParser.GetFieldOrNull(ref element, out_2__middle_name_index),
                                HonorificPrefixes = CsvParser.GetFieldOrNull(ref element, out_2__prefix_index),
                                HonorificSuffixes = CsvParser.GetFieldOrNull(ref element, out_2__suffix_index),
                            },
                            Note = CsvParser.GetFieldOrNull(ref element, out_2__note_index),
                            Role = CsvParser.GetFieldOrNull(ref element, out_2__organization_1_title_index),
                            UrlString = CsvParser.GetFieldOrNull(ref element, out_2__website_1_value_index),
                        };

                        string nickname = CsvParser.GetFieldOrNull(ref element, out_2__nickname_index);
                        if (nickname != null)
                            out_2__vcardcontent.Nickname = new List<string> { nickname };

                        // Up to three e-mail columns are read in this order, and each non-null
                        // value is appended, so the list keeps the spreadsheet's column order.
                        AddEmail(ref element, out_2__email_1_value_index, out_2__vcardcontent);
                        AddEmail(ref element, out_2__email_2_value_index, out_2__vcardcontent);
                        AddEmail(ref element, out_2__email_3_value_index, out_2__vcardcontent);

                        AddTelephone(ref element, out_2__home_phone_1_index, out_2__vcardcontent, Location.Home, false);
                        AddTelephone(ref element, out_2__home_phone_2_index, out_2__vcardcontent, Location.Home, false);
                        AddTelephone(ref element, out_2__business_phone_1_index, out_2__vcardcontent, Location.Work, false);
                        AddTelephone(ref element, out_2__business_phone_2_index, out_2__vcardcontent, Location.Work, false);
                        // The mobile column is the only phone stored with the cell flag set, and
                        // it is filed under Home.
                        AddTelephone(ref element, out_2__mobile_phone_index, out_2__vcardcontent, Location.Home, true);
                        AddTelephone(ref element, out_2__other_phone_index, out_2__vcardcontent, Location.Home, false);

                        string organization = CsvParser.GetFieldOrNull(ref element, out_2__organization_1_name_index);
                        if (organization != null)
                            out_2__vcardcontent.Org = new List<string> { organization };

                        // The first address is filed as Work and the second and third as Home, so
                        // swapping these calls changes the location each address gets.
                        AddAddress(ref element,
                            out_2__address_1_street_index,
                            out_2__address_1_city,
                            out_2__address_1_region,
                            out_2__address_1_postal_code,
                            out_2__address_1_country,
                            out_2__vcardcontent, Location.Work);

                        AddAddress(ref element,
                            out_2__address_2_street_index,
                            out_2__address_2_city,
                            out_2__address_2_region,
                            out_2__address_2_postal_code,
                            out_2__address_2_country,
                            out_2__vcardcontent, Location.Home);

                        AddAddress(ref element,
                            out_2__address_3_street_index,
                            out_2__address_3_city,
                            out_2__address_3_region,
                            out_2__address_3_postal_code,
                            out_2__address_3_country,
                            out_2__vcardcontent, Location.Home);


                        // Rows whose derived contact name is blank are dropped, so a row with only
                        // phones or e-mails and no name produces no card.
                        if (!string.IsNullOrWhiteSpace(out_2__vcardcontent.ContactName))
                            output__result.Add(out_2__vcardcontent);
                    }

                    // Checked after the row is handled, so the last line is still processed when
                    // the file has no trailing newline.
                    if (reader.EndOfStream)
                        break;
                }

                return output__result;
            }
        }

        /// <summary>
        /// Appends one e-mail, always tagged Home, when the column yields a non-null value; the
        /// list is created on first use, so a contact without e-mails keeps Email as null.
        /// </summary>
        static void AddEmail(ref string[] output, int index, VCardContent output_contact)
        {
            string telephoneBase64 = CsvParser.GetFieldOrNull(ref output, index);
            if (telephoneBase64 == null)
                return;

            VCardContent contact = output_contact;
            if (contact.Email == null)
                contact.Email = new List<EmailDefinition>();

            contact.Email.Add(
                new EmailDefinition
                {
                    LocationType = Location.Home,
                    EmailAddress = telephoneBase64
                });
        }

        /// <summary>
        /// Appends one phone with the given location and cell flag when the column yields a
        /// non-null value; Tel stays null until the first number is added.
        /// </summary>
        static void AddTelephone(ref string[] output, int index, VCardContent output_contact, Location location = Location.Home, bool isCell = false)
        {
            string telephoneBase64 = CsvParser.GetFieldOrNull(ref output, index);
            if (telephoneBase64 == null)
                return;

            VCardContent contact = output_contact;
            if (contact.Tel == null)
                contact.Tel = new List<TelDefinition>();

            contact.Tel.Add(
                new TelDefinition
                {
                    LocationType = location,
                    TelephoneNumber = telephoneBase64,
                    IsCell = isCell
                });
        }

        /// <summary>
        /// Builds the address from five columns and adds it only if at least one of street, city,
        /// region, postal code or country is non-blank.
        /// </summary>
        static void AddAddress(ref string[] output, int index_street, int index_city, int index_region, int index_postal_code, int index_country, VCardContent output_contact, Location location = Location.Home)
        {
            var adrDefinition = new AdrDefinition(
                string.Empty,
                DeliveryTypeGeo.None,
                DeliveryTypePhysical.None,
                string.Empty,
                CsvParser.GetFieldOrEmpty(ref output, index_city),
                location,
                string.Empty,
                CsvParser.GetFieldOrEmpty(ref output, index_postal_code),
                CsvParser.GetFieldOrEmpty(ref output, index_region),
                CsvParser.GetFieldOrEmpty(ref output, index_street),
                CsvParser.GetFieldOrEmpty(ref output, index_country)
                );

            // An all-blank address is discarded, so missing address columns never add an empty
            // entry to Adr.
            if (
                string.IsNullOrWhiteSpace(adrDefinition.StreetAddress) &&
                string.IsNullOrWhiteSpace(adrDefinition.Locality) &&
                string.IsNullOrWhiteSpace(adrDefinition.Region) &&
                string.IsNullOrWhiteSpace(adrDefinition.PostCode) &&
                string.IsNullOrWhiteSpace(adrDefinition.Country)
                )
                return;

            VCardContent contact = output_contact;
            if (contact.Adr == null)
                contact.Adr = new List<AdrDefinition>();

            contact.Adr.Add(adrDefinition);
        }

        /// <summary>
        /// Returns true when the text holds an odd number of quote characters, meaning a quoted
        /// field is still open at the end of the text.
        /// </summary>
        private static bool HasOpenQuote(string text)
        {
            int count = 0;
            foreach (char c in text)
            {
                if (c == '"')
                    count++;
            }
            return count % 2 != 0;
        }
    }
}
