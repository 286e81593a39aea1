/*
 * Checks the contacts feature's jobs against phone contacts held in a temporary folder's
 * contacts.json. Most tests build a Phone, load its contacts through ContactsService with
 * ListAsync, and then run one job on the listed VCardContent objects: per-contact vCard export,
 * Google or detailed CSV export, a block-format backup, or a vCard upload to the phone. Results
 * are checked by reading them back: vCards through VCardReader, CSV through Rows and Cell, the
 * backup through BlockLister, and uploads through Phone.Contacts. The two CSV import tests skip
 * the phone and feed CsvContactReader2 a temporary file.
 */
using System.Text.Json;
using was.android.communication.client;
using was.android.connect.common.contact;
using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.export;
using was.droidtransfer.features.contacts.io;
using was.droidtransfer.features.contacts.io.csv;
using was.droidtransfer.features.contacts.io.v1;
using was.droidtransfer.features.utilities;
using was.std.android.contacts.data;
using was.std.android.contacts.extensions;
using was.std.android.contacts.services;
using Xunit;

namespace Tests.Contacts;

/// <summary>
/// The contacts feature (was.droidtransfer.features.contacts) against the stand-in phone: the jobs ContactsFeaturePage starts.
/// No contact has a website, and names are shown first name first: the other paths read the
/// hidden string table, which throws on this machine.
/// </summary>
[Collection("StandInPhone")]
public class ContactsFeatureTests
{
    /// <summary>
    /// Anna has two phones and two e-mails, the most of any contact, which sets how many numbered
    /// e-mail columns the Google CSV gets. Bob's note holds a comma, which exercises CSV quoting.
    /// Zoe has only a mobile number and no e-mail, which leaves empty cells in her CSV row. Each
    /// Phone serializes this list afresh, so changes to the loaded VCardContent objects never reach
    /// it.
    /// </summary>
    private static readonly List<ContactDetail> PhoneContacts =
    [
        new()
        {
            Id = 1, DisplayName = "Anna Maria Berg", Nickname = new ContactNickname { Name = "Annie" },
            Organization = new ContactOrganization { Company = "Acme", Title = "Engineer" },
            PhoneNumbers = [new ContactPhone { Number = "555 0101", Type = (int)ContactPhoneType.Home }, new ContactPhone { Number = "555 0102", Type = (int)ContactPhoneType.Work }],
            EMails = [new ContactEmail { Address = "anna@example.org", Type = (int)ContactEmailType.Work }, new ContactEmail { Address = "annie@example.org", Type = (int)ContactEmailType.Home }],
            Addresses = [new ContactAddress { Street = "1 Main St", City = "Springfield", Region = "IL", PostCode = "62701", Country = "USA", Type = (int)ContactAddressType.Home }],
        },
        new() { Id = 5, DisplayName = "Bob Adams", Note = "Neighbour, plays chess", EMails = [new ContactEmail { Address = "bob@example.org", Type = (int)ContactEmailType.Home }] },
        new() { Id = 7, DisplayName = "Zoe Quinn", PhoneNumbers = [new ContactPhone { Number = "555 0199", Type = (int)ContactPhoneType.Mobile }] },
    ];

    /// <summary>A temporary stand-in phone holding the given contacts, connected to a new client.</summary>
    private sealed class Phone : IDisposable
    {
        /// <summary>
        /// The Folder initializer runs before this body, so the temporary folder already exists
        /// when contacts.json is written into it. The name orders are static on VCardContent, so
        /// every Phone sets them the same way for all tests.
        /// </summary>
        public Phone(List<ContactDetail> contacts)
        {
            File.WriteAllText(Path.Combine(Folder, "contacts.json"), JsonSerializer.Serialize(contacts));
            VCardContent.DisplayNameOrder = VCardContent.SortOrder = VCardNameOrder.FirstThenLast;
        }

        /// <summary>
        /// Each Phone gets its own new temporary folder, so tests never see each other's files.
        /// </summary>
        public string Folder { get; } = Directory.CreateTempSubdirectory("phone004-").FullName;
        /// <summary>
        /// Client is null until ListAsync runs, so the upload test lists first and only then passes
        /// Client on.
        /// </summary>
        public AndroidClient Client { get; private set; }

