/*
 * Holds settings for a PDF conversion: destination, page numbers and Bates numbering prefix.
 */
namespace was.droidtransfer.features.controls
{
    public class WebViewPDFConverterOptions
    {
        public string DestinationPath { get; set; }
        public bool IncludePageNumbers { get; set; }
        public bool UseBatesNumbering { get; set; }
        public string BatesNumberingPrefix { get; set; }
    }
}
