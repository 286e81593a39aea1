/*
 * Summarizes one artist for the music views from a group of audio entries, with a settable
 * property for each value.
 */
using System;
using System.Linq;
using was.android.connect.common.media;

namespace was.droidtransfer.features.music.data;

public class Artist
{
    private long? id;

    private string? name;

    private string? genre;

    private int? numberOfAlbums;

    private int? numberOfTracks;

    private string? spotifyArtistId;

    public long? Id
    {
        get => id;
        set => id = value;
    }

    public string? Name
    {
        get => name;
        set => name = value;
    }

    public string? Genre
    {
        get => genre;
        set => genre = value;
    }

    public int? NumberOfAlbums
    {
        get => numberOfAlbums;
        set => numberOfAlbums = value;
    }

    public int? NumberOfTracks
    {
        get => numberOfTracks;
        set => numberOfTracks = value;
    }

    public string? SpotifyArtistId
    {
        get => spotifyArtistId;
        set => spotifyArtistId = value;
    }

    /// <summary>
    /// The artist's page in the Music app; the phone's library gives none, so it stays null and the page hides its link.
    /// </summary>
    public string? ItunesArtistViewUrl { get; set; }

    /// <summary>
    /// Id, name and genre come from the first entry only.
    /// </summary>
    public Artist(IGrouping<string, AudioMediaEntry> artistGroup)
    {
        if (artistGroup == null)
        {
            // A null group leaves every property null.
            return;
        }
        // First() throws on an empty group.
        AudioMediaEntry firstEntry = artistGroup.First();
        if (firstEntry != null)
        {
            Id = firstEntry.ArtistId;
            Name = firstEntry.Artist;
            // Only the first genre of the first entry is kept, or null when it has none.
            Genre = firstEntry.Genres?.FirstOrDefault();
            // Distinct counts a null album as one more value, so tracks on "A", "B" and untitled
            // tracks give 3.
            NumberOfAlbums = artistGroup.Select((AudioMediaEntry t) => t.Album).Distinct().Count();
            NumberOfTracks = artistGroup.Count();
        }
    }
}
