namespace was.droidtransfer.features.data;

/// <summary>
/// Keys and values the features share with the app: application-resource keys the app sets in
/// App.OnLaunched ("storetype", "versionurl"), converter parameters, and telemetry property names.
/// </summary>
public static class Constants
{
    public static class ResourceKeys
    {
        /// <summary>The app sets "dna" for its own licence build; a Store build is "ms" (see AboutPage).</summary>
        public const string StoreMode = "storetype";
    }

    public static class StoreMode
    {
        public const string StoreContext = "ms";
    }

    public static class DownloadLink
    {
        /// <summary>Resource holding the URL of the published version text ("a.b.c").</summary>
        public const string StorageParameterKey = "versionurl";
    }

    public static class Dna
    {
        public const string TrialNotStartedId = "TrialNotStarted";
        public const string PaidId = "Paid";
    }

    public static class Parameters
    {
        public const string InverseVisibilityParam = "Inverse";
    }

    public static class SettingsNavigationPayload
    {
        public static class PlatformTools
        {
            /// <summary>The companion app's store page, as the app's connection QR code names it.</summary>
            public const string CompanionAppDownloadUrl = "https://play.google.com/store/apps/details?id=was.android.transfercompanion";
        }
    }

    public static class Telemetry
    {
        public const string InfoMsgIsUpdateAvailable = "IsUpdateAvailable";
        public const string Success = "Success";
        public const string Reason = "Reason";
        public const string DownloadLink = "DownloadLink";
        public const string AppStoreVersion = "AppStoreVersion";
        public const string DownloadVersion = "DownloadVersion";
        public const string UpdateAvailable = "UpdateAvailable";
    }
}
