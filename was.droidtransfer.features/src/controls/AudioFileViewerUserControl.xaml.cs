/*
 * Plays an audio file in a WebView by writing a small HTML page with an audio element next to the
 * file and navigating to it. Setting ClientFile downloads the device file into a temporary
 * AudioCache folder through the static AndroidClient, reusing a non-empty cached copy, while
 * setting FilePath plays a local path directly. A load counter lets a newer load stop an older one
 * after its awaits. The _isDisposing flag keeps a load from starting another load when it sets the
 * other property. Before each load the WebView is blanked, and the previous file is deleted if it
 * lies under the temp folder.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Windows.Storage;
using was.android.communication.client;
using was.android.communication.client.Streaming;
using was.android.connect.common.files;
using was.droidtransfer.features.data;

namespace was.droidtransfer.features.controls;

public sealed partial class AudioFileViewerUserControl
{
    /// <summary>
    /// Shared by all instances and read only when ClientFile changes, so it must be set before
    /// ClientFile is assigned.
    /// </summary>
    public static AndroidClient? AndroidClient { get; set; }

    private static void OnClientFileChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        (d as AudioFileViewerUserControl)?.DisplayAudio(e.NewValue as IClientFile, AndroidClient);

    public IClientFile? ClientFile
    {
        get
            => GetValue(ClientFileProperty) as IClientFile;
        set
            => SetValue(ClientFileProperty, value);
    }

    public static readonly DependencyProperty ClientFileProperty = DependencyProperty.Register(
        nameof(ClientFile),
        typeof(IClientFile),
        typeof(AudioFileViewerUserControl),
        new PropertyMetadata(null, OnClientFileChanged)
    );

    private static void OnFilePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        (d as AudioFileViewerUserControl)?.DisplayAudio(e.NewValue as string);

    public string? FilePath
    {
        get
            => GetValue(FilePathProperty) as string;
        set
            => SetValue(FilePathProperty, value);
    }

    public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(
        nameof(FilePath),
        typeof(string),
        typeof(AudioFileViewerUserControl),
        new PropertyMetadata(null, OnFilePathChanged)
    );

    /// <summary>
    /// Read only when the HTML page is built, so a change applies from the next load on.
    /// </summary>
    public bool AutoPlay { get; set; }

    /// <summary>
    /// True only around the property sets inside a load; the finally blocks reset it if an
    /// exception interrupts one of them.
    /// </summary>
    bool _isDisposing = false;

    /// <summary>
    /// Each DisplayAudio call increments this and keeps its own copy; after an await, a mismatch
    /// means a newer call has started, so the older one stops.
    /// </summary>
    int _loadVersion;

    public AudioFileViewerUserControl()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Callers do not await this async void method, so its exceptions are caught inside and end in
    /// a blank WebView.
    /// </summary>
    public async void DisplayAudio(IClientFile? clientFile, AndroidClient? androidClient)
    {
        if (_isDisposing)
        {
            return;
        }

        // The flag is set while FilePath is changed so the FilePath change callback, which calls
        // the other overload, returns at once instead of starting a second load. A call that
        // arrives while a load is in progress supersedes that load.
        var loadVersion = ++_loadVersion;

        try
        {
            try
            {
                await DisposeWebViewAsync(); // release previous file handle

                if (loadVersion != _loadVersion)
                {
                    return;
                }

                // Clears the old path after DisposeWebViewAsync has deleted that file, so it is
                // not looked up again.
                _isDisposing = true;
                FilePath = null;
                _isDisposing = false;

                if (clientFile is null || androidClient is null)
                {
                    return;
                }

                // The cache name is built from Id, DateUtc ticks and the original extension. For
                // example, Id 42, DateUtc ticks D and "a.mp3" give "42-D.mp3". A changed
                // modification value produces a new name, so an older cached copy is not reused.
                var filenameOnDevice = $@"{clientFile.Id}-{clientFile.DateUtc.Ticks}{Path.GetExtension(clientFile.DataPath)}";

                var localFolder = ApplicationData.Current.TemporaryFolder;
                var storageFolder = await localFolder.CreateFolderAsync("AudioCache", CreationCollisionOption.OpenIfExists);

                var existingFile = await storageFolder.TryGetItemAsync(filenameOnDevice) as StorageFile;

                // A zero-length cached file counts as missing and is downloaded again.
                var needsDownload = existingFile is null
                    || (await existingFile.GetBasicPropertiesAsync()).Size is 0;

                if (needsDownload)
                {
                    // A false result ends the load and leaves the WebView blank.
                    if (!await FileNetworkStream.StreamFromClient(
                        new FileSummary()
                        {
                            Path = clientFile.DataPath,
                            IsFile = true
                        },
                        Path.Combine(storageFolder.Path, filenameOnDevice),
                        androidClient))
                    {
                        return;
                    }

                    existingFile = await storageFolder.GetFileAsync(filenameOnDevice);
                    var appProperties = await existingFile.GetBasicPropertiesAsync();

                    // A download that produced an empty file is not shown.
                    if (appProperties.Size is 0)
                    {
                        return;
                    }
                }

                // Checked again because the download can take long enough for another load to
                // begin.
                if (loadVersion != _loadVersion)
                {
                    return;
                }

                _isDisposing = true;
                // Recording the cached path lets the next load's DisposeWebViewAsync delete this
                // copy.
                FilePath = existingFile!.Path;
                _isDisposing = false;
                await DisplayAudioForPath(existingFile.Path);
            }
            catch (Exception)
            {
                // Only the current load blanks the view, so a failing stale load cannot clear a
                // newer one's page.
                if (loadVersion == _loadVersion)
                {
                    await DisposeWebViewAsync();
                }
            }
        }
        finally
        {
            _isDisposing = false;
        }
    }

    /// <summary>
    /// The new path is passed to DisposeWebViewAsync, so setting FilePath to the path it already
    /// holds does not delete that file.
    /// </summary>
    public async void DisplayAudio(string? filePath)
    {
        if (_isDisposing)
        {
            return;
        }

        // The flag is set while ClientFile is cleared so the ClientFile change callback returns
        // at once instead of starting a cached download.
        var loadVersion = ++_loadVersion;

        try
        {
            await DisposeWebViewAsync(filePath); // release previous file handle

            if (loadVersion != _loadVersion)
            {
                return;
            }

            _isDisposing = true;
            ClientFile = null;
            _isDisposing = false;

            // A null path only clears the view and the ClientFile.
            if (filePath is not null)
            {
                await DisplayAudioForPath(filePath);
            }
        }
        finally
        {
            _isDisposing = false;
        }
    }

    async Task DisplayAudioForPath(string filePath)
    {
        try
        {
            // Build a minimal HTML wrapper around the <audio> tag.
            double height =
                !double.IsNaN(Height) && double.IsFinite(Height)
                    ? Height
                    : (!double.IsNaN(ActualHeight) && double.IsFinite(ActualHeight)
                        ? ActualHeight
                        : 48d); // sane fallback for first render

            var fileName = Path.GetFileName(filePath);

            var autoPlayAttr = AutoPlay ? " autoplay=\"autoplay\"" : string.Empty;
            // Roughly centers the player: height 120 gives floor(60) - 27 = 33 px, while height 48
            // gives 24 - 27 = -3, clamped to 0.
            var topMargin = (int)Math.Max(Math.Floor(height / 2d) - 27d, 0d);

            var html =
            $"""
            <!DOCTYPE html>
            <html>
            <head>
            <meta charset="utf-8">
            <title>{fileName}</title>
            </head>
            <body style="margin:0px; background:#222529;">
            <audio id="player" controls{autoPlayAttr} src="{filePath}" style="width: 100%; margin-top: {topMargin}px;"></audio>
            </body>
            </html>
            """;

            // For example, a cached "42-D.mp3" gets "42-D.html" in the same folder; the page is
            // overwritten on each load.
            var htmlPath = Path.ChangeExtension(filePath, ".html");

            //Let the file completely load before setting the webview to the file path
            using var writer = new StreamWriter(htmlPath, false, Encoding.UTF8);
            writer.Write(html);

            await webview.EnsureCoreWebView2Async();

            // The Source change is queued on the WebView's dispatcher rather than set directly.
            webview.DispatcherQueue.TryEnqueue(() =>
            {
                webview.Source = new Uri(htmlPath, UriKind.Absolute);
            });
        }
        catch (Exception)
        {
        }
    }

    void NavigateToBlank()
    {
        webview.NavigateToString("");
    }

    async Task DisposeWebViewAsync(string? previousPath = null)
    {
        // The core WebView must be initialized before it can navigate.
        await webview.EnsureCoreWebView2Async();

        webview.DispatcherQueue.TryEnqueue(NavigateToBlank);

        // Read before the caller changes FilePath, so this is the file from the previous load.
        var currentPath = FilePath;

        if (currentPath is null || currentPath == previousPath)
        {
            return;
        }

        try
        {
            // Files outside the temporary folder, such as a path given through FilePath, are never
            // deleted.
            if (currentPath.StartsWith(ApplicationData.Current.TemporaryFolder.Path))
            {
                File.Delete(currentPath);
            }
        }
        catch (Exception)
        {
        }
    }
}
