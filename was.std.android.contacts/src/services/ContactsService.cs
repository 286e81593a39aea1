/*
 * Loads contacts from an Android device through an AndroidClient, turns each into a VCardContent,
 * then filters, merges and sorts them. The results are kept in a static list and in two lookup
 * dictionaries, one keyed by contact ID and one by email address or normalized phone number.
 * Loading, clearing and the async lookups each take one shared SemaphoreSlim, so they run one at a
 * time. A separate loader turns a contact's picture bytes into a BitmapImage, fetching them from
 * the device when missing and storing them on the contact.
 */
namespace was.std.android.contacts.services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.UI.Xaml.Media.Imaging;
    using Windows.Storage.Streams;
    using was.android.communication.client;
    using was.android.connect.common;
    using was.android.connect.common.contact;
    using was.std.android.contacts.data;
    using was.std.android.contacts.extensions;

    public static class ContactsService
    {
        public static string DataLoadError { get; private set; }
        /// <summary>
        /// Returns a new list on each read, so callers cannot add to or remove from the stored
        /// list.
        /// </summary>
        public static List<VCardContent> Contacts => _contacts.ToList();
        public static bool HasContactsLoaded => _contacts.Count > 0;

        public static async Task<bool> LoadContactsFromDeviceAsync(AndroidClient androidClient)
        {
            try
            {
                // The semaphore is held for the whole load, so lookups and clears wait until the
                // indices are rebuilt; the finally block releases it on every return and exception
                // path.
                await _initSemph.WaitAsync();

                // Clearing before any request means a failed or cancelled load leaves the service
                // empty rather than holding the previous contacts.
                _contacts.Clear();
                _contactsByID.Clear();
                _contactsByAddress.Clear();

                var request = new AndroidRequest("GetContactsListRequest");
                // Asks for every contact's details in one response and waits up to ten minutes for
                // it.
                var reqMode = new RequestMode(default(RequestLevel), TimeSpan.FromMinutes(10));
                var reqTask = await androidClient.SendAsync(request, reqMode);
                if (null == reqTask) {
                    DataLoadError = "NoContactAvailable";
                    return false;
                }
                // If the bulk reply is not a List<ContactDetail>, the code fetches the plain
                // contact list and then requests each contact's details one at a time.
                if (reqTask.responseObject is not List<ContactDetail> data)
                {
                    var conReq = new AndroidRequest("GetContactDetailRequest");
                    var conTask = await androidClient.SendAsync(conReq, RequestMode.User);
                    if (null == conTask) {
                        DataLoadError = "NoContactAvailable";
                        return false;
                    }
                    if (conTask.responseObject is not List<Contact> conObject) {
                        DataLoadError = "NoContactAvailable";
                        return false;
                    }

                    data = new List<ContactDetail>();
                    foreach (var contact in conObject) {
                        // Contacts with ID 0 are skipped, and a detail reply that is null or of
                        // another type is dropped without failing the load.
                        if (contact.Id != 0) {
                            conReq = new AndroidRequest("GetContactDetailRequest", contact.Id);
                            conTask = await androidClient.SendAsync(conReq, RequestMode.User);
                            if (conTask?.responseObject is ContactDetail cd) {
                                data.Add(cd);
                            }
                        }
                    }
                }

                // An empty result still counts as success, and HasContactsLoaded stays false.
                if (data.Count == 0) return true;

                _contacts.AddRange(data.Select(cd => cd.AsVCardContent()));
                // Drops entries with neither a family nor a given name; whitespace-only names
                // count as missing.
                _contacts.RemoveAll(v => {
                    var vN = v.N;
                    return string.IsNullOrEmpty(vN.FamilyName?.Trim()) && string.IsNullOrEmpty(vN.GivenName?.Trim());
                });

                // Indexing comes last, so both dictionaries point at the merged and sorted
                // objects.
                ContactService.ProcessContacts(_contacts);
                ContactMerger.MergeDuplicates(_contacts);
                _contacts.Sort();
                BuildContactIndices();

                return true;
            }
            catch (OperationCanceledException)
            {
                // Cancellation returns false without setting DataLoadError, so any earlier message
                // stays in place.
                return false;
            }
            catch (Exception e)
            {
                DataLoadError = e.Message;
                return false;
            }
            finally
            {
                _initSemph.Release();
            }
        }

        /// <summary>
        /// Runs only while LoadContactsFromDeviceAsync holds the semaphore. A later contact with
        /// the same ID overwrites an earlier one. For each address, the first contact in sorted
        /// order keeps it.
        /// </summary>
        private static void BuildContactIndices()
        {
            foreach (var content in _contacts)
            {
                _contactsByID[content.ContactId] = content;

                if (content.Email is { } emailList)
                {
                    foreach (var email in emailList)
                    {
                        // Emails are stored as given, so the key is case-sensitive and must match
                        // the string passed to GetContactWithAddressAsync.
                        if (string.IsNullOrWhiteSpace(email.EmailAddress) || _contactsByAddress.ContainsKey(email.EmailAddress))
                            continue;
                        _contactsByAddress[email.EmailAddress] = content;
                    }
                }
                if (content.Tel is { } telList)
                {
                    foreach (var tel in telList)
                    {
                        // Phones are keyed by their last ten digits. For example, "+1 (555)
                        // 123-4567" becomes "15551234567", which is then trimmed to "5551234567".
                        var normalized = NormalizeNumberString(tel.TelephoneNumber);
                        if (!string.IsNullOrWhiteSpace(normalized) && !_contactsByAddress.ContainsKey(normalized))
                            _contactsByAddress[normalized] = content;
                    }
                }
            }
        }

        public static async Task ClearContactsAsync()
        {
            try
            {
                await _initSemph.WaitAsync();
                _contacts.Clear();
                _contactsByID.Clear();
                _contactsByAddress.Clear();
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
            finally
            {
                _initSemph.Release();
            }
        }

        public static async Task<VCardContent?> GetContactWithIdAsync(long id)
        {
            VCardContent? content = null;
            try
            {
                await _initSemph.WaitAsync();
                content = _contactsByID.GetValueOrDefault(id);
            }
            catch (OperationCanceledException) { content = null; }
            catch (Exception) { content = null; }
            finally
            {
                _initSemph.Release();
            }
            return content;
        }

        public static async Task<VCardContent?> GetContactWithAddressAsync(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
                return null;

            VCardContent? content = null;
            try
            {
                await _initSemph.WaitAsync();
                // An address containing '@' is looked up verbatim. Any other address is normalized
                // the same way phones were indexed.
                content = address.Contains('@') ? _contactsByAddress.GetValueOrDefault(address)
                    : _contactsByAddress.GetValueOrDefault(NormalizeNumberString(address));
            }
            catch (OperationCanceledException) { content = null; }
            catch (Exception) { content = null; }
            finally
            {
                _initSemph.Release();
            }
            return content;
        }

        public static bool NumberStringsAreEqual(string number, string comparison)
        {
            number = NormalizeNumberString(number);
            comparison = NormalizeNumberString(comparison);

            // Two numbers with no digits normalize to empty strings and are reported as unequal.
            if (number.Length > 0 && comparison.Length > 0)
            {
                return string.Equals(number, comparison);
            }
            return false;
        }

        public static string NormalizeNumberString(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                return string.Empty;
            var normalized = _nonDigitPattern.Replace(number, string.Empty);
            // Numbers with ten digits or fewer are kept whole, so "555-0100" becomes "5550100".
            return normalized.Length > 10 ? normalized[(normalized.Length - 10)..] : normalized;
        }

        /// <summary>
        /// An initial count of 1 lets only one caller at a time touch the list and dictionaries.
        /// </summary>
        static readonly SemaphoreSlim _initSemph = new (1);
        static readonly List<VCardContent> _contacts = [];
        static readonly Regex _nonDigitPattern = new (@"\D", RegexOptions.None);
        static readonly Dictionary<long, VCardContent> _contactsByID = [];
        static readonly Dictionary<string, VCardContent> _contactsByAddress = [];
    }

    internal static class ContactPhotoLoader
    {
        internal static async Task<BitmapImage?> LoadContactPhotoAsync(VCardContent contact, AndroidClient? androidClient = null)
        {
            // ID 0 returns null even when PictureData is present. A negative ID can still use
            // stored bytes but never triggers a fetch.
            if (contact.ContactId == 0) {
                return null;
            }

            var photoData = contact.PictureData;
            if (null == photoData || photoData.Length == 0) {
                if (androidClient == null || contact.ContactId <= 0) {
                    return null;
                }
                var reqd = new AndroidRequest("GetContactPhotoRequest", contact.ContactId);
                var photo = await androidClient.SendAsync(reqd, RequestMode.Optional);
                if (null == photo) {
                    return null;
                }
                if (null == photo.responseObject as byte[] || (photo.responseObject as byte[])?.Length == 0) {
                    return null;
                }
                photoData = photo.responseObject as byte[];
                // Stores the fetched bytes on the contact so later calls skip the device request.
                contact.PictureData = photoData;
            }

            var image = new BitmapImage();
            using var stream = new InMemoryRandomAccessStream();
            using var writer = new DataWriter(stream);
            writer.WriteBytes(photoData);
            await writer.StoreAsync();
            await writer.FlushAsync();
            // Detaching keeps the stream open when the writer is disposed. The stream is then
            // rewound to position 0, because writing left it at the end.
            writer.DetachStream();

            stream.Seek(0);
            await image.SetSourceAsync(stream);

            return image;
        }
    }
}
