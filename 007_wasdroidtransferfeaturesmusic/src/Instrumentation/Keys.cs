namespace was.droidtransfer.features.music.Instrumentation;

/// <summary>
/// The keys the page's copy and sync trial checks go by.
/// </summary>
internal static class Keys
{
    /// <summary>The trial's media copy allowance, the "media" key the app initialises TokenAllowance with.</summary>
    internal const string MediaCopyLimitTrial = "media";
}
