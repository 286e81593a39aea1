/*
 * Orders TrackDetail objects by one field chosen through ETrackSort, then breaks ties with a fixed
 * chain of other fields. Compare sends each call to the CompareBy method for the stored sort mode.
 * That method walks single-field helpers and returns the first non-zero result, so zero comes back
 * only when every field in its chain is equal. The helpers accept null tracks and treat one like a
 * track with null strings and zero numbers, so a null track sorts among tracks with missing tags
 * instead of throwing.
 */
using System;
using System.Collections.Generic;

namespace was.droidtransfer.features.music.data
{
    /// <summary>
    /// Universal comparer to make TrackSortingComparers in the future easier...
    /// </summary>
    public class TrackComparer : IComparer<TrackDetail>
    {
        /// <summary>
        /// Set once in the constructor, so an instance keeps one sort mode for its lifetime; a
        /// different order needs a new comparer.
        /// </summary>
        private readonly ETrackSort trackSort;

        public TrackComparer(ETrackSort trackSort)
        {
            this.trackSort = trackSort;
        }

        public int Compare(TrackDetail x, TrackDetail y)
        {
            // Any value not listed, including an undefined enum value, falls back to the name
            // order instead of throwing.
            return trackSort switch
            {
                ETrackSort.Name => CompareByName(x, y),
                ETrackSort.Artist => CompareByArtist(x, y),
                ETrackSort.Album => CompareByAlbum(x, y),
                ETrackSort.Year => CompareByYear(x, y),
                ETrackSort.Genre => CompareByGenre(x, y),
                ETrackSort.Duration => CompareByDuration(x, y),
                _ => CompareByName(x, y),
            };
        }

        /// <summary>
        /// Chain: name, artist, album, composer, disc number, genre, year, duration; track number
        /// is not part of this chain.
        /// </summary>
        private static int CompareByName(TrackDetail x, TrackDetail y)
        {
            int result = CompareTrackName(x, y);
            // For better stable sorting we only compare the different property and if it's a duplicate we compare the following unique property.
            if (result != 0)
            {
                return result;
            }
            result = CompareArtist(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareAlbum(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareComposer(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareDiscNumber(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareGenre(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareYear(x, y);
            if (result != 0)
            {
                return result;
            }
            return CompareDuration(x, y);
        }

        /// <summary>
        /// Same tie-break chain as the name order with artist and name swapped, so two tracks by
        /// one artist fall through to their names, compared without regard to case.
        /// </summary>
        private static int CompareByArtist(TrackDetail x, TrackDetail y)
        {
            int result = CompareArtist(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareTrackName(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareAlbum(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareComposer(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareDiscNumber(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareGenre(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareYear(x, y);
            if (result != 0)
            {
                return result;
            }
            return CompareDuration(x, y);
        }

        /// <summary>
        /// Album, then track number, composer, disc number, name, genre, year and duration; artist
        /// is not compared here. Because track number comes before disc number, an album's disc 2
        /// track 1 sorts ahead of its disc 1 track 2, and disc number only decides when track
        /// numbers tie.
        /// </summary>
        private static int CompareByAlbum(TrackDetail x, TrackDetail y)
        {
            int result = CompareAlbum(x, y);
            if (result != 0)
            {
                return result;
            }

            // Compare Track numbers next
            result = CompareTrackNumber(x, y);
            // Example: same album with track numbers 3 and 7 gives 3.CompareTo(7) < 0, so track 3
            // comes first.
            if (result != 0)
            {
                return result;
            }
            result = CompareComposer(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareDiscNumber(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareTrackName(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareGenre(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareYear(x, y);
            if (result != 0)
            {
                return result;
            }
            return CompareDuration(x, y);
        }

        /// <summary>
        /// Year first, oldest first, then the name-order chain without year; a track with no year
        /// carries 0 and sorts before every dated track.
        /// </summary>
        private static int CompareByYear(TrackDetail x, TrackDetail y)
        {
            int result = CompareYear(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareTrackName(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareArtist(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareAlbum(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareComposer(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareDiscNumber(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareGenre(x, y);
            if (result != 0)
            {
                return result;
            }
            return CompareDuration(x, y);
        }

        /// <summary>
        /// Genre first, where a null genre ranks before any named genre, then the remaining fields
        /// in name-order sequence.
        /// </summary>
        private static int CompareByGenre(TrackDetail x, TrackDetail y)
        {
            int result = CompareGenre(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareTrackName(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareArtist(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareAlbum(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareComposer(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareDiscNumber(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareYear(x, y);
            if (result != 0)
            {
                return result;
            }
            return CompareDuration(x, y);
        }

        /// <summary>
        /// Duration first, shortest first; the chain ends with year because duration has already
        /// been settled.
        /// </summary>
        private static int CompareByDuration(TrackDetail x, TrackDetail y)
        {
            int result = CompareDuration(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareTrackName(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareArtist(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareAlbum(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareComposer(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareDiscNumber(x, y);
            if (result != 0)
            {
                return result;
            }
            result = CompareGenre(x, y);
            if (result != 0)
            {
                return result;
            }
            return CompareYear(x, y);
        }

        private static int CompareTrackName(TrackDetail x, TrackDetail y)
        {
            // string.Compare with ignoreCase true compares case-insensitively under the current
            // culture, ranks null before any string and treats two nulls as equal; "abc" and "ABC"
            // tie and pass to the next field. The other string helpers below work the same way.
            return string.Compare(x != null ? x.TrackName : null, y != null ? y.TrackName : null, true);
        }

        private static int CompareAlbum(TrackDetail x, TrackDetail y)
        {
            return string.Compare(x != null ? x.Album : null, y != null ? y.Album : null, true);
        }

        private static int CompareArtist(TrackDetail x, TrackDetail y)
        {
            return string.Compare(x != null ? x.Artist : null, y != null ? y.Artist : null, true);
        }

        private static int CompareGenre(TrackDetail x, TrackDetail y)
        {
            return string.Compare(x != null ? x.Genre : null, y != null ? y.Genre : null, true);
        }

        private static int CompareComposer(TrackDetail x, TrackDetail y)
        {
            return string.Compare(x != null ? x.Composer : null, y != null ? y.Composer : null, true);
        }

        /// <summary>
        /// Track number is compared x against y, so lower track numbers sort first; a
        /// null track counts as number 0.
        /// </summary>
        private static int CompareTrackNumber(TrackDetail x, TrackDetail y)
        {
            uint value = x != null ? x.TrackNumber : 0;
            return value.CompareTo(y != null ? y.TrackNumber : 0);
        }

        /// <summary>
        /// Disc number is compared y against x, so higher disc numbers sort
        /// first.
        /// </summary>
        private static int CompareDiscNumber(TrackDetail x, TrackDetail y)
        {
            // Example: x on disc 1 and y on disc 2 gives 2.CompareTo(1) > 0, so x sorts after y
            // and disc 2 comes first.
            uint value = y != null ? y.DiscNumber : 0;
            return value.CompareTo(x != null ? x.DiscNumber : 0);
        }

        /// <summary>
        /// Year is compared x against y, so older years sort first, unlike disc numbers.
        /// </summary>
        private static int CompareYear(TrackDetail x, TrackDetail y)
        {
            uint value = x != null ? x.Year : 0;
            return value.CompareTo(y != null ? y.Year : 0);
        }

        private static int CompareDuration(TrackDetail x, TrackDetail y)
        {
            // A null track counts as duration 0 and so sorts with zero-length tracks ahead of the
            // rest.
            uint value = x != null ? x.Duration : 0;
            return value.CompareTo(y != null ? y.Duration : 0);
        }
    }
}
