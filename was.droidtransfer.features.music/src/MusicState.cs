/*
 * Declares the music feature's shared vocabulary as enums, text constants and a delegate: grouping
 * and ordering of songs, artist field and sort keys, media kinds, export path parts and status,
 * and sync stages and track sources. The nested namespaces data, export and sync split these by
 * area, and none of the types holds state or logic.
 */
namespace was.droidtransfer.features.music
{

	/// <summary>
	/// Values 0 to 4 name a grouping, while 5 to 9 name a song ordering held in the same enum.
	/// </summary>
	internal enum MusicGroupMode
	{
		Flat = 0,
		ByArtist = 1,
		ByAlbum = 2,
		ByGenre = 3,
		ByYear = 4,
		SongDateAddedAscending = 5,
		SongDateAddedDescending = 6,
		SongAlbumAsc = 7,
		SongAlbumDesc = 8,
		SongYearAsc = 9,
	}

	internal enum MusicOrderDirection
	{
		Ascending = 0,
		Descending = 1,
		Random = 2,
	}

namespace data
{

        public enum EArtistPreference
        {
        	AlbumArtist,
        	TrackArtist
        }

        public enum ETrackSort
        {
            Name,
            Artist,
			Album,
			Year,
			Genre,
			Duration,
		}

		public enum EAlbumSort
		{
			Name,
			Artist,
			Year,
			Genre
		}

		/// <summary>
		/// Values are bit patterns that combine: VideoPodcast 0x006 is Video 0x002 plus Podcast
		/// 0x004, MusicVideoB 0x021 is MusicVideo plus Audio, and TvMusic 0x060 is MusicVideo plus
		/// TvShow.
		/// </summary>
		public enum EMediaKind
		{
            Unknown = 0x000,
            Audio = 0x001,
            Video = 0x002,
            Podcast = 0x004,
            VideoPodcast = 0x006,
            Audiobook= 0x008,
            MusicVideo = 0x020,
            MusicVideoB = 0x021,
            TvShow = 0x040,
            TvMusic = 0x060,
            HomeVideo = 0x400,
    }

		public static class Glyphs
		{
			public const string None = "";
			public const string Play = "\uE768";
			public const string Pause = "\uE769";
			public const string Playing = "\uE767";
			public const string Paused = "\uE992";
			public const string Deleting = "\uE74D";
			public const string NotAvailable = "\uE9CE";
			/// <summary>
			/// InITunes and CopySuccess hold the same code point, so both show the same symbol.
			/// </summary>
			public const string InITunes = "\uE73E";
			public const string CopySuccess = "\uE73E";
			public const string CopyFail = "\uE711";
			public const string VolumeHigh = "\uE995";
			public const string VolumeMedium = "\uE994";
			public const string VolumeLow = "\uE993";
			public const string VolumeMuted = "\uE74F";
			public const string AppleLossless = "\uF0EE";

		}

	}

	namespace export
	{

		public enum EMusicFilePathComponent
		{
			None = 0,
			Artist = 1,
			Album = 2,
			SongName = 3,
			Genre = 4,
			TrackNumber = 5,
			DiscNumber = 6,
			Year = 7,
			Playlist = 8,
		}

		public enum EMusicExportStatus
		{
			NotExported = 0,
			ExportFailed = 1,
			ExportedLocal = 2,
			ExportedITunes = 3,
		}


	}
namespace sync
{

	public enum MusicSyncOperationType
	{
		None = 0,
		ReadingDevice = 1,
		ReadingSource = 2,
		DeterminingTracksToSync = 3,
		SyncingToDevice = 4,
		SyncingToSource = 5,
		SyncingTracks = 6,
	}
	public delegate void SyncPermissionEvent(object sender, SyncPermissionEventArgs e);

	public enum TrackSource
	{
		AndroidDevice = 0,
		ITunes = 1,
		Local = 2,
	}


}
}
