using Microsoft.UI;
using System;
using System.ComponentModel;
using System.Linq;
using was.android.connect.common.media;

namespace was.droidtransfer.features.music.sync
{
    internal class TrackItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static, so one handler hears selection changes from every item.
        /// </summary>
        public static event EventHandler SelectionChanged;

        public MusicTrack Track => _track;

        public TrackSource Source => _source;

        /// <summary>
        /// A track number of zero or below is left out of the text.
        /// </summary>
        public string TitleWithNumber =>
            TrackNumber <= 0 ? ArtistName : $"{TrackNumber}{StringTable.flb(26799)}{ArtistName}";

        /// <summary>
        /// ArtistName reads Title, AlbumName reads Artist and TrackTitle reads Album; binding code
        /// relies on these names as they stand.
        /// </summary>
        public string ArtistName => Track.Title ?? StringTable.flb(26789) + Holder122.hyg() + StringTable.flb(26701);

        public string AlbumName => Track.Artist ?? StringTable.flb(26703) + ArtistFallbacks.glu() + StringTable.flb(26697);

        public string TrackTitle => Track.Album ?? StringTable.flb(26699) + Holder012.hpu() + StringTable.flb(26693);

        public int TrackNumber => Track.TrackNumber;

        public long FileSize => Track.FileSize64;

        public bool IsSelectedForSync
        {
            get { return _isSelectedForSync; }
            set
            {
                // Both events fire only on a real change.
                if (value == _isSelectedForSync) return;
                _isSelectedForSync = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelectedForSync)));
                // Raised after PropertyChanged, with the item as sender.
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private readonly MusicTrack _track;
        private readonly TrackSource _source;

        private bool _isSelectedForSync;

        public TrackItem(MusicTrack track, TrackSource source)
        {
            _track = track;
            _source = source;
        }

        /// <summary>
        /// Matching ignores case, so the text need not be lower-cased first; null fields count as
        /// no match.
        /// </summary>
        public bool MatchesSearch(string lowerFilterText)
        {
            // Only title, artist and album are searched.
            if (Track.Title?.Contains(lowerFilterText, StringComparison.OrdinalIgnoreCase) ?? false) return true;
            if (Track.Artist?.Contains(lowerFilterText, StringComparison.OrdinalIgnoreCase) ?? false) return true;
            if (Track.Album?.Contains(lowerFilterText, StringComparison.OrdinalIgnoreCase) ?? false) return true;

            return false;
        }

        /// <summary>
        /// Local and ITunes share one colour; any other source is shown in black.
        /// </summary>
        public Windows.UI.Color SourceColor =>
            Source switch
            {
                TrackSource.AndroidDevice => Colors.Green,
                TrackSource.Local => Colors.Blue,
                TrackSource.ITunes => Colors.Blue,
                _ => Colors.Black
            };

        /// <summary>
        /// A new brush is made on every read.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush SourceBrush => new Microsoft.UI.Xaml.Media.SolidColorBrush(SourceColor);
    }
}
