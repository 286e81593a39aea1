namespace was.droidtransfer.features.music.sync
{
    /// <summary>
    /// Metadata of a music track
    /// </summary>
    internal class TrackMetadata
    {
        /// <summary>
        /// Source of the track (defaults to Local)
        /// </summary>
        public TrackSource SourceTrackType
        {
            // Defaults to Local.
            get => _source;
            set
            {
                if (_source == value) return;
                // Only Local and ITunes are stored; AndroidDevice and unknown values are ignored
                // and leave the old source and fields unchanged.
                switch(value)
                {
                    default: return;
                    case TrackSource.Local:
                        _source = value;
                        // Switching source overwrites all ten fields with that source's defaults,
                        // discarding any values already held.
                        PopulateDefaultsForLocalTrack();
                        break;
                    case TrackSource.ITunes:
                        _source = value;
                        PopulateDefaultsForITunesTrack();
                        break;
                    case TrackSource.AndroidDevice: return;
                }
            }
        }

        /// <summary>
        /// Track title
        /// </summary>
        public string Title
        {
            get => _title; 
            // Setters are private, so the fields change only when Source changes.
            private set => _title = value;
        }

        /// <summary>
        /// Track artist
        /// </summary>
        public string Artist
        {
            get => _artist; 
            private set => _artist = value;
        }

        /// <summary>
        /// Track album
        /// </summary>
        public string Album
        {
            get => _album; 
            private set => _album = value;
        }

        /// <summary>
        /// Track album artist
        /// </summary>
        public string AlbumArtist
        {
            get => _albumArtist; 
            private set => _albumArtist = value;
        }

        /// <summary>
        /// Track genre
        /// </summary>
        public string Genre
        {
            get => _genre; 
            private set => _genre = value;
        }

        /// <summary>
        /// Track composer
        /// </summary>
        public string Composer
        {
            get => _composer; 
            private set => _composer = value;
        }

        /// <summary>
        /// Track year
        /// </summary>
        public string Year
        {
            get => _year; 
            private set => _year = value;
        }

        /// <summary>
        /// Track comment
        /// </summary>
        public string Comment
        {
            get => _comment; 
            private set => _comment = value;
        }

        /// <summary>
        /// Track publisher
        /// </summary>
        public string Publisher
        {
            get => _publisher; 
            private set => _publisher = value;
        }

        /// <summary>
        /// Track copyright
        /// </summary>
        public string Copyright
        {
            get => _copyright; 
            private set => _copyright = value;
        }

        /// <summary>
        /// Populate the track object defaults based on a local track
        /// </summary>
        private void PopulateDefaultsForLocalTrack()
        {
            // The same holders as the field initialisers, so switching back to Local restores the
            // starting state.
            Title = Holder136.hzi();
            Artist = Holder138.hzm();
            Album = Holder140.hzq();
            AlbumArtist = Holder142.hzu();
            Genre = Holder144.hzy();
            Composer = Holder146.iac();
            Year = Holder148.iag();
            Comment = Holder150.iak();
            Publisher = Holder152.iao();
            Copyright = Holder154.ias();
        }

        /// <summary>
        /// Populate the track object defaults based on an iTunes track
        /// </summary>
        private void PopulateDefaultsForITunesTrack()
        {
            Title = Holder156.iaw();
            Artist = Holder157.iay();
            Album = Holder158.iba();
            AlbumArtist = Holder159.ibc();
            Genre = Holder160.ibe();
            Composer = Holder161.ibg();
            Year = Holder162.ibi();
            Comment = Holder163.ibk();
            Publisher = Holder164.ibm();
            Copyright = Holder165.ibo();
        }

        /// <summary>
        /// Default title
        /// </summary>
        private string _title = Holder136.hzi();
        
        /// <summary>
        /// Default artist
        /// </summary>
        private string _artist = Holder138.hzm();
        
        /// <summary>
        /// Default album
        /// </summary>
        private string _album = Holder140.hzq();
        
        /// <summary>
        /// Default album artist
        /// </summary>
        private string _albumArtist = Holder142.hzu();

        /// <summary>
        /// Default genre
        /// </summary>
        private string _genre = Holder144.hzy();

        /// <summary>
        /// Default composer
        /// </summary>
        private string _composer = Holder146.iac();

        /// <summary>
        /// Default year
        /// </summary>
        private string _year = Holder148.iag();

        /// <summary>
        /// Default comment
        /// </summary>
        private string _comment = Holder150.iak();

        /// <summary>
        /// Default publisher
        /// </summary>
        private string _publisher = Holder152.iao();

        /// <summary>
        /// Default copyright
        /// </summary>
        private string _copyright = Holder154.ias();

        /// <summary>
        /// Default source to local
        /// </summary>
        private TrackSource _source = TrackSource.Local;
    }
}
