/*
 * Holds the metadata of one audio track on the connected device, built from a bare path or copied
 * and converted from an AudioMediaEntry. The removal flag is the only property that raises change
 * notifications, and it also announces the derived IsAbleToPerformOperations so bound views
 * refresh both.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using was.android.connect.common.media;

namespace was.droidtransfer.features.music.data
{
    /// <summary>
    /// Represents a track on the connected device.
    /// </summary>
    [Serializable]
    public class TrackDetail : INotifyPropertyChanged
    {
        private bool _isMarkedForRemoval;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackDetail"/> class.
        /// </summary>
        /// <param name="path">The path to the track file.</param>
        public TrackDetail(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackDetail"/> class.
        /// </summary>
        /// <param name="amd">The Android media entry.</param>
        public TrackDetail(AudioMediaEntry amd)
        {
            Album = amd.Album;
            AlbumId = amd.AlbumId.ToString();
            Artist = amd.Artist;
            // Filled from the entry's Artist, so AlbumArtist and Artist hold the same value after
            // this constructor.
            AlbumArtist = amd.Artist;
            Composer = amd.Composer;
            Duration = (uint)amd.Duration;
            // Only the first genre is kept; a null or empty Genres sequence leaves Genre null.
            Genre = amd.Genres?.FirstOrDefault();
            IsPodcast = amd.IsPodcast;
            TrackNumber = (uint)amd.TrackNumber;
            DiscNumber = (uint)amd.DiscNumber;
            Year = (uint)amd.Year;
            TrackName = amd.Title;
            Path = amd.DataPath;
            FileSize = (uint)amd.Size;
            // DateTime(long) reads the number as ticks of 100 nanoseconds since 0001-01-01; a
            // value outside DateTime's range throws ArgumentOutOfRangeException.
            DateAdded = new DateTime(amd.DateAdded);
            DatabaseId = amd.Id;
            // DatabaseId keeps the id as long, while SongId holds a uint cast of the same id.
            SongId = (uint)amd.Id;
        }

        public long DatabaseId { get; set; }
        public string TrackName { get; set; }
        public string Artist { get; set; }
        public string AlbumArtist { get; set; }
        public string Composer { get; set; }
        public string Genre { get; set; }
        public uint Duration { get; set; }
        public uint Year { get; set; }
        /// <summary>
        /// Get-only, so it is set only by the constructors and never raises PropertyChanged.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Recomputed on each read: an empty string for a path with no extension, null when Path is
        /// null.
        /// </summary>
        public string FileExtension => System.IO.Path.GetExtension(Path);
        public uint FileSize { get; set; }
        public uint SongId { get; set; }
        public DateTime DateAdded { get; set; }
        public string Album { get; set; }
        public string AlbumId { get; set; }
        public uint TrackNumber { get; set; }
        public uint DiscNumber { get; set; }
        public bool IsPodcast { get; set; }
        public string LocalCopyPath { get; set; }

        /// <summary>
        /// Depends on Path and the removal flag, but only the flag's setter raises a notification
        /// for it.
        /// </summary>
        public bool IsAbleToPerformOperations => !string.IsNullOrWhiteSpace(Path) && !IsMarkedForRemoval;

        public bool IsMarkedForRemoval
        {
            get => _isMarkedForRemoval;
            set
            {
                // Returning early on an unchanged value keeps listeners from getting notifications
                // that change nothing.
                if (_isMarkedForRemoval == value) return;
                _isMarkedForRemoval = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMarkedForRemoval)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAbleToPerformOperations)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public override string ToString()
        {
            // Null parts concatenate as empty text, so missing fields leave extra spaces instead
            // of throwing.
            return TrackName + " " + Artist + " " + Album + " " + Genre;
        }
    }
}
