/*
 * Builds a folder-backed phone with fixed photos, a video and their dates, loads its albums
 * through PhotosReader, and then drives the same pieces the photo pages use. The helpers share one
 * flow: PhoneAsync makes the phone, LoadAsync reads its albums, IdentifyAsync finds the photos a
 * PC folder lacks, and ExportAsync copies batches and reports the final copy status. The file
 * sizes differ (10, 20, 30, 40 bytes), so a file on the PC counts as present only when both its
 * name and its size match.
 */
using was.android.communication.client;
using was.droidtransfer.features.copying;
using was.droidtransfer.features.photos.data;
using was.droidtransfer.features.photos.data.identification;
using was.droidtransfer.features.photos.data.readers;
using was.droidtransfer.features.photos.export;
using Xunit;

namespace Tests.Photos;

/// <summary>
/// The photos feature against the stand-in phone: albums read (PhotosReader → PhotosLibraryReader),
/// the export page's search for photos missing on the PC (PhotosIdentification), its date grouping
/// (PhotosExportDateGrouper) and the copy to the PC (PhotosExportWorker), as the pages join them.
/// </summary>
[Collection("StandInPhone")]
public class PhotosTests
{
    /// <summary>
    /// Shared by a.jpg and v.mp4, so with Day grouping the only photo of that day lands in
    /// 2021/03/05.
    /// </summary>
    private static readonly DateTime March5 = new(2021, 3, 5, 12, 0, 0, DateTimeKind.Utc);

    /// <summary>A phone with two camera photos, a screenshot and a video; returns the phone folder and its client.</summary>
    private static async Task<(string Folder, AndroidClient Client)> PhoneAsync()
    {
        var folder = Directory.CreateTempSubdirectory("phone011-").FullName;
        // Writes a zeroed file of the given size and sets its write time, which gives the media
        // item its date for the date folders.
        void Media(string path, int size, DateTime date)
        {
            var file = Path.Combine(folder, "storage", path);
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllBytes(file, new byte[size]);
            File.SetLastWriteTimeUtc(file, date);
        }
        Media("DCIM/Camera/a.jpg", 10, March5);
        Media("DCIM/Camera/b.jpg", 20, new DateTime(2021, 3, 20, 12, 0, 0, DateTimeKind.Utc));
        Media("Pictures/Screenshots/s.png", 30, new DateTime(2022, 7, 1, 12, 0, 0, DateTimeKind.Utc));
        Media("Movies/v.mp4", 40, March5);
        // Connected only after every file exists, so the phone's media list includes all four
        // files.
        return (folder, await StandInPhone.ConnectAsync(folder));
    }

    private static async Task<PhotosReader> LoadAsync(AndroidClient client)
    {
        var reader = new PhotosReader();
        Assert.True(await reader.LoadAlbumsAsync(client));
        return reader;
    }

    /// <summary>The export page's search: the phone's photos that the PC folder lacks.</summary>
    private static async Task<PhotosItem[]> IdentifyAsync(PhotosIdentification identification, string pcFolder, PhotosReader reader)
    {
        var found = new List<PhotosItem>();
        // Results may come in several events, so they are collected here and sorted by name; the
        // assertions then don't depend on the order of reports.
        identification.MediaIdentified += (_, items) => found.AddRange(items);
        // Videos are excluded, so v.mp4 is never reported and only the three photos can be
        // exported.
        await identification.IdentifyMediaAsync(pcFolder, reader, includeVideo: false);
        return found.OrderBy(item => item.Name).ToArray();
    }

    private static async Task<(PhotosExportWorker Worker, ECopyStatus Status)> ExportAsync(PhotosReader reader, IEnumerable<PhotosExportBatch> batches, string pcFolder)
    {
        var worker = new PhotosExportWorker(reader, batches.ToList());
        // Stays Ongoing unless OnAllItemsCopied fires, so a missing completion event fails the
        // status assertions.
        var status = ECopyStatus.Ongoing;
        worker.OnAllItemsCopied += (_, e) => status = e.CopyStatus;
        await worker.ExportAsync(pcFolder, new PhotosExportOptions());
        return (worker, status);
    }

    [Fact]
    public async Task AlbumsAreTheLibrariesThenThePhonesFolders()
    {
        var (_, client) = await PhoneAsync();
        var reader = await LoadAsync(client);

        // Libraries without items (recently added, raw) are left out.
        Assert.Equal(
            [(PhotosAlbumType.Library, PhotosLibraryType.Main), (PhotosAlbumType.Library, PhotosLibraryType.Images), (PhotosAlbumType.Library, PhotosLibraryType.Video),
             (PhotosAlbumType.Album, PhotosLibraryType.Undefined), (PhotosAlbumType.Album, PhotosLibraryType.Undefined), (PhotosAlbumType.Album, PhotosLibraryType.Undefined)],
            reader.Albums.Select(album => (album.AlbumType, album.LibraryType)));
        Assert.All(reader.Albums, album => Assert.False(string.IsNullOrEmpty(album.Title)));
        // The first three albums are the libraries, so the phone's folders start at index 3 and
        // come back sorted by title.
        Assert.Equal(["Camera", "Movies", "Screenshots"], reader.Albums.Skip(3).Select(album => album.Title));

        var camera = await reader.ReadAlbumItemsAsync(reader.Albums[3]);
        Assert.Equal(["a.jpg", "b.jpg"], camera.Select(item => item.Name).Order());
        // The main library holds all four files, the video included.
        Assert.Equal(4, (await reader.ReadAlbumItemsAsync(reader.Albums[0])).Count());
        Assert.Equal("v.mp4", Assert.Single(await reader.ReadAlbumItemsAsync(reader.Albums[2])).Name);
    }

