/*
 * Declares both sides of a versioned contact stream, and both are disposable. The reader opens a
 * source and returns contact details one at a time by id or as a list, a photo by contact id, and
 * the groups. The writer takes a header carrying a device version, then contacts, photos keyed by
 * contact id, and groups, and each of these writes returns a bool.
 */
using was.android.connect.common;
using was.android.connect.common.contact;
using was.android.connect.common.files;

namespace was.droidtransfer.features.contacts.io;

internal interface IContactReader : IDisposable
{
    #region properties

    public int VersionMajor
    {
        get;
    }

    public int VersionMinor
    {
        get;
    }

    public int DeviceVersion
    {
        get;
    }

    #endregion

    #region methods

    public Task OpenAsync(CancellationToken ct = default);

    public Task<ContactDetail> ReadContactAsync(int id, CancellationToken ct = default);

    public Task<List<ContactDetail>> ReadContactsAsync(CancellationToken ct = default);

    /// <summary>
    /// The result type allows null, so callers must handle a contact for which no photo bytes come
    /// back.
    /// </summary>
    public Task<byte[]?> ReadContactPhotoAsync(int id, CancellationToken ct = default);

    public Task<List<ContactGroup>> ReadContactGroupsAsync(CancellationToken ct = default);

    #endregion
}

internal interface IContactWriter : IDisposable
{
    #region properties

    public int VersionMajor
    {
        get;
    }

    public int VersionMinor
    {
        get;
    }

    #endregion

    #region methods

    public Task WriteHeaderAsync(int deviceVersion, CancellationToken ct = default);

    public Task<bool> WriteContactAsync(ContactDetail contactDetail, CancellationToken ct = default);

    public Task<bool> WriteContactPhotoAsync(int contactId, byte[] bytes, int length, CancellationToken ct = default);

    public Task<bool> WriteContactGroupAsync(ContactGroup contactGroup, CancellationToken ct = default);

    #endregion
}
