/*
 * Turns a contact message's vCard text into readable lines on a text writer. Both methods read the
 * content, parse it with VCardReader and write each contact's name, then its non-blank phone
 * numbers and email addresses. ExportAsync formats each line through string resources and may also
 * save the raw vCard beside an HTML export, while ExportToWriterAsync writes the bare values.
 * Content that is empty or yields no contacts becomes one blank line, and content of any other
 * type writes nothing.
 */
using was.droidtransfer.features.extensions;
using was.droidtransfer.features.messaging.data;
using was.droidtransfer.features.utilities;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.messaging.export.exporting;

internal static class ContactContentWriter
{
    /// <summary>
    /// Writes nothing at all for non-contact content. The flush at the end runs only after the
    /// media file is saved, so in every other case the caller's writer may still hold buffered
    /// text.
    /// </summary>
    public static async Task ExportAsync(IMessageContent content, StreamWriter writer, MessagingExportOptions options, CancellationToken cancellationToken = default)
    {
        if (content.ContentType == MessageContentType.Contact)
        {
            // If the result is not a string, the as cast gives null, and the whitespace check
            // below turns that into a blank line rather than an exception.
            var contactMessageContent = (await content.GetContentAsync(2, cancellationToken) as string)!;

            if (string.IsNullOrWhiteSpace(contactMessageContent))
            {
                await writer.WriteLineAsync();
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var contacts = await VCardReader.ReadAsync(contactMessageContent);

            if (!contacts.Any())
            {
                await writer.WriteLineAsync();
                return;
            }

            foreach (var contact in contacts)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // Phone numbers and email addresses below share one format resource, so both kinds
                // of value take the same line style under this name line.
                await writer.WriteLineFormatAsync(StringResources.GetString(18618), contact.ContactName);

                if (contact.Tel != null)
                {
                    foreach (var telNumber in contact.Tel.Where(e => !string.IsNullOrWhiteSpace(e.TelephoneNumber)).Select(e => e.TelephoneNumber!))
                    {
                        await writer.WriteLineFormatAsync(StringResources.GetString(18807), telNumber);
                    }
                }

                if (contact.Email != null)
                {
                    foreach (var emailAddress in contact.Email.Where(e => !string.IsNullOrWhiteSpace(e.EmailAddress)).Select(e => e.EmailAddress!))
                    {
                        await writer.WriteLineFormatAsync(StringResources.GetString(18807), emailAddress);
                    }
                }
            }

            cancellationToken.ThrowIfCancellationRequested();

            // The raw card is saved as its own file only when all conditions hold: media is not
            // embedded, the export is HTML (the only format with a media folder), and an output
            // folder path is set. Otherwise only the lines above are written.
            if (!options.EmbedMedia && options.Format == MessagingExportFormat.HTML && !string.IsNullOrWhiteSpace(options.MediaExportPath))
            {
                // The name is built from the generator's output, two resource strings, and the
                // first contact's display name made file-safe by GetSafeFileName; other contacts
                // in the same card do not appear in it.
                var fileName = options.AttachmentNameGenerator.Generate() + StringResources.GetString(18815) + FileSystemUtilities.GetSafeFileName(contacts.First().DisplayName) + StringResources.GetString(18785);
                await File.WriteAllTextAsync(Path.Combine(options.MediaExportPath!, fileName), contactMessageContent, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                await writer.FlushAsync();
            }
        }
    }

    /// <summary>
    /// Reads, parses and handles empty input like ExportAsync, but writes each value as a bare line
    /// with no formatting and never saves a file.
    /// </summary>
    public static async Task ExportToWriterAsync(IMessageContent contactMessageContent, StreamWriter writer, CancellationToken cancellationToken = default)
    {
        if (contactMessageContent.ContentType == MessageContentType.Contact)
        {
            var contactMessageContent2 = (await contactMessageContent.GetContentAsync(2, cancellationToken) as string)!;

            if (string.IsNullOrWhiteSpace(contactMessageContent2))
            {
                await writer.WriteLineAsync();
                return;
            }

            cancellationToken.ThrowIfCancellationRequested();

            var contacts = await VCardReader.ReadAsync(contactMessageContent2);

            if (!contacts.Any())
            {
                await writer.WriteLineAsync();
                return;
            }

            foreach (var contact in contacts)
            {
                cancellationToken.ThrowIfCancellationRequested();

                // For a card with one contact named Ann holding one phone number, this writes two
                // lines: Ann, then the number.
                await writer.WriteLineAsync(contact.ContactName);

                if (contact.Tel != null)
                {
                    foreach (var telNumber in contact.Tel.Where(e => !string.IsNullOrWhiteSpace(e.TelephoneNumber)).Select(e => e.TelephoneNumber!))
                    {
                        await writer.WriteLineAsync(telNumber);
                    }
                }

                if (contact.Email != null)
                {
                    foreach (var emailAddress in contact.Email.Where(e => !string.IsNullOrWhiteSpace(e.EmailAddress)).Select(e => e.EmailAddress!))
                    {
                        await writer.WriteLineAsync(emailAddress);
                    }
                }
            }
        }
        else
        {
            // Returning here skips the final flush, as do the two blank-line returns above; only a
            // run that lists contacts reaches the flush.
            return;
        }

        // The check after the loop lets a cancellation that arrives after the last contact throw
        // before the flush runs.
        cancellationToken.ThrowIfCancellationRequested();

        await writer.FlushAsync();
    }
}
