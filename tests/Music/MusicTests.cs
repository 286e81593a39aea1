using was.android.connect.common.media;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.music;
using was.droidtransfer.features.music.audio;
using was.droidtransfer.features.music.converters;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.sync;
using was.droidtransfer.features.music.sync.iTunes;
using was.droidtransfer.features.music.sync.iTunes.itlreader;
using was.droidtransfer.features.music.sync.local;
using Xunit;

namespace Tests.Music;

/// <summary>
/// The music feature: the phone's library read (MusicReader → MusicLibrary) and its tracks copied to a
/// PC folder (MusicExportWorker), as the feature page joins them, against the stand-in phone; the
/// iTunes sync matcher's parts (StringNormalization keys, ITunesTrackAdapter pairs); the player's
/// queue; a PC track sent to the phone by LocalTrackSync; adding a track to iTunes (ITunesWrapper).
/// ITunesTrackSync itself needs a hidden string to be built, LocalTrackSync's scan reads
/// the PC through Windows Search and its local tracks need a hidden string; upload (MusicUploader)
/// reads tags through WinRT's StorageFile and removal (TrackRemover) names its request by a hidden
/// string: none of these runs here.
/// </summary>
[Collection("StandInPhone")]
public class MusicTests
{
    [Fact]
    public async Task TracksAreCopiedIntoTheExportStructure()
    {
        var phone = Directory.CreateTempSubdirectory("phone007-").FullName;
        foreach (var (path, size) in new[] { ("Music/Blue/one.mp3", 11), ("Music/Blue/two.mp3", 22), ("Music/Red/three.m4a", 33) })
        {
            var file = Path.Combine(phone, "storage", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllBytes(file, Enumerable.Repeat((byte)size, size).ToArray());
        }
        var client = await StandInPhone.ConnectAsync(phone);

        _ = new MusicReader(client);
        Assert.True(await MusicReader.LoadMusicAsync());
        var tracks = await MusicLibrary.LoadTracksAsync();
        Assert.Equal(3, tracks.Count);

        var pc = Directory.CreateTempSubdirectory("pc007-").FullName;
        var worker = new MusicExportWorker(client, [new MusicExportContainer(tracks)]);
        var status = ECopyStatus.Ongoing;
        worker.OnAllItemsCopied += (_, e) => status = e.CopyStatus;
        var structure = new MusicExportFileStructure { FolderComponentA = EMusicFilePathComponent.Album, FileNameComponentA = EMusicFilePathComponent.SongName };
        await worker.ExportAllAsync(pc, new MusicExportOptions(structure));

        Assert.Equal(ECopyStatus.OK, status);
        Assert.Equal(3, worker.SuccessCount);
        Assert.Equal(Enumerable.Repeat((byte)11, 11), File.ReadAllBytes(Path.Combine(pc, "Blue", "one.mp3")));
        Assert.Equal(Enumerable.Repeat((byte)22, 22), File.ReadAllBytes(Path.Combine(pc, "Blue", "two.mp3")));
        Assert.Equal(Enumerable.Repeat((byte)33, 33), File.ReadAllBytes(Path.Combine(pc, "Red", "three.m4a")));
    }

    /// <summary>
    /// A phone whose media list is mostly notification sounds: the sounds are left out, its music stays.
    /// </summary>
    [Fact]
    public async Task SystemSoundsAreLeftOutOfTheLibraryAndTheMusicStays()
    {
        var phone = Directory.CreateTempSubdirectory("phone007-").FullName;
        foreach (var path in new[] { "Music/Blue/one.mp3", "system/media/audio/notifications/a.mp3", "system/media/audio/notifications/b.mp3" })
        {
            var file = Path.Combine(phone, "storage", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllBytes(file, [1]);
        }
        _ = new MusicReader(await StandInPhone.ConnectAsync(phone));

        Assert.True(await MusicReader.LoadMusicAsync());
        Assert.Equal(["/Music/Blue/one.mp3"], (await MusicLibrary.LoadTracksAsync()).Select(t => t.Path));
    }

    /// <summary>
    /// A track the phone no longer has can't be copied: the export ends as failed, not as done.
    /// </summary>
    [Fact]
    public async Task AnExportWithATrackThatCannotBeCopiedEndsFailed()
    {
        var phone = Directory.CreateTempSubdirectory("phone007-").FullName;
        var gone = Path.Combine(phone, "storage", "Music", "Blue", "two.mp3");
        Directory.CreateDirectory(Path.GetDirectoryName(gone)!);
        File.WriteAllBytes(Path.Combine(phone, "storage", "Music", "Blue", "one.mp3"), [1]);
        File.WriteAllBytes(gone, [2]);
        var client = await StandInPhone.ConnectAsync(phone);
        _ = new MusicReader(client);
        Assert.True(await MusicReader.LoadMusicAsync());
        var tracks = await MusicLibrary.LoadTracksAsync();
        File.Delete(gone);

        var worker = new MusicExportWorker(client, [new MusicExportContainer(tracks)]);
        var status = ECopyStatus.Ongoing;
        worker.OnAllItemsCopied += (_, e) => status = e.CopyStatus;
        await worker.ExportAllAsync(Directory.CreateTempSubdirectory("pc007-").FullName, new MusicExportOptions(new MusicExportFileStructure { FileNameComponentA = EMusicFilePathComponent.SongName }));

        Assert.Equal((ECopyStatus.Fail, 1, 1), (status, worker.SuccessCount, worker.FailureCount));
    }

    /// <summary>
    /// The sync matcher's own parts, called as ITunesTrackSync.DetermineTracksToSyncAsync calls them
    /// (the class can't be built here): a phone track and a library track keyed alike by
    /// StringNormalization form one pair and are not synced; a track on one side only is synced as
    /// that side's track.
    /// </summary>
    [Fact]
    public void SyncPairsTracksOfTheSameTagsAndKeepsTracksFoundOnOneSideOnly()
    {
        var onPhone = new AudioMediaEntry { DataPath = "/Music/one.mp3", Title = "One", Album = "Blue", Artist = "Ann", TrackNumber = 2, Size = 5 };
        var inLibrary = new ITLTrack { Title = " one ", Album = "BLUE", Artist = "ann" };
        var libraryOnly = new ITLTrack { Title = "Three", Album = "Red", Artist = "Ann", TrackNumber = 3, Size = 7, Location = "/pc/three.m4a" };

        Assert.Equal(StringNormalization.CreateLibraryKey(onPhone.Title, onPhone.Album, onPhone.Artist),
            StringNormalization.CreateLibraryKey(inLibrary.Title, inLibrary.Album, inLibrary.Artist));
        Assert.NotEqual(StringNormalization.CreateLibraryKey(onPhone.Title, onPhone.Album, onPhone.Artist),
            StringNormalization.CreateLibraryKey(libraryOnly.Title, libraryOnly.Album, libraryOnly.Artist));

        var phoneTrack = new ITunesTrackAdapter(onPhone);
        var fromPhone = phoneTrack.PrimaryTrack;
        Assert.True(fromPhone.IsFromAndroidDevice);
        Assert.Equal((".mp3", "Blue", 2), (fromPhone.Extension, fromPhone.Album, fromPhone.TrackNumber));
        phoneTrack.SetFirstSource(inLibrary);
        Assert.True(phoneTrack.HasBothSources);
        Assert.Null(phoneTrack.PrimaryTrack);

        var fromLibrary = new ITunesTrackAdapter(libraryOnly).PrimaryTrack;
        Assert.True(fromLibrary.IsFromITunes);
        Assert.Equal(("/pc/three.m4a", ".m4a", "Red", 3, 7L), (fromLibrary.FilePath, fromLibrary.Extension, fromLibrary.Album, fromLibrary.TrackNumber, fromLibrary.Size));
    }

    /// <summary>
    /// Play next puts tracks right after the loaded one, Add to queue puts them at the end. Here no
    /// track can be cached (no app data folder), so each load fails on to the next track: the order
    /// of loads is the queue's order.
    /// </summary>
    [Fact]
    public void PlayNextQueuesAfterTheLoadedTrackAndAddToQueueAtTheEnd()
    {
        static TrackDetail Track(long id) => new($"/Music/{id}.mp3") { DatabaseId = id };
        var playback = MusicPlayback.Instance;
        playback.MusicReader = new MusicReader(null);
        var loaded = new List<long>();
        EventHandler<TrackDetail> onLoaded = (_, track) =>
        {
            loaded.Add(track.DatabaseId);
            if (track.DatabaseId == 1)
            {
                playback.Append([Track(4)]);
                playback.PlayNext([Track(3)]);
            }
        };
        playback.TrackLoaded += onLoaded;
        try
        {
            playback.Play([Track(1), Track(2)]);
        }
        finally
        {
            playback.TrackLoaded -= onLoaded;
        }

        Assert.Equal([1L, 3L, 2L, 4L], loaded);
    }

    /// <summary>
    /// Syncing a PC folder's track to the phone puts it under the phone's sync folders, keeping its
    /// path below the PC folder.
    /// </summary>
    [Fact]
    public async Task LocalSyncSendsAPcTrackIntoThePhonesSyncFolder()
    {
        var phone = Directory.CreateTempSubdirectory("phone007-").FullName;
        Directory.CreateDirectory(Path.Combine(phone, "storage"));
        var client = await StandInPhone.ConnectAsync(phone);
        var pc = Directory.CreateTempSubdirectory("pc007-").FullName;
        var file = Path.Combine(pc, "Ann", "Blue", "one.mp3");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllBytes(file, [1, 2, 3]);

        var sync = new LocalTrackSync(client, pc, new ProgressNotifier());
        var track = new MusicTrack(TrackSource.Local) { FilePath = file, Title = "One", Artist = "Ann", Album = "Blue" };

        Assert.Equal(MusicSyncOperationResult.Completed, await sync.SyncSourceTracksToAndroidAsync([track]));
        Assert.Equal([1, 2, 3], File.ReadAllBytes(Path.Combine(phone, "storage",
            PhoneFeature.SENDATOANDROIDTEXT, WindowsFeature.SAVEFROMSOURCETEXT, "Ann", "Blue", "one.mp3")));
    }

    /// <summary>
    /// The iTunes (stand-in) library takes a track once iTunes says it accepts calls.
    /// </summary>
    [Fact]
    public async Task ITunesTakesATrack()
    {
        var file = Path.Combine(Directory.CreateTempSubdirectory("pc007-").FullName, "one.mp3");
        File.WriteAllBytes(file, [1, 2, 3]);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        Assert.True(await ITunesWrapper.Instance.AddTrackAsync(file, "One", "Ann", "Blue", timeout.Token));
    }

    /// <summary>
    /// An album's playback info names the album where its template asks for the album name.
    /// </summary>
    [Fact]
    public void AlbumPlaybackInfoFillsTheAlbumNameWithTheAlbumsName()
    {
        var album = new Album { Name = "Blue", AlbumArtist = "Ann" };

        Assert.Equal("Blue by Ann", new AlbumToPlaybackInfoConverter().Convert(album, typeof(string), "{ALBUMNAME} by {ARTISTNAME}", string.Empty));
    }

    /// <summary>
    /// On an artist's page every album has the artist: the search keeps the albums whose name holds it.
    /// </summary>
    [Fact]
    public void ArtistPageSearchKeepsTheAlbumsWhoseNameHoldsTheQuery()
    {
        List<Album> albums = [new() { Name = "Kind of Blue", AlbumArtist = "Miles" }, new() { Name = "Sketches of Spain", AlbumArtist = "Miles" }];

        albums.RemoveAll(new MusicContentArtistDetailPage.AlbumFilter { SearchQuery = "blue" }.MismatchesSearchQuery);

        Assert.Equal(["Kind of Blue"], albums.Select(album => album.Name));
    }

    /// <summary>
    /// The settings page's example track has no file extension: its example path ends with the name.
    /// </summary>
    [Fact]
    public void ExportPathOfATrackWithoutExtensionEndsWithItsName()
    {
        var example = new TrackDetail("Music/Example") { Artist = "Artist", Album = "Album", TrackNumber = 2, TrackName = "SongName" };
        var structure = new MusicExportFileStructure
        {
            FolderComponentA = EMusicFilePathComponent.Artist,
            FolderComponentB = EMusicFilePathComponent.Album,
            FileNameComponentA = EMusicFilePathComponent.TrackNumber,
            FileNameComponentB = EMusicFilePathComponent.SongName
        };

        Assert.Equal(Path.Combine("Artist", "Album", "2 - SongName"), structure.CreatePath(string.Empty, example));
    }

    /// <summary>
    /// With no file name slot set the title alone names the file: a '/' in it stays in the name,
    /// as in the slots, and makes no folder.
    /// </summary>
    [Fact]
    public void ExportPathOfATitleWithASlashWithNoFileNameSlotsStaysInItsFolder()
    {
        var track = new TrackDetail("Music/one.mp3") { TrackName = "Blue/Red" };

        Assert.Equal(Path.Combine("pc", "Blue_Red.mp3"), new MusicExportFileStructure().CreatePath("pc", track));
    }
}
