/*
 * Appends contact, photo and group records to a backup file as tagged blocks, each holding nested
 * boxes for its fields. The public Write methods take a shared lock, skip ids already written, and
 * call a private Insert method. That method seeks to the end, opens a block, adds up the sizes of
 * everything written inside it, closes the block, then updates the data size and flushes. Three id
 * sets kept across calls record what has been written, and photos and groups are accepted only for
 * contacts already in the contact set, so contacts must be written first. Insert methods log
 * failures and return false, while the public methods log and rethrow exceptions.
 */
using System.Text;
using was.android.connect.common.contact;
using was.azure.applicationinsights;
using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.io;

namespace was.droidtransfer.features.contacts.io.v1;

/// <summary>
/// Each instance writes to one file path and passes the format id and crypto key to BackupWriter,
/// which supplies the _lock, _stream and block helpers used below.
/// </summary>
internal class ContactBackupWriter(string filePath)
  : BackupWriter(filePath, FormatIdentifier, new CryptoKey("be679b1f5408f14c", 0x00, 0x00, 0x00, 0x00)), IContactWriter
{
  // The block format takes 4-character format ids and tags (BackupWriter, Box); the boxes use these tags too.
  internal const string FormatIdentifier = "Cont", ContactTag = "CONT", ImageTag = "IMAG", GroupTag = "GROU";

  /// <summary>
  /// Together with VersionMinor, this marks files from this writer as format 1.0.
  /// </summary>
  public override int VersionMajor => 1;

  public override int VersionMinor => 0;

  /// <summary>
  /// Contact ids written successfully; photo and group writes check this set so they refer only to
  /// contacts present in the file.
  /// </summary>
  private readonly SortedSet<int> _identifiersFromPartnerDevice = [];
  /// <summary>
  /// Photo ids already written, kept apart from contact ids so a photo id may equal a contact id.
  /// </summary>
  private readonly SortedSet<int> _identifiersInserted = [];
  /// <summary>
  /// Group ids already written, checked to skip repeated groups.
  /// </summary>
  private readonly SortedSet<int> _identifiersInsertedGroups = [];


  public async Task<bool> WriteContactAsync(ContactDetail data, CancellationToken cancellationToken = default) {
    // The lock is taken before the try, so the finally releases only a lock that was acquired;
    // cancellation while waiting throws without being tracked.
    await _lock.WaitAsync(cancellationToken);
    try {
      // Ids of zero or below collapse to 0 and are rejected; e.g. Id -3 gives localId 0 and the
      // method returns false.
      var localId = (int)(data.Id <= 0 ? 0 : data.Id);
      if (localId == 0)
        return false;
      // A repeated id reports success without writing a second block.
      if (_identifiersFromPartnerDevice.Contains(localId))
        return true;

      // The id is recorded only after a successful insert, so a failed contact can be retried with
      // the same id.
      if (await InsertContactAsync(data, localId, cancellationToken)) {
        _identifiersFromPartnerDevice.Add(localId);
        return true;
      }

      return false;
    } catch (Exception ex) {
      ApplicationInsights.TrackException(ex);
      throw;
    } finally {
      _lock.Release();
    }
  }


  private async ValueTask<bool> InsertContactAsync(ContactDetail data, int idOwnDevice, CancellationToken cancellationToken) {
    try {
      // Seeking to the end makes every record append after the existing blocks, wherever the
      // stream was left.
      _stream.SeekToEnd();
      (var blockId, var blockSize) = await BeginBlockAsync(ContactTag, cancellationToken);

      // blockSize adds up the return values of everything written inside the block, with helpers
      // that write nothing adding 0, and the total is handed to EndBlockAsync.
      blockSize += await _stream.WriteInt32Async(idOwnDevice, cancellationToken);
      blockSize += await WriteTextBoxAsync("NAME", data.DisplayName, cancellationToken);
      blockSize += await WriteNicknameAsync(data.Nickname, cancellationToken);
      blockSize += await WriteOrganizationAsync(data.Organization, cancellationToken);
      blockSize += await WriteTextBoxAsync("NOTE", data.Note, cancellationToken);

      // Null lists are skipped, and null entries inside them make the helpers return 0.
      if (data.Addresses is not null)
        foreach (var address in data.Addresses)
          blockSize += await WriteAddressAsync(address, cancellationToken);

      if (data.PhoneNumbers is not null)
        foreach (var phone in data.PhoneNumbers)
          blockSize += await WritePhonenumberAsync(phone, cancellationToken);

      if (data.EMails is not null)
        foreach (var email in data.EMails)
          blockSize += await WriteEmailAsync(email, cancellationToken);

      if (data.WebSites is not null)
        foreach (var website in data.WebSites)
          blockSize += await WriteWebsiteAsync(website, cancellationToken);

      await EndBlockAsync(blockId, blockSize, cancellationToken);

      // The data size is updated and the stream flushed after every record, not once at the end of
      // the file.
      await UpdateDataSizeAsync(cancellationToken);
      await _stream.FlushAsync(cancellationToken);
      return true;

    } catch (Exception ex) {
      // An exception is logged and turned into false, so WriteContactAsync does not record the id.
      ApplicationInsights.TrackException(ex);
      return false;
    }
  }


  public async Task<bool> WriteContactPhotoAsync(int id, byte[] data, int contactId, CancellationToken cancellationToken = default) {
    await _lock.WaitAsync(cancellationToken);
    try {
      // A photo needs bytes and a contact already written by WriteContactAsync; otherwise nothing
      // is written.
      if ((data.Length == 0) || (!_identifiersFromPartnerDevice.Contains(contactId)))
        return false;

      // Photos are deduplicated by their own id, not by the contact they belong to.
      if (_identifiersInserted.Contains(id))
        return true;

      if (await InsertContactPhotoAsync(id, data, contactId, cancellationToken)) {
        _identifiersInserted.Add(id);
        return true;
      }

      return false;
    } catch (Exception ex) {
      ApplicationInsights.TrackException(ex);
      throw;
    } finally {
      _lock.Release();
    }
  }


  private async ValueTask<bool> InsertContactPhotoAsync(int id, byte[] data, int contactId, CancellationToken cancellationToken) {
    try {
      if (data == null || data.Length == 0)
        return false;

      _stream.SeekToEnd();
      (var blockId, var blockSize) = await BeginBlockAsync(ImageTag, cancellationToken);

      blockSize += await _stream.WriteInt32Async(id, cancellationToken);
      blockSize += await _stream.WriteInt32Async(contactId, cancellationToken);
      // The stored offset is the position before this int and the length int are written, plus 16;
      // e.g. position 1000 stores 1016.
      blockSize += await _stream.WriteInt32Async((int)_stream.Position + 16, cancellationToken);
      blockSize += await _stream.WriteInt32Async(data.Length, cancellationToken);
      // The pixel bytes go into a PIXL box after the four integer fields.
      await WriteDataBoxAsync(data, "PIXL", cancellationToken);

      await EndBlockAsync(blockId, blockSize, cancellationToken);

      await UpdateDataSizeAsync(cancellationToken);
      await _stream.FlushAsync(cancellationToken);
      return true;

    } catch (Exception ex) {
      ApplicationInsights.TrackException(ex);
      return false;
    }
  }


  public async Task<bool> WriteContactGroupAsync(ContactGroup data, CancellationToken cancellationToken = default) {
    await _lock.WaitAsync(cancellationToken);
    try {
      // Groups follow the same id rules as contacts: ids of zero or below are rejected and
      // repeated ids return true.
      var localId = (int)(data.Id <= 0 ? 0 : data.Id);
      if (localId == 0)
        return false;
      if (_identifiersInsertedGroups.Contains(localId))
        return true;

      if (await InsertContactGroupAsync(data, localId, cancellationToken)) {
        _identifiersInsertedGroups.Add(localId);
        return true;
      }

      return false;
    } catch (Exception ex) {
      ApplicationInsights.TrackException(ex);
      throw;
    } finally {
      _lock.Release();
    }
  }


  private async ValueTask<bool> InsertContactGroupAsync(ContactGroup data, int idOwnDevice, CancellationToken cancellationToken) {
    try {
      // A group needs a non-blank title and at least one member id; otherwise it returns false and
      // writes no block.
      if (data == null || string.IsNullOrWhiteSpace(data.Title) || data.ContactIds == null || (data.ContactIds.Count == 0))
        return false;

      var contactIds = new List<int>();
      // Only members that fit in an int and were already written as contacts are kept; e.g. ids
      // {4, 7, 3000000000} with only 4 written keep [4].
      foreach (var contactId in data.ContactIds)
        if ((contactId <= int.MaxValue) && (_identifiersFromPartnerDevice.Contains((int)contactId)))
          contactIds.Add((int)contactId);

      // If filtering leaves no member, no block is written and the group id stays unrecorded, so
      // the group can be sent again after its contacts.
      if (contactIds.Count == 0)
        return false;

      _stream.SeekToEnd();
      (var blockId, var blockSize) = await BeginBlockAsync(GroupTag, cancellationToken);

      blockSize += await _stream.WriteInt32Async(idOwnDevice, cancellationToken);
      blockSize += await WriteTextBoxAsync("TITL", data.Title, cancellationToken);

      // Each id takes four bytes in BitConverter's machine byte order; e.g. two members give an
      // 8-byte CLST payload.
      var idListBuffer = new byte[contactIds.Count * 4];
      for (var i = 0; i < contactIds.Count; i++) {
        BitConverter.GetBytes(contactIds[i]).CopyTo(idListBuffer, i * 4);
      }
      blockSize += await WriteDataBoxAsync(idListBuffer, "CLST", cancellationToken);

      await EndBlockAsync(blockId, blockSize, cancellationToken);

      await UpdateDataSizeAsync(cancellationToken);
      await _stream.FlushAsync(cancellationToken);
      return true;

    } catch (Exception ex) {
      ApplicationInsights.TrackException(ex);
      return false;
    }
  }


  /// <summary>
  /// Explicit interface implementation that forwards to BackupWriter's header writer.
  /// </summary>
  Task IContactWriter.WriteHeaderAsync(int version, CancellationToken cancellationToken) {
    return base.WriteHeaderAsync(version, cancellationToken);
  }


  /// <summary>
  /// A nickname without a name writes nothing and adds 0 to the contact block.
  /// </summary>
  private async ValueTask<int> WriteNicknameAsync(ContactNickname? data, CancellationToken cancellationToken) {
    if (string.IsNullOrEmpty(data?.Name))
      return 0;

    (var blockId, var blockSize) = await BeginBlockAsync("NICK", cancellationToken);

    blockSize += await _stream.WriteInt32Async(data.Type, cancellationToken);
    blockSize += await WriteTextBoxAsync("LABL", data.Label, cancellationToken);
    blockSize += await WriteTextBoxAsync("NAME", data.Name, cancellationToken);

    // EndBlockAsync's result becomes this sub-block's contribution to the size of the enclosing
    // contact block.
    return await EndBlockAsync(blockId, blockSize, cancellationToken);
  }


  /// <summary>
  /// A phone entry without a number is skipped and contributes 0.
  /// </summary>
  private async ValueTask<int> WritePhonenumberAsync(ContactPhone? data, CancellationToken cancellationToken) {
    if (string.IsNullOrEmpty(data?.Number))
      return 0;

    (var blockId, var blockSize) = await BeginBlockAsync("PHON", cancellationToken);

    blockSize += await _stream.WriteInt32Async(data.Type, cancellationToken);
    blockSize += await WriteTextBoxAsync("LABL", data.Label, cancellationToken);
    blockSize += await WriteTextBoxAsync("NUMB", data.Number, cancellationToken);

    return await EndBlockAsync(blockId, blockSize, cancellationToken);
  }


  /// <summary>
  /// An email entry without an address is skipped and contributes 0.
  /// </summary>
  private async ValueTask<int> WriteEmailAsync(ContactEmail? data, CancellationToken cancellationToken) {
    if (string.IsNullOrEmpty(data?.Address))
      return 0;

    (var blockId, var blockSize) = await BeginBlockAsync("MAIL", cancellationToken);

    blockSize += await _stream.WriteInt32Async(data.Type, cancellationToken);
    blockSize += await WriteTextBoxAsync("LABL", data.Label, cancellationToken);
    blockSize += await WriteTextBoxAsync("MAIL", data.Address, cancellationToken);

    return await EndBlockAsync(blockId, blockSize, cancellationToken);
  }


  /// <summary>
  /// A website entry without a URL is skipped and contributes 0.
  /// </summary>
  private async ValueTask<int> WriteWebsiteAsync(ContactWebsite? data, CancellationToken cancellationToken) {
    if (string.IsNullOrEmpty(data?.WebSiteUrl))
      return 0;

    (var blockId, var blockSize) = await BeginBlockAsync("WEBS", cancellationToken);

    blockSize += await _stream.WriteInt32Async(data.Type, cancellationToken);
    blockSize += await WriteTextBoxAsync("LABL", data.Label, cancellationToken);
    blockSize += await WriteTextBoxAsync("URLA", data.WebSiteUrl, cancellationToken);

    return await EndBlockAsync(blockId, blockSize, cancellationToken);
  }


  /// <summary>
  /// Any non-null address is written, even when all of its text fields are empty.
  /// </summary>
  private async ValueTask<int> WriteAddressAsync(ContactAddress? data, CancellationToken cancellationToken) {
    if (data is null)
      return 0;

    (var blockId, var blockSize) = await BeginBlockAsync("ADRS", cancellationToken);

    blockSize += await _stream.WriteInt32Async(data.Type, cancellationToken);
    blockSize += await WriteTextBoxAsync("LABL", data.Label, cancellationToken);
    blockSize += await WriteTextBoxAsync("STRE", data.Street, cancellationToken);
    // The neighborhood is stored under the COUN tag while the country has its own CTRY tag, so
    // readers must keep these two apart.
    blockSize += await WriteTextBoxAsync("COUN", data.Neighborhood, cancellationToken);
    blockSize += await WriteTextBoxAsync("CITY", data.City, cancellationToken);
    blockSize += await WriteTextBoxAsync("RGIN", data.Region, cancellationToken);
    blockSize += await WriteTextBoxAsync("CTRY", data.Country, cancellationToken);
    blockSize += await WriteTextBoxAsync("ZIPC", data.PostCode, cancellationToken);
    blockSize += await WriteTextBoxAsync("FULL", data.FullAddress, cancellationToken);

    return await EndBlockAsync(blockId, blockSize, cancellationToken);
  }


  /// <summary>
  /// Any non-null organization is written, whatever its fields hold.
  /// </summary>
  private async ValueTask<int> WriteOrganizationAsync(ContactOrganization? data, CancellationToken cancellationToken) {
    if (data is null)
      return 0;

    (var blockId, var blockSize) = await BeginBlockAsync("ORGA", cancellationToken);

    blockSize += await _stream.WriteInt32Async(data.Type, cancellationToken);
    blockSize += await WriteTextBoxAsync("LABL", data.Label, cancellationToken);
    // The company name reuses the ORGA tag of the enclosing block.
    blockSize += await WriteTextBoxAsync("ORGA", data.Company, cancellationToken);
    blockSize += await WriteTextBoxAsync("DEPA", data.Department, cancellationToken);
    blockSize += await WriteTextBoxAsync("TITL", data.Title, cancellationToken);
    blockSize += await WriteTextBoxAsync("JOBD", data.JobDescription, cancellationToken);
    blockSize += await WriteTextBoxAsync("OLOC", data.OfficeLocation, cancellationToken);

    return await EndBlockAsync(blockId, blockSize, cancellationToken);
  }
}
