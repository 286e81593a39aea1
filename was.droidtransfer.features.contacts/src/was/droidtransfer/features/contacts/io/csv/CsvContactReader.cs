/*
 * Reads only the header line of the CSV file, lower-cases and splits it, and passes the file path
 * to the Google or Samsung importer depending on which given-name column appears. An empty file,
 * or one with neither column, yields an empty list.
 */
using System.Linq;
using was.android.connect.common.contact;
using was.std.android.contacts.data;

namespace was.droidtransfer.features.contacts.io.csv {
    internal static partial class CsvContactReader {
        #region static methods

        public static async Task<List<VCardContent>> ReadContactsAsync(String csvFilePath) {
            String[] header;
            // The reader is closed before either importer is called with the path.
            using (StreamReader reader = new StreamReader(csvFilePath)) {
                String firstLine = await reader.ReadLineAsync();
                if (firstLine == null || string.IsNullOrWhiteSpace(firstLine)) {
                    return new List<VCardContent>();
                }
                header = CsvParser.SplitFields(firstLine.ToLower());
            }
            // Google is checked first, so a header holding both column names goes to the Google
            // importer.
            if (header.Contains("givenname")) {
                return await ImportGoogleContactsAsync(csvFilePath);
            } else if (header.Contains("en_given name")) {
                return await ImportSamsungContactsAsync(csvFilePath);
            }
            return new List<VCardContent>();
        }
        #endregion
    }
}
