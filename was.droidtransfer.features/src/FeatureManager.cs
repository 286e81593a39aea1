namespace was.droidtransfer.features;

/// <summary>
/// Names of the app's own pages that are no phone feature.
/// </summary>
public static class FeatureManager
{
    /// <summary>Title of the welcome page; its load error offers the package installation link.</summary>
    public const string TEXT_WELCOME = "Welcome";
}
