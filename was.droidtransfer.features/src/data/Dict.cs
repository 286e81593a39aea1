namespace was.droidtransfer.features.data;

/// <summary>
/// Texts the data classes show: the general load error and the failed local preview.
/// </summary>
public static class Dict
{
    public static string Error => "Error";
    public static string PreviewFileLoadFailed => "Preview file load failed";
}
