/*
 * Creates writers and readers for contact backup files. ImportContactsAsync validates the path,
 * can refuse an existing file, builds a ContactBackupWriter for format 0 or 1, and writes the
 * header before returning it as an IContactWriter. ReadBackupAsync asks BackupFileValidator for
 * the file's major version, accepts only version 1 through ContactsReaderV1, and opens that reader
 * before returning it as an IContactReader.
 */
using was.droidtransfer.features.backup;
using was.droidtransfer.features.contacts.io.v1;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace was.droidtransfer.features.contacts.io
{
    internal static class ContactFileImport {
        /// <summary>
        /// Creates a writer for importing contacts into the given file.
        /// </summary>
        /// <returns>Contact writer</returns>
        public static async Task<IContactWriter> ImportContactsAsync(
            string? filePath, int maxContacts = 0, bool failIfExists = false, int fileFormat = 0,
            CancellationToken token = default) {
            // Validate input parameters
            if (string.IsNullOrWhiteSpace(filePath)) {
                throw new ArgumentNullException(
                    nameof(filePath),
                    "File path cannot be null or whitespace."
                );
            }

            if (failIfExists) {
                if (File.Exists(filePath)) {
                    throw new InvalidOperationException("File already exists at the specified path.");
                }
            }

            ContactBackupWriter writer;

            // Format values 0 and 1 both choose the same writer; any other value, for example 2,
            // throws ArgumentException before a writer is constructed.
            switch (fileFormat) {
                case 0:
                case 1:
                    writer = new ContactBackupWriter(filePath);
                    break;
                default:
                    throw new ArgumentException("Invalid version", nameof(fileFormat));
            }

            IContactWriter file = writer;
            // The header receives maxContacts, which defaults to 0, and is written here so the
            // caller gets back a writer whose header is already in place.
            await file.WriteHeaderAsync(maxContacts, token);

            return file;
        }

        /// <summary>
        /// Opens a contact backup file after checking its major file version.
        /// </summary>
        /// <param name="filePath">File path to backup file</param>
        /// <param name="token">Cancellation token for cancel operation support</param>
        /// <returns>Contact reader</returns>
        public static async Task<IContactReader> ReadBackupAsync(
            string filePath,
            CancellationToken token = default) {

            ContactsReaderV1 reader;
            var t = await BackupFileValidator.GetMajorFileVersionAsync(filePath, StringTable.Lookup(18575), token); 

            // Any major version other than 1, for example 2, ends in InvalidDataException, and no
            // reader is created.
            if (t == 1) { 
                reader = new ContactsReaderV1(filePath);
            }
            else {
                throw new InvalidDataException("invalid file or permission to read");
            }                      

            IContactReader backupFile = reader;
            // The reader is opened before it is returned, so callers receive it already opened.
            await backupFile.OpenAsync(token);

            return backupFile;
        }
    }
}
