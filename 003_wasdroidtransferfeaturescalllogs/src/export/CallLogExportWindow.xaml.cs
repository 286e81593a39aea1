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
}
