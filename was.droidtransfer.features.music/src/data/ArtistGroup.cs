/*
 * Turns a LINQ grouping of artists, keyed by an object or a single character, into a list that
 * still exposes its key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.music.data;

internal class ArtistGroup : List<Artist>, IGrouping<object, Artist>, IEnumerable<Artist>, IEnumerable
{
    private readonly object key;

    public object Key => key;

    public ArtistGroup(IGrouping<object, Artist> grp)
        : base((IEnumerable<Artist>)grp)
    {
        key = grp.Key;
    }

    public ArtistGroup(IGrouping<char, Artist> grp)
        : base((IEnumerable<Artist>)grp)
    {
        // The char key is boxed into the object key.
        key = grp.Key;
    }
}
