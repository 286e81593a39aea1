using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.contact;
using was.std.android.contacts.data;
using was.std.android.contacts.extensions;

namespace was.droidtransfer.features.contacts.io;

/// <summary>
/// Copies contacts to the connected device: the step the restore (ContactsBackupRestorePage) and
/// the upload (ContactsUploadPage) share.
/// </summary>
internal static class ContactsDeviceUploader
{
    /// <summary>Device request adding one contact (a ContactDetail); the device answers with the new id as a long.</summary>
    internal const string AddContactRequest = "com0c6b086745d085122ecd966eb70a67";

    /// <summary>Device request setting a contact's picture: the contact's id (long) and the picture bytes.</summary>
    internal const string SetContactPictureRequest = "me15c4994c082c41328a99d67c479d31";

    /// <summary>
    /// Sends each contact to the device, skipping those similar to one already there, and its
    /// picture once the device has created it. <paramref name="onContact"/> is told of every
    /// contact before it is checked, skipped ones included. Cancelling stops the loop without
    /// throwing. Returns true when at least one contact was created on the device.
    /// </summary>
    internal static async Task<bool> AddContactsAsync(AndroidClient androidClient, IEnumerable<VCardContent> contacts,
        IEnumerable<VCardContent> existingContacts, Action<ContactDetail> onContact, CancellationToken cancellationToken)
    {
        bool success = false;

        foreach (var content in contacts)
        {
            if (cancellationToken.IsCancellationRequested)
                break;

            var contact = content.AsContactDetail();

            onContact?.Invoke(contact);

            bool containsContact = false;
            // Each new contact is compared against every existing one, so the cost is the product
            // of both counts; a single match skips it.
            foreach (var oldContent in existingContacts)
            {
                if (cancellationToken.IsCancellationRequested)
                    break;
                if (content.IsSimilarTo(oldContent))
                {
                    containsContact = true;
                    break;
                }
            }

            // Skipped duplicates do not set success, so copying only duplicates reports false.
            if (containsContact)
                continue;

            if (cancellationToken.IsCancellationRequested)
                break;

            var response = await androidClient.SendAsync(new AndroidRequest(AddContactRequest, new object[] { contact }));

            // Only a long response counts as a created contact; any other or null response leaves
            // it uncreated and sends no photo.
            if (response?.responseObject is long contactId)
            {
                success = true;

                if (content.PictureData != null && content.PictureData.Length > 0)
                    await androidClient.SendAsync(new AndroidRequest(SetContactPictureRequest, new object[] { contactId, content.PictureData }));
            }
        }

        return success;
    }
}
