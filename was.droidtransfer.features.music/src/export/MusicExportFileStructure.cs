/*
 * Builds the destination path for an exported track from two ordered three-slot choices of
 * EMusicFilePathComponent: one for nested folder levels and one for parts of the file name. The
 * setters turn undefined enum values into None and raise PropertyChanged only when a slot actually
 * changes. DeterminePathComponents goes through the folder slots in order A, B, C and then the
 * file-name slots, skipping any that give blank text. It then adds a normalized extension, and
 * CreatePath combines the folder and file name. The file-name slots keep a rule: they never all
 * become None through their setters.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.utilities;

namespace was.droidtransfer.features.music.export
{
    public class MusicExportFileStructure : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Slot order is nesting order: A is the outermost folder under the destination. Slots
        /// start at the enum's default value.
        /// </summary>
        private readonly EMusicFilePathComponent[] _folderComponents = new EMusicFilePathComponent[3];

        public EMusicFilePathComponent FolderComponentA { get => _folderComponents[0]; set => SetFolder0(value); }
        public EMusicFilePathComponent FolderComponentB { get => _folderComponents[1]; set => SetFolder1(value); }
        public EMusicFilePathComponent FolderComponentC { get => _folderComponents[2]; set => SetFolder2(value); }

        private readonly EMusicFilePathComponent[] _fileNameComponents = new EMusicFilePathComponent[3];

        /// <summary>
        /// The property raises its own event only when SetFileName returns true. SetFileName may
        /// already have raised an event for FileNameComponentC.
        /// </summary>
        public EMusicFilePathComponent FileNameComponentA { get => _fileNameComponents[0]; set { if (SetFileName(0, value)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileNameComponentA))); } }
        public EMusicFilePathComponent FileNameComponentB { get => _fileNameComponents[1]; set { if (SetFileName(1, value)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileNameComponentB))); } }
        public EMusicFilePathComponent FileNameComponentC { get => _fileNameComponents[2]; set { if (SetFileName(2, value)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileNameComponentC))); } }

        /// <summary>
        /// Worked case: the slots are [Artist, None, None] and A is set to None. All three slots
        /// are now None, so slot C becomes SongName and raises its event, and the method returns
        /// true, so A raises its event too. If the slots are [None, None, SongName] and C is set to
        /// None, C is put back and its event is raised once. The method returns false, so the
        /// setter does not raise a second event.
        /// </summary>
        private bool SetFileName(int index, EMusicFilePathComponent component)
        {
            // Enum.IsDefined rejects integers cast to the enum that are not declared members.
            // Those become None.
            var sanitized = Enum.IsDefined(typeof(EMusicFilePathComponent), component) ? component : EMusicFilePathComponent.None;

            if (_fileNameComponents[index] == sanitized)
            {
                return false;
            }

            _fileNameComponents[index] = sanitized;

            // The rule is met as long as at least one slot is not None.
            if (!_fileNameComponents.All(x => x == EMusicFilePathComponent.None))
            {
                return true;
            }

            _fileNameComponents[2] = EMusicFilePathComponent.SongName;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileNameComponentC)));

            return index != 2;

        }

        /// <summary>
        /// The folder slots have no rule like the file-name slots. All three may be None, and then
        /// files go directly into the destination.
        /// </summary>
        private bool SetFolder0(EMusicFilePathComponent component)
        {
            var sanitized = Enum.IsDefined(typeof(EMusicFilePathComponent), component) ? component : EMusicFilePathComponent.None;

            if (_folderComponents[0] == sanitized)
            {
                return false;
            }

            _folderComponents[0] = sanitized;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderComponentA)));

            return true;
        }

        private bool SetFolder1(EMusicFilePathComponent component)
        {
            var sanitized = Enum.IsDefined(typeof(EMusicFilePathComponent), component) ? component : EMusicFilePathComponent.None;

            if (_folderComponents[1] == sanitized)
            {
                return false;
            }

            _folderComponents[1] = sanitized;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderComponentB)));

            return true;
        }

        private bool SetFolder2(EMusicFilePathComponent component)
        {
            var sanitized = Enum.IsDefined(typeof(EMusicFilePathComponent), component) ? component : EMusicFilePathComponent.None;

            if (_folderComponents[2] == sanitized)
            {
                return false;
            }

            _folderComponents[2] = sanitized;

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FolderComponentC)));

            return true;
        }

        /// <summary>
        /// Parses the file structure into all the components that make the destination folder and file name respectively. 
        /// </summary>
        /// <param name="destination">The desired base destination that is the root for farther folder components.</param>
        /// <param name="track">The track associated with the desired destination.</param>
        /// <param name="playlistName">The playlist associated with the given track.</param>
        public (string folder, string fileName) DeterminePathComponents(string destination, TrackDetail track, string playlistName = "")
        {
            // Example: A = Artist, B = Album, C = None, with destination "D:\Music". This gives
            // "D:\Music\<artist>\<album>". Blank values, such as None or Playlist with no
            // playlistName, are skipped, so no empty folder level is added.
            foreach (var component in _folderComponents)
            {
                var folderName = GetFolderComponent(component, track, playlistName);

                if (!string.IsNullOrWhiteSpace(folderName))
                {
                    destination = System.IO.Path.Combine(destination, FileSystemUtilities.GetSafeFileName(folderName));
                }
            }

            var fileNameComponents = new System.Collections.Generic.List<string>();

            foreach (var component in _fileNameComponents)
            {
                // File-name slots use the same mapping as folders. For example, TrackNumber, None
                // and SongName give "7 - <song name>".
                var value = GetFolderComponent(component, track, playlistName);

                if (!string.IsNullOrWhiteSpace(value))
                {
                    fileNameComponents.Add(FileSystemUtilities.GetSafeFileName(value));
                }
            }

            // The media type may come with or without a leading dot. Both "mp3" and ".mp3" become
            // ".mp3", and null or empty gives no extension.
            var mediaType = string.IsNullOrEmpty(track.FileExtension) ? string.Empty : ("." + track.FileExtension.TrimStart('.'));

            // Only these two media types are renamed, with case ignored. Every other extension is
            // kept as given.
            if (mediaType.Equals(".mp4a", StringComparison.OrdinalIgnoreCase))
            {
                mediaType = ".m4a";
            }
            else if (mediaType.Equals(".x-wav", StringComparison.OrdinalIgnoreCase))
            {
                mediaType = ".wav";
            }

            // The list can still be empty when every chosen slot gives blank text, for example
            // only Playlist with no playlistName. In that case the track name alone is used, or
            // Holder122.hyg() if the track name is null.
            var fileName = fileNameComponents.Count > 0 ? string.Join(" - ", fileNameComponents) : FileSystemUtilities.GetSafeFileName(track.TrackName ?? Holder122.hyg());

            // The extension goes on after the join, so the " - " separator never comes before it.
            fileName += mediaType;

            return (destination, fileName);
        }


        /// <summary>
        /// Parses the file structure into all the components that make the complete file name. This method writes this full file name to the given destination.
        /// </summary>
        /// <param name="destination">The desired base destination appended with the determined path.</param>
        /// <param name="track">The track associated with the desired destination.</param>
        /// <param name="playlistName">The playlist associated with the given track.</param>
        public string CreatePath(string destination, TrackDetail track, string playlistName = "")
        {
            // Takes the same inputs as DeterminePathComponents and joins its two results, for
            // example "D:\Music\<artist>\<album>\7 - <song name>.mp3".
            var (folder, fileName) = this.DeterminePathComponents(destination, track, playlistName);

            return Path.Combine(folder, fileName);
        }

        /// <summary>
        /// Turns one slot into text. Null text fields are replaced by the results of the named
        /// helpers. Track and disc numbers are printed as they are, even when zero, but a Year of 0
        /// is replaced by UnknownYearProvider.fyx(). Playlist returns playlistName unchanged, which
        /// defaults to empty and so is skipped by callers.
        /// </summary>
        private static string GetFolderComponent(EMusicFilePathComponent component, TrackDetail track, string playlistName = "")
        {
            switch (component)
            {
                case EMusicFilePathComponent.None:
                    return String.Empty;
                case EMusicFilePathComponent.Artist:
                    return track.Artist ?? ArtistFallbacks.GetUnknownArtist();
                case EMusicFilePathComponent.Album:
                    return track.Album ?? Holder348.ipr();
                case EMusicFilePathComponent.SongName:
                    return track.TrackName ?? Holder122.hyg();
                case EMusicFilePathComponent.Genre:
                    return track.Genre ?? UnknownGenreProvider.fyr();
                case EMusicFilePathComponent.TrackNumber:
                    return track.TrackNumber.ToString();
                case EMusicFilePathComponent.DiscNumber:
                    return track.DiscNumber.ToString();
                case EMusicFilePathComponent.Year:
                    return track.Year == 0 ? UnknownYearProvider.fyx() : track.Year.ToString();
                case EMusicFilePathComponent.Playlist:
                    return playlistName;
                default:
                    return string.Empty;
            }
        }
    }
}
