/*
 * Converts a VCardContent back into a ContactDetail and decides whether two vCards describe the
 * same person. AsContactDetail rebuilds the display name from the structured N parts. It maps
 * vCard locations and phone flags onto the numeric type codes and CommonResources labels, and
 * always gives the contact non-null phone, address, e-mail and website lists. IsSimilarTo requires
 * equal formatted names, then returns true on the first overlap it finds among nicknames,
 * organisations, note, phones, e-mails, street-and-postcode pairs and URL. IsEmpty, Matches and
 * SimplifyTelDefinition support that comparison.
 */
using System.Text.RegularExpressions;
using was.android.connect.common.contact;
using was.std.android.contacts.data;

namespace was.std.android.contacts.extensions
{
    public static class VCardContentExtensions
    {
        #region Private Properties

        /// <summary>
        /// Matches any single non-digit character. SimplifyTelDefinition removes every match, so
        /// only digits remain.
        /// </summary>
        private static readonly Regex NonDigits =
            new Regex(@"\D", RegexOptions.None);

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// The four list fields are always assigned a list, empty when the vCard has no values.
        /// Organization, Nickname and Note are assigned only when a value was found; otherwise they
        /// keep whatever ContactDetail sets them to. The method always returns the new object,
        /// never null.
        /// </summary>
        public static ContactDetail? AsContactDetail(this VCardContent vCardContent)
        {
            ContactDetail result = new ContactDetail
            {
                Id = vCardContent.ContactId != 0 ? vCardContent.ContactId : vCardContent.NameRawContactId,
                PhotoId = vCardContent.PhotoId,
                DisplayName =
                    VCardContentExtensions.HydrateAttributeName(vCardContent.N, vCardContent.Fn),
                PhoneNumbers =
                    VCardContentExtensions.HydrateVCardPhone(vCardContent.Tel),
                Addresses =
                    VCardContentExtensions.HydrateVCardAddresses(vCardContent.Adr),
                EMails =
                    VCardContentExtensions.HydrateVCardEmail(vCardContent.Email),
                WebSites = VCardContentExtensions.HydrateVCardUrl(vCardContent.UrlString)
            };
            // Role is passed as the company argument and Title as the title. The resulting Title
            // is the vCard Title, or Role when Title is null, which recovers the job title that
            // AsVCardContent stored in Role.
            ContactOrganization? organization =
                VCardContentExtensions.HydrateOrganization(
                    vCardContent.Role,
                    vCardContent.Title,
                    vCardContent.Org);
            if (organization is not null)
            {
                result.Organization = organization;
            }
            ContactNickname? nickname = VCardContentExtensions.HydrateNickname(vCardContent.Nickname);
            if (nickname is not null)
            {
                result.Nickname = nickname;
            }
            if (!string.IsNullOrWhiteSpace(vCardContent.Note))
            {
                result.Note = vCardContent.Note;
            }
            return result;
        }

