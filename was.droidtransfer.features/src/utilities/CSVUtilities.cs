/*
 * Prepares text for delimited output in two ways. FormatValue quotes a field only when it holds a
 * quote, comma or line break, doubling any inner quotes. EscapeValue always wraps the text in
 * quotes and turns inner quotes into &quot;. Both return an empty string for null, empty or
 * whitespace-only input.
 */
using System;

namespace was.droidtransfer.features.utilities
{

    public static class CSVUtilities
    {

        /// <summary>
        /// Example: a"b becomes "a""b" and x,y becomes "x,y". For a\r\nb, the value is quoted
        /// first, the \r is then dropped and the \n becomes Environment.NewLine.
        /// </summary>
        public static string FormatValue(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                string encodedValue = value;
    

                // Quote the field if it contains quotes, commas or line breaks
                encodedValue = encodedValue.Contains('"') ? "\"" + encodedValue.Replace("\"", "\"\"") + "\"" :
                       (encodedValue.Contains(',') || encodedValue.Contains('\n') || encodedValue.Contains('\r')) ? "\"" + encodedValue + "\"" :
                       encodedValue;

                // Cleanup control characters after everything else
                return encodedValue.Replace("\r", "").Replace("\n", Environment.NewLine);
            }

            return string.Empty;
        }

        public static string EscapeValue(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                string escapedValue = value;

                escapedValue = escapedValue.Contains('"') ? "\"" + escapedValue.Replace("\"", "&quot;") + "\"" : "\"" + escapedValue + "\"";
            
                return escapedValue;
            }

            return string.Empty;
        }
    }
}
