namespace was.droidtransfer.features;

/// <summary>
/// Texts of the copy-complete message FeaturePage.CreateCopyCompleteMessage builds: {0} is the app's
/// name, {1} the marked count and kind of items, e.g. "Droid Transfer copied **3 contacts**.".
/// </summary>
public static class LocalizedResources
{
    public static class ResourcesText
    {
        public static string Workflow_AppName_Text => "Droid Transfer";
        public static string WorkflowSuccessFormat => "{0} copied {1}.";
        public static string WorkflowFailureFormat => "{0} could not copy {1}.";
    }
}
