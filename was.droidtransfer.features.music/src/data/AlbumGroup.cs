/*
 * Turns a LINQ grouping of albums, keyed by an object or a single character, into a list that
 * still exposes its key.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.music.data;

internal class AlbumGroup : List<Album>, IGrouping<object, Album>, IEnumerable<Album>, IEnumerable
{
    private readonly object key;

    public object Key => key;

    public AlbumGroup(IGrouping<object, Album> grp)
        : base((IEnumerable<Album>)grp)
    {
        key = grp.Key;
    }

    public AlbumGroup(IGrouping<char, Album> grp)
        : base((IEnumerable<Album>)grp)
    {
        // The char key is boxed into the object key.
        key = grp.Key;
    }
}
