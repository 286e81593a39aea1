using was.android.communication.client;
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
/// iTunes sync's matcher over a phone list and a library list (ITunesTrackAdapter pairs keyed by
/// StringNormalization). ITunesTrackSync itself needs a hidden string to be built, LocalTrackSync reads
/// the PC through Windows Search and its local tracks need a hidden string; upload (MusicUploader)
/// reads tags through WinRT's StorageFile and removal (TrackRemover) names its request by a hidden
/// string: none of these runs here.
/// </summary>
[Collection("StandInPhone")]
public class MusicTests
{
    private static async Task<AndroidClient> PhoneAsync(string folder)
    {
        var previous = Environment.GetEnvironmentVariable("STANDIN_PHONE_DIR");
        Environment.SetEnvironmentVariable("STANDIN_PHONE_DIR", folder);
        try
        {
            var client = new AndroidClient();
            Assert.True(await client.AttemptLoopbackConnect());
            return client;
        }
        finally
        {
            Environment.SetEnvironmentVariable("STANDIN_PHONE_DIR", previous);
        }
    }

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
        var client = await PhoneAsync(phone);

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

    [Fact]
    public void SyncKeepsTracksFoundOnOneSideOnly()
    {
        AudioMediaEntry Entry(string path, string title) => new() { DataPath = path, Title = title, Album = "Blue", Artist = "Ann", TrackNumber = 2, Size = 5 };
        var phone = new[] { Entry("/Music/one.mp3", "One"), Entry("/Music/two.mp3", "Two") };
        var library = new[]
        {
            new ITLTrack { Title = " one ", Album = "BLUE", Artist = "ann" },
            new ITLTrack { Title = "Three", Album = "Red", Artist = "Ann", TrackNumber = 3, Size = 7, Location = "/pc/three.m4a" }
        };

        // As ITunesTrackSync.DetermineTracksToSyncAsync pairs the phone's tracks with the library's.
        var byKey = phone.ToDictionary(e => StringNormalization.CreateLibraryKey(e.Title, e.Album, e.Artist), e => new ITunesTrackAdapter(e));
        foreach (var track in library)
        {
            var key = StringNormalization.CreateLibraryKey(track.Title, track.Album, track.Artist);
            if (byKey.TryGetValue(key, out var pair))
                pair.SetFirstSource(track);
            else
                byKey[key] = new ITunesTrackAdapter(track);
        }
        var toSync = byKey.Values.Where(t => !t.HasBothSources).Select(t => t.PrimaryTrack).OrderBy(t => t.Title).ToList();

        Assert.Equal(["Three", "Two"], toSync.Select(t => t.Title));
        Assert.True(toSync[0].IsFromITunes);
        Assert.Equal(("/pc/three.m4a", ".m4a", "Red", 3, 7L), (toSync[0].FilePath, toSync[0].Extension, toSync[0].Album, toSync[0].TrackNumber, toSync[0].Size));
        Assert.True(toSync[1].IsFromAndroidDevice);
        Assert.Equal((".mp3", "Blue", 2), (toSync[1].Extension, toSync[1].Album, toSync[1].TrackNumber));
    }
}
