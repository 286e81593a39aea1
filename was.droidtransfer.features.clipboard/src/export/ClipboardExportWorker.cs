/*
 * Writes a list of clipboard entries to disk as files, one per entry, and reports progress through
 * the base class's copy events. The constructor loads the queue and total count, and ExportAsync
 * returns a task that drains that queue. For each entry the task builds a file name from its
 * timestamp and type, writes the type-specific text, and raises start, complete or error events.
 * With one entry the given path names the file itself; with several it names a folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading.Tasks;
using was.android.connect.common.clipboard;
using was.droidtransfer.features.clipboard.Properties;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.settings;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.clipboard.export {
    internal class ClipboardExportWorker : CollectionOperationWorker<ClipboardData> {
        /// <summary>
        /// ExportAsync consumes this queue, so each worker exports its list only once.
        /// </summary>
        internal ClipboardExportWorker(IList<ClipboardData> items) {
            ItemQueue = new Queue<ClipboardData>(items);
            TotalItemCount = items.Count;
            NumberOfItemsCopied = 0;
        }

        internal Task ExportAsync(string path) {
            ClipboardData? item = null;

            async Task CopyItems() {
                // A null or whitespace path raises one error and returns before the all-complete
                // event.
                if (path == null || String.IsNullOrWhiteSpace(path))
                {
                    OnCopyItemError(this, EventArgs.Empty);
                    return;
                } else {
                    SuccessCount = 0;
                    FailureCount = 0;
                    RequestCancelOperation = false;
                    // With one item the path is a full file path, e.g. "C:\out\note.txt" gives
                    // destination "C:\out" and file name "note.txt".
                    bool isSingleItemCopy = TotalItemCount == 1;
                    DestinationPath = isSingleItemCopy ? Path.GetDirectoryName(path) : path;
                    bool haveTrackedError = false;

                    while (ItemQueue?.Count > 0 && !RequestCancelOperation) {
                        try {
                            // Incremented before the dequeue so ItemIndex is 1-based, e.g. the
                            // second of three items reports 2 of 3.
                            NumberOfItemsCopied++;
                            item = ItemQueue.Dequeue();

                            CopyEventArgs e = new(path) {
                                MaximumItemIndex = TotalItemCount,
                                ItemIndex = NumberOfItemsCopied,
                                Title = string.Format(Strings.Resources.GetString("copySingleItemTitle", Strings.Culture), NumberOfItemsCopied, TotalItemCount)
                            };
                            OnCopyItemStart(this, e);

                            // A start handler can set ShouldCancel; the loop then stops and the
                            // final event reports Cancelled.
                            if (e.ShouldCancel) {
                                RequestCancelOperation = true;
                                break;
                            }

                            string fileName = isSingleItemCopy ? Path.GetFileName(path) : BuildFileName(item);

                            // A single-item export always allows overwriting the exact name it was
                            // given, while multi-item exports follow the overwrite setting.
                            string? safeSavePath = FileSystemUtilities.GetSafeSavePath(isSingleItemCopy ? (Path.GetDirectoryName(path) ?? path) : path, fileName, isSingleItemCopy || SettingsCopyToPCPage.OverwriteExistingFiles);

                            using (FileStream fileStream = new(safeSavePath, FileMode.Create, FileAccess.Write, FileShare.Read, 4096, true)) {
                                using (StreamWriter writer = new(fileStream, System.Text.Encoding.UTF8)) {
                                    await writer.WriteAsync(GetClipboardText(item));

                                    // The file's existence after the write decides whether the
                                    // item counts as a success or a failure.
                                    if (String.IsNullOrWhiteSpace(safeSavePath) || !File.Exists(safeSavePath)) {
                                        FailureCount++;
                                        OnCopyItemError(this, EventArgs.Empty);
                                    } else {
                                        SuccessCount++;
                                        OnCopyItemComplete(this, new CopyEventArgs(safeSavePath) {CopyStatus = ECopyStatus.OK});
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            FailureCount++;
                            // Only the first exception in a run is sent to Application Insights,
                            // but every failure still increments FailureCount and raises an error
                            // event.
                            if (!haveTrackedError) {
                                haveTrackedError = true;
                                azure.applicationinsights.ApplicationInsights.TrackException(ex);
                            }

                            OnCopyItemError(this, EventArgs.Empty);
                        }
                    }
                }

                // Progress is set to the total even after a cancel or failures, so listeners see
                // the run as finished.
                NumberOfItemsCopied = TotalItemCount;
                OnAllCopyingComplete(this, new CopyEventArgs(path) {CopyStatus = RequestCancelOperation ? ECopyStatus.Cancelled : ECopyStatus.OK, DestinationPath = DestinationPath});
            }

            return CopyItems();
        }

        /// <summary>
        /// The localized title is formatted with the entry's timestamp and made file-system safe
        /// before the type's extension is appended.
        /// </summary>
        public static string BuildFileName(ClipboardData itemToCopy) => FileSystemUtilities.GetSafeFileName(string.Format(Strings.Resources.GetString("toastTitleClipboardPasted", Strings.Culture), itemToCopy.DateTime)) + GetClipboardFileExtension(itemToCopy);

        [SuppressMessage("Style", "IDE0066:Convert switch statement to expression", Justification = "Not readable.")]
        internal static string GetClipboardFileExtension(ClipboardData itemToCopy) {
            switch (itemToCopy.DataType) {
                case ClipboardDataType.Text: return ".txt";
                case ClipboardDataType.Url: return ".URL";
                case ClipboardDataType.Html: return ".html";
                // Types other than text, URL or HTML get no extension and, in GetClipboardText,
                // empty content.
                default: return "";
            }
        }

        static string GetClipboardText(ClipboardData itemToCopy) {
            switch (itemToCopy.DataType) {
                case ClipboardDataType.Text:
                    return itemToCopy.Text ?? string.Empty;
                case ClipboardDataType.Url:
                    // URL entries get an "[InternetShortcut]" header line, then the Value when it
                    // is a string, otherwise the Text.
                    return "[InternetShortcut]\n" + (itemToCopy.Value as string ?? itemToCopy.Text ?? string.Empty) + "\n";
                case ClipboardDataType.Html:
                    return itemToCopy.Value as string ?? itemToCopy.Text ?? string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