    [Theory]
    [InlineData(PhotosExportDateGroupingType.None, "")]
    [InlineData(PhotosExportDateGroupingType.Year, "2021")]
    [InlineData(PhotosExportDateGroupingType.Month, "2021/03")]
    [InlineData(PhotosExportDateGroupingType.Day, "2021/03/05")]
    public async Task NewPhotosAreCopiedToThePcInTheirDateFolders(PhotosExportDateGroupingType grouping, string dateFolder)
    {
        var (folder, client) = await PhoneAsync();
        var reader = await LoadAsync(client);
        // Kept outside "storage", so the PC copies never appear as phone media.
        var pc = Directory.CreateDirectory(Path.Combine(folder, "pc")).FullName;

        var grouper = new PhotosExportDateGrouper(grouping);
        // The PC folder starts empty, so all three photos are reported and grouped.
        grouper.Group(await IdentifyAsync(new PhotosIdentification(), pc, reader));
        foreach (var group in grouper.Groups)
            group.IsSelectedForExport = true;
        // As the export page's start button makes them: one batch per date group, named by its title.
        var batches = grouper.Groups.Select(group => new PhotosExportBatch(group.Where(item => item.IsSelectedForExport).Select(item => item.PhotosItem), group.Title));
        var (worker, status) = await ExportAsync(reader, batches, pc);

        Assert.Equal(ECopyStatus.OK, status);
        Assert.Equal(3, worker.SuccessCount);
        // With None the date folder is "", and Path.Combine(pc, "", "a.jpg") gives pc/a.jpg.
        var copied = Path.Combine(pc, dateFolder.Replace('/', Path.DirectorySeparatorChar), "a.jpg");
        Assert.True(File.Exists(copied), copied);
        Assert.Equal(10, new FileInfo(copied).Length);
        Assert.False(File.Exists(Path.Combine(pc, "v.mp4")));
    }

    [Fact]
    public async Task TheSearchReportsOnlyPhotosThePcLacksAndRunsAgain()
    {
        var (folder, client) = await PhoneAsync();
        var reader = await LoadAsync(client);
        // The copies sit in a 2021 subfolder, but the search is given its parent, so it must look
        // below the folder it is handed.
        var pc = Directory.CreateDirectory(Path.Combine(folder, "pc", "2021")).FullName;
        File.WriteAllBytes(Path.Combine(pc, "a.jpg"), new byte[10]);
        // Same name, other size: not the same photo.
        File.WriteAllBytes(Path.Combine(pc, "b.jpg"), new byte[5]);
        var identification = new PhotosIdentification();

        // a.jpg matches in name and size and is skipped. b.jpg is 5 bytes on the PC against 20 on
        // the phone, so it is reported along with s.png.
        Assert.Equal(["b.jpg", "s.png"], (await IdentifyAsync(identification, Path.GetDirectoryName(pc)!, reader)).Select(item => item.Name));

        // At 20 bytes b.jpg now matches, and the second run of the same PhotosIdentification
        // reports only s.png.
        File.WriteAllBytes(Path.Combine(pc, "b.jpg"), new byte[20]);
        Assert.Equal(["s.png"], (await IdentifyAsync(identification, Path.GetDirectoryName(pc)!, reader)).Select(item => item.Name));
    }

    [Fact]
    public async Task APhotoGoneFromThePhoneIsCountedAsFailed()
    {
        var (folder, client) = await PhoneAsync();
        var reader = await LoadAsync(client);
        // The items are read while b.jpg still exists, so the export still tries to copy it.
        var camera = (await reader.ReadAlbumItemsAsync(reader.Albums[3])).ToList();
        File.Delete(Path.Combine(folder, "storage", "DCIM", "Camera", "b.jpg"));
        var pc = Path.Combine(folder, "pc");

        // The batches come from the album grouping, which names the PC folder after the album
        // ("Camera").
        var (worker, status) = await ExportAsync(reader, PhotosExportWorker.GroupItemsByAlbum(camera, true), pc);

        Assert.Equal(ECopyStatus.Fail, status);
        Assert.Equal((1, 1), (worker.SuccessCount, worker.FailureCount));
        // Only the copied photo is kept in worker.Items, and the failed one is counted in
        // FailureCount instead.
        Assert.Equal("a.jpg", Assert.Single(worker.Items).Name);
        Assert.True(File.Exists(Path.Combine(pc, "Camera", "a.jpg")));
        Assert.False(File.Exists(Path.Combine(pc, "Camera", "b.jpg")));
    }
}
