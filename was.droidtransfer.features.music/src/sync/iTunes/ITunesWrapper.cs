/*
 * Drives iTunes COM automation through one lazily created instance and answers static questions
 * about the local iTunes setup. Static members detect an installation and cache the answer. They
 * also locate the library folder and file from two preference plists or the My Music folder. The
 * constructor seeds IsCOMAvailable from the process list and subscribes to the COM-disabled and
 * COM-enabled events, which then toggle it. AddTrackAsync polls that flag before and during an
 * add.
 */
using iTunesLib;
using iTunesAdminLib;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using was.apple.plist;
using was.interop.windows.native;

namespace was.droidtransfer.features.music.sync.iTunes;

public partial class ITunesWrapper
{
    private bool _isCOMAvailable = false;

    public bool IsCOMAvailable
    {
        get => this._isCOMAvailable;
        private set => this._isCOMAvailable = value;

    }

    private static ITunesWrapper _instance;

    /// <summary>
    /// Set once LoadITunesComAutomation has created an application object; QuitIfLaunched does
    /// nothing while it is false.
    /// </summary>
    private static bool _hasLaunchedITunes = false;
    /// <summary>
    /// Null means not computed yet; after the first check the stored answer is returned without
    /// checking again.
    /// </summary>
    private static bool? _isInstalled;
    private static string _installPath;
    private static string _itlPath;

    public static ITunesWrapper Instance => _instance ??= new ITunesWrapper();

    public static bool IsInstalled => IsInstalledViaRegistry();

    public static string LibraryPath => GetITunesLibFolderPath();

    /// <summary>
    /// When no file path is known, the folder lookup runs only for its side effect of filling
    /// _itlPath. The result can still be null, and once a folder is cached the lookup returns early
    /// without setting it.
    /// </summary>
    public static string ITLFilePath
    {
        get
        {
            if (string.IsNullOrWhiteSpace(_itlPath))
            {
                ITunesWrapper.GetITunesLibFolderPath();
            }
            return _itlPath;
        }
    }

    private ITunesWrapper()
    {
        try
        {
            Process[] allProcesses = Process.GetProcessesByName("iTunes");
            // Counts a process whose name contains itunes but does not start with itunes helper;
            // with none, the flag stays false until the COM-enabled event fires.
            IsCOMAvailable = allProcesses.Any(proc => proc.ProcessName.ToLower().Contains("itunes") && !proc.ProcessName.ToLower().StartsWith("itunes helper"));
        }
        catch (Exception) { }
        // With a null application object the events stay unsubscribed, and Quit, Minimize,
        // Maximize and AddTrackAsync do nothing or return false.
        this.ITunesApp = LoadITunesComAutomation();
        if (this.ITunesApp != null)
        {
            this.ITunesApp.OnCOMCallsDisabledEvent += OnCOMCallsDisabled;
            this.ITunesApp.OnCOMCallsEnabledEvent += OnCOMCallsEnabled;
        }

    }

    /// <summary>
    /// The elevated COM check runs first, and its null result means undecided; only then are the
    /// Apple registry keys read, which always give a definite answer.
    /// </summary>
    private static bool IsInstalledViaRegistry()
    {
        if (_isInstalled != null)
        {
            return (bool)_isInstalled;
        }

        _isInstalled = CheckForWow_iTunesElevated();
        if (_isInstalled != null)
        {
            return (bool)_isInstalled;
        }

        return (bool)(_isInstalled = CheckForStandardiTunesKeys());
    }

