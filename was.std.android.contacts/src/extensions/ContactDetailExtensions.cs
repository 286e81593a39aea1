/*
 * Converts a ContactDetail into a VCardContent. AsVCardContent copies the ids, photo, display name
 * and note directly and passes each other field to a private helper. HydrateName splits the
 * display name on spaces into family, given and additional names, and uses the Suffixes table to
 * find an honorific prefix and suffix. The address, phone, e-mail and URL helpers return null for
 * a null or empty input list, and the phone and e-mail helpers drop entries whose number or
 * address is blank. VCardContentExtensions.AsContactDetail in the same namespace performs the
 * reverse mapping, and its switches read back the location and flag choices made here.
 */
using was.android.connect.common.contact;
using was.std.android.contacts.data;

namespace was.std.android.contacts.extensions
{
    public static class ContactDetailExtensions
    {
        #region Private Readonly Fields

        /// <summary>
        /// Checked against the first and last components of a name of three or more parts; a match
        /// on the first is stored as an honorific prefix and on the last as an honorific suffix.
        /// </summary>
        private static readonly string[] Suffixes = [
                // Roman numerals
                "II",
                "III",
                "IV",
                "V",
                "VI",
                "VII",
                "VIII",
                "IX",
                "Senior",
                "Junior",
                "Jr",
                "Sr",
            ];

        #endregion Private Readonly Fields

        #region Public Methods

        /// <summary>
        /// ContactId and NameRawContactId both receive the same Id. On the way back,
        /// AsContactDetail reads ContactId and falls back to NameRawContactId only when ContactId
        /// is zero. Fn keeps the display name verbatim, while N holds its parsed parts. IsSimilarTo
        /// compares Fn, and HydrateAttributeName rebuilds a display name from N.
        /// </summary>
        public static VCardContent AsVCardContent(this ContactDetail contactDetail)
        {
            VCardContent vCardContent = new();
            vCardContent.ContactId = contactDetail.Id;
            vCardContent.NameRawContactId = contactDetail.Id;
            vCardContent.PhotoId = contactDetail.PhotoId;
            vCardContent.Fn = contactDetail.DisplayName;
            // N is parsed from the display name. For example, "John Paul Smith" gives given name
            // John, additional name Paul and family name Smith.
            vCardContent.N = ContactDetailExtensions.HydrateName(contactDetail.DisplayName);
            // Nickname is a ContactNickname, so this call resolves to the overload that returns a
            // one-element list.
            vCardContent.Nickname = ContactDetailExtensions.HydrateName(contactDetail.Nickname);
            vCardContent.Adr = ContactDetailExtensions.HydrateAddresses(contactDetail.Addresses);
            vCardContent.Tel = ContactDetailExtensions.HydratePhones(contactDetail.PhoneNumbers);
            vCardContent.Email = ContactDetailExtensions.HydrateEmails(contactDetail.EMails);
            // VCardContent carries a single URL string, so only the first non-blank website is
            // kept.
            vCardContent.UrlString = ContactDetailExtensions.HydrateUrl(contactDetail.WebSites);
            vCardContent.Note = contactDetail.Note;
            (string title, List<string>? organizaiton) = ContactDetailExtensions.HydrateOrganization(contactDetail.Organization);
            // The job title is kept in Role, as the CSV importer and exporters do.
            vCardContent.Role = title;
            vCardContent.Org = organizaiton;
            return vCardContent;
        }

        #endregion Public Methods

        #region Private Static Methods

