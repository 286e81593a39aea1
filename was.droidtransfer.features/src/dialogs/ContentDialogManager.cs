using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;

namespace was.droidtransfer.features.dialogs
{
    /// <summary>
    /// A safe ContentDialog manager that ensures only one dialog is open at a time
    /// and handles cleanup to prevent XamlRoot issues.
    /// </summary>
    public static class ContentDialogManager
    {
        /// <summary>
        /// Serialises setup of dialogs so two callers cannot both see no current dialog and open
        /// two at once.
        /// </summary>
        private static readonly SemaphoreSlim _dialogSemaphore = new SemaphoreSlim(1, 1);
        private static ContentDialog _currentDialog;
        private static IAsyncOperation<ContentDialogResult> _currentShowTask;

        /// <summary>
        /// Safely shows a content dialog, ensuring only one dialog is open at a time.
        /// </summary>
        /// <param name="dialog">The dialog to show</param>
        /// <param name="placement">Dialog placement</param>
        /// <param name="closingOthers">If true, will force close any existing dialogs</param>
        /// <returns>The result of the dialog</returns>
        public static async Task<ContentDialogResult> TryShowAsync(
            ContentDialog dialog,
            ContentDialogPlacement placement = ContentDialogPlacement.Popup,
            bool closingOthers = false,
            CancellationToken cancellationToken = default)
        {
            // Wait for any existing dialog operations to complete
            await _dialogSemaphore.WaitAsync(cancellationToken);

            try
            {
                // Close any existing dialog first
                if (_currentDialog is ContentDialog current)
                {
                    // Without closingOthers a request made while another dialog is open returns
                    // None instead of waiting or queuing.
                    if (!closingOthers)
                    {
                        return ContentDialogResult.None;
                    }

                    // Hide must run on the dialog's UI thread; the enqueued work runs later, so
                    // the loop below waits for it.
                    if (current.DispatcherQueue is DispatcherQueue queue)
                    {
                        queue.TryEnqueue(DispatcherQueuePriority.High, () =>
                        {
                            current.Hide();
                            current.Visibility = Visibility.Collapsed;
                        });
                    }
                    else
                    {
                        current.Hide();
                        current.Visibility = Visibility.Collapsed;
                    }

                    // Give the dialog time to clean up
                    while (_currentDialog != null)
                    {
                        await Task.Delay(100);
                    }
                }

                _currentDialog = dialog;
                // Registered before showing so the slot is released when the user closes the
                // dialog.
                dialog.Closing += CloseSafely;
                _currentShowTask = dialog.ShowAsync(placement);
            }
            catch (Exception)
            {
                if (_currentDialog == dialog)
                {
                    _currentDialog = null;
                    _currentShowTask = null;
                }

                dialog.Closing -= CloseSafely;
                return ContentDialogResult.None;
            }
            finally
            {
                // Released before awaiting the result, so the semaphore guards only setup, not how
                // long the dialog stays open.
                _dialogSemaphore.Release();
            }

            // Show the new dialog
            try
            {
                return await _currentShowTask;
            }
            catch (TaskCanceledException)
            {
                return ContentDialogResult.None;
            }
        }

        /// <summary>
        /// Only clears state when the closing dialog is the tracked one, so a stale handler cannot
        /// drop a newer dialog.
        /// </summary>
        private static void CloseSafely(ContentDialog sender, ContentDialogClosingEventArgs _)
        {
            if (_currentDialog == sender)
            {
                _currentDialog = null;
                _currentShowTask = null;
            }

            // Unsubscribes so a reused dialog instance is not tracked twice.
            sender.Closing -= CloseSafely;
        }

        /// <summary>
        /// Hides the tracked dialog on the calling thread; Closing then clears the tracking.
        /// </summary>
        public static void HideActiveDialog()
        {
            if (_currentDialog is ContentDialog current)
            {
                current.Hide();
                current.Visibility = Visibility.Collapsed;
            }
        }
    }
}
