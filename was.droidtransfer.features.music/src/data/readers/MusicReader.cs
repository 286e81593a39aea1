/*
 * Asks the phone over the Android client for its audio list, drops system sounds when they
 * outnumber real tracks, and publishes the result and sorted genres to MusicLibrary. It also
 * forwards artwork requests to one shared retriever. Until a MusicReader has been constructed,
 * every static method returns false or null without contacting the device.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using was.android.communication.client;
using was.android.connect.common;
using was.android.connect.common.media;
using was.azure.applicationinsights;
using was.droidtransfer.features.dialogs;

namespace was.droidtransfer.features.music.data.readers;
/// <summary>
/// Loads the phone's music list into MusicLibrary and fetches album artwork; all members are
/// static and share the client set by the last constructed instance.
/// </summary>
public class MusicReader
{
	private static AndroidClient _androidClient;
	private static readonly AlbumArtworkImageRetreiver _artworkImageRetreiver = new AlbumArtworkImageRetreiver();

	public MusicReader(AndroidClient androidClient)
	{
		_androidClient = androidClient;
	}

	public static async Task<bool> LoadMusicAsync()
	{
		try
		{
			if (_androidClient == null)
				return false;

			// Only a successful reply counts, with up to ten minutes allowed, because the full
			// track list can be large.
			AndroidResponse response = await _androidClient.SendAsync(new AndroidRequest(AndroidRequest.GET_MUSIC_DATA), new(RequestLevel.ONLY_SUCCESSFUL, TimeSpan.FromMinutes(10)));
			if (response == null)
			{
				ApplicationInsights.TrackTrace("MusicReader.LoadMusicAsync", SeverityLevel.Error, new Dictionary<string, string> { { "Reason", "Loading failed" } });
				return false;
			}

			// Both a payload that is not an AudioMediaEntry list and a false Status are logged and
			// reported as failure.
			if (response.responseObject is not IList<AudioMediaEntry> musicList || response.Status == false)
			{
				ApplicationInsights.TrackTrace("MusicReader.LoadMusicAsync", SeverityLevel.Error, new Dictionary<string, string> { { "Reason", "Nothing was in the response" } });
				return false;
			}

			// Don't bother doing anything if there aren't any tracks
			if (musicList.Count == 0)
				return true;

			// Counts notification and UI sounds so they can be compared with the remaining tracks.
			int notificationCount = musicList.Count(e => e.DataPath.StartsWith("/system/media/audio/notifications", StringComparison.OrdinalIgnoreCase));
			int uiCount = musicList.Count(e => e.DataPath.StartsWith("/system/media/audio/ui", StringComparison.OrdinalIgnoreCase));
			// Filters only when system sounds outnumber the rest, and then removes everything
			// under /system/media/audio/. With 3 songs, 10 notifications and 5 UI sounds, 3 < 15,
			// so only the songs stay. With 20 songs, 20 < 15 is false and all entries are kept.
			if (musicList.Count - notificationCount - uiCount < notificationCount + uiCount)
				musicList = musicList.Where(e => !e.DataPath.StartsWith("/system/media/audio/", StringComparison.OrdinalIgnoreCase)).ToList();

			// Load all genres
			response = await _androidClient.SendAsync(new AndroidRequest(AndroidRequest.GET_GENRES), new(RequestLevel.ONLY_SUCCESSFUL, TimeSpan.FromMinutes(1)));
			// A missing genre reply does not fail the load; the previous Genres value stays as it
			// was.
			if (response is not null && response.responseObject is List<string>)
			{
				var genres = response.responseObject as List<string>;
				// Sorts in place, culture-aware and case-insensitive.
				genres.Sort(StringComparer.CurrentCultureIgnoreCase);
				// Runs only when genres arrived.
				MusicLibrary.Genres = genres;
			}

			// Copies into a new list so MusicLibrary does not hold the response or filter list. An
			// empty track list returned earlier and never reached this line, so previous entries
			// stay.
			MusicLibrary.AllEntries = new List<AudioMediaEntry>(musicList);
			return true;
		}
		catch (Exception ex)
		{
			// Any exception is logged and turned into false, so callers only need to check the
			// result.
			ApplicationInsights.TrackException(ex, null);
			return false;
		}
	}

	public static async Task<BitmapImage> GetArtwork(AudioMediaEntry audioMediaEntry)
	{
		if (_androidClient == null)
			return null;

		string path = await _artworkImageRetreiver.FetchArtworkAsync(audioMediaEntry, _androidClient);
		// A null path gives no image; otherwise the path must be absolute for the Uri to parse.
		return path == null ? null : new BitmapImage(new Uri(path, UriKind.Absolute));
	}

	public static Task<string> GetArtworkPath(AudioMediaEntry audioMediaEntry)
	{
		if (_androidClient == null)
			return Task.FromResult<string>(null);

		// Hands back the retriever's task directly, without awaiting it.
		return _artworkImageRetreiver.FetchArtworkAsync(audioMediaEntry, _androidClient);
	}

	public static async Task<List<string>> GetAllGenresAsync()
	{
		if (_androidClient == null)
			return null;

		// Load the list
		AndroidResponse response = await _androidClient.SendAsync(new AndroidRequest(AndroidRequest.GET_GENRES), new(RequestLevel.ONLY_SUCCESSFUL, TimeSpan.FromMinutes(1)));
		if (response == null)
		{
			ApplicationInsights.TrackTrace("MusicReader.GetAllGenresAsync", SeverityLevel.Error, new Dictionary<string, string> { { "Reason", "Loading failed" } });
			return null;
		}

		// Unlike LoadMusicAsync, this returns the genres unsorted and does not store them in
		// MusicLibrary.
		var genres = response.responseObject as List<string>;
		if (genres == null)
		{
			ApplicationInsights.TrackTrace("MusicReader.GetAllGenresAsync", SeverityLevel.Error, new Dictionary<string, string> { { "Reason", "Returned null" } });
			return null;
		}

		return genres;
	}
}

class ArtworkInfo
{
	private BitmapImage _artwork;
	private string _caption;

	public BitmapImage Artwork { get => _artwork; set => _artwork = value; }
	public string Caption { get => _caption; set => _caption = value; }
}
