// Replaces the streaming half of the maker's phone-client library
// (was.android.communication.client.Streaming), which is not in the tree. Written from the
// callers: each call copies one file between the connected phone's storage and the PC.

using was.android.connect.common.files;
using was.android.connect.common.media;

namespace was.android.communication.client.Streaming
{
    public static class FileNetworkStream
    {
        /// <summary>Copies the phone file at devicePath to localFilePath; true when it arrived.</summary>
        public static Task<bool> StreamFromClient(string devicePath, string localFilePath, AndroidClient client) =>
            Task.Run(() => client?.Phone?.CopyFromPhone(devicePath, localFilePath) ?? false);

        public static Task<bool> StreamFromClient(FileSummary file, string localFilePath, AndroidClient client) =>
            StreamFromClient(file?.Path, localFilePath, client);

        /// <summary>Copies a PC file to devicePath on the phone, creating its folders; true when it arrived.</summary>
        public static Task<bool> UploadToClient(string localFilePath, string devicePath, AndroidClient client) =>
            Task.Run(() => client?.Phone?.CopyToPhone(localFilePath, devicePath) ?? false);
    }

    public static class MediaNetworkStream
    {
        /// <summary>Copies a media file, found by its DataPath or else by its Id, to localFilePath.</summary>
        public static Task<bool> StreamFromClient(MediaEntry entry, string localFilePath, AndroidClient client) =>
            Task.Run(() => client?.Phone is { } phone && entry != null
                && phone.CopyFromPhone(entry.DataPath ?? phone.MediaPath(entry.Id), localFilePath));
    }
}
