/*
 * Turns a CSV contact export into a list of VCardContent objects. The first line is read as a
 * header, and each wanted column's position is resolved once by name. Every later record is then
 * split into fields and read by those positions. The three Add helpers share the record's field
 * array and the contact being built, and attach emails, phones and addresses only when a value is
 * present. Records whose resulting ContactName is blank are dropped, so the list can be shorter
 * than the number of rows.
 */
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

                // An empty file (ReadLineAsync returns null) or a blank first line yields an empty
                // list without reading further.
                if (line == null || string.IsNullOrWhiteSpace(line))
                    return new List<VCardContent>();

                // Only the header is lowercased; data fields keep their case. Array.IndexOf needs
                // an exact match and returns the first match, so a duplicated column name resolves
                // to its first position and a missing column gives -1, which is passed on to the
                // CsvParser getters unchanged.
                string[] header = CsvParser.SplitFields(line.ToLower());

                int firstNameIndex = Array.IndexOf(header, StringTable.Lookup(21123));
                int middleNameIndex = Array.IndexOf(header, StringTable.Lookup(21063));
                int lastNameIndex = Array.IndexOf(header, StringTable.Lookup(21043));
                int prefixIndex = Array.IndexOf(header, StringTable.Lookup(21037));
                int suffixIndex = Array.IndexOf(header, StringTable.Lookup(21022));
                int nicknameIndex = Array.IndexOf(header, StringTable.Lookup(21486));
                int email1Index = Array.IndexOf(header, StringTable.Lookup(21465));
                int email2Index = Array.IndexOf(header, StringTable.Lookup(21462));
                int email3Index = Array.IndexOf(header, StringTable.Lookup(21433));
                int homePhone1Index = Array.IndexOf(header, StringTable.Lookup(21416));
                int homePhone2Index = Array.IndexOf(header, StringTable.Lookup(21413));
                int businessPhone1Index = Array.IndexOf(header, StringTable.Lookup(21392));
                int businessPhone2Index = Array.IndexOf(header, StringTable.Lookup(21377));
                int mobilePhoneIndex = Array.IndexOf(header, StringTable.Lookup(21360));
                int otherPhoneIndex = Array.IndexOf(header, StringTable.Lookup(21359));
                int organization1TitleIndex = Array.IndexOf(header, StringTable.Lookup(21339));
                int organization1NameIndex = Array.IndexOf(header, StringTable.Lookup(21333));
                int address1StreetIndex = Array.IndexOf(header, StringTable.Lookup(21325));
                int address1CityIndex = Array.IndexOf(header, StringTable.Lookup(21309));
                int address1RegionIndex = Array.IndexOf(header, StringTable.Lookup(21294));
                int address1PostalCodeIndex = Array.IndexOf(header, StringTable.Lookup(21279));
                int address1CountryIndex = Array.IndexOf(header, StringTable.Lookup(21250));
                int address2StreetIndex = Array.IndexOf(header, StringTable.Lookup(23786));
                int address2CityIndex = Array.IndexOf(header, StringTable.Lookup(23782));
                int address2RegionIndex = Array.IndexOf(header, StringTable.Lookup(23760));
                int address2PostalCodeIndex = Array.IndexOf(header, StringTable.Lookup(23757));
                int address2CountryIndex = Array.IndexOf(header, StringTable.Lookup(23740));
                int address3StreetIndex = Array.IndexOf(header, StringTable.Lookup(23712));
                int address3CityIndex = Array.IndexOf(header, StringTable.Lookup(23711));
                int address3RegionIndex = Array.IndexOf(header, StringTable.Lookup(23636));
                int address3PostalCodeIndex = Array.IndexOf(header, StringTable.Lookup(23595));
                int address3CountryIndex = Array.IndexOf(header, StringTable.Lookup(23904));
                int website1Index = Array.IndexOf(header, StringTable.Lookup(23895));
                int noteIndex = Array.IndexOf(header, StringTable.Lookup(23865));
                // Every index above is fixed for the whole file, so each data row is read by
                // header position, not by its own content.
                var contacts = new List<VCardContent>();

                // The loop ends only through the EndOfStream check at the bottom. A null read at
                // the end of the file becomes an empty string and is skipped like any blank line,
                // and blank lines in the middle of the file are skipped rather than ending the
                // import.
                while (true)
                {
                    line = await reader.ReadLineAsync() ?? string.Empty;

                    // A quoted field may span several physical lines; keep reading until quotes balance.
                    while (CsvParser.HasOpenQuote(line) && !reader.EndOfStream)
                        line += "\n" + await reader.ReadLineAsync();

                    // Lines that are empty or whitespace after quote stitching produce no contact.
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // The same field array is handed by ref to every getter and helper for
                        // this record.
                        string[] fields = CsvParser.SplitFields(line);

                        // Name parts and optional text are read with different getters: last and
                        // first name go into the NDefinition constructor through GetFieldOrEmpty,
                        // while the other properties use GetFieldOrNull.
                        var contact = new VCardContent
                        {
                            N = new NDefinition(CsvParser.GetFieldOrEmpty(ref fields, lastNameIndex), CsvParser.GetFieldOrEmpty(ref fields, firstNameIndex))
                            {
                                AdditionalNames = CsvParser.GetFieldOrNull(ref fields, middleNameIndex),
                                HonorificPrefixes = CsvParser.GetFieldOrNull(ref fields, prefixIndex),
                                HonorificSuffixes = CsvParser.GetFieldOrNull(ref fields, suffixIndex),
                            },
                            Note = CsvParser.GetFieldOrNull(ref fields, noteIndex),
                            Role = CsvParser.GetFieldOrNull(ref fields, organization1TitleIndex),
                            UrlString = CsvParser.GetFieldOrNull(ref fields, website1Index),
                        };

                        string nickname = CsvParser.GetFieldOrNull(ref fields, nicknameIndex);
                        // The nickname list is created only when a value exists, so contacts
                        // without one keep Nickname null.
                        if (nickname != null)
                            contact.Nickname = new List<string> { nickname };

                        AddEmail(ref fields, email1Index, contact);
                        AddEmail(ref fields, email2Index, contact);
                        AddEmail(ref fields, email3Index, contact);

                        // Call order sets the order of the Tel list: home 1, home 2, business 1,
                        // business 2, mobile, other. Mobile is stored as Home with IsCell true.
                        // Other is stored as Home and not cell, so after import it looks the same
                        // as a home number.
                        AddTelephone(ref fields, homePhone1Index, contact, Location.Home, false);
                        AddTelephone(ref fields, homePhone2Index, contact, Location.Home, false);
                        AddTelephone(ref fields, businessPhone1Index, contact, Location.Work, false);
                        AddTelephone(ref fields, businessPhone2Index, contact, Location.Work, false);
                        AddTelephone(ref fields, mobilePhoneIndex, contact, Location.Home, true);
                        AddTelephone(ref fields, otherPhoneIndex, contact, Location.Home, false);

                        string organization = CsvParser.GetFieldOrNull(ref fields, organization1NameIndex);
                        if (organization != null)
                            contact.Org = new List<string> { organization };

                        // The first address group is tagged Work, and the second and third are
                        // tagged Home. Each group is added only if at least one of its five parts
                        // has text.
                        AddAddress(ref fields,
                            address1StreetIndex,
                            address1CityIndex,
                            address1RegionIndex,
                            address1PostalCodeIndex,
                            address1CountryIndex,
                            contact, Location.Work);

                        AddAddress(ref fields,
                            address2StreetIndex,
                            address2CityIndex,
                            address2RegionIndex,
                            address2PostalCodeIndex,
                            address2CountryIndex,
                            contact, Location.Home);

                        AddAddress(ref fields,
                            address3StreetIndex,
                            address3CityIndex,
                            address3RegionIndex,
                            address3PostalCodeIndex,
                            address3CountryIndex,
                            contact, Location.Home);


                        // ContactName comes from VCardContent. A row with, for example, only an
                        // email column filled is dropped here if that name comes out blank.
                        if (!string.IsNullOrWhiteSpace(contact.ContactName))
                            contacts.Add(contact);
                    }

                    // The end check runs after the record is processed, so a final line without a
                    // trailing newline is still imported.
                    if (reader.EndOfStream)
                        break;
                }

                return contacts;
            }
        }

        /// <summary>
        /// Every imported email is tagged Location.Home whatever its column. The Email list is
        /// created on the first value, so a contact with no email keeps Email null.
        /// </summary>
        static void AddEmail(ref string[] fields, int index, VCardContent contact)
        {
            string emailAddress = CsvParser.GetFieldOrNull(ref fields, index);
            if (emailAddress == null)
                return;

            if (contact.Email == null)
                contact.Email = new List<EmailDefinition>();

            contact.Email.Add(
                new EmailDefinition
                {
                    LocationType = Location.Home,
                    EmailAddress = emailAddress
                });
        }

        /// <summary>
        /// Uses the same lazy list creation as AddEmail: Tel stays null until a number is found.
        /// The location and cell flag are supplied by the caller for each column.
        /// </summary>
        static void AddTelephone(ref string[] fields, int index, VCardContent contact, Location location = Location.Home, bool isCell = false)
        {
            string telephoneNumber = CsvParser.GetFieldOrNull(ref fields, index);
            if (telephoneNumber == null)
                return;

            if (contact.Tel == null)
                contact.Tel = new List<TelDefinition>();

            contact.Tel.Add(
                new TelDefinition
                {
                    LocationType = location,
                    TelephoneNumber = telephoneNumber,
                    IsCell = isCell
                });
        }

        /// <summary>
        /// Builds a full AdrDefinition, filling the parts that have no CSV column with empty
        /// strings and None delivery types, then decides whether to keep it.
        /// </summary>
        static void AddAddress(ref string[] fields, int streetIndex, int cityIndex, int regionIndex, int postalCodeIndex, int countryIndex, VCardContent contact, Location location = Location.Home)
        {
            var adrDefinition = new AdrDefinition(
                string.Empty,
                DeliveryTypeGeo.None,
                DeliveryTypePhysical.None,
                string.Empty,
                CsvParser.GetFieldOrEmpty(ref fields, cityIndex),
                location,
                string.Empty,
                CsvParser.GetFieldOrEmpty(ref fields, postalCodeIndex),
                CsvParser.GetFieldOrEmpty(ref fields, regionIndex),
                CsvParser.GetFieldOrEmpty(ref fields, streetIndex),
                CsvParser.GetFieldOrEmpty(ref fields, countryIndex)
                );

            // The address is discarded when all five CSV-sourced parts are empty or whitespace.
            // For example, a row whose address 2 street, city, region, postcode and country cells
            // are all empty adds nothing for that group.
            if (
                string.IsNullOrWhiteSpace(adrDefinition.StreetAddress) &&
                string.IsNullOrWhiteSpace(adrDefinition.Locality) &&
                string.IsNullOrWhiteSpace(adrDefinition.Region) &&
                string.IsNullOrWhiteSpace(adrDefinition.PostCode) &&
                string.IsNullOrWhiteSpace(adrDefinition.Country)
                )
                return;

            // Adr is created only when a non-empty address is kept, so a contact with no addresses
            // keeps Adr null.
            if (contact.Adr == null)
                contact.Adr = new List<AdrDefinition>();

            contact.Adr.Add(adrDefinition);
        }
    }
}
