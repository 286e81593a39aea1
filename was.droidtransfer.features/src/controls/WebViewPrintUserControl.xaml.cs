using was.azure.applicationinsights;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;


namespace was.droidtransfer.features.controls;

/// <summary>
/// A webview content as trick for native printing via html
/// </summary>
public sealed partial class WebViewPrintUserControl : UserControl
{
    #region private/internal variables

    /// <summary>
    /// Static, so every instance shares it. It is reset before each load and set by the DOM
    /// handler, and it blocks the worker thread until the page has loaded and print was requested.
    /// </summary>
    private static readonly ManualResetEvent _ManualResetEvent = new(false);
    /// <summary>
    /// Static one-slot gate shared by all instances. Prepare, print, close and the print-close
    /// button all take it, so only one of them touches the web view at a time.
    /// </summary>
    private static readonly SemaphoreSlim _Semaphore = new(1, 1);

    /// <summary>
    /// Stored only for the duration of a print call so the DOM handler can see cancellation, and
    /// cleared to default afterwards.
    /// </summary>
    private CancellationToken _CancellationToken;    
    private WebView2 printWebViewControl;

    #endregion

    public WebViewPrintUserControl()
    {
        InitializeComponent();
    }

    #region Public methods

    /// <summary>
    /// Prepares this webview to be printed
    /// </summary>
    /// <returns>Task<bool> as state of preparation</returns>
    public async Task<bool> PrepareAsync()
    {
        // The control must be visible before the web view is created and activated.
        this.Visibility = Microsoft.UI.Xaml.Visibility.Visible; // required

        WebView2 w = new();
        if (w == null)
            return false;

        // wait sync to avoid race condition
        await _Semaphore.WaitAsync();
        try
        {
            printWebViewControl = w;
            printWebViewControl.Visibility = Visibility.Collapsed;

            // add webview to grid otherwise it fails to activate
            printWebViewGrid.Children.Add(printWebViewControl);

            // define core asynchronously            
            await printWebViewControl.EnsureCoreWebView2Async();

            CoreWebView2 core = printWebViewControl.CoreWebView2;

            if (core == null)
                return false;

            core.Settings.AreDefaultContextMenusEnabled = false; // disable context menu
            core.Settings.AreDefaultScriptDialogsEnabled = false; // disable script dialogs
            core.Settings.AreDevToolsEnabled = false; // disable dev mode tools
            core.Settings.IsBuiltInErrorPageEnabled = false; // disable error display
            core.Settings.IsScriptEnabled = true; // enable scripting
            core.Settings.IsStatusBarEnabled = false; // disable status bar
            core.Settings.IsWebMessageEnabled = true; // enable messaging
            core.Settings.IsZoomControlEnabled = true; // enable zooming

            // add events
            core.DOMContentLoaded += DOM_ContentLoaded;

            return true;
        }catch(OperationCanceledException)
        {
            return false;
        }
        catch (Exception e)
        {
            return false;
        }
        finally {
            _Semaphore.Release();
        }
    }

    /// <summary>
    /// Being the printing process of this control
    /// </summary>
    /// <param name="htmlFile">The file to use for printing</param>
    /// <param name="cancellationToken">Cooperative cancellation propagation</param>
    /// <returns>Task<bool> as state of printing process</returns>
    public async Task<bool> BeingPrintAsync(string htmlFile, CancellationToken cancellationToken = default)
    {
        // Set before the worker starts, because the DOM handler reads this field rather than a
        // parameter.
        _CancellationToken = cancellationToken;

        // offload to a thread pool to prepare for blocking operations
        var state = await Task.Run(async () =>
        {
            try
            {
                // wait sync to avoid race condition
                await _Semaphore.WaitAsync(cancellationToken);
                try
                {
                    // Reset under the gate so that a signal left over from an earlier print cannot
                    // release this wait early.
                    _ManualResetEvent.Reset();
                    if (cancellationToken.IsCancellationRequested)
                        return false;

                    // load html file
                    WebView2 w = null;
                    if (printWebViewControl != null && printWebViewControl.DispatcherQueue != null)
                        w = printWebViewControl;

                    if (w == null || 
                        w.DispatcherQueue == null)
                    {
                        return false;
                    }

                    var dispatcherQueue = w.DispatcherQueue;
                    // Source has to be set on the web view's own dispatcher thread, since this
                    // code runs on the pool.
                    if (!dispatcherQueue.TryEnqueue(() =>
                    {
                        // load as Source suppported unicoder whereas NavigateToString doesn't
                        w.Source = new Uri(htmlFile, UriKind.Absolute);
                    }))
                    {
                        // log to azure and return false
                        ApplicationInsights.TrackException(new Exception("Failed to enqueue call!"));
                        return false;
                    }

                    // Has no timeout. It returns when the DOM handler sets the event or the token
                    // is cancelled, so a page whose DOM load never fires holds the gate until cancel.
                    WaitHandle.WaitAny(new WaitHandle[] { _ManualResetEvent, cancellationToken.WaitHandle });

                    // The file is deleted once the print dialog has been requested, whether or not
                    // the call is cancelled afterwards.
                    try
                    {
                        // cleaning
                        File.Delete(htmlFile);
                    }
                    catch (Exception e)
                    {
                        // dont track or throw, is cleaning
                    }

                    // stop called, so cancelled
                    if (cancellationToken.IsCancellationRequested)
                        return false;

                    // all done
                    return true;
                }
                finally
                {
                    _Semaphore.Release();
                }
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                // return false on exception
                return false;
            }
        });

        // clear private cancellation token
        _CancellationToken = default;

        // result
        return state;
    }

