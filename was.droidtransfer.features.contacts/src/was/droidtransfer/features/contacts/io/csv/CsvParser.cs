/*
 * Splits one CSV line into fields with a single-pass quote state machine. It also reads split
 * fields by index, falling back to null or empty for out-of-range indexes.
 */
using System.Text;

namespace was.droidtransfer.features.contacts.io.csv {
    internal static class CsvParser {
        #region static methods

        public static String[] SplitFields(String data) {
            List<String> columns = new List<String>();
            StringBuilder column = new StringBuilder();
            Boolean quoted = false;
            Boolean escaped = false;
            for (Int32 i = 0; i < data.Length; i++) {
                Char value = data[i];
                if (value == '\"') {
                    // A quote opens quoting only as a field's first character; inside quotes, one
                    // quote sets escaped and a second appends a literal quote.
                    if (column.Length == 0 && quoted == false) {
                        quoted = true;
                    } else if (quoted) {
                        if (escaped == false) {
                            escaped = true;
                        } else if (escaped) {
                            escaped = false;
                            column.Append(value);
                        }
                    }
                } else if (value == ',' && (quoted == false || escaped == true)) {
                    quoted = false;
                    escaped = false;
                    columns.Add(column.ToString());
                    column.Clear();
                } else {
                    column.Append(value);
                }
            }
            // The last field has no trailing comma, so it is added here; an empty line yields one
            // empty field.
            columns.Add(column.ToString());
            return columns.ToArray();
        }
        public static String GetFieldOrNull(ref String[] array, Int32 index) {
            // Whitespace-only fields count as missing, unlike GetFieldOrEmpty.
            if (index <= -1 || (index >= array.Length || String.IsNullOrWhiteSpace(array[index]))) {
                return null;
            }
            return array[index];
        }
        public static String GetFieldOrEmpty(ref String[] array, Int32 index) {
            if (index <= -1 || index >= array.Length) {
                return String.Empty;
            }
            return array[index];
        }

        /// <summary>
        /// Returns true when the text holds an odd number of quote characters, meaning a quoted
        /// field is still open at the end of the text.
        /// </summary>
        public static bool HasOpenQuote(string text)
        {
            int count = 0;
            foreach (char c in text)
            {
                if (c == '"')
                    count++;
            }
            return count % 2 != 0;
        }
        #endregion
    }
}
