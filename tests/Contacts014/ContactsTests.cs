using System.Text.Json;
using was.android.communication.client;
using was.android.connect.common.contact;
using was.std.android.contacts.data;
using was.std.android.contacts.extensions;
using was.std.android.contacts.services;
using Xunit;

namespace Tests.Contacts014;

/// <summary>
/// The contacts library: the address book read from the stand-in phone, and vCard files.
/// No contact here has a website: setting VCardContent.UrlString reads the hidden string table,
/// which throws on this machine.
/// </summary>
[Collection("StandInPhone")]
public class ContactsTests
{
    private static ContactDetail Anna() => new()
    {
        Id = 1,
        DisplayName = "Anna Maria Berg",
        Note = "Met at the fair",
        Nickname = new ContactNickname { Name = "Annie" },
        Organization = new ContactOrganization { Company = "Acme", Title = "Engineer" },
        PhoneNumbers =
        [
            new ContactPhone { Number = "+1 (555) 123-4567", Type = (int)ContactPhoneType.WorkMobile },
            // The same number in another form: dropped when the address book is loaded.
            new ContactPhone { Number = "555-123-4567", Type = (int)ContactPhoneType.Home },
        ],
        EMails = [new ContactEmail { Address = "anna@example.org", Type = (int)ContactEmailType.Work }],
        Addresses =
        [
            new ContactAddress { Street = "1 Main St", City = "Springfield", Region = "IL", PostCode = "62701", Country = "USA", Type = (int)ContactAddressType.Work }
        ],
    };

    [Fact]
    public async Task ContactsAreListedAndDetailedFromThePhone()
    {
        var folder = Directory.CreateTempSubdirectory("phone014-");
        var previous = Environment.GetEnvironmentVariable("STANDIN_PHONE_DIR");
        try
        {
            List<ContactDetail> phoneContacts =
            [
                new() { Id = 3, DisplayName = "Zed" },
                Anna(),
                new() { Id = 4, DisplayName = "  " },
                new() { Id = 5, DisplayName = "Bob Adams", EMails = [new ContactEmail { Address = "bob@example.org", Type = (int)ContactEmailType.Home }] },
                // A second entry under Anna's name is folded into hers.
                new() { Id = 6, DisplayName = "Anna Maria Berg", PhoneNumbers = [new ContactPhone { Number = "030 1234", Type = (int)ContactPhoneType.Work }] },
            ];
            File.WriteAllText(Path.Combine(folder.FullName, "contacts.json"), JsonSerializer.Serialize(phoneContacts));
            Environment.SetEnvironmentVariable("STANDIN_PHONE_DIR", folder.FullName);
            var client = new AndroidClient();
            Assert.True(await client.AttemptLoopbackConnect());
            VCardContent.DisplayNameOrder = VCardContent.SortOrder = VCardNameOrder.FirstThenLast;

            Assert.True(await ContactsService.LoadContactsFromDeviceAsync(client));

            // The nameless entry is dropped, the duplicate merged, the rest sorted by name.
            Assert.Equal(["Anna Maria Berg", "Bob Adams", "Zed"], ContactsService.Contacts.Select(c => c.DisplayName));
            var anna = ContactsService.Contacts[0];
            Assert.Equal(1, anna.ContactId);
            Assert.Equal(("Anna", "Maria", "Berg"), (anna.N.GivenName, anna.N.AdditionalNames, anna.N.FamilyName));
            Assert.Equal(["+1 (555) 123-4567", "030 1234"], anna.Tel.Select(t => t.TelephoneNumber));
            Assert.True(anna.Tel[0].IsCell);
            Assert.Equal([Location.Work, Location.Work], anna.Tel.Select(t => t.LocationType));
            Assert.Equal("anna@example.org", Assert.Single(anna.Email).EmailAddress);
            var address = Assert.Single(anna.Adr);
            Assert.Equal(("1 Main St", "Springfield", "IL", "62701", "USA", Location.Work),
                (address.StreetAddress, address.Locality, address.Region, address.PostCode, address.Country, address.LocationType));
            Assert.Equal(["Acme"], anna.Org);
            Assert.Equal("Engineer", anna.Role);
            Assert.Equal(["Annie"], anna.Nickname);
            Assert.Equal("Met at the fair", anna.Note);

            // Call logs and messages find a contact by any form of its number, or by e-mail.
            Assert.Same(anna, await ContactsService.GetContactWithAddressAsync("(555) 123 4567"));
            Assert.Equal("Bob Adams", (await ContactsService.GetContactWithAddressAsync("bob@example.org"))?.DisplayName);
            Assert.Null(await ContactsService.GetContactWithAddressAsync("555 000 0000"));
        }
        finally
        {
            await ContactsService.ClearContactsAsync();
            Environment.SetEnvironmentVariable("STANDIN_PHONE_DIR", previous);
            folder.Delete(true);
        }
    }

