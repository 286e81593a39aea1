/*
 * Album holds summary metadata for one music album. It is either left empty or built from a group
 * of audio entries that share an album name. Single-value fields come from the group's first
 * entry, while the track count and run time are totals over every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using was.android.connect.common.media;

namespace was.droidtransfer.features.music.data
{
    public class Album
    {
        /// <summary>
        /// Untyped identifier taken from the first entry's AlbumId.
        /// </summary>
        public object id;
        private string name;
        private string albumArtist;
        private int year;
        private string genre;
        private int trackCount;
        private long runTime;
        private bool containsOnlyRemoteTracks;
        /// <summary>
        /// Id of the group's first entry, used to pick the album's artwork.
        /// </summary>
        private object trackDatabaseIdForRepresentativeArtwork;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string AlbumArtist
        {
            get { return albumArtist; }
            set { albumArtist = value; }
        }

        public int Year
        {
            get { return year; }
            set { year = value; }
        }

        public string Genre
        {
            get { return genre; }
            set { genre = value; }
        }

        public int TrackCount
        {
            get { return trackCount; }
            set { trackCount = value; }
        }

        /// <summary>
        /// A single: an album of one track.
        /// </summary>
        public bool issingles => TrackCount <= 1;

        public long RunTime
        {
            get { return runTime; }
            set { runTime = value; }
        }

        public bool ContainsOnlyRemoteTracks
        {
            get { return containsOnlyRemoteTracks; }
            set { containsOnlyRemoteTracks = value; }
        }

        public object TrackDatabaseIdForRepresentativeArtwork
        {
            get { return trackDatabaseIdForRepresentativeArtwork; }
            set { trackDatabaseIdForRepresentativeArtwork = value; }
        }

        public Album()
        {
            // Only AlbumArtist starts as an empty string; Name and Genre stay null.
            this.AlbumArtist = "";
        }

        /// <summary>
        /// Populate an Album from a List of AudioMediaEntry which are grouped by AlbumName
        /// </summary>
        public Album(IGrouping<string, AudioMediaEntry> albumGroup)
        {
            // A null group returns before any field is set, so AlbumArtist stays null here too.
            if (albumGroup == null) return;
            var first = albumGroup.First();
            if (first == null) return;
            // If any step throws, fields set before it keep their values and later ones keep their
            // defaults.
            try
            {
                this.id = first.AlbumId;
                this.AlbumArtist = first.Artist ?? "";
                this.Name = first.Album ?? "";
                this.TrackCount = albumGroup.Count();
                this.Year = first.Year;
                // Null when Genres is null or empty.
                this.Genre = first.Genres?.FirstOrDefault();
                // Durations of 180000 and 240000 give a RunTime of 420000, in the same unit as
                // Duration.
                this.RunTime = albumGroup.Sum(e => e.Duration);
                this.ContainsOnlyRemoteTracks = false;
                this.TrackDatabaseIdForRepresentativeArtwork = first.Id;
            }
            catch (Exception)
            {
            }
        }
    }
}