        /// <summary>
        /// Formatted names that differ (ignoring case) rule out a match before anything else; two
        /// null names count as equal. After that, one overlapping value in any single field is
        /// enough to return true. The method returns false only when no field overlaps.
        /// </summary>
        public static bool IsSimilarTo(this VCardContent vCardContent, VCardContent other)
        {
            // could be an update with ContactDetail information from the remote
            if (!string.Equals(
                    vCardContent.Fn,
                    other.Fn,
                    StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // IsEmpty ignores N and Fn, so two cards holding only the same formatted name are
            // reported as similar here.
            if (vCardContent.IsEmpty() &&
                other.IsEmpty())
            {
                // be careful, actually this is very dangerous
                // we should at some point fix this algorithm to
                // only do this matching if there has been a
                // sufficient set of things to check
                return true;
            }

            // Nickname and organisation lists match when any entry of one equals any entry of the
            // other, ignoring case. A null list on either side never matches.
            if (VCardContentExtensions.Matches(
                vCardContent.Nickname,
                other.Nickname))
            {
                return true;
            }

            if (VCardContentExtensions.Matches(
                vCardContent.Org,
                other.Org))
            {
                return true;
            }

            // Notes only take part when present, so cards without notes do not match at this step.
            if (!string.IsNullOrWhiteSpace(vCardContent.Note) &&
                string.Equals(
                vCardContent.Note,
                other.Note,
                StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Phone numbers are compared after SimplifyTelDefinition, and OfType<string> drops the
            // nulls it returns for blank numbers. Example: "+44 20 7946 0000" gives 442079460000
            // and then 4420794600, while "020 7946 0000" gives 0207946000, so these two do not
            // match.
            if (VCardContentExtensions.Matches(
                        vCardContent.Tel?.Select(VCardContentExtensions.SimplifyTelDefinition).OfType<string>(),
                        other.Tel?.Select(VCardContentExtensions.SimplifyTelDefinition).OfType<string>()))
            {
                return true;
            }

            // E-mail addresses are compared as whole strings ignoring case; OfType<string> drops
            // null addresses.
            if (VCardContentExtensions.Matches(
                vCardContent.Email?.Select(vCard => vCard.EmailAddress).OfType<string>(),
                other.Email?.Select(vCard => vCard.EmailAddress).OfType<string>()))
            {
                return true;
            }

            // An address takes part only when both its street and postcode are non-blank. Each
            // address is reduced to "street postcode", so a different city or country does not
            // prevent a match.
            if (VCardContentExtensions.Matches(
                vCardContent.Adr?
                    .Where(vCard => !string.IsNullOrWhiteSpace(vCard.StreetAddress) &&
                                    !string.IsNullOrWhiteSpace(vCard.PostCode))
                    .Select(vCard => $"{vCard.StreetAddress} {vCard.PostCode}"),
                other.Adr?
                    .Where(vCard => !string.IsNullOrWhiteSpace(vCard.StreetAddress) &&
                                    !string.IsNullOrWhiteSpace(vCard.PostCode))
                    .Select(vCard => $"{vCard.StreetAddress} {vCard.PostCode}")))
            {
                return true;
            }

            // As with the note, a URL only takes part when present.
            if (!string.IsNullOrWhiteSpace(vCardContent.UrlString) &&
                string.Equals(
                vCardContent.UrlString,
                other.UrlString,
                StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when the nickname, organisation, address, e-mail and phone lists are null or empty,
        /// and the note and URL are blank. Names, role, title and photo are not examined, and a
        /// list holding only blank entries still counts as non-empty.
        /// </summary>
        public static bool IsEmpty(this VCardContent vCardContent)
        {
            return
                (vCardContent.Nickname == null || vCardContent.Nickname!.Count == 0) &&
                (vCardContent.Org == null || vCardContent.Org!.Count == 0) &&
                string.IsNullOrWhiteSpace(vCardContent.Note) &&
                (vCardContent.Adr == null || vCardContent.Adr!.Count == 0) &&
                (vCardContent.Email == null || vCardContent.Email!.Count == 0) &&
                (vCardContent.Tel == null || vCardContent.Tel!.Count == 0) &&
                string.IsNullOrWhiteSpace(vCardContent.UrlString);
        }

        #endregion Public Methods

        #region Private Static Methods

        /// <summary>
        /// Joins prefix, given name, additional names, family name and suffix with single spaces,
        /// trimming each part and skipping blank ones. The single local holds each part in turn.
        /// This is the order in which HydrateName splits names, so "Sr John Paul Smith Jr" is
        /// rebuilt unchanged. When every part is blank, the formatted name is returned, or the
        /// empty string if that is null.
        /// </summary>
        private static string HydrateAttributeName(NDefinition nameDef, string? displayName)
        {
            var familyName = nameDef.HonorificPrefixes?.Trim();
            List<string> fields = new List<string>();
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                fields.Add(familyName);
            }
            familyName = nameDef.GivenName?.Trim();
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                fields.Add(familyName);
            }
            familyName = nameDef.AdditionalNames?.Trim();
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                fields.Add(familyName);
            }
            familyName = nameDef.FamilyName?.Trim();
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                fields.Add(familyName);
            }
            familyName = nameDef.HonorificSuffixes?.Trim();
            if (!string.IsNullOrWhiteSpace(familyName))
            {
                fields.Add(familyName);
            }
            return fields.Count <= 0 ? displayName ?? string.Empty : string.Join(" ", fields);
        }

        /// <summary>
        /// Returns an empty list for null input. Home and Work keep their type and matching label;
        /// any other location becomes Other, which ContactDetailExtensions writes back as Home.
        /// </summary>
        private static List<ContactAddress> HydrateVCardAddresses(List<AdrDefinition>? adrDefinitions)
        {
            List<ContactAddress> addresses = [];
            if (adrDefinitions == null)
            {
                return addresses;
            }
            foreach (AdrDefinition adr in adrDefinitions)
            {
                ContactAddress android = new ContactAddress
                {
                    City = adr.Locality,
                    Country = adr.Country,
                    PostCode = adr.PostCode,
                    Region = adr.Region,
                    Street = adr.StreetAddress
                };
                switch (adr.LocationType)
                {
                    case Location.Home:
                        android.Type = (int)ContactAddressType.Home;
                        android.Label = CommonResources.Label_Home;
                        break;

                    case Location.Work:
                        android.Type = (int)ContactAddressType.Work;
                        android.Label = CommonResources.Label_Work;
                        break;

                    default:
                        android.Type = (int)ContactAddressType.Other;
                        android.Label = CommonResources.Label_Other;
                        break;
                }
                addresses.Add(android);
            }
            return addresses;
        }

        /// <summary>
        /// Every e-mail gets the Other label whatever its type. Only a Work location gives the Work
        /// type; all others become Home. Blank addresses are not filtered out here.
        /// </summary>
        private static List<ContactEmail> HydrateVCardEmail(List<EmailDefinition>? emailDefinitions)
        {
            List<ContactEmail> emails = [];
            if (emailDefinitions == null)
            {
                return emails;
            }
            foreach (EmailDefinition email in emailDefinitions)
            {
                emails.Add(
                    new ContactEmail
                    {
                        Address = email.EmailAddress,
                        Label = CommonResources.Label_Other,
                        Type = email.LocationType == Location.Work ? (int)ContactEmailType.Work : (int)ContactEmailType.Home
                    });
            }
            return emails;
        }

        /// <summary>
        /// Only the first list entry is used. A null list, an empty list or a blank first entry
        /// gives null, so AsContactDetail leaves Nickname as it was.
        /// </summary>
        private static ContactNickname? HydrateNickname(List<string>? nicknames)
        {
            // We ignore the second value as it represents the non-preferred name
            string? name = nicknames is not null ? nicknames.FirstOrDefault() : null;
            return name == null || string.IsNullOrWhiteSpace(name)
                ? null
                : new ContactNickname
                {
                    Name = name
                };
        }

        /// <summary>
        /// Returns null only when company and title are blank and the organisation list is null or
        /// empty. Company is taken from the first list entry alone and is left unset when that
        /// entry is blank. Title falls back to the company argument only when title is null, so a
        /// blank but non-null title is kept.
        /// </summary>
        private static ContactOrganization? HydrateOrganization(
            string? company,
            string? title,
            List<string>? organization)
        {
            if (string.IsNullOrWhiteSpace(company) && string.IsNullOrWhiteSpace(title) &&
                (organization is null || organization.Count == 0) )
            {
                return default;
            }
            ContactOrganization org = new ContactOrganization();
            // we store the client company name as the first element
            if (organization is not null)
            {
                var orgName = organization.FirstOrDefault();
                if (orgName != null && !string.IsNullOrWhiteSpace(orgName))
                {
                    org.Company = orgName;
                }
            }
            org.Title = title ?? company;
            return org;
        }

        /// <summary>
        /// Returns an empty list for null input, and blank numbers are kept. In the Home, Work and
        /// default cases the flags are checked in the order cell, fax, pager, so a number flagged
        /// as both cell and fax becomes a mobile.
        /// </summary>
        private static List<ContactPhone> HydrateVCardPhone(List<TelDefinition>? telDefinitions)
        {
            var numbers = new List<ContactPhone>();
            if (telDefinitions == null)
            {
                return numbers;
            }
            foreach (TelDefinition tel in telDefinitions)
            {
                ContactPhone android = new ContactPhone
                {
                    Number = tel.TelephoneNumber
                };

                switch (tel.LocationType)
                {
                    case Location.Home:
                        if (tel.IsCell)
                        {
                            android.Type = (int)ContactPhoneType.Mobile;
                            android.Label = CommonResources.Label_Mobile;
                        }
                        else if (tel.IsFax)
                        {
                            android.Type = (int)ContactPhoneType.OtherFax;
                            android.Label = CommonResources.Label_Fax;
                        }
                        else if (tel.IsPager)
                        {
                            android.Type = (int)ContactPhoneType.Pager;
                            android.Label = CommonResources.Label_Pager;
                        }
                        else
                        {
                            android.Type = (int)ContactPhoneType.Home;
                            android.Label = CommonResources.Label_Home;
                        }
                        break;

                    case Location.Work:
                        if (tel.IsCell)
                        {
                            android.Type = (int)ContactPhoneType.WorkMobile;
                            android.Label = CommonResources.Label_Mobile;
                        }
                        else if (tel.IsFax)
                        {
                            android.Type = (int)ContactPhoneType.WorkFax;
                            android.Label = CommonResources.Label_WorkFax;
                        }
                        else if (tel.IsPager)
                        {
                            android.Type = (int)ContactPhoneType.WorkPager;
                            android.Label = CommonResources.Label_Pager;
                        }
                        else
                        {
                            android.Type = (int)ContactPhoneType.Work;
                            android.Label = CommonResources.Label_Work;
                        }
                        break;

                    // Car numbers keep the Car type but get the Other label, and their cell, fax
                    // and pager flags are ignored.
                    case Location.Car:
                        android.Type = (int)ContactPhoneType.Car;
                        android.Label = CommonResources.Label_Other;
                        break;

                    // For None or any other location, the flags pick mobile, fax or pager as they
                    // do for Home. A plain number becomes MainNumber when IsVoice is set and
                    // Unknown otherwise, which inverts how ContactDetailExtensions writes
                    // MainNumber.
                    default:
                        if (tel.IsCell)
                        {
                            android.Type = (int)ContactPhoneType.Mobile;
                            android.Label = CommonResources.Label_Mobile;
                        }
                        else if (tel.IsFax)
                        {
                            android.Type = (int)ContactPhoneType.OtherFax;
                            android.Label = CommonResources.Label_Fax;
                        }
                        else if (tel.IsPager)
                        {
                            android.Type = (int)ContactPhoneType.Pager;
                            android.Label = CommonResources.Label_Pager;
                        }
                        else
                        {
                            android.Type = (int)(tel.IsVoice ? ContactPhoneType.MainNumber : ContactPhoneType.Unknown);
                            android.Label = CommonResources.Label_Other;
                        }
                        break;
                }
                numbers.Add(android);
            }
            return numbers;
        }

        /// <summary>
        /// Wraps a non-blank URL in a one-element list; a null or blank URL gives an empty list.
        /// </summary>
        private static List<ContactWebsite> HydrateVCardUrl(string? url)
        {
            List<ContactWebsite> websites = new List<ContactWebsite>();
            if (string.IsNullOrWhiteSpace(url))
            {
                return websites;
            }

            websites.Add(
                new ContactWebsite
                {
                    WebSiteUrl = url
                });

            return websites;
        }

        /// <summary>
        /// False when either side is null or empty. Otherwise returns true as soon as any element
        /// of the first equals any element of the second, ignoring case; in the worst case every
        /// pair is compared.
        /// </summary>
        private static bool Matches(IEnumerable<string>? this1, IEnumerable<string>? another)
        {
            if (this1 is null || another is null)
            {
                return false;
            }

            return this1.Any(a => another.Any(b => string.Equals(a, b, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Returns null for a null definition or a blank number. Otherwise strips every non-digit
        /// and keeps at most the first 10 digits, so digits after the tenth are ignored, while a
        /// leading country code shifts which digits are kept. Example: "(555) 123-4567 ext 89"
        /// gives 555123456789 and then 5551234567.
        /// </summary>
        private static string? SimplifyTelDefinition(TelDefinition? telDefinition)
        {
            var telephone = telDefinition?.TelephoneNumber;
            if (telDefinition == null || string.IsNullOrWhiteSpace(telephone))
            {
                return null;
            }

            var t2 = VCardContentExtensions.NonDigits.Replace(telephone, string.Empty);
            // some countries put prefixes in the middle of the number, which is why so many don't match
            if (t2.Length > 10)
            {
                t2 = t2[..10];
            }

            return t2;
        }

        #endregion Private Static Methods
    }
}
