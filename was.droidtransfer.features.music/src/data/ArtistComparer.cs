/*
 * Orders artists by name, case-insensitively, with null artists or names sorting first.
 */
using System.Collections.Generic;

namespace was.droidtransfer.features.music.data;

public class ArtistComparer : IComparer<Artist>
{
    public int Compare(Artist x, Artist y)
    {
        return string.Compare((x == null) ? null : x.Name, (y == null) ? null : y.Name, ignoreCase: true);
    }
}
