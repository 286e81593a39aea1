/*
 * Keeps an in-memory catalog of phone audio entries in static state, narrows it by a text query
 * and a genre, orders the result by a stored mode, and builds track, album and artist lists from
 * it. Setting AllEntries replays the last filter, and ApplyFilter always ends by reapplying the
 * stored sort mode. ApplyFilter writes the backing field directly; the sort step assigns through
 * the FilteredEntries setter, which raises LibraryChanged. The Load methods run on the thread pool
 * and read or rewrite these shared fields, while artwork and path lookups search the full list by
 * id, not the filtered one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using was.android.connect.common.media;
using Microsoft.UI.Xaml.Media.Imaging;
using System.Threading.Tasks;

namespace was.droidtransfer.features.music.data;

internal static class MusicLibrary
{
	/// <summary>
	/// Raised only from the FilteredEntries setter, always with a null sender; Reset removes every
	/// subscriber.
	/// </summary>
	internal static event EventHandler LibraryChanged;
	/// <summary>
	/// Consulted when tracks are loaded to set each TrackDetail's IsMarkedForRemoval flag.
	/// </summary>
	internal static HashSet<long> favoriteTrackIds = new HashSet<long>();

	/// <summary>
	/// lastQueryTitle holds the last name query and lastQueryAlbum the last genre, after the
	/// all-genres label has been turned into null; the AllEntries setter replays both.
	/// </summary>
	private static string lastQueryTitle = null;
	private static string lastQueryAlbum = null;
	internal static List<string> Genres { get; set; } = null;
	private static IList<AudioMediaEntry> filteredEntries = null;
	private static IList<AudioMediaEntry> allEntries = null;

	/// <summary>
	/// Holds the enum's zero value until ApplySortMode is first called, and is kept so ApplyFilter
	/// can sort again.
	/// </summary>
	private static MusicGroupMode sortMode;

	/// <summary>
	/// Builds new view models on every read, so each result is a snapshot of FilteredEntries at
	/// that moment and is never null.
	/// </summary>
	internal static IList<AudioEntryViewModel> TrackItems { get { return FilteredEntries != null ? FilteredEntries.Select(e => new AudioEntryViewModel(e)).ToList() : new List<AudioEntryViewModel>(); } }
	
	internal static IList<AudioMediaEntry> FilteredEntries
	{
		// When the field is null, a fresh empty list is returned but not stored.
		get => filteredEntries ?? new List<AudioMediaEntry>();
		private set
		{
			filteredEntries = value;

			LibraryChanged?.Invoke(null, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The mode is stored even when there is nothing to sort. Each handled mode builds a new list
	/// and assigns it through the setter, raising LibraryChanged. Other modes leave the order as it
	/// is and raise nothing. LINQ ordering is stable, so under SongYearAsc two tracks with the same
	/// year and artist are ordered by album, then disc, then track number.
	/// </summary>
	internal static void ApplySortMode(MusicGroupMode sortGroupTrackOption)
	{
		sortMode = sortGroupTrackOption;
		if (filteredEntries == null) return;
		switch (sortGroupTrackOption)
		{
			case MusicGroupMode.SongDateAddedAscending:
				FilteredEntries = filteredEntries.OrderBy(e => e.DateAdded).ToList();
				return;
			case MusicGroupMode.SongDateAddedDescending:
				FilteredEntries = filteredEntries.OrderByDescending(e => e.DateAdded).ToList();
				return;
			case MusicGroupMode.SongAlbumAsc:
				FilteredEntries = filteredEntries.OrderBy(e => e.Artist).ThenBy(e => e.Album).ThenBy(e => e.DiscNumber).ThenBy(e => e.TrackNumber).ToList();
				return;
			case MusicGroupMode.SongAlbumDesc:
				FilteredEntries = filteredEntries.OrderBy(e => e.Album).ThenBy(e => e.DiscNumber).ThenBy(e => e.TrackNumber).ToList();
				return;
			case MusicGroupMode.SongYearAsc:
				FilteredEntries = filteredEntries.OrderBy(e => e.Year).ThenBy(e => e.Artist).ThenBy(e => e.Album).ThenBy(e => e.DiscNumber).ThenBy(e => e.TrackNumber).ToList();
				return;
			default:
				return;
		}
	}

	internal static IList<AudioMediaEntry> AllEntries
	{ 
		get => allEntries;
		set
		{
			// Null is stored as an empty list. The last filter is applied again, so the new entries
			// show through filteredEntries.
			allEntries = value ?? new List<AudioMediaEntry>();

			ApplyFilter(lastQueryTitle, lastQueryAlbum);
		}
	}

	internal static void ApplyFilter(string nameQuery, string genreQuery = null)
	{
		var genre = genreQuery;
		// The resource label for all playlists and genres counts as no genre filter.
		if (genre == Strings.Resources.ALL_PLAYLISTS_AND_GENRES)
			genre = null;

		if (string.IsNullOrEmpty(nameQuery) && string.IsNullOrEmpty(genre))
		{
			// With neither query, the filtered list is the same object as allEntries, not a copy.
			filteredEntries = allEntries;
		}
		else 
		{
			// The query is lowercased once, and an entry matches when its lowercased Artist, Album
			// or Title contains it; for example, "lo" matches the title "Hello".
			var lowerCaseNameQuery = string.IsNullOrEmpty(nameQuery) ? null : nameQuery.ToLowerInvariant();
			IList<AudioMediaEntry> tmpFilteredAudios = lowerCaseNameQuery != null ? allEntries?.Where(e => (e.Artist != null && e.Artist.ToLowerInvariant().Contains(lowerCaseNameQuery)) || (e.Album != null && e.Album.ToLowerInvariant().Contains(lowerCaseNameQuery)) || (e.Title != null && e.Title.ToLowerInvariant().Contains(lowerCaseNameQuery))).ToList() : allEntries;
			if (genre != null)
			{
				// An entry is kept only if its Genres is not null and contains the genre.
				tmpFilteredAudios = tmpFilteredAudios != null ? tmpFilteredAudios.Where(e => e.Genres != null && e.Genres.Contains(genre)).ToList() : null;
			}

			filteredEntries = tmpFilteredAudios;
		}

		lastQueryTitle = nameQuery;
		lastQueryAlbum = genre;

		// Re-sorting here is the step that raises LibraryChanged for a new filter, and only for
		// modes that ApplySortMode handles.
		ApplySortMode(sortMode);
	}

	/// <summary>
	/// The setter notifies current subscribers before the event is cleared, so that notice is the
	/// last they get. sortMode, Genres and favoriteTrackIds are kept.
	/// </summary>
	internal static void Reset()
	{
		lastQueryTitle = null;
		lastQueryAlbum = null;
		allEntries = new List<AudioMediaEntry>();
		FilteredEntries = allEntries;
		LibraryChanged = null;
	}

	public static Task<List<TrackDetail>> LoadTracksAsync(string title = null, string album = null)
	{		
		return Task.Run(() => 
		{
			var tracks = new List<TrackDetail>();

			// A null list and an empty list both yield an empty result.
			if (allEntries == null)
			{
				return tracks;
			}
			
			if (allEntries != null && allEntries.Count > 0)
			{
				// Filtering here rewrites the shared filtered list and the remembered queries, so
				// later AllEntries updates replay them.
				ApplyFilter(album, title);
				foreach (var tmpAudio in FilteredEntries)
				{
					var track = new TrackDetail(tmpAudio);
					// The mark is a snapshot taken at load time; later changes to favoriteTrackIds
					// do not reach tracks already loaded.
					track.IsMarkedForRemoval = MusicLibrary.favoriteTrackIds.Contains(tmpAudio.Id);
					tracks.Add(track);
				}
			}
			return tracks;
		});	
	}

	public static Task<List<Album>> LoadAlbumsAsync(string title = null, string album = null)
	{
		return Task.Run(() =>
		{
			var albums = new List<Album>();
			ApplyFilter(album, title);

			var audios = FilteredEntries;
			// Entries with a null Album share one group under the unknown label.
			var albumQuery = audios?.GroupBy(x => x.Album ?? Properties.Resources.Unknown);
			if (albumQuery != null)
			{
				foreach (var albumAudio in albumQuery)
				{
					var finalAlbum = new Album(albumAudio);
					albums.Add(finalAlbum);
				}
			}
			return albums;
		});
	}

	public static Task<List<TrackDetail>> LoadAlbumTracksAsync(object oAlbumId)
	{
		return Task.Run(() => 
		{
			var tracks = new List<TrackDetail>();

			// A string id is parsed with long.Parse. Any other value must be a boxed long, because
			// unboxing it as a different numeric type throws InvalidCastException.
			long albumId = oAlbumId is string ? long.Parse(oAlbumId as string) : (long)oAlbumId;
			// Searches only the current filtered list, so an album hidden by the last filter
			// yields no tracks.
			var audios = FilteredEntries?.Where(e => e.AlbumId == albumId)?.OrderBy(e => e.TrackNumber);
			if (audios != null)
			{
				foreach (var audio in audios)
				{
					var track = new TrackDetail(audio);
					track.IsMarkedForRemoval = MusicLibrary.favoriteTrackIds.Contains(audio.Id);
					tracks.Add(track);
				}
			}
			return tracks;
		});	
	}

	public static Task<List<Artist>> LoadArtistsAsync(string title = null, string album = null)
	{
		return Task.Run(() => 
		{
			var artists = new List<Artist>();
			ApplyFilter(album, title);

			var audios = FilteredEntries;
			// Entries with a null Artist share one group under the unknown label.
			var artistQuery = audios?.GroupBy(x => x.Artist ?? Properties.Resources.Unknown);
			if (artistQuery != null)
			{
				foreach (var artistAudio in artistQuery)
				{
					artists.Add(new Artist(artistAudio));
				}
			}
			return artists;
		});
	}

	public static Task<List<Album>> LoadArtistAlbumsAsync(Artist artist)
	{
		return Task.Run(() =>
		{
			var albums = new List<Album>();
			var artistAudio = FilteredEntries?.Where(e => e.ArtistId == artist.Id);
			// Grouping is by album title, so an artist's albums that share a title form one group.
			var albumQuery = artistAudio?.GroupBy(x => x.Album ?? Properties.Resources.Unknown);
			if (albumQuery != null)
			{
				foreach (var audioAlbum in albumQuery)
				{
					var album = new Album(audioAlbum);
					albums.Add(album);
				}
			}
			return albums;
		});
	}

	public static Task<BitmapImage> LoadTrackArtworkAsync(TrackDetail track)
	{
		// The track's DatabaseId is used as the media id for the lookup.
		return LoadArtworkAsync(track.DatabaseId);
	}

	/// <summary>
	/// The phone gives no artist images; an artist shows the artwork of its first track.
	/// </summary>
	public static Task<BitmapImage> LoadArtistArtworkAsync(Artist artist)
	{
		// Searches allEntries and ignores the filter; with no match, a completed task with null is
		// returned.
		var entry = allEntries?.FirstOrDefault(e => e.ArtistId == artist.Id);
		return entry == null ? Task.FromResult<BitmapImage>(null) : LoadArtworkAsync(entry.Id);
	}

	public static Task<BitmapImage> LoadArtworkAsync(long songMediaId)
	{
		var entry = allEntries?.Where(e => e.Id == songMediaId).FirstOrDefault();
		// With no list or no matching id, this completes at once with null instead of
		// throwing.
		if (entry == null) return Task.FromResult<BitmapImage>(null);
		return readers.MusicReader.GetArtwork(entry);
	}

	public static Task<string> GetTrackPathAsync(long songMediaId)
	{
		var entry = allEntries?.Where(e => e.Id == songMediaId).FirstOrDefault();
		if (entry == null) return Task.FromResult<string>(null);

		// The path is read from the entry with no I/O, so the task is already complete.
		return Task.FromResult(entry.DataPath);
	}
}
