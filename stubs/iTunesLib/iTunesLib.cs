// Replaces iTunes' COM type libraries (iTunesLib, iTunesAdminLib), which was.droidtransfer.features.music ITunesWrapper drives.
// iTunes is a host program and can't be had here: this is a plain stand-in for it, holding one
// library in memory for the process (as the one running iTunes holds its own), with the interfaces
// and members the code calls. AddFile adds a track read from the file's tags, or its name.
namespace iTunesLib
{
    public enum ITCOMDisabledReason
    {
        ITCOMDisabledReasonDialog = 1
    }

    public delegate void _IiTunesEvents_OnCOMCallsDisabledEventEventHandler(ITCOMDisabledReason reason);
    public delegate void _IiTunesEvents_OnCOMCallsEnabledEventEventHandler();

    public interface iTunesApp
    {
        IITBrowserWindow BrowserWindow { get; }
        IITLibraryPlaylist LibraryPlaylist { get; }
        void Quit();
        event _IiTunesEvents_OnCOMCallsDisabledEventEventHandler OnCOMCallsDisabledEvent;
        event _IiTunesEvents_OnCOMCallsEnabledEventEventHandler OnCOMCallsEnabledEvent;
    }

    public interface IITBrowserWindow
    {
        bool Minimized { get; set; }
    }

    public interface IITLibraryPlaylist
    {
        IITOperationStatus AddFile(string filePath);
    }

    public interface IITOperationStatus
    {
        bool InProgress { get; }
        IITTrackCollection Tracks { get; }
    }

    /// <summary>As in COM, the indexer is 1-based.</summary>
    public interface IITTrackCollection
    {
        int Count { get; }
        IITTrack this[int index] { get; }
    }

    public interface IITTrack
    {
        string Name { get; set; }
        string Artist { get; set; }
        string Album { get; set; }
    }

    /// <summary>Creating one attaches to the one "running" iTunes and its library.</summary>
    public class iTunesAppClass : iTunesApp
    {
        private static readonly Library library = new();
        private static readonly Window window = new();

        public IITBrowserWindow BrowserWindow => window;
        public IITLibraryPlaylist LibraryPlaylist => library;

        /// <summary>Closing iTunes keeps its library, as iTunes keeps it on disk.</summary>
        public void Quit() => window.Minimized = true;

        public event _IiTunesEvents_OnCOMCallsDisabledEventEventHandler OnCOMCallsDisabledEvent;

        /// <summary>
        /// Its library is loaded once this object exists, so it accepts calls: as iTunes announces
        /// that, each handler is told as soon as it attaches.
        /// </summary>
        public event _IiTunesEvents_OnCOMCallsEnabledEventEventHandler OnCOMCallsEnabledEvent
        {
            add => value?.Invoke();
            remove { }
        }

        private sealed class Window : IITBrowserWindow
        {
            public bool Minimized { get; set; }
        }

        private sealed class Track : IITTrack
        {
            public string Location { get; init; }
            public string Name { get; set; }
            public string Artist { get; set; }
            public string Album { get; set; }
        }

        private sealed class Library : IITLibraryPlaylist
        {
            private readonly List<Track> tracks = new();

            /// <summary>
            /// Adds the file as a track, or finds it when it is already in the library. A missing file
            /// adds nothing (the status then holds no track).
            /// </summary>
            public IITOperationStatus AddFile(string filePath)
            {
                lock (tracks)
                {
                    if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                        return new OperationStatus([]);

                    var fullPath = Path.GetFullPath(filePath);
                    var track = tracks.Find(t => string.Equals(t.Location, fullPath, StringComparison.OrdinalIgnoreCase));
                    if (track == null)
                    {
                        track = ReadTrack(fullPath);
                        tracks.Add(track);
                    }

                    return new OperationStatus([track]);
                }
            }

            private static Track ReadTrack(string path)
            {
                string title = null, artist = null, album = null;
                try
                {
                    using var file = TagLib.File.Create(path);
                    title = file.Tag.Title;
                    artist = file.Tag.FirstPerformer;
                    album = file.Tag.Album;
                }
                catch (Exception)
                {
                    // No readable tags: iTunes names the track after its file.
                }

                return new Track
                {
                    Location = path,
                    Name = string.IsNullOrWhiteSpace(title) ? Path.GetFileNameWithoutExtension(path) : title,
                    Artist = artist ?? string.Empty,
                    Album = album ?? string.Empty
                };
            }
        }

        private sealed class OperationStatus(IReadOnlyList<IITTrack> tracks) : IITOperationStatus, IITTrackCollection
        {
            public bool InProgress => false;
            public IITTrackCollection Tracks => this;
            public int Count => tracks.Count;
            public IITTrack this[int index] => tracks[index - 1];
        }
    }
}

namespace iTunesAdminLib
{
    /// <summary>iTunes' admin object; that it can be created tells the caller iTunes is installed.</summary>
    public class iTunesAdminClass
    {
    }
}
