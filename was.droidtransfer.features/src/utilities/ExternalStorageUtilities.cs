using Microsoft.UI.Xaml.Controls;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.files;

namespace was.droidtransfer.features.utilities
{
    public static class ExternalStorageUtilities
    {
        public const string RequestPermissionCommand = "files.request_external_storage_permission";
        public const string StatusCommand = "files.external_storage_status";
        public const string NotifyOfPermissionCommand = "files.notify_external_permission_requested";


        /// <summary>
        /// Each access builds a new request object.
        /// </summary>
        public static AndroidRequest PermissionRequest =>
            new AndroidRequest(RequestPermissionCommand);
        public static AndroidRequest StatusRequest =>
            new AndroidRequest(StatusCommand);
        public static AndroidRequest NotifyOfPermissionRequest =>
            new AndroidRequest(NotifyOfPermissionCommand);

        /// <summary>
        /// Returns null when the helper is too old, the reply is missing, or the reply holds no
        /// ExternalStorageStatus.
        /// </summary>
        public static async Task<ExternalStorageStatus> GetStatus (AndroidClient client)
        {
            // Helpers below version 1.76 get no request, and null is returned. Callers treat null
            // as "no card access needed".
            if (AndroidClient.HelperVersion >= 1.76)
            {
                var response = await client.SendAsync(StatusRequest);
                return response?.responseObject as ExternalStorageStatus;
            }

            return null;
        }

        /// <summary>
        /// Asks the phone to start the access request and returns the status it reports afterwards,
        /// or null as in GetStatus.
        /// </summary>
        public static async Task<ExternalStorageStatus> RequestPermission(AndroidClient client)
        {
            if (AndroidClient.HelperVersion >= 1.76)
            {
                var response = await client.SendAsync(PermissionRequest);
                return response?.responseObject as ExternalStorageStatus;
            }

            return null;
        }

        /// <summary>
        /// Tells the phone that access was asked for. Nothing is read from the reply.
        /// </summary>
        public static async Task NotifyPemsissionRequested(AndroidClient client)
        {
            if (AndroidClient.HelperVersion >= 1.76)
            {
                var response = await client.SendAsync(NotifyOfPermissionRequest);
            }
        }

        /// <summary>
        /// Returns true when no access is needed or access is granted, and false when the user
        /// declines a dialog or access stays missing with no request dialog to show. Access counts
        /// as needed only if some path starts with the card's volume path.
        /// </summary>
        public static async Task<bool> RequestPermission(AndroidClient androidClient, IEnumerable<string> paths, ContentDialog notifcationDialog = null, ContentDialog requestDialog = null)
        {
            // retrieve the current status
            var status = await GetStatus(androidClient);

            // check if we actually need external storage access
            if (status == null ||
                !status.IsAvailable ||
                status.VolumePath == null ||
                status.IsPermissionGranted ||
                !paths.Any(a => a.StartsWith(status.VolumePath)))
            {
                // permission is already granted or no external storage path access needed
                return true;
            }

            // show the notification message to the user if not null and ask for further acceptance
            if (notifcationDialog != null)
            {
                var notificationResult = await notifcationDialog.ShowAsync();
                if (notificationResult != ContentDialogResult.Primary) return false;
            }

            // Falls back to the earlier status when the phone returns no usable status, so status
            // is never null from here on.
            status = await RequestPermission(androidClient) ?? status;

            // return if the permission is now granted
            if (status.IsPermissionGranted) return true;

            // without a request dialog there is nothing to wait on
            if (requestDialog == null) return false;

            // keep showing the request permission dialog until the permission is granted or the user declines
            while (!status.IsPermissionGranted)
            {
                if (requestDialog != null)
                {
                    var requestResult = await requestDialog.ShowAsync();
                    if (requestResult != ContentDialogResult.Primary) return false;
                }
                // The dialog gives the user time to grant access on the phone; the status is then
                // read again, keeping the last known one if none comes back.
                status = await GetStatus(androidClient) ?? status;

                // return if the permission is now granted
                if (status.IsPermissionGranted) return true;
            }

            return true; 
        }

        /// <summary>
        /// Unlike the path-based overload, this runs only when access was never requested. It also
        /// stops once a request is recorded, even if access is not granted.
        /// </summary>
        public static async Task TryEnableExternalStorge(AndroidClient androidClient, ContentDialog notificationDialog, ContentDialog requestDialog)
        {
            // retrieve the current status
            var status = await GetStatus(androidClient);

            // check if we actually need external storage access
            if (status != null &&
                status.IsAvailable &&
                status.VolumePath != null &&
                !status.IsPermissionGranted &&
                !status.IsPermissionRequested)
            {
                // show the notification message to the user if not null and ask for further acceptance
                if (notificationDialog != null)
                {
                    var notificationResult = await notificationDialog.ShowAsync();
                    if (notificationResult != ContentDialogResult.Primary) return;
                }

                status = await RequestPermission(androidClient) ?? status;

                // return if the permission is now granted
                if (status.IsPermissionGranted) return;

                // keep showing the request permission dialog until the permission is granted or has been requested
                do
                {
                    if (requestDialog != null)
                    {
                        var requestResult = await requestDialog.ShowAsync();
                        if (requestResult != ContentDialogResult.Primary) return;
                    }
                    // Reads the status again after the dialog; if the phone returns none, the last
                    // known status keeps the loop condition valid.
                    status = await GetStatus(androidClient) ?? status;
                }
                while (!status.IsPermissionGranted && !status.IsPermissionRequested);
            }
        }

        /// <summary>
        /// Any exception from launching the browser is ignored, so a failed launch never reaches
        /// the caller.
        /// </summary>
        public static async Task OpenSecondaryStorageHelpUrlAsync()
        {
            try
            {
                await Windows.System.Launcher.LaunchUriAsync(new Uri("https://support.google.com/a/answer/6371476?hl=en&ref_topic=7556586&sjid=6795464294785251134-EU"));
            }
            catch (Exception)
            {
            }
        }
    }
}
