namespace was.droidtransfer.features.music.Instrumentation;

/// <summary>
/// The keys the page's copy and sync trial checks go by.
/// </summary>
internal static class Keys
{
    /// <summary>The trial's media copy allowance: the same "media" allowance as music's other checks.</summary>
    internal const string MediaCopyLimitTrial = TokenAllowanceManager.MusicCopyToPhoneLicenseKey;
}
