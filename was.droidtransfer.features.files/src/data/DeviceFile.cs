/*
 * Represents one file on a connected Android device: its name, device path, optional parent folder
 * and the client used to reach the device. The hidden, read-only and restricted flags are fixed at
 * creation through init accessors, while size and date stay settable. Deleting sends a request to
 * the device and updates the parent folder only after the device confirms. Exporting streams the
 * file to a local filename and checks that the file exists afterwards.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common;
using was.android.connect.common.files;
using was.azure.applicationinsights;

namespace was.droidtransfer.features.files.data
{
    public class DeviceFile : IDeviceEntry
    {
        private readonly Boolean _isHidden;
        private readonly bool _isReadOnly;
        private readonly bool _isRestricted;
        private readonly string _name;
        private readonly string _path;

        private readonly DeviceFolder _parent;

        private Int64 _size;
        private DateTime? _date;
        private readonly AndroidClient _androidClient;

        public DeviceFile(string name, string path, AndroidClient androidClient) 
        { 
            this._name = name;
            this._path = path;
            this._androidClient = androidClient;
        }
        public DeviceFile(string name, string path, DeviceFolder parent, AndroidClient androidClient) : this(name, path, androidClient)
        {
            this._parent = parent;
        }
        
        public String Extension => System.IO.Path.GetExtension(Name);

        public Boolean IsHidden
        {
            get => _isHidden;
            init => _isHidden = value;
        }

        public Boolean IsReadOnly
        {
            get => _isReadOnly;
            init => _isReadOnly = value;
        }

        public Boolean IsRestricted
        {
            get => _isRestricted;
            init => _isRestricted = value;
        }

        public String Name => _name;
        public String DevicePath => _path;
        public String FullName => DevicePath;
        public String Path => DevicePath;
        /// <summary>
        /// Compares the parent's own path with this file's path; with no parent, the result depends
        /// on whether DevicePath is null.
        /// </summary>
        public Boolean SameFolder => Parent?.DevicePath == DevicePath;
        /// <summary>
        /// True when there is no client or the client does not report being connected.
        /// </summary>
        public Boolean Disconnected => _androidClient?.IsConnected != true;

        /// <summary>
        /// Example: a parent whose virtual path is "\Phone\DCIM" and a file named "a.jpg" give
        /// "\Phone\DCIM\a.jpg", and without a parent the result is "\a.jpg".
        /// </summary>
        public String VirtualPath => $"{Parent?.VirtualPath ?? String.Empty}\\{Name}";
        public DeviceFolder Parent => _parent;

        public Int64 Size
        {
            get => _size;
            set => _size = value;
        }

        public DateTime? Date
        {
            get => _date;
            set => _date = value;
        }

        public Double Opacity => IsHidden || IsRestricted ? 0.5 : 1.0;

        public async Task<Boolean> DeleteAsync()
        {
            // Refuses before any request is sent to the device.
            if (IsRestricted || IsReadOnly)
            {
                return false; // we cannot delete read only or system files
            }
            
            var response = await _androidClient.SendAsync(new AndroidRequest("delete_file_or_directory", new object[] { DevicePath }), RequestMode.User);
            // A null response, a false status, or a returned path that differs from this file's
            // path all count as failure.
            if (response?.Status != true || response?.responseObject as string != DevicePath)
            {
                ApplicationInsights.TrackTrace("delete failed", SeverityLevel.Information, null);
                return false;
            }

            // The parent's children change only after the device has confirmed the deletion.
            if (Parent is { })
            {
                await Parent.RemoveChildAsync(this);
            }

            return true;
        }

        public async Task<Boolean> ExportAsync(String filename)
        {
            if (IsRestricted)
            {
                return false;
            }

            // The stream is addressed by VirtualPath, not DevicePath.
            var                     streamed        = await FileNetworkStream.StreamFromClient(VirtualPath, filename, _androidClient);
            String?                 exported = streamed ? filename : null;
            // Returns true only when streaming succeeded, the filename is not blank, and the file
            // now exists locally.
            return String.IsNullOrWhiteSpace(value: exported) ? false : File.Exists(exported);
        }

        #region Internal methods

        /// <summary>
        /// Builds a non-directory summary from the device path and the current Size value.
        /// </summary>
        private FileSummary ToFileSummary()
        {
            return new FileSummary()
            {
                IsDirectory = false, 
                Path        = DevicePath, 
                Size        = Size
            };
        }

        #endregion
    }
}