    #endregion

    /// <summary>
    /// Async void event handler, so its exceptions are logged here, not thrown to the caller. The
    /// finally block always signals the waiting print call, even when cancelled or failing.
    /// </summary>
    private async void DOM_ContentLoaded(CoreWebView2 sender, CoreWebView2DOMContentLoadedEventArgs args)
    {
        try
        {
            // cancelled
            if (_CancellationToken.IsCancellationRequested)
                return;

            // show webview
            var w = printWebViewControl;
            if (w != null)
                w.Visibility = Visibility.Visible;

            // The print script is started but not awaited, so the signal in finally can fire
            // before the dialog opens.
            await Task.Delay(500); //give some time for other listeners

            sender.ExecuteScriptAsync("window.print();");
        }
        catch (Exception e)
        {
            ApplicationInsights.TrackException(e);
        }
        finally
        {
            // data treated
            _ManualResetEvent.Set();
        }
    }

    /// <summary>
    /// Close the window
    /// </summary>
    public void Close()
    {
        // Closing is queued on the UI thread and not awaited, so Close returns before the web view
        // is torn down.
        if (DispatcherQueue == null)
            return;

        // do in background
        _ = DispatcherQueue.TryEnqueue(() =>
        {
            // close the control
            _ = closeWebViewControlAsync();
        });
    }

    /// <summary>
    /// Close webview
    /// </summary>
    /// <returns></returns>
    private async Task closeWebViewControlAsync()
    {
        var w = printWebViewControl;
        if (w == null || w.DispatcherQueue == null)
            return;

        // When the core was never created, the view is left in the grid and nothing is removed.
        var core = w.CoreWebView2;
        if (core == null)
            return;

        try
        {
            closeButton.IsEnabled = false;

            // wait sync to avoid race condition
            await _Semaphore.WaitAsync();
            try
            {
                await core.ExecuteScriptAsync(ResourceStrings.Get(4940));

                // Unhooked before navigating to the blank page, so loading that page does not
                // trigger printing.
                core.DOMContentLoaded -= DOM_ContentLoaded;
                this.Visibility = Visibility.Collapsed;

                // creates a new file
                var localFolder = Windows.Storage.ApplicationData.Current.TemporaryFolder;
                var htmlFile = Path.Combine(localFolder.Path, "print.empty.html");
                // The blank page is written once to the temporary folder and reused by later
                // closes.
                if (!File.Exists(htmlFile))
                    File.WriteAllText(htmlFile, "<html><head></head><body>&nbsp;</body></html>", Encoding.UTF8);

                // Navigation and Close are queued, so they run after the control has been removed
                // from the grid and the field cleared.
                _ = w.DispatcherQueue.TryEnqueue(() =>
                {
                    w.Source = new Uri(htmlFile, UriKind.Absolute);
                    w?.Close();
                });

                printWebViewGrid.Children.Remove(w);
                printWebViewControl = null;
            }
            finally
            {
                _Semaphore.Release();
            }
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            closeButton.IsEnabled = true;
        }
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        // Only hides the control. The web view and its handler stay attached.
        this.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed; // required
    }

    private async void CloseButton2_Click(object sender, RoutedEventArgs e)
    {
        var core = printWebViewControl?.CoreWebView2;
        if (core == null)
            return;

        // wait sync to avoid race condition
        await _Semaphore.WaitAsync();
        try
        {
            // Not awaited, so the gate is released before the script finishes.
            core.ExecuteScriptAsync("closePrint();");
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception)
        {
            return;
        }
        finally
        {
            _Semaphore.Release();
        }
    }
}
