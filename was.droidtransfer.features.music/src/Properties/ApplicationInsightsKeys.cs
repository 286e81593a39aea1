namespace was.droidtransfer.features.music.Properties;

/// <summary>
/// The keys the feature's trial checks go by; the import check keys its allowance on the member's name.
/// </summary>
internal static class ApplicationInsightsKeys
{
    internal const string AllowMusicImport = nameof(AllowMusicImport);
}
