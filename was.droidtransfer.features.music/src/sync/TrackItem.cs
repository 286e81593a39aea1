/*
 * Wraps one MusicTrack for display in a list. It supplies fallback text for missing fields, a
 * title prefixed with the track number, a colour chosen by source, a case-insensitive text filter
 * and a selection flag. A change to the flag raises both this item's PropertyChanged and a static
 * SelectionChanged.
 */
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
        /// Static, so one handler hears selection changes from every item; the sender identifies
        /// which item changed.
        /// </summary>
        public static event EventHandler SelectionChanged;

        public MusicTrack Track => _track;

        public TrackSource TrackType => _source;

        /// <summary>
        /// A track number of 0 or below shows the title alone; number 5 shows "5", then the
        /// separator string, then the title.
        /// </summary>
        public string TitleWithNumber =>
            TrackNumber <= 0 ? Title : $"{TrackNumber}{StringTable.Lookup(26799)}{Title}";

        /// <summary>
        /// The fallback wrapping is used only when Title is null; an empty title is shown as empty.
        /// </summary>
        public string Title => Track.Title ?? StringTable.Lookup(26789) + Holder122.hyg() + StringTable.Lookup(26701);

        public string Artist => Track.Artist ?? StringTable.Lookup(26703) + ArtistFallbacks.GetUnknownArtist() + StringTable.Lookup(26697);

        public string Album => Track.Album ?? StringTable.Lookup(26699) + Holder012.hpu() + StringTable.Lookup(26693);

        public int TrackNumber => Track.TrackNumber;

        public long FileSize => Track.Size;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // No events are raised when the value is unchanged.
                if (value == _isSelected) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private readonly MusicTrack _track;
        private readonly TrackSource _source;

        private bool _isSelected;

        public TrackItem(MusicTrack track, TrackSource source)
        {
            _track = track;
            _source = source;
        }

        public bool Contains(string lowerFilterText)
        {
            // Matching ignores case, so the argument need not be lowercased; null fields are
            // skipped, and an empty filter matches any item with a non-null title, artist or
            // album.
            if (Track.Title?.Contains(lowerFilterText, StringComparison.OrdinalIgnoreCase) ?? false) return true;
            if (Track.Artist?.Contains(lowerFilterText, StringComparison.OrdinalIgnoreCase) ?? false) return true;
            if (Track.Album?.Contains(lowerFilterText, StringComparison.OrdinalIgnoreCase) ?? false) return true;

            return false;
        }

        /// <summary>
        /// Local and iTunes tracks share blue; any other source value falls back to black.
        /// </summary>
        public Windows.UI.Color SourceColor =>
            TrackType switch
            {
                TrackSource.AndroidDevice => Colors.Green,
                TrackSource.Local => Colors.Blue,
                TrackSource.ITunes => Colors.Blue,
                _ => Colors.Black
            };

        /// <summary>
        /// Builds a new brush on every read.
        /// </summary>
        public Microsoft.UI.Xaml.Media.Brush IconBrush => new Microsoft.UI.Xaml.Media.SolidColorBrush(SourceColor);
    }
}
