using was.droidtransfer.features.data;

namespace was.droidtransfer.features.calllogs.export;

/// <summary>
/// Path, template and date filter are fixed at construction. The header and detail flags stay
/// settable and start false.
/// </summary>
internal class CallLogExportOptions(string outputPath, string fileNameTemplate = default,
    DateFilterOptions dateFilter = null)
{
    private readonly string _outputPath = outputPath;
    private readonly string _fileNameTemplate = fileNameTemplate;
    private readonly DateFilterOptions _dateFilter = dateFilter;
    private bool _includeHeaders;
    private bool _includeDetails;

    public string OutputPath => _outputPath;
    public string FileNameTemplate => _fileNameTemplate;
    public DateFilterOptions DateFilter => _dateFilter;
    /// <summary>
    /// An empty or whitespace-only path counts as no path. Template and filter may be null.
    /// </summary>
    public bool HasOutputPath => !string.IsNullOrWhiteSpace(OutputPath);

    public bool IncludeHeaders
    {
        get => _includeHeaders;
        set => _includeHeaders = value;
    }

    public bool IncludeDetails
    {
        get => _includeDetails;
        set => _includeDetails = value;
    }

    /// <summary>
    /// A file name given means all call logs go into that one file; without one the worker writes
    /// a file per call log and names each itself.
    /// </summary>
    public bool MergeIntoSingleFile => !string.IsNullOrWhiteSpace(FileNameTemplate);

    /// <summary>
    /// Set to export every call whatever the date filter; by default the filter applies.
    /// </summary>
    public bool ExportAllDates { get; set; }

    /// <summary>
    /// Only an unlicensed (trial) export: the exporters write a sample and the upgrade notice.
    /// </summary>
    public bool IsSampleOnly { get; set; }

    public bool OverwriteFileIfExists { get; set; }

    /// <summary>
    /// The date range the export applies, or null when it exports all dates.
    /// </summary>
    public DateFilterOptions GetDateRangeOption() => ExportAllDates ? null : DateFilter;
}