        /// <summary>
        /// Splits only on the space character and drops empty entries, so runs of spaces do not
        /// create blank components. Tabs stay inside a component. NDefinition is built with the
        /// family name first and the given name second. One component, two components, and three or
        /// more each take a separate branch below.
        /// </summary>
        private static NDefinition HydrateName(string? displayName)
        {
            // A null, empty or whitespace-only display name yields the default NDefinition.
            if (string.IsNullOrWhiteSpace(displayName))
            {
                // there is no display in, so we cannot make up
                // any kind of name
                return default;
            }

            // Break up all the components of the name...
            // The language we use 'lastname firstname middlename'
            List<string> displayComponents =
                [.. displayName.Split(' ', StringSplitOptions.RemoveEmptyEntries)];

            if (displayComponents.Count == 0)
            {
                // there is no display in, so we cannot make up
                // any kind of name
                return default;
            }
            NDefinition nameDef;
            if (displayComponents.Count == 1)
            {
                // With a single component such as "Madonna", that component becomes the given name
                // and the family name is empty.
                nameDef = new NDefinition(string.Empty, displayComponents[0]);
            }
            else if (displayComponents.Count == 2)
            {
                // Two components are read in given-then-family order: "John Smith" gives family
                // name Smith and given name John.
                nameDef = new NDefinition(displayComponents[1], displayComponents[0]);
            }
            else
            {
                // more than two components, so we assume these additional
                // higher value components are before the first name
                int idxStart = 0;

                // Only component 0 is tested as a prefix. A match moves idxStart past it, so the
                // prefix is not taken as the given name. Example: "II John Smith" gives idxStart
                // 1, prefix II, given name John and family name Smith.
                bool HasPrefixIndicator = false;
                // Walk through of the first components of the name
                // and look for known suffixes
                foreach (string suffix in Suffixes)
                {
                    if (displayComponents[0].Equals(suffix, StringComparison.OrdinalIgnoreCase))
                    {
                        HasPrefixIndicator = true;
                        idxStart++;
                        break;
                    }
                }
                int idxEnd = displayComponents.Count - 1;
                // The last component is treated as a suffix only if, after removing it, the family
                // name still sits above idxStart. Example: "John Smith Jr" has idxEnd 2 and
                // idxStart 0; 1 > 0, so Jr is the suffix and Smith the family name. In "II Smith
                // Jr", idxStart is 1 and 1 > 1 fails, so Jr stays the family name.
                bool HasSuffixIndicator = idxEnd - 1 > idxStart
                    && Array.Exists(Suffixes, s => displayComponents[idxEnd].Equals(s, StringComparison.OrdinalIgnoreCase));
                if (HasSuffixIndicator)
                {
                    idxEnd--;
                }
                // The last component, or the one before a trailing suffix, is taken as the family
                // name and the component after any prefix as the given name.
                nameDef = new NDefinition(displayComponents[idxEnd], displayComponents[idxStart]);
                if (HasPrefixIndicator)
                {
                    // Component 0 is read only when the prefix test matched it, so this value
                    // equals a Suffixes entry apart from letter case.
                    nameDef.HonorificPrefixes = displayComponents[0];
                }
                if (HasSuffixIndicator)
                {
                    // When a suffix was found, idxEnd was moved back by one, so the suffix is the
                    // untouched last component.
                    nameDef.HonorificSuffixes = displayComponents[displayComponents.Count - 1];
                }
                // Components strictly between the given and family names become AdditionalNames,
                // joined by single spaces. Example: "Anna Maria Luisa Rossi" has idxStart 0 and
                // idxEnd 3, so GetRange(1, 2) gives "Maria Luisa".
                if (idxEnd - idxStart > 1)
                {
                    nameDef.AdditionalNames =
                        string.Join(' ', displayComponents.GetRange(idxStart + 1, idxEnd - (idxStart + 1)));
                }
            }
            return nameDef;
        }

        /// <summary>
        /// Returns null when the nickname or its Name is null. An empty or blank Name is still
        /// wrapped in a one-element list.
        /// </summary>
        private static List<string>? HydrateName(ContactNickname? nickname)
        {
            if (nickname?.Name == null)
            {
                return default;
            }
            return [nickname.Name];
        }

        /// <summary>
        /// Returns the title and a one-element company list. Either part is null when the
        /// organization, or that field of it, is null.
        /// </summary>
        private static (string? title, List<string>? organization) HydrateOrganization(ContactOrganization? organization)
        {
            return (
                organization?.Title,
                organization?.Company != null ? [organization.Company] : default);
        }

        /// <summary>
        /// Creates one AdrDefinition per address and skips none. Null text fields become empty
        /// strings, and every entry gets domestic postal delivery types.
        /// </summary>
        private static List<AdrDefinition>? HydrateAddresses(IList<ContactAddress>? addresses)
        {
            if (addresses == null || addresses.Count == 0)
            {
                return default;
            }

            List<AdrDefinition> definitions = new List<AdrDefinition>();

            foreach (ContactAddress address in addresses)
            {
                var city = address.City ?? string.Empty;
                // Only the Work type is preserved; every other type, Other included, is written as
                // Home. So an Other address returns from the reverse mapping as Home.
                Location location = address.Type == (int)ContactAddressType.Work ? Location.Work : Location.Home;
                definitions.Add(
                    new AdrDefinition(
                        string.Empty,
                        DeliveryTypeGeo.Dom,
                        DeliveryTypePhysical.Postal,
                        string.Empty,
                        city,
                        location,
                        string.Empty,
                        address.PostCode ?? string.Empty,
                        address.Region ?? string.Empty,
                        address.Street ?? string.Empty,
                        address.Country ?? string.Empty));
            }

            return definitions;
        }

