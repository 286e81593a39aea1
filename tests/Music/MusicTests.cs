using was.android.connect.common.media;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.music.data;
using was.droidtransfer.features.music.data.readers;
using was.droidtransfer.features.music.export;
using was.droidtransfer.features.music.sync;
using was.droidtransfer.features.music.sync.iTunes;
using was.droidtransfer.features.music.sync.iTunes.itlreader;
using Xunit;

namespace Tests.Music;

/// <summary>
/// The music feature: the phone's library read (MusicReader → MusicLibrary) and its tracks copied to a
/// PC folder (MusicExportWorker), as the feature page joins them, against the stand-in phone; and the
/// iTunes sync matcher's parts (StringNormalization keys, ITunesTrackAdapter pairs).
/// ITunesTrackSync itself needs a hidden string to be built, LocalTrackSync reads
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
}
