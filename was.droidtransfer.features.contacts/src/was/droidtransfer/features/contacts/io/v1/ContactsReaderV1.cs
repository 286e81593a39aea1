/*
 * Parses a block-structured contacts backup file into in-memory contacts, photos and groups, then
 * serves them as ContactDetail and ContactGroup objects. The base reader calls ParseBlockAsync
 * with a block's path, file position and length; that method loads the block into a DataStream and
 * routes it to the contact, photo or group parser. Each of those parsers reads a leading Int32 id,
 * then a run of tag, length and payload fields. A photo block is rejected unless its contact block
 * was parsed first, and a group keeps only member ids of contacts already parsed. The public read
 * methods take the shared _lock and convert from the three dictionaries; only the photo read goes
 * back to the file, where it seeks the shared stream and decrypts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.io;
using was.droidtransfer.features.contacts.io.data;
using was.android.connect.common.contact;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.contacts.io.v1;

internal sealed class ContactsReaderV1 : BackupReader, IContactReader, IDisposable
{
    /// <summary>
    /// Parsed contacts keyed by the id read at the start of each contact block. Photo and group
    /// parsing look contacts up here, so the order of blocks in the file matters.
    /// </summary>
    private readonly Dictionary<Int32, ContactBox> _contacts = new Dictionary<Int32, ContactBox>();
    /// <summary>
    /// Photo records keyed by the photo id read from each photo block, not by contact id. Each
    /// record also hangs off its contact's Photo property.
    /// </summary>
    private readonly Dictionary<Int32, ContactPhotoBox> _photos = new Dictionary<Int32, ContactPhotoBox>();
    /// <summary>
    /// Groups keyed by group id. Only groups that end up with at least one known member are stored
    /// here.
    /// </summary>
    private readonly Dictionary<Int32, ContactGroupBox> _groups = new Dictionary<Int32, ContactGroupBox>();

    public override Int32 VersionMajor => 1;

    /// <summary>
    /// Passes the file path, a table-looked-up value and a CryptoKey built from another looked-up
    /// value to the base reader. ReadContactPhotoAsync later decrypts through the base's
    /// _cryptoKey.
    /// </summary>
    public ContactsReaderV1(String path) : base(path, StringTable.Lookup(18562), new CryptoKey(StringTable.Lookup(18523), 0x00, 0x00, 0x00, 0x00))
    {
    }

    /// <summary>
    /// Dispatches one block by comparing its path with three looked-up names. Any other path is
    /// skipped by length, which keeps the underlying stream aligned on the next block.
    /// </summary>
    protected override async Task ParseBlockAsync(String path, Int64 position, Int32 length, CancellationToken cancellationToken)
    {
        // Stays null for skipped blocks, so the disposal check below only releases a buffer that
        // was actually read.
        DataStream data = null;
        if (path == StringTable.Lookup(18490))
        {
            // Reads exactly this block's bytes, so the parser's IsAtEnd loop stops at the block
            // boundary and not at the end of the file.
            data = await _stream.ReadDataAsync(length, cancellationToken);
            await ParseContactBoxAsync(position, length, data, cancellationToken);
        }
        else if (path == StringTable.Lookup(18481))
        {
            data = await _stream.ReadDataAsync(length, cancellationToken);
            await ParsePhotoBoxAsync(position, length, data, cancellationToken);
        }
        else if (path == StringTable.Lookup(18484))
        {
            data = await _stream.ReadDataAsync(length, cancellationToken);
            await ParseGroupBoxAsync(position, length, data, cancellationToken);
        }
        else
        {
            _stream.Skip(length);
        }
        if (data != null)
        {
            await data.DisposeAsync();
        }
    }

    /// <summary>
    /// Builds one ContactBox from a block laid out as an Int32 id followed by fields. Each field is
    /// a 4-byte tag, an Int32 length and that many bytes of payload.
    /// </summary>
    private async Task ParseContactBoxAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        Int32 id = await stream.ReadInt32Async(cancellationToken);
        ContactBox contact = new ContactBox(id, position, length);
        // A repeated contact id makes the whole file invalid rather than letting the later block
        // replace the earlier one. The check runs before any field is read.
        if (_contacts.ContainsKey(contact.Id))
        {
            throw new InvalidDataException(StringTable.Lookup(18918));
        }
        while (!stream.IsAtEnd)
        {
            // The third argument is the absolute file offset of the bytes being read: the block's
            // position plus the offset inside the block. For example, a block at 1000 read from
            // stream.Position 4 gives 1004.
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            // A zero or negative length means the field has no payload, so the loop moves straight
            // on to the next tag.
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(18882))
            {
                contact.DisplayName = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18873))
            {
                // Nested records get their own DataStream of exactly length bytes, so the
                // sub-parser's IsAtEnd loop cannot run into the next field.
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    // Reading the sub-stream has already advanced stream.Position by length, so
                    // subtracting length gives the record's start. For example, block 1000, tag
                    // and length read up to Position 12, a 20-byte record leaves Position 32, and
                    // 1000 + 32 - 20 = 1012.
                    contact.Organization = await ParseOrganizationAsync((Int32)(position + stream.Position) - length, length, datastream, cancellationToken);
                }
            }
            else if (tag == StringTable.Lookup(18876))
            {
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    // Phone numbers, emails, addresses and websites are appended, so a contact may
                    // carry any number of them. Organization and nickname are single values, and a
                    // later field overwrites an earlier one.
                    contact.PhoneNumbers.Add(await ParsePhoneNumberAsync((Int32)(position + stream.Position) - length, length, datastream, cancellationToken));
                }
            }
            else if (tag == StringTable.Lookup(18837))
            {
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    contact.EmailAddresses.Add(await ParseEmailAsync((Int32)(position + stream.Position) - length, length, datastream, cancellationToken));
                }
            }
            else if (tag == StringTable.Lookup(18818))
            {
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    contact.Addresses.Add(await ParseAddressAsync((Int32)(position + stream.Position) - length, length, datastream, cancellationToken));
                }
            }
            else if (tag == StringTable.Lookup(18809))
            {
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    contact.Websites.Add(await ParseWebsiteAsync((Int32)(position + stream.Position) - length, length, datastream, cancellationToken));
                }
            }
            else if (tag == StringTable.Lookup(18812))
            {
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    contact.Nickname = await ParseNicknameAsync((Int32)(position + stream.Position) - length, length, datastream, cancellationToken);
                }
            }
            else if (tag == StringTable.Lookup(18803))
            {
                contact.Note = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                // Unknown tags are skipped by their declared length, so fields the reader doesn't
                // know still leave the stream positioned on the next tag.
                stream.Skip(length);
            }
        }
        // The contact is stored only after all its fields parse. An exception partway through
        // leaves no entry for this id.
        _contacts[contact.Id] = contact;
    }

    /// <summary>
    /// Reads an Int32 label type first, then the same tag, length and payload fields as a contact.
    /// Position here is the record's absolute start, so position plus stream.Position stays an
    /// absolute file offset for string reads.
    /// </summary>
    private async Task<OrganizationBox> ParseOrganizationAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        OrganizationBox organization = new OrganizationBox(position, length);
        organization.LabelType = await stream.ReadInt32Async(cancellationToken);
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(19017))
            {
                organization.Label = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(19020))
            {
                organization.Company = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(19011))
            {
                organization.Department = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18968))
            {
                organization.JobDescription = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(19451))
            {
                organization.OfficeLocation = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(19454))
            {
                organization.Title = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                stream.Skip(length);
            }
        }
        return organization;
    }

    /// <summary>
    /// Same shape as the organization parser: a leading Int32 label type, then tagged string
    /// fields. Repeated tags overwrite, and unknown tags are skipped.
    /// </summary>
    private async Task<ContactAddressBox> ParseAddressAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        ContactAddressBox address = new ContactAddressBox(position, length);
        address.LabelType = await stream.ReadInt32Async(cancellationToken);
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(18475))
            {
                address.Label = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18478))
            {
                address.Street = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18469))
            {
                address.Neighborhood = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18456))
            {
                address.City = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18463))
            {
                address.Country = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18450))
            {
                address.Region = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18930))
            {
                address.PostCode = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18921))
            {
                address.FullAddress = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                stream.Skip(length);
            }
        }
        return address;
    }

    /// <summary>
    /// Reads a label type and then optional label and name strings. A record with neither field
    /// still yields a nickname carrying only its type.
    /// </summary>
    private async Task<ContactNicknameBox> ParseNicknameAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        ContactNicknameBox nickname = new ContactNicknameBox(position, length);
        nickname.LabelType = await stream.ReadInt32Async(cancellationToken);
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(18774))
            {
                nickname.Label = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18765))
            {
                nickname.Name = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                stream.Skip(length);
            }
        }
        return nickname;
    }

    /// <summary>
    /// Reads a label type and then tagged label and number strings. Any missing field is left unset
    /// on the returned box.
    /// </summary>
    private async Task<ContactPhoneNumberBox> ParsePhoneNumberAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        ContactPhoneNumberBox phoneNumber = new ContactPhoneNumberBox(position, length);
        phoneNumber.LabelType = await stream.ReadInt32Async(cancellationToken);
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(19141))
            {
                phoneNumber.Label = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(19128))
            {
                phoneNumber.Number = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                stream.Skip(length);
            }
        }
        return phoneNumber;
    }

    /// <summary>
    /// Reads a label type and then tagged label and address strings. Unknown tags are skipped by
    /// length.
    /// </summary>
    private async Task<ContactEmailBox> ParseEmailAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        ContactEmailBox email = new ContactEmailBox(position, length);
        email.LabelType = await stream.ReadInt32Async(cancellationToken);
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(22277))
            {
                email.Label = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(20719))
            {
                email.Address = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                stream.Skip(length);
            }
        }
        return email;
    }

    /// <summary>
    /// Reads a label type and then tagged label and URL strings. The URL lands in Url and is copied
    /// to WebSiteUrl during conversion.
    /// </summary>
    private async Task<ContactWebsiteBox> ParseWebsiteAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        ContactWebsiteBox webSite = new ContactWebsiteBox(position, length);
        webSite.LabelType = await stream.ReadInt32Async(cancellationToken);
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(19135))
            {
                webSite.Label = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(19091))
            {
                webSite.Url = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else
            {
                stream.Skip(length);
            }
        }
        return webSite;
    }

    /// <summary>
    /// Copies a parsed ContactBox into the ContactDetail shape returned to callers. Each LabelType
    /// becomes Type on the matching output object.
    /// </summary>
    private static ContactDetail ToContactDetail(ContactBox contact)
    {
        ContactDetail contactDetail = new ContactDetail
        {
            Id = contact.Id,
            DisplayName = contact.DisplayName,
            Note = contact.Note
        };
        // Nickname and Organization on the output are only assigned when the contact had that
        // record.
        if (contact.Nickname != null)
        {
            contactDetail.Nickname = new ContactNickname
            {
                Label = contact.Nickname.Label,
                Name = contact.Nickname.Name,
                Type = contact.Nickname.LabelType
            };
        }
        if (contact.Organization != null)
        {
            contactDetail.Organization = new ContactOrganization
            {
                Label = contact.Organization.Label,
                Company = contact.Organization.Company,
                Department = contact.Organization.Department,
                JobDescription = contact.Organization.JobDescription,
                OfficeLocation = contact.Organization.OfficeLocation,
                Title = contact.Organization.Title,
                Type = contact.Organization.LabelType
            };
        }
        // Each list on the output is created only when the contact has at least one entry. A
        // contact with no addresses, emails, phones or websites leaves those properties
        // unassigned.
        if (contact.Addresses.Count > 0)
        {
            contactDetail.Addresses = new List<ContactAddress>(contact.Addresses.Count);
            foreach (ContactAddressBox address in contact.Addresses)
            {
                contactDetail.Addresses.Add(new ContactAddress
                {
                    Label = address.Label,
                    City = address.City,
                    Country = address.Country,
                    FullAddress = address.FullAddress,
                    Neighborhood = address.Neighborhood,
                    PostCode = address.PostCode,
                    Region = address.Region,
                    Street = address.Street,
                    Type = address.LabelType
                });
            }
        }
        if (contact.EmailAddresses.Count > 0)
        {
            contactDetail.EMails = new List<ContactEmail>(contact.EmailAddresses.Count);
            foreach (ContactEmailBox email in contact.EmailAddresses)
            {
                contactDetail.EMails.Add(new ContactEmail
                {
                    Label = email.Label,
                    Address = email.Address,
                    Type = email.LabelType
                });
            }
        }
        if (contact.PhoneNumbers.Count > 0)
        {
            contactDetail.PhoneNumbers = new List<ContactPhone>();
            foreach (ContactPhoneNumberBox phoneNumber in contact.PhoneNumbers)
            {
                contactDetail.PhoneNumbers.Add(new ContactPhone
                {
                    Label = phoneNumber.Label,
                    Number = phoneNumber.Number,
                    Type = phoneNumber.LabelType
                });
            }
        }
        if (contact.Websites.Count > 0)
        {
            contactDetail.WebSites = new List<ContactWebsite>();
            foreach (ContactWebsiteBox webSite in contact.Websites)
            {
                contactDetail.WebSites.Add(new ContactWebsite
                {
                    Label = webSite.Label,
                    Type = webSite.LabelType,
                    WebSiteUrl = webSite.Url
                });
            }
        }
        // Only the photo's id is exposed here. The bytes are fetched separately through
        // ReadContactPhotoAsync.
        if (contact.Photo != null)
        {
            contactDetail.PhotoId = contact.Photo.Id;
        }
        return contactDetail;
    }

    /// <summary>
    /// A photo block holds four Int32 values in order: photo id, owning contact id, data offset and
    /// data size. The image bytes themselves live elsewhere in the file.
    /// </summary>
    private async Task ParsePhotoBoxAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        Int32 num = await stream.ReadInt32Async(cancellationToken);
        ContactPhotoBox contactPhotoBox = new ContactPhotoBox(num, position, length);
        if (_photos.ContainsKey(contactPhotoBox.Id))
        {
            throw new InvalidDataException(StringTable.Lookup(18752));
        }
        num = await stream.ReadInt32Async(cancellationToken);
        // The owning contact must already be in _contacts, so a photo block placed before its
        // contact block makes the file invalid.
        if (!_contacts.TryGetValue(num, out ContactBox contact))
        {
            throw new InvalidDataException(StringTable.Lookup(18722));
        }
        Int32 offset = await stream.ReadInt32Async(cancellationToken);
        // The photo data must start at or after the end of this block. For example, a block at
        // 1000 with length 16 requires an offset of at least 1016.
        if (offset < position + length)
        {
            throw new InvalidDataException(StringTable.Lookup(19192));
        }
        num = await stream.ReadInt32Async(cancellationToken);
        if (num <= 0)
        {
            throw new InvalidDataException(StringTable.Lookup(19175));
        }
        // Records where the photo bytes are and how many there are. Nothing is read now;
        // ReadContactPhotoAsync seeks to this offset later.
        contactPhotoBox.DataBox = new Box(StringTable.Lookup(19150), offset, num);
        contact.Photo = contactPhotoBox;
        _photos[contactPhotoBox.Id] = contactPhotoBox;
    }

    /// <summary>
    /// Parses a group block: an Int32 group id followed by tagged fields, one of which holds the
    /// member contact ids as raw bytes.
    /// </summary>
    private async Task ParseGroupBoxAsync(Int64 position, Int32 length, DataStream stream, CancellationToken cancellationToken)
    {
        Int32 id = await stream.ReadInt32Async(cancellationToken);
        ContactGroupBox contactGroup = new ContactGroupBox(id, position, length);
        if (_groups.ContainsKey(contactGroup.Id))
        {
            // Duplicate group ids are rejected even when the first group was never stored because
            // it had no members. That first group's id is simply absent from _groups.
            throw new InvalidDataException(StringTable.Lookup(18867));
        }
        while (!stream.IsAtEnd)
        {
            String tag = await ParseStringAsync(stream, 4, (Int32)(position + stream.Position), cancellationToken);
            if ((length = await stream.ReadInt32Async(cancellationToken)) <= 0)
            {
                continue;
            }
            if (tag == StringTable.Lookup(18824))
            {
                contactGroup.DisplayName = await ParseStringAsync(stream, length, (Int32)(position + stream.Position), cancellationToken);
            }
            else if (tag == StringTable.Lookup(18831))
            {
                using (DataStream datastream = await stream.ReadDataAsync(length, cancellationToken))
                {
                    // The offset handed on is the absolute start of the id bytes. The outer stream
                    // has already moved past them, so their length is subtracted back out.
                    contactGroup.ContactIds.AddRange(await ParseIdsAsync(datastream, (Int32)(position + (stream.Position - datastream.Length)), cancellationToken));
                }
            }
            else
            {
                stream.Skip(length);
            }
        }
        // Groups whose ids all failed to match a known contact are dropped rather than returned
        // empty.
        if (contactGroup.ContactIds.Count > 0)
        {
            _groups[contactGroup.Id] = contactGroup;
        }
    }

    /// <summary>
    /// Turns a packed array of Int32 ids into a set of ids that belong to already-parsed contacts.
    /// </summary>
    private async Task<IEnumerable<Int32>> ParseIdsAsync(DataStream stream, Int32 offset, CancellationToken cancellationToken)
    {
        if (stream.Length == 0L)
        {
            return Enumerable.Empty<Int32>();
        }
        // Reads the whole sub-stream as raw bytes through the base helper, which also receives the
        // bytes' absolute file offset.
        Byte[] idBytes = await ParseDataAsync(stream, (Int32)stream.Length, offset, cancellationToken);
        // Each id takes 4 bytes, so any remainder means a truncated or corrupt list. For example,
        // 12 bytes give three ids, while 13 bytes throw.
        if (idBytes.Length % 4 != 0)
        {
            throw new InvalidDataException(StringTable.Lookup(18806));
        }
        HashSet<Int32> ids = new HashSet<Int32>();
        for (Int32 i = 0; i < idBytes.Length / 4; i++)
        {
            // BitConverter reads in the machine's byte order. Ids with no parsed contact are
            // dropped silently, and the HashSet collapses repeats.
            Int32 id = BitConverter.ToInt32(idBytes, i * 4);
            if (_contacts.ContainsKey(id))
            {
                ids.Add(id);
            }
        }
        return ids;
    }

    /// <summary>
    /// Converts a stored group, widening each member id to Int64. IsVisible and IsDeleted are fixed
    /// constants for every group read from this file.
    /// </summary>
    private static ContactGroup ToContactGroup(ContactGroupBox group)
    {
        return new ContactGroup
        {
            Id = group.Id,
            Title = group.DisplayName,
            ContactIds = group.ContactIds.Select((Int32 id) => (Int64)id).ToList(),
            IsVisible = true,
            IsDeleted = false
        };
    }

    /// <summary>
    /// Takes _lock so lookups don't overlap other users of the shared reader state. A missing id
    /// raises ArgumentException, which the catch below tracks and rethrows like any other failure.
    /// </summary>
    public async Task<ContactDetail> ReadContactAsync(Int32 contactId, CancellationToken cancellationToken = default(CancellationToken))
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            return _contacts.TryGetValue(contactId, out var value) ? ToContactDetail(value) : throw new ArgumentException(StringTable.Lookup(18441), StringTable.Lookup(18924));
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);
            throw;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Returns a freshly converted ContactDetail for every parsed contact, in the dictionary's
    /// enumeration order.
    /// </summary>
    public async Task<List<ContactDetail>> ReadContactsAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            return _contacts.Values.Select(ToContactDetail).ToList();
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);
            throw;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Looks up _photos with the given id and returns null when there is no entry or no data
    /// location. Otherwise it reads and decrypts the bytes from the file.
    /// </summary>
    public async Task<Byte[]> ReadContactPhotoAsync(Int32 contactId, CancellationToken cancellationToken = default(CancellationToken))
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            if (!_photos.TryGetValue(contactId, out var value) || value.DataBox == null)
            {
                return null;
            }
            Byte[] photoData = new Byte[value.DataBox.Size];
            // Seeking moves the shared stream, which is why this runs under _lock.
            _stream.Position = value.DataBox.Position;
            await _stream.ReadAsync(photoData.AsMemory(0, value.DataBox.Size), cancellationToken);
            // Decryption receives the data's file offset as well as the bytes.
            _cryptoKey.Decrypt(ref photoData, (Int32)value.DataBox.Position);
            return photoData;
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);
            throw;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Returns every stored group, so each result has at least one member that matched a parsed
    /// contact.
    /// </summary>
    public async Task<List<ContactGroup>> ReadContactGroupsAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        await _lock.WaitAsync(cancellationToken);
        try
        {
            return _groups.Values.Select(ToContactGroup).ToList();
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);
            throw;
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Explicit interface members forward to the base reader's own version, device version and open
    /// logic.
    /// </summary>
    int IContactReader.VersionMinor => VersionMinor;

    int IContactReader.DeviceVersion => DeviceVersion;

    Task IContactReader.OpenAsync(CancellationToken cancellationToken)
    {
        return OpenAsync(cancellationToken);
    }
}
