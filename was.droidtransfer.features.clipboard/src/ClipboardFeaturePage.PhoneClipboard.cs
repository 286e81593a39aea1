/*
 * Moves clipboard entries between the connected phone and this PC. StartCopyOperation picks a
 * destination, builds an export worker and writes the chosen entries to files. LoadClipboardAsync
 * asks the phone for its current clipboard and appends it to a collection.
 * SetAndroidClipboardAsync sends either one entry or the PC's own clipboard text and HTML to the
 * phone, then reloads. Phone requests are wrapped by switching a subscription on before and off
 * after, in finally blocks. The copy path shares copyOperation and copyErrorOccurred with the
 * handlers in the page's other part, and the register/unregister pair here is used by page load
 * and unload.
 */
#nullable enable
namespace was.droidtransfer.features.clipboard;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ClipboardData = was.android.connect.common.clipboard.ClipboardData;
using ClipboardDataType = was.android.connect.common.clipboard.ClipboardDataType;
using War = was.android.connect.common;
using was.android.communication.client;
using was.azure.applicationinsights;
using was.droidtransfer.features.clipboard.data;
using was.droidtransfer.features.clipboard.export;
using was.droidtransfer.features.settings;
using Windows.ApplicationModel.DataTransfer;
using Windows.Security.EnterpriseData;
using Windows.Storage.Pickers;

public sealed partial class ClipboardFeaturePage
{
    /// <summary>
    /// Saves the given entries to disk through one ClipboardExportWorker. Progress, errors and the
    /// final dialog come from the worker's events, which CreateCopyOperation wires up.
    /// </summary>
    private async Task StartCopyOperation(List<ClipboardData> clipboardData)
    {
        const string chooseText = "Choose Text Save Location";
        // A running copy blocks a second one. CreateCopyOperation repeats this check under the
        // lock, because the picker awaits below leave room for another start.
        if (copyOperation != null)
            return;
        AndroidClient? client = this.AndroidClient;
        // Nothing happens when there is no client, it is disconnected or the list is empty.
        if (client != null && client.IsConnected && clipboardData.Count != 0)
        {
            string? destinationFilePath;
            // A single entry is saved as one file, with the picker offered a type that matches its
            // data type. For example, an Html entry gets the HTML description with the HTML
            // extension, and any other type gets the text one.
            if (clipboardData.Count == 1)
            {
                destinationFilePath = await GetDestinationFilePath(ClipboardExportWorker.GetClipboardFileExtension(clipboardData[0]), PickerLocationId.Desktop, new()
                {
                    [clipboardData[0].DataType == ClipboardDataType.Html ? SettingsCopyToPCPage.HtmlDescription : SettingsCopyToPCPage.TextDescription] = new()
                    {
                        clipboardData[0].DataType == ClipboardDataType.Html ? SettingsCopyToPCPage.HtmlFileExtension : SettingsCopyToPCPage.TxtFileExtension
                    }
                });
            }
            else if (SettingsCopyToPCPage.AlwaysSelectSavePathOnSave)
            {
                // Several entries go into a folder. The folder is chosen by the user when the
                // setting asks for it, and otherwise comes from the configured save path.
                destinationFilePath = await GetDestinationFolderPath(chooseText, PickerLocationId.Desktop);
            }
            else
            {
                destinationFilePath = SettingsCopyToPCPage.SavePath;
            }

            // A cancelled picker yields null and ends here, before any worker is created.
            if (destinationFilePath == null)
                return;
            var operation = CreateCopyOperation(clipboardData);
            // Null means copyOperation was already set by another start.
            if (operation == null)
                return;
            try
            {
                // The connection is checked again because the picker awaits above can take a long
                // time.
                if (client.IsConnected)
                {
                    _ = await client.SendAsync(new(RequestMethods.ChangeSubscription, [SubscriptionOperation.Activate, true]));
                }

                // Resets the flag that Clipboard_OnErrorCopyingItem sets, so the end-of-copy
                // report covers only this run. The connection-lost handler cancels the worker if
                // the phone drops mid-export.
                copyErrorOccurred = false;
                client.OnDeviceConnectionLostEvent += ClipboardFeaturePage_OnDeviceConnectionLostEvent;

                await operation.ExportAsync(destinationFilePath);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, and the finally block still releases the
                // worker.
                was.azure.applicationinsights.ApplicationInsights.TrackException(ex);
            }
            finally
            {
                // Handlers are removed and copyOperation cleared before the final await, so a new
                // copy can start even while that last request is pending.
                client.OnDeviceConnectionLostEvent -= ClipboardFeaturePage_OnDeviceConnectionLostEvent;
                CompleteCopyOperation(operation);
                if (client.IsConnected)
                {
                    _ = await client.SendAsync(new(RequestMethods.ChangeSubscription, [SubscriptionOperation.Activate, false]));
                }
            }
        }
    }

    /// <summary>
    /// Instance shortcut that loads into this page's own collection.
    /// </summary>
    private Task<bool> LoadClipboardAsync(AndroidClient client) => LoadClipboardAsync(client, clipboardDataCollection);

