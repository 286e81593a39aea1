/*
 * Orders albums for display by a chosen sort mode. Compare picks one of four comparison chains,
 * and each applies a primary key and then the remaining keys as tie-breakers. Two albums therefore
 * compare equal only when name, album artist, year and genre all match. Text keys compare
 * case-insensitively, and years compare newest first.
 */
using System;
using System.Collections.Generic;

namespace was.droidtransfer.features.music.data;

public class AlbumComparer : IComparer<Album>
{
    /// <summary>
    /// Fixed once per comparer; Compare falls back to the name chain for any value outside the four
    /// handled cases.
    /// </summary>
    private readonly EAlbumSort albumSort;

    public AlbumComparer(EAlbumSort albumSort)
    {
        this.albumSort = albumSort;
    }

    public int Compare(Album x, Album y)
    {
        return albumSort switch
        {
            EAlbumSort.Name => SortByAlbumNameThenArtist(x, y), 
            EAlbumSort.Artist => SortByArtistThenAlbumName(x, y), 
            EAlbumSort.Year => SortByYearThenArtist(x, y), 
            EAlbumSort.Genre => SortByGenre(x, y), 
            _ => SortByAlbumNameThenArtist(x, y), 
        };
    }

    private static int SortByAlbumNameThenArtist(Album x, Album y)
    {
        int response = CompareName(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareArtist(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareYear(x, y);
        if (response != 0)
        {
            return response;
        }
        return CompareGenre(x, y);
    }

    private static int SortByArtistThenAlbumName(Album x, Album y)
    {
        int response = CompareArtist(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareName(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareYear(x, y);
        if (response != 0)
        {
            return response;
        }
        return CompareGenre(x, y);
    }

    /// <summary>
    /// Ties in year are broken by album name, then album artist, then genre.
    /// </summary>
    private static int SortByYearThenArtist(Album x, Album y)
    {
        int response = CompareYear(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareName(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareArtist(x, y);
        if (response != 0)
        {
            return response;
        }
        return CompareGenre(x, y);
    }

    private static int SortByGenre(Album x, Album y)
    {
        int response = CompareGenre(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareName(x, y);
        if (response != 0)
        {
            return response;
        }
        response = CompareArtist(x, y);
        if (response != 0)
        {
            return response;
        }
        return CompareYear(x, y);
    }

    private static int CompareName(Album x, Album y)
    {
        // A null album or name sorts before any non-null name, because string.Compare orders null
        // first.
        return string.Compare((x == null) ? null : x.Name, (y == null) ? null : y.Name, ignoreCase: true);
    }

    private static int CompareArtist(Album x, Album y)
    {
        return string.Compare((x == null) ? null : x.AlbumArtist, (y == null) ? null : y.AlbumArtist, ignoreCase: true);
    }

    private static int CompareGenre(Album x, Album y)
    {
        return string.Compare((x == null) ? null : x.Genre, (y == null) ? null : y.Genre, ignoreCase: true);
    }

    /// <summary>
    /// The arguments are reversed so later years come first: x.Year 2010 and y.Year 2001 give
    /// 2001.CompareTo(2010) = -1, which places x before y. A null album counts as year 0 and so
    /// sorts last.
    /// </summary>
    private static int CompareYear(Album x, Album y)
    {
        int yYear = ((y != null) ? y.Year : 0);
        return yYear.CompareTo((x != null) ? x.Year : 0);
    }
}
