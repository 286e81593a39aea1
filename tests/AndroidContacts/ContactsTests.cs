using System.Text.Json;
using was.android.connect.common.contact;
using was.std.android.contacts.data;
using was.std.android.contacts.extensions;
using was.std.android.contacts.services;
using Xunit;

namespace Tests.AndroidContacts;

/// <summary>
/// The contacts library: the address book read from the stand-in phone. Its vCard writer and
/// reader are tested through the contacts feature's export and upload (Tests.Contacts).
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
                // One with a nickname too: its number and nickname go to Bob.
                new() { Id = 7, DisplayName = "Bob Adams", Nickname = new ContactNickname { Name = "Bobby" }, PhoneNumbers = [new ContactPhone { Number = "040 5678", Type = (int)ContactPhoneType.Home }] },
            ];
            File.WriteAllText(Path.Combine(folder.FullName, "contacts.json"), JsonSerializer.Serialize(phoneContacts));
            var client = await StandInPhone.ConnectAsync(folder.FullName);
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
            var bob = await ContactsService.GetContactWithAddressAsync("bob@example.org");
            Assert.Equal(("040 5678", "Bobby"), (Assert.Single(bob!.Tel).TelephoneNumber, Assert.Single(bob.Nickname)));
            Assert.Null(await ContactsService.GetContactWithAddressAsync("555 000 0000"));
        }
        finally
        {
            await ContactsService.ClearContactsAsync();
            folder.Delete(true);
        }
    }

    [Fact]
    public async Task AMainNumberComesBackAsAMainNumberThroughAVCard()
    {
        var contact = new ContactDetail
        {
            Id = 2,
            DisplayName = "Bob Adams",
            PhoneNumbers =
            [
                new ContactPhone { Number = "555 0100", Type = (int)ContactPhoneType.MainNumber },
                new ContactPhone { Number = "555 0101", Type = (int)ContactPhoneType.OtherFax },
            ],
        };

        var vCard = VCardWriter.CreateString(contact.AsVCardContent());
        var back = Assert.Single(await VCardReader.ReadAsync(vCard)).AsContactDetail();

        // The main number is written as a callable number, not as a fax, and comes back as it was.
        Assert.DoesNotContain("FAX", vCard.Split("\r\n").Single(line => line.EndsWith("555 0100")));
        Assert.Equal([("555 0100", (int)ContactPhoneType.MainNumber), ("555 0101", (int)ContactPhoneType.OtherFax)], back!.PhoneNumbers.Select(p => (p.Number, p.Type)));
    }

    [Fact]
    public async Task AVCardKeepsANoteOfSeveralLinesAndEachCategory()
    {
        var card = new ContactDetail { Id = 3, DisplayName = "Zoe Quinn", Note = "Gate code 4411\nRing twice" }.AsVCardContent();
        card.Categories = ["Family", "Work"];

        var back = Assert.Single(await VCardReader.ReadAsync(VCardWriter.CreateString(card)));

        Assert.Equal("Gate code 4411\nRing twice", back.Note);
        Assert.Equal(["Family", "Work"], back.Categories);
    }
}