        /// <summary>
        /// Reads back what the phone holds now, including contacts an upload appended.
        /// Case-insensitive matching lets the properties bind whatever casing the file uses.
        /// </summary>
        public List<ContactDetail> Contacts() =>
            JsonSerializer.Deserialize<List<ContactDetail>>(File.ReadAllText(Path.Combine(Folder, "contacts.json")), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

        /// <summary>The phone's contacts as the feature page lists them.</summary>
        public async Task<List<VCardContent>> ListAsync()
        {
            // Every call connects a new client and replaces the one stored before.
            Client = await StandInPhone.ConnectAsync(Folder);
            // Loading must succeed before ContactsService.Contacts holds this phone's contacts;
            // that list is what the export and upload jobs receive.
            Assert.True(await ContactsService.LoadContactsFromDeviceAsync(Client));
            return ContactsService.Contacts;
        }

        /// <summary>
        /// Removes the whole folder, including any backup or upload.vcf a test wrote into it.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }

    /// <summary>
    /// Several contacts exported one vCard file each, named as VCardExportWorker names them with the
    /// overwrite setting off, its default (the worker reads the setting from WinRT's ApplicationData,
    /// which doesn't run here): a file already in the folder is kept.
    /// </summary>
    [Fact]
    public async Task SeveralContactsAreExportedAsOneVCardFileEachBesideExistingFiles()
    {
        using var phone = new Phone(PhoneContacts);
        var contacts = await phone.ListAsync();
        var folder = Directory.CreateTempSubdirectory("vcards-").FullName;
        try
        {
            // Takes the name Bob's vCard would get, so the export must choose another name rather
            // than overwrite it.
            File.WriteAllText(Path.Combine(folder, "Bob Adams.vcf"), "exported before");

            // Passing false to GetSafeSavePath keeps existing files, so a taken name gets a "-1"
            // suffix, as the next assertion shows for Bob.
            await VCardWriter.WriteMultipleAsync(folder, contacts, (directory, name) => FileSystemUtilities.GetSafeSavePath(directory, name, false));

            // The names are sorted because Directory.GetFiles returns them in no set order.
            Assert.Equal(["Anna Maria Berg.vcf", "Bob Adams-1.vcf", "Bob Adams.vcf", "Zoe Quinn.vcf"], Directory.GetFiles(folder).Select(Path.GetFileName).Order());
            Assert.Equal("exported before", File.ReadAllText(Path.Combine(folder, "Bob Adams.vcf")));
            // Reading Anna's file back shows each field survived the write: her name is split into
            // given and family parts, and her two phones keep their home and work kinds.
            var anna = Assert.Single(await VCardReader.ReadFileAsync(Path.Combine(folder, "Anna Maria Berg.vcf")));
            Assert.Equal(("Anna", "Berg"), (anna.N.GivenName, anna.N.FamilyName));
            Assert.Equal(["Annie"], anna.Nickname);
            Assert.Equal([("555 0101", Location.Home), ("555 0102", Location.Work)], anna.Tel.Select(t => (t.TelephoneNumber, t.LocationType)));
            Assert.Equal(["anna@example.org", "annie@example.org"], anna.Email.Select(e => e.EmailAddress));
            Assert.Equal(("Acme", "Engineer"), (Assert.Single(anna.Org), anna.Role));
            var address = Assert.Single(anna.Adr);
            Assert.Equal(("1 Main St", "Springfield", "IL", "62701", "USA"), (address.StreetAddress, address.Locality, address.Region, address.PostCode, address.Country));
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    /// <summary>Splits CSV text into rows of cells, each row as wide as the header.</summary>
    private static List<string[]> Rows(string csv)
    {
        // Lines are split on CRLF, and empty entries are dropped so a trailing line break adds no
        // row. Each line is then cut into cells by CsvParser.SplitFields.
        var rows = csv.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).Select(CsvParser.SplitFields).ToList();
        // Every row must be exactly as wide as the header, so a cell that is lost or split shows
        // up here.
        Assert.All(rows, row => Assert.Equal(rows[0].Length, row.Length));
        return rows;
    }

    /// <summary>
    /// The column is found by its header text. An unknown name gives index -1 and fails with an
    /// index exception rather than an empty cell.
    /// </summary>
    private static string Cell(List<string[]> rows, int row, string column) => rows[row][Array.IndexOf(rows[0], column)];

    [Fact]
    public async Task CsvExportInGoogleLayoutSizesColumnsToTheContacts()
    {
        using var phone = new Phone(PhoneContacts);
        var rows = Rows(ContactCsvExporter.BuildContactsCsv(await phone.ListAsync()));

        // One header row and three contact rows.
        Assert.Equal(4, rows.Count);
        // Anna's two e-mails are the most any contact has, so the columns stop at E-mail 2.
        Assert.Contains("E-mail 2 - Value", rows[0]);
        Assert.DoesNotContain("E-mail 3 - Value", rows[0]);
        Assert.Equal("Anna Maria Berg", Cell(rows, 1, "Name"));
        Assert.Equal(("Work", "anna@example.org"), (Cell(rows, 1, "E-mail 1 - Type"), Cell(rows, 1, "E-mail 1 - Value")));
        Assert.Equal(("Home", "IL", "USA"), (Cell(rows, 1, "Address 1 - Type"), Cell(rows, 1, "Address 1 - Region"), Cell(rows, 1, "Address 1 - Country")));
        Assert.Equal("Acme", Cell(rows, 1, "Organization 1 - Org"));
        // Bob's note contains a comma yet comes back as one cell, so it was quoted on write and
        // unquoted by SplitFields.
        Assert.Equal("Neighbour, plays chess", Cell(rows, 2, "Notes"));
        // Zoe has no e-mail, so her E-mail 1 cell is empty while her phone fills Phone 1.
        Assert.Equal(("", "555 0199"), (Cell(rows, 3, "E-mail 1 - Value"), Cell(rows, 3, "Phone 1 - Value")));
    }

    [Fact]
    public async Task CsvExportInDetailedLayoutPutsEachValueUnderItsHeader()
    {
        using var phone = new Phone(PhoneContacts);
        var rows = Rows(DetailedCsvExporter.BuildDetailedCsv(await phone.ListAsync()));

        Assert.Equal(4, rows.Count);
        Assert.Equal(("Anna", "Berg", "Annie"), (Cell(rows, 1, "Given Name"), Cell(rows, 1, "Family Name"), Cell(rows, 1, "Nickname")));
        // The detailed layout has one fixed column set per kind. Anna's home and work numbers land
        // under their own headers, and her Mobile column stays empty.
        Assert.Equal(("555 0101", "555 0102", ""), (Cell(rows, 1, "Home Phone - Value"), Cell(rows, 1, "Work Phone - Value"), Cell(rows, 1, "Mobile Phone - Value")));
        Assert.Equal(("Engineer", "Acme"), (Cell(rows, 1, "Role"), Cell(rows, 1, "Organization Name")));
        // Anna's only address is a home one, so the Work Address columns stay empty.
        Assert.Equal(("Springfield", "IL", ""), (Cell(rows, 1, "Home Address - City"), Cell(rows, 1, "Home Address - Region"), Cell(rows, 1, "Work Address - City")));
        Assert.Equal("Neighbour, plays chess", Cell(rows, 2, "Notes"));
        Assert.Equal("555 0199", Cell(rows, 3, "Mobile Phone - Value"));
    }

    /// <summary>
    /// Lists the top-level blocks of a contacts backup: type, the id each starts with and, for a
    /// contact, its first box (the name) read as ContactsReaderV1 reads a box: tag, length, text.
    /// </summary>
    private sealed class BlockLister(string path) : BackupReader(path, ContactBackupWriter.FormatIdentifier, new CryptoKey("be679b1f5408f14c", 0, 0, 0, 0))
    {
        /// <summary>
        /// Matches the major version that BackupFileValidator reports for this file.
        /// </summary>
        public override int VersionMajor => 1;
        /// <summary>
        /// Blocks are added in the order the file yields them, which the final assertion compares
        /// as a whole.
        /// </summary>
        public List<(string Type, int Id, string Box)> Blocks { get; } = [];

        protected override async Task ParseBlockAsync(string type, long position, int size, CancellationToken cancellationToken)
        {
            // The whole block is read into its own buffer, so the id and box reads that follow
            // cannot run past the block.
            using var data = await _stream.ReadDataAsync(size, cancellationToken);
            // Only CONT and IMAG blocks are read as starting with an Int32 id. Every other block
            // is listed with id 0, which is why PIXL and GROU show 0.
            var id = type is ContactBackupWriter.ContactTag or ContactBackupWriter.ImageTag ? await data.ReadInt32Async(cancellationToken) : 0;
            string box = null;
            if (type == ContactBackupWriter.ContactTag)
            {
                // The first four bytes are read as the box tag. The offset passed is the string's
                // position in the file: the block's start plus its position inside the block.
                box = await ParseStringAsync(data, 4, (int)(position + data.Position), cancellationToken);
                var length = await data.ReadInt32Async(cancellationToken);
                // The box's length precedes its text. Tag and text are joined with a space, which
                // gives "NAME Anna Maria Berg".
                box += " " + await ParseStringAsync(data, length, (int)(position + data.Position), cancellationToken);
            }
            // Non-contact blocks keep a null box.
            Blocks.Add((type, id, box));
        }
    }

    /// <summary>
    /// The backup the backup/restore page writes, in the block format of was.droidtransfer.features's BackupWriter. Reading
    /// it back for a restore goes through ContactsReaderV1, whose tags and key are hidden strings
    /// (they throw here), so the file is read back block by block through was.droidtransfer.features's BackupReader instead.
    /// </summary>
    [Fact]
    public async Task BackupHoldsEveryContactAndPhotoInFourCharacterBlocks()
    {
        using var phone = new Phone(PhoneContacts);
        var contacts = await phone.ListAsync();
        // Giving the first contact a photo makes the writer emit the IMAG and PIXL blocks. PhotoId
        // 11 comes back as the IMAG block's id.
        contacts[0].PhotoId = 11;
        contacts[0].PictureData = [1, 2, 3, 4, 5];
        var path = Path.Combine(phone.Folder, "Contacts.wscb");

        // The 34 passed here is read back as DeviceVersion. The using block ends the writer before
        // the file is checked or marked read-only.
        using (var writer = await ContactFileImport.ImportContactsAsync(path, 34))
        {
            foreach (var content in contacts)
            {
                Assert.True(await writer.WriteContactAsync(content.AsContactDetail()));
                // Only contacts with a photo id write a photo, and each photo is written right
                // after its contact. That order is why IMAG and PIXL follow Anna's CONT block.
                if (content.PhotoId != 0)
                    Assert.True(await writer.WriteContactPhotoAsync(content.PhotoId, content.PictureData, (int)content.ContactId));
            }
            // The group is written after all contacts, so GROU is the last block.
            Assert.True(await writer.WriteContactGroupAsync(new ContactGroup { Id = 2, Title = "Family", ContactIds = [1, 5] }));
        }

        // A backup marked read-only is still checked and read: both only read it.
        File.SetAttributes(path, FileAttributes.ReadOnly);
        Assert.Equal(1, await BackupFileValidator.GetMajorFileVersionAsync(path, ContactBackupWriter.FormatIdentifier));
        Assert.True(BackupFileValidator.IsFileValid(path, ContactBackupWriter.FormatIdentifier, out var versionMajor, out _));
        Assert.Equal(1, versionMajor);
        using var lister = new BlockLister(path);
        await lister.OpenAsync();
        Assert.Equal(34, lister.DeviceVersion);
        Assert.Equal([("CONT", 1, "NAME Anna Maria Berg"), ("IMAG", 11, null), ("PIXL", 0, null), ("CONT", 5, "NAME Bob Adams"), ("CONT", 7, "NAME Zoe Quinn"), ("GROU", 0, null)], lister.Blocks);
        // Clearing read-only lets Phone.Dispose delete the folder; a recursive delete fails on a
        // read-only file.
        File.SetAttributes(path, FileAttributes.Normal);
    }

    [Fact]
    public async Task ContactsFromAVCardFileAreCopiedToThePhoneUnlessAlreadyThere()
    {
        using var phone = new Phone(PhoneContacts);
        var onPhone = await phone.ListAsync();
        var file = Path.Combine(phone.Folder, "upload.vcf");
        // The first card repeats Anna with a number she already has. Carl's card carries combined
        // TYPE lists and an ADR whose fields run PO box, extended, street, locality, region,
        // postcode, country. Dora has only a note.
        File.WriteAllText(file,
            "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Berg;Anna;Maria;;\r\nFN:Anna Maria Berg\r\nTEL;TYPE=home:555 0101\r\nEND:VCARD\r\n" +
            "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Young;Carl;;Dr.;\r\nFN:Dr. Carl Young\r\nTEL;TYPE=CELL,WORK:555 0300\r\nTEL;TYPE=FAX,HOME:555 0301\r\n" +
            "EMAIL;TYPE=INTERNET,WORK:carl@example.org\r\nADR;TYPE=home:;;2 High St;London;;N1 9GU;UK\r\nORG:Example Ltd\r\nTITLE:Surgeon\r\nEND:VCARD\r\n" +
            "BEGIN:VCARD\r\nVERSION:3.0\r\nN:Lee;Dora;;;\r\nFN:Dora Lee\r\nNOTE:From the club\r\nEND:VCARD\r\n");
        var fromFile = (await VCardReader.ReadFileAsync(file)).ToList();
        var reported = new List<string>();

        // Passing the phone's current contacts lets the uploader recognise Anna as already
        // present.
        var added = await ContactsDeviceUploader.AddContactsAsync(phone.Client, fromFile, onPhone, c => reported.Add(c.DisplayName), CancellationToken.None);

        Assert.True(added);
        // The callback reports all three cards, Anna included, even though she is not added again.
        Assert.Equal(["Anna Maria Berg", "Dr. Carl Young", "Dora Lee"], reported);
        var now = phone.Contacts();
        // New contacts are appended after the existing ones, in file order, and Anna appears only
        // once.
        Assert.Equal(["Anna Maria Berg", "Bob Adams", "Zoe Quinn", "Dr. Carl Young", "Dora Lee"], now.Select(c => c.DisplayName));
        // Each vCard type is mapped onto the phone's own kinds.
        var carl = now[3];
        // CELL with WORK maps to WorkMobile, and FAX with HOME maps to OtherFax.
        Assert.Equal([("555 0300", (int)ContactPhoneType.WorkMobile), ("555 0301", (int)ContactPhoneType.OtherFax)], carl.PhoneNumbers.Select(p => (p.Number, p.Type)));
        Assert.Equal("carl@example.org", Assert.Single(carl.EMails).Address);
        var address = Assert.Single(carl.Addresses);
        // Region is not compared because Carl's ADR leaves it empty.
        Assert.Equal(("2 High St", "London", "N1 9GU", "UK", (int)ContactAddressType.Home), (address.Street, address.City, address.PostCode, address.Country, address.Type));
        Assert.Equal(("Example Ltd", "Surgeon"), (carl.Organization.Company, carl.Organization.Title));
        Assert.Equal("From the club", now[4].Note);
    }

    [Fact]
    public async Task CsvAddressColumnsLandInTheirAddressFields()
    {
        var file = Path.GetTempFileName();
        try
        {
            // The header uses lowercase vCard-style names with an "adr 1 - " prefix, including a
            // PO box column.
            File.WriteAllText(file, "fn,given-name,family-name,adr 1 - type,adr 1 - street,adr 1 - locality,adr 1 - region,adr 1 - postal,adr 1 - country,adr 1 - pobox\n" +
                "Ann Lee,Ann,Lee,work,5 High St,Leeds,West Yorkshire,LS1 4AB,UK,PO 9\n");

            // One data row gives exactly one contact.
            var contact = Assert.Single(await CsvContactReader2.ReadContactsAsync(file));

            var address = Assert.Single(contact.Adr);
            Assert.Equal(("5 High St", "Leeds", "West Yorkshire", "LS1 4AB", "UK", "PO 9", Location.Work),
                (address.StreetAddress, address.Locality, address.Region, address.PostCode, address.Country, address.PoBox, address.LocationType));
        }
        finally
        {
            // Path.GetTempFileName creates the file, so it is deleted even if reading fails.
            File.Delete(file);
        }
    }

    /// <summary>Rows as exports that quote every cell write them: empty cells, and a note over two lines.</summary>
    [Fact]
    public async Task CsvQuotedCellsStayInTheirColumns()
    {
        var file = Path.GetTempFileName();
        try
        {
            // Ann's note holds a line break inside its quotes, so the reader must keep quoted text
            // together across lines. The "" cells are quoted empties.
            File.WriteAllText(file, "fn,nickname,note,adr 1 - locality\n\"Ann Lee\",\"\",\"Met at the fair\nplays chess\",\"Leeds\"\n\"Bo Kim\",\"\",\"\",\"York\"\n");

            var contacts = await CsvContactReader2.ReadContactsAsync(file);

            // Bo's empty quoted note comes back as null, not as an empty string, while each town
            // stays in its own column.
            Assert.Equal([("Ann Lee", "Met at the fair\nplays chess", "Leeds"), ("Bo Kim", null, "York")],
                contacts.Select(c => (c.Fn, c.Note, Assert.Single(c.Adr).Locality)));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
