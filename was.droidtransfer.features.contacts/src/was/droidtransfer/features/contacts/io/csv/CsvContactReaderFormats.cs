using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.csv {
    /// <summary>
    /// The importers ReadContactsAsync hands a file to once its header names the format: the
    /// Google layout ("E-mail 1 - Value", "Organization 1 - Name", "Address 1 - Street"…) is read by
    /// VCardCsvImporter, the other layout by CsvContactReader2.
    /// </summary>
    internal static partial class CsvContactReader {
        private static Task<List<VCardContent>> ImportGoogleContactsAsync(String csvFilePath) =>
            VCardCsvImporter.ParseFileAsync(csvFilePath);

        private static async Task<List<VCardContent>> ImportSamsungContactsAsync(String csvFilePath) =>
            await CsvContactReader2.ReadContactsAsync(csvFilePath) ?? new List<VCardContent>();
    }
}
