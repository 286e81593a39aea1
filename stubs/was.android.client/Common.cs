// Replaces the request, response and device classes of the maker's phone-client library
// (was.android.connect.common), which is not in the tree. Written from the callers.

namespace was.android.connect.common
{
    /// <summary>One call to the phone: a method name and its parameters.</summary>
    public class AndroidRequest
    {
        public const string GET_MUSIC_DATA = "media.get_music_data";
        public const string GET_GENRES = "media.get_genres";

        public AndroidRequest(string method, params object[] parameters)
        {
            Method = method;
            Parameters = parameters ?? [];
        }

        internal string Method { get; }
        internal object[] Parameters { get; }
    }

    /// <summary>The phone's answer: whether it succeeded, and the reply as a ready CLR object.</summary>
    public class AndroidResponse
    {
        public AndroidResponse(bool status, object responseObject = null)
        {
            Status = status;
            this.responseObject = responseObject;
        }

        public bool Status { get; }
        public object responseObject { get; }
    }

    public class DeviceInformation
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string Resolution { get; set; }
        /// <summary>The release name, e.g. "14".</summary>
        public string AndroidVersion { get; set; }
        /// <summary>The SDK level as text, e.g. "34".</summary>
        public string AndroidSdk { get; set; }
    }

    public class BatteryInformation
    {
        public int BatteryLevel { get; set; }
        public bool PluggedIn { get; set; }
    }

    /// <summary>The TCP ports the companion app uses; the ADB wrapper forwards them over USB.</summary>
    public static class PortNumbers
    {
        public const int HelloPort = 52330;
        public const int CommandPort = 52331;
        public const int DownloadPort = 52332;
        public const int UploadPort = 52333;
    }

    public static class AndroidJsonRequests
    {
        public const string BackgroundMode = "BackgroundMode";

        public static class EMethodName
        {
            public const string getMediaMusicArtwork = "getMediaMusicArtwork";
        }
    }

    public static class AndroidRequests
    {
        public const string GetFiles = "files.get_files";
        public const string CreateDirectory = "files.create_directory";
        public const string DeleteDirectory = "files.delete_directory";
        public const string FreeSpace = "device.freespace";
    }

    public static class AndroidCommons
    {
        public const string AndroidRequests_PcUsesAfcCommands = "PcUsesAfcCommands";
    }

    public static class AndroidApi
    {
        public const string DATA_DESCRIPTOR_MODULE_REQUESTFULLFILESAUTHORISATION = "files.request_full_files_authorisation";
    }

    /// <summary>Asks the phone for access to a kind of data (true) or withdraws the request (false).</summary>
    public static class AccessController
    {
        public const string ASK_REQUEST = "access.ask";
        public const string ASK_KEY = "calllogs";
    }

    /// <summary>Keeps the phone awake during a copy to the PC (true) or lets it sleep again (false).</summary>
    public static class FileCopyRequest
    {
        public const string FILE_COPY_REQUEST = "files.copy";
        public const string PREVENT_DEVICE_SLEEP = "prevent_device_sleep";
    }

    /// <summary>Request keys sent around a contacts backup write or restore.</summary>
    public static class RequestKeys
    {
        public const string DeleteAllContactsRequest = nameof(DeleteAllContactsRequest);
        public const string DeleteExistingData = nameof(DeleteExistingData);
    }

    /// <summary>Request keys sent around a contacts upload.</summary>
    public static class Data
    {
        public const string ActionEditContactsBackup = nameof(ActionEditContactsBackup);
        public const string PropertyStart = nameof(PropertyStart);
    }
}
