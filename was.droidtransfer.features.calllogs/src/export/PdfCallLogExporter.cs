/*
 * Produces a PDF in two steps: the call log is first written as HTML to a fixed temporary file,
 * then a WebView-based converter control renders that file to the destination. The caller must
 * assign PdfConverter before calling ExportAsync; without it the export returns false at once.
 */
using was.droidtransfer.features.controls;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace was.droidtransfer.features.calllogs.export
{
    class PdfCallLogExporter : ICallLogExporter
    {
        private WebViewPDFConverterUserControl webViewPDFConverterUserControl = null;

        public string FileExtension
        {
            get
            {
                return ".pdf";
            }
        }
        public WebViewPDFConverterUserControl PdfConverter
        {
            get
            {
                return webViewPDFConverterUserControl;
            }
            set
            {
                webViewPDFConverterUserControl = value;
            }
        }
        /// <summary>
        /// Any leftover temporary file is deleted first, so an earlier export's page cannot be
        /// converted. If the HTML step fails, the converter is not called and false is returned.
        /// </summary>
        public async Task<bool> ExportAsync(was.droidtransfer.features.calllogs.data.CallLog fullData, string fileName, CallLogExportOptions fileOption)
        {
            var converter = PdfConverter;
            if (converter==null)
            {
                return false;
            }
            string temporaryHTMLFile = Path.Combine(ApplicationData.Current.TemporaryFolder.Path, "tempcalllog.html");
            if (File.Exists(temporaryHTMLFile))
            {
                File.Delete(temporaryHTMLFile);
            }

            if (!await new HtmlCallLogExporter().ExportAsync(fullData, temporaryHTMLFile, fileOption))
            {
                return false;
            }
            return await converter.SaveAsPdfAsync(temporaryHTMLFile, fileName);
        }
    }
}