    /// <summary>
    /// Returns true only when the phone replies with Status set and a ClipboardData payload, which
    /// is then added to the collection. A disconnected client returns false without sending
    /// anything.
    /// </summary>
    internal static async Task<bool> LoadClipboardAsync(AndroidClient client, ClipboardDataCollection clipboardDataCollection)
    {
        if (!client.IsConnected)
            return false;

        _ = await client.SendAsync(new(RequestMethods.ChangeSubscription, [SubscriptionOperation.Activate, true]));
        try
        {
            var response = await client.SendAsync(new(RequestMethods.GetClipboard), RequestMode.User);
            if (response == null)
            {
                ApplicationInsights.TrackTrace("ClipBoardFeaturePage.LoadClipboardAsync", SeverityLevel.Error, new() { { nameof(response), "null" } });
                return false;
            }
            // A reply whose status is true but holds no ClipboardData still counts as a failure.
            if (response.Status && response.responseObject is ClipboardData data)
            {
                clipboardDataCollection.Add(data);
                return true;
            }
            ApplicationInsights.TrackTrace("ClipBoardFeaturePage.LoadClipboardAsync", SeverityLevel.Error, new() { { nameof(response), "Status is false or no clipboard data" } });
            return false;
        }
        finally
        {
            // Runs on every path out of the try, including both false returns.
            _ = await client.SendAsync(new(RequestMethods.ChangeSubscription, [SubscriptionOperation.Activate, false]));
        }
    }

    /// <summary>
    /// Sends text and, for HTML, the fragment to the phone's clipboard. A failed set returns
    /// without reloading. After a successful set, the phone's clipboard is loaded back into the
    /// list.
    /// </summary>
    private async Task SetAndroidClipboardAsync(ClipboardData? itemData = null)
    {
        var client = this.AndroidClient;
        if (client == null || !client.IsConnected)
        {
            ApplicationInsights.TrackTrace("ClipBoardFeaturePage.SetAndroidClipboardAsync", SeverityLevel.Error, new() { { nameof(client), "null or not connected." } });
            return;
        }

        string? text = null;
        string? html = null;
        // An explicit argument wins. Otherwise the selected item is used only when exactly one is
        // selected, and with none or several the PC clipboard is read instead.
        itemData ??= ClipboardListView.SelectedItems.Count == 1 ? ClipboardListView.SelectedItem as ClipboardData : null;
        if (itemData != null)
        {
            // Null text becomes empty, so the request always carries a string.
            text = itemData.Text ?? string.Empty;
            if (itemData.DataType == ClipboardDataType.Html)
            {
                html = itemData.Value as string ?? string.Empty;
            }
        }
        else
        {
            var content = Clipboard.GetContent();
            // Stops quietly if there is no content or the protection policy does not allow access.
            if (content == null || (await content.RequestAccessAsync() != ProtectionPolicyEvaluationResult.Allowed))
                return;
            var hasText = content.AvailableFormats.Contains(StandardDataFormats.Text);
            if (hasText)
            {
                text = await content.GetTextAsync();
                hasText = text != null;
            }

            // Only text content is sent. A clipboard with no text, or only whitespace, sends
            // nothing even if it holds HTML.
            if (!hasText || string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            // HTML arrives in CF_HTML form, so GetHtmlFragment strips the header and markers. With
            // StartFragment 117 and EndFragment 131, the 14 bytes from 117 on are sent.
            if (content.AvailableFormats.Contains(StandardDataFormats.Html))
            {
                var htmlFormat = await content.GetHtmlFormatAsync();
                hasText = htmlFormat != null;
                if (hasText && !string.IsNullOrWhiteSpace(htmlFormat))
                    html = GetHtmlFragment(htmlFormat);
            }
        }

        if (client.IsConnected)
        {
            // Turns on the helper's clipboard-changed notification only for the set request. It is
            // turned off again in finally.
            _ = await client.SendAsync(new(AndroidRequestMethods.ChangeHelperSubscription, [War.clipboard.ClipboardData.ClipboardChangedNotification, true]));
        }

        try
        {
            // html goes out as an empty string when there is none, for example for a plain text
            // entry.
            var result = (await client.SendAsync(new(RequestMethods.SetClipboardFromPCUI, [text, html ?? string.Empty]), RequestMode.User));
            if (result?.Status != true)
            {
                ApplicationInsights.TrackTrace("ClipBoardFeaturePage.SetAndroidClipboardAsync", SeverityLevel.Error, new() { { nameof(result), "Val is null or status is false" } });
                return;
            }
        }
        finally
        {
            if (client.IsConnected)
            {
                _ = await client.SendAsync(new(AndroidRequestMethods.ChangeHelperSubscription, [War.clipboard.ClipboardData.ClipboardChangedNotification, false]));
            }
        }

        if (await LoadClipboardAsync(client))
        {
            EnableCommandBarControls();
        }
    }

    /// <summary>
    /// Hooks the phone's clipboard-change, pause and resume notifications.
    /// UnregisterClipboardEvents removes the same three handlers, so the two must be kept in step.
    /// </summary>
    private void RegisterClipboardEvents(AndroidClient client)
    {
        client.OnClipboardUpdated += OnAndroidClipboardUpdated;
        client.OnDevicePausedNotificationReceived += OnAndroidDevicePaused;
        client.OnDeviceResumedNotificationReceived += OnAndroidDeviceResumed;
    }

    private void UnregisterClipboardEvents(AndroidClient client)
    {
        client.OnClipboardUpdated -= OnAndroidClipboardUpdated;
        client.OnDevicePausedNotificationReceived -= OnAndroidDevicePaused;
        client.OnDeviceResumedNotificationReceived -= OnAndroidDeviceResumed;
    }
}