    /// <summary>
    /// Returns true when the admin COM class can be created. A COMException leads to
    /// re-registration: iTunes.exe runs with /regserver under the runas verb, and creation is tried
    /// again. Other failures, a missing executable or an undecided outcome give null.
    /// </summary>
    private static bool? CheckForWow_iTunesElevated()
    {
        try
        {
            new iTunesAdminClass();
            return true;
        }
        catch (COMException)
        {
            // Not registered yet, try to register it below
        }
        catch (Exception)
        {
            return null;
        }

        try
        {
            string value;
            // The LocalServer32 value, if present, is taken as the folder holding iTunes.exe;
            // otherwise the 64-bit and then the regular Program Files folders are tried.
            value = (Environment.Is64BitOperatingSystem
                ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                .OpenSubKey("SOFTWARE", false)
                ?.OpenSubKey("Classes", false)
                ?.OpenSubKey("CLSID", false)
                ?.GetValue("LocalServer32") as string;
            string iTunesExePath;
            if (string.IsNullOrWhiteSpace(value))
            {
                iTunesExePath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramW6432%"), "iTunes", "iTunes.exe");
                if (!File.Exists(iTunesExePath))
                {
                    iTunesExePath = Path.Combine(Environment.ExpandEnvironmentVariables("%ProgramFiles%"), "iTunes", "iTunes.exe");
                    if (!File.Exists(iTunesExePath))
                    {
                        return null;
                    }
                }
            }
            else
            {
                iTunesExePath = Path.Combine(value, "iTunes.exe");
            }

            using var proc = new Process
            {
                StartInfo =
                {
                    Verb = "runas",
                    UseShellExecute = true,
                    FileName = iTunesExePath,
                    Arguments = "/regserver"
                }
            };

            proc.Start();
            // Waits at most 15 seconds; a timeout does not throw, so the retry below runs either
            // way.
            proc.WaitForExit(15000);

            // Give time to actually work!
            try // Test again
            {
                new iTunesAdminClass();
                return true;
            }
            catch (COMException)
            {
            }
            catch (Exception)
            {
                return null;
            }

            // If COM creation still fails but iTunesHelper.exe sits next to iTunes.exe, the
            // install counts as present.
            if (File.Exists(iTunesExePath.Replace("iTunes.exe", "iTunesHelper.exe")))
            {
                return true;
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Opens the Apple iTunes key under HKLM, falling back to HKCU, and takes its default value or
    /// else InstallDir. A folder value gets iTunes.exe appended before the existence check, and a
    /// value already ending in iTunes.exe is checked as it is.
    /// </summary>
    private static bool CheckForStandardiTunesKeys()
    {
        using var itunes = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Apple Inc.\\iTunes")
                                         ?? Registry.CurrentUser.OpenSubKey("SOFTWARE\\Apple Inc.\\iTunes");
        if (itunes == null)
        {
            return false;
        }

        object val = itunes?.GetValue("") ?? itunes?.GetValue("InstallDir");
        if (!(val is string path))
        {
            return false;
        }

        if (!path.EndsWith("iTunes.exe", StringComparison.OrdinalIgnoreCase))
        {
            path = Path.Combine(path, "iTunes.exe");
        }

        return File.Exists(path);
    }

    /// <summary>
    /// Returns the cached folder when set. Otherwise it tries the parent of the iTunesPrefs
    /// bookmark, then the iApps plist folder, then My Music\iTunes if that holds one of three
    /// library file names. Failures cache nothing, and any exception gives null, so the next call
    /// searches again.
    /// </summary>
    private static string GetITunesLibFolderPath()
    {
        if (!string.IsNullOrEmpty(_installPath))
        {
            return _installPath;
        }

        try
        {
            string path = GetiTunesLibFolderFromRegistryV2();
            if (!string.IsNullOrWhiteSpace(path))
            {
                _itlPath = _installPath;
                return _installPath = Path.GetDirectoryName(path);
            }

            path = GetiTunesLibFolderFromPListV2();
            if (!string.IsNullOrWhiteSpace(path))
            {
                return _installPath = path;
            }

            path = GetiTunesLibFolderFromRegistryV2();
            if (!string.IsNullOrWhiteSpace(path))
            {
                return _installPath = path;
            }

            string musicPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\iTunes\\";
            if (File.Exists(musicPath + "iTunes Media Library.xml") || File.Exists(musicPath + "iTunes Library.xml") ||
                File.Exists(musicPath + "iTunes Library.itl"))
            {
                return _installPath = musicPath;
            }

            return null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads the iTunes entry of com.apple.iApps.plist as a URI and takes its local path. Ten
    /// characters are cut at the first %5C%5C and leading backslashes are trimmed. If the parent
    /// folder is missing, one leading backslash is restored and the folder is checked again.
    /// _itlPath is set whenever the candidate file exists.
    /// </summary>
    private static string GetiTunesLibFolderFromPListV2()
    {
        string iniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Apple Computer\\iTunes\\com.apple.iApps.plist";
        if (!File.Exists(iniPath))
        {
            return null;
        }

        using var reader = new PlistReader(iniPath);
        var dictns = reader?.PlistContent?.MainDict?.Value as Hashtable;
        if (dictns is not { } || !dictns.Contains("iTunes"))
        {
            return null;
        }

        string xmlLibPath = dictns["iTunes"] as string;
        if (xmlLibPath == null || string.IsNullOrWhiteSpace(xmlLibPath))
        {
            return null;
        }

        var path = new Uri(xmlLibPath);
        string res = path.LocalPath;
        int index = res.IndexOf("%5C%5C");
        if (index != -1)
        {
            res = res.Remove(index, 10);
        }

        res = res.TrimStart('\\');
        if (File.Exists(res))
        {
            _itlPath = res;
        }

        string itlFolderPath = Path.GetDirectoryName(res);
        if (Directory.Exists(itlFolderPath))
        {
            return itlFolderPath;
        }

        res = "\\" + res;
        if (File.Exists(res))
        {
            _itlPath = res;
        }

        itlFolderPath = Path.GetDirectoryName(res);
        if (!Directory.Exists(itlFolderPath))
        {
            return null;
        }

        return itlFolderPath;
    }

    /// <summary>
    /// Follows exportDocumentLocationState to its NSURLBookmarkKey string, decodes it from Base64
    /// as UTF-16 text and returns it only if it names an existing directory. Invalid Base64 throws
    /// a FormatException, which the caller's catch turns into null.
    /// </summary>
    private static string GetiTunesLibFolderFromRegistryV2()
    {
        string iniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Apple Computer\\iTunes\\iTunesPrefs.plist";
        if (!File.Exists(iniPath))
        {
            return null;
        }

        using var reader = new PlistReader(iniPath);
        var dictns = reader?.PlistContent?.MainDict?.Value as Hashtable;
        if (dictns is not { } || !dictns.Contains("exportDocumentLocationState"))
        {
            return null;
        }

        var documentLocation = dictns["exportDocumentLocationState"] as PlistElement;
        if (documentLocation?.Value is not Hashtable hash || !hash.Contains("NSURLBookmarkKey"))
        {
            return null;
        }

        string val = hash["NSURLBookmarkKey"] as string;
        if (val == null || string.IsNullOrWhiteSpace(val))
        {
            return null;
        }

        var base64 = Convert.FromBase64String(val);
        var path = System.Text.Encoding.Unicode.GetString(base64);

        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
        {
            return null;
        }

        return path;
    }

    private readonly iTunesApp ITunesApp;
    /// <summary>
    /// On a COMException, InteropManager.Restart must report success; then, after a five-second
    /// pause, creation is tried once more. A second failure or any other exception gives null, and
    /// success sets _hasLaunchedITunes.
    /// </summary>
    private iTunesApp LoadITunesComAutomation()
    {
        iTunesApp app;
        try
        {
            app = new iTunesAppClass();
        }
        catch (COMException)
        {
            if (!InteropManager.Restart(out _)) return null;

            Thread.Sleep(5000);

            try
            {
                app = new iTunesAppClass();
            }
            catch (Exception)
            {
                return null;
            } // Fail again
        }
        catch (Exception)
        {
            return null;
        } // Fail hard
        if (app == null)
        {
            return null;
        }

        _hasLaunchedITunes = true;
        return app;
    }

    public void Maximize() { if (this.ITunesApp != null) this.ITunesApp.BrowserWindow.Minimized = false; }
    public void Minimize() { if (this.ITunesApp != null) this.ITunesApp.BrowserWindow.Minimized = true; }

    public void Quit()
    {
        try
        {
            this.ITunesApp?.Quit();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Creates a fresh application object to call Quit, so it works without the singleton; every
    /// exception is swallowed.
    /// </summary>
    public static void QuitIfLaunched()
    {
        if(!_hasLaunchedITunes) return;
        try
        {
            new iTunesAppClass().Quit();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Returns false without waiting when there is no app or no file. Otherwise it waits for COM
    /// calls to be enabled, adds the file to the library playlist and polls until the operation
    /// finishes. Cancellation surfaces as an exception from the delays, not as false.
    /// </summary>
    public async Task<bool> AddTrackAsync(string path, string title = null, string artist = null, string album = null, CancellationToken cancellationToken = default)
    {
        if(this.ITunesApp == null) return false;
        if (string.IsNullOrEmpty(path) || !File.Exists(path)) return false;

        await WaitForAvailabilityAsync(cancellationToken);

        IITLibraryPlaylist playlist = this.ITunesApp.LibraryPlaylist;
        if(playlist == null) return false;
        IITOperationStatus itOperationStatus = playlist.AddFile(path);
        if (itOperationStatus == null) return false;

        await WaitUntilDone(itOperationStatus, cancellationToken);

        // Exactly one added track is required; the COM collection is 1-based, so index 1 is that
        // track.
        if (itOperationStatus.Tracks == null || itOperationStatus.Tracks.Count != 1) return false;
        IITTrack component = itOperationStatus.Tracks[1];

        if (component == null) return false;
        // Supplied tags fill only fields that iTunes left empty, and blank arguments are ignored.
        if(!string.IsNullOrWhiteSpace(title) && string.IsNullOrEmpty(component.Name))
            component.Name = title;
        if (!string.IsNullOrWhiteSpace(artist) && string.IsNullOrEmpty(component.Artist))
            component.Artist = artist;
        if (!string.IsNullOrWhiteSpace(album) && string.IsNullOrEmpty(component.Album))
            component.Album = album;

        return true;
    }


    public Task WaitForAvailabilityAsync(CancellationToken cancellationToken = default)
    {
        return Task.Run(async () =>
        {
            const int interval = 200;
            while (!IsCOMAvailable)
            {
                await Task.Delay(interval, cancellationToken);
            }
        }, cancellationToken);
    }

    private Task WaitUntilDone(IITOperationStatus status, CancellationToken ct)
    {
        return Task.Run(async () =>
        {
            const int interval = 200;
            // Because of short-circuiting, InProgress, itself a COM call, is read only while COM
            // calls are enabled; each pass sleeps 200 ms.
            while (!IsCOMAvailable || status.InProgress)
            {
                await Task.Delay(interval, ct);
            }
        }, ct);
    }

    /// <summary>
    /// Clears the flag so both wait loops pause, and un-minimizes the browser window when a dialog
    /// is the reason. The loops resume only after OnCOMCallsEnabled sets the flag again.
    /// </summary>
    private void OnCOMCallsDisabled(ITCOMDisabledReason reason)
    {
        IsCOMAvailable = false;

        if (reason == ITCOMDisabledReason.ITCOMDisabledReasonDialog)
        {
            if (this.ITunesApp != null)
            {
                this.ITunesApp.BrowserWindow.Minimized = false;
            }
        }
    }
    private void OnCOMCallsEnabled()
    {
        IsCOMAvailable = true;
    }
}
