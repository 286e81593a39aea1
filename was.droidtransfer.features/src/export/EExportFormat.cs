namespace was.droidtransfer.features.export
{
    /// <summary>
    /// Enumerates the supported export formats.
    /// </summary>
    public enum EExportFormat
    {
        /// <summary>HTML</summary>
        HTML,

        /// <summary>PDF</summary>
        PDF,

        /// <summary>CSV</summary>
        CSV,

        /// <summary>Plain text</summary>
        PlainText
    }
}