        /// <summary>
        /// Blank numbers are skipped, so an input made up only of blank numbers gives an empty list
        /// rather than null.
        /// </summary>
        private static List<TelDefinition>? HydratePhones(IList<ContactPhone>? phones)
        {
            if (phones == null || phones.Count == 0)
            {
                return default;
            }

            List<TelDefinition> definitions = new List<TelDefinition>();

            foreach (ContactPhone cp in phones)
            {
                if (string.IsNullOrWhiteSpace(cp.Number))
                {
                    continue;
                }

                TelDefinition telephone = new TelDefinition { TelephoneNumber = cp.Number! };
                // A null Type falls through to the default case.
                switch ((ContactPhoneType?)cp.Type)
                {
                    // CarWork and CompanyMain are written as plain work numbers, so the reverse
                    // mapping returns them as Work.
                    case ContactPhoneType.Work:
                    case ContactPhoneType.CarWork:
                    case ContactPhoneType.CompanyMain:
                        telephone.LocationType = Location.Work;
                        break;

                    case ContactPhoneType.Car:
                        telephone.LocationType = Location.Car;
                        break;

                    // OtherFax is written as a home fax, and the reverse mapping turns Home plus
                    // IsFax back into OtherFax.
                    case ContactPhoneType.OtherFax:
                        telephone.LocationType = Location.Home;
                        telephone.IsFax = true;
                        break;

                    case ContactPhoneType.WorkFax:
                        telephone.LocationType = Location.Work;
                        telephone.IsFax = true;
                        break;

                    case ContactPhoneType.Mobile:
                        telephone.LocationType = Location.Home;
                        telephone.IsCell = true;
                        break;

                    // MainNumber is written as a voice number without a location, which the
                    // reverse mapping turns back into MainNumber.
                    case ContactPhoneType.MainNumber:
                        telephone.LocationType = Location.None;
                        telephone.IsVoice = true;
                        break;

                    case ContactPhoneType.Pager:
                        telephone.LocationType = Location.Home;
                        telephone.IsPager = true;
                        break;

                    case ContactPhoneType.WorkMobile:
                        telephone.LocationType = Location.Work;
                        telephone.IsCell = true;
                        break;

                    case ContactPhoneType.WorkPager:
                        telephone.LocationType = Location.Work;
                        telephone.IsPager = true;
                        break;

                    // Home, Unknown and any type not listed above become a plain home number and
                    // come back as Home.
                    default:
                        telephone.LocationType = Location.Home;
                        break;
                }
                definitions.Add(telephone);
            }

            return definitions;
        }

        /// <summary>
        /// Blank addresses are skipped. Only the Work type maps to a work location; every other
        /// type is written as Home.
        /// </summary>
        private static List<EmailDefinition>? HydrateEmails(IList<ContactEmail>? emails)
        {
            if (emails == null || emails.Count == 0)
            {
                return default;
            }

            List<EmailDefinition> definitions = new List<EmailDefinition>();

            foreach (ContactEmail email in emails)
            {
                if (string.IsNullOrWhiteSpace(email.Address))
                {
                    continue;
                }
                definitions.Add(
                    new EmailDefinition
                    {
                        EmailAddress = email.Address,
                        LocationType = email.Type == (int)ContactEmailType.Work ? Location.Work : Location.Home
                    });
            }

            return definitions;
        }

        /// <summary>
        /// Returns the first non-blank URL in list order, or null when there is none. Later
        /// websites are not carried over.
        /// </summary>
        private static string? HydrateUrl(IList<ContactWebsite>? websites)
        {
            if (websites == null || websites.Count == 0)
            {
                return default;
            }
            foreach (ContactWebsite website in websites)
            {
                if (!string.IsNullOrWhiteSpace(website.WebSiteUrl))
                {
                    return website.WebSiteUrl;
                }
            }

            return null;
        }
        #endregion Private Static Methods
    }
}