    [Fact]
    public async Task AVCardWrittenFromAContactReadsBack()
    {
        var path = Path.Combine(Path.GetTempPath(), $"contacts014-{Guid.NewGuid():N}.vcf");
        try
        {
            var anna = Anna().AsVCardContent();
            var zed = new ContactDetail { Id = 3, DisplayName = "Zed" }.AsVCardContent();
            await VCardWriter.WriteAsync(path, [anna, zed]);

            var cards = (await VCardReader.ReadFileAsync(path)).ToList();

            Assert.Equal(["Anna Maria Berg", "Zed"], cards.Select(c => c.Fn));
            var read = cards[0];
            Assert.Equal((anna.N.GivenName, "Maria", anna.N.FamilyName), (read.N.GivenName, read.N.AdditionalNames, read.N.FamilyName));
            Assert.Equal(anna.Tel, read.Tel);
            Assert.Equal(anna.Tel.Select(t => (t.LocationType, t.IsCell)), read.Tel.Select(t => (t.LocationType, t.IsCell)));
            Assert.Equal(anna.Email, read.Email);
            // Every address part comes back in its own place.
            Assert.Equal(anna.Adr, read.Adr);
            Assert.Equal(("IL", "62701", "USA"), (read.Adr[0].Region, read.Adr[0].PostCode, read.Adr[0].Country));
            Assert.Equal(anna.Nickname, read.Nickname);
            Assert.Equal(anna.Org, read.Org);
            Assert.Equal((anna.Role, anna.Note), (read.Role, read.Note));
            Assert.Null(read.Categories);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public async Task AVCardFromAnotherProgramBecomesAPhoneRecord()
    {
        const string vCard = "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Lee;Ann;;Dr.;\r\nFN:Dr. Ann Lee\r\n" +
            "TEL;TYPE=CELL,WORK:+44 20 7946 0000\r\nTEL;TYPE=FAX,HOME:020 7946 0001\r\n" +
            "EMAIL;TYPE=INTERNET,WORK:ann@example.org\r\nADR;TYPE=home:;;2 High St;London;;N1 9GU;UK\r\n" +
            "ORG:Example Ltd\r\nTITLE:Surgeon\r\nEND:VCARD\r\n";

        var record = (await VCardReader.ReadAsync(vCard)).Single().AsContactDetail()!;

        Assert.Equal("Dr. Ann Lee", record.DisplayName);
        Assert.Equal("ann@example.org", record.EMails.Single().Address);
        Assert.Equal([(int)ContactPhoneType.WorkMobile, (int)ContactPhoneType.OtherFax], record.PhoneNumbers.Select(p => p.Type));
        var address = record.Addresses.Single();
        Assert.Equal(("2 High St", "London", "N1 9GU", "UK", (int)ContactAddressType.Home),
            (address.Street, address.City, address.PostCode, address.Country, address.Type));
        Assert.Equal(("Example Ltd", "Surgeon"), (record.Organization.Company, record.Organization.Title));
    }
}
