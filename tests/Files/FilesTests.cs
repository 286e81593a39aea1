/*
 * Runs the files feature's transfer workers against a phone whose storage is a temporary folder
 * tree. PhoneAsync builds that tree, RootAsync lists /sdcard as a DeviceFolder, and Child re-lists
 * a folder and picks one entry by name. Each test then runs one operation: FileTransferOperation
 * copies to the PC, FilesImportOperation uploads, and FilesTransfer deletes. It checks the files
 * on disk together with the operation's counters and the report from OnOperationFinished.
 */
using was.android.communication.client;
using was.droidtransfer.features.files.data;
using was.droidtransfer.features.files.transfer;
using Xunit;

namespace Tests.Files;

/// <summary>
/// The files feature's workers against the stand-in phone, as the files page runs them: a folder
/// tree copied to the PC and a copy cancelled (FileTransferOperation), PC files uploaded
/// (FilesImportOperation, which also makes each folder through CreateSubFolderAsync, the page's
/// "new folder") and entries deleted (FilesTransfer), on the phone's folders (DeviceFolder / DeviceFile).
/// </summary>
[Collection("StandInPhone")]
public class FilesTests
{
    /// <summary>A phone whose storage holds sdcard/DCIM/Camera/a.jpg and sdcard/DCIM/notes.txt.</summary>
    private static async Task<(string Storage, AndroidClient Client)> PhoneAsync()
    {
        // The phone's /sdcard maps to storage/sdcard inside this folder, so tests check phone-side
        // results directly on disk.
        var folder = Directory.CreateTempSubdirectory("phone001-").FullName;
        var storage = Path.Combine(folder, "storage");
        Directory.CreateDirectory(Path.Combine(storage, "sdcard", "DCIM", "Camera"));
        File.WriteAllText(Path.Combine(storage, "sdcard", "DCIM", "Camera", "a.jpg"), "photo");
        File.WriteAllText(Path.Combine(storage, "sdcard", "DCIM", "notes.txt"), "notes");
        return (storage, await StandInPhone.ConnectAsync(folder));
    }

    /// <summary>The phone's storage root as the page's tree shows it, listed.</summary>
    private static async Task<DeviceFolder> RootAsync(AndroidClient client)
    {
        // RetrieveChildrenAsync must succeed before Children can be searched.
        var root = new DeviceFolder("sdcard", "/sdcard", client);
        Assert.True(await root.RetrieveChildrenAsync());
        return root;
    }

    /// <summary>
    /// Re-lists on each call, so Children reflects the phone as it is now. Single fails when the
    /// name is missing or repeated, and IsType fails when the entry is of the other kind.
    /// </summary>
    private static async Task<T> Child<T>(DeviceFolder folder, string name) where T : class, IDeviceEntry
    {
        Assert.True(await folder.RetrieveChildrenAsync());
        return Assert.IsType<T>(folder.Children.Single(e => e.Name == name));
    }

    /// <summary>Copies the entry into the PC folder as the page's copy does, keeping the finished report.</summary>
    private static async Task<(FileTransferOperation Operation, FilesOperationEventArgs? Finished)> CopyAsync(IDeviceEntry entry, string destinationPath)
    {
        var operation = new FileTransferOperation();
        FilesOperationEventArgs? finished = null;
        // The handler is attached before the transfer starts. If the event never fires, finished
        // stays null and the tests' Status checks fail.
        operation.OnOperationFinished += (_, e) => finished = e;
        await operation.StartTransfer([entry], destinationPath);
        return (operation, finished);
    }

    [Fact]
    public async Task AFolderTreeIsCopiedToThePc()
    {
        var (_, client) = await PhoneAsync();
        var dcim = await Child<DeviceFolder>(await RootAsync(client), "DCIM");
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;

        var (operation, finished) = await CopyAsync(dcim, pc);

        Assert.Equal(FilesOperationStatus.Finished, finished?.Status);
        Assert.Equal(pc, finished?.Path);
        // Two files, a.jpg and notes.txt, in a tree that also has two folders.
        Assert.Equal(2, operation.ProcessedCount);
        // The copied folder is recreated under the destination, so files land under pc/DCIM.
        Assert.Equal("photo", File.ReadAllText(Path.Combine(pc, "DCIM", "Camera", "a.jpg")));
        Assert.Equal("notes", File.ReadAllText(Path.Combine(pc, "DCIM", "notes.txt")));
    }

    [Fact]
    public async Task ACopyToAFolderThatCannotBeMadeEndsWithAnError()
    {
        var (_, client) = await PhoneAsync();
        var dcim = await Child<DeviceFolder>(await RootAsync(client), "DCIM");
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;
        // A file stands where the chosen folder's parent should be, so the folder can't be made.
        File.WriteAllText(Path.Combine(pc, "Backup"), "");

        // Backup is a file, so Backup/Phone cannot be created.
        var (operation, finished) = await CopyAsync(dcim, Path.Combine(pc, "Backup", "Phone"));

        Assert.Equal(FilesOperationStatus.FinishedWithError, finished?.Status);
        // With no destination folder, nothing is processed.
        Assert.Equal(0, operation.ProcessedCount);
    }

    [Fact]
    public async Task ASubfolderThatCannotBeMadeSkipsOnlyItsFiles()
    {
        var (_, client) = await PhoneAsync();
        var dcim = await Child<DeviceFolder>(await RootAsync(client), "DCIM");
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;
        // A file named like the phone's Camera folder already sits where that folder goes.
        Directory.CreateDirectory(Path.Combine(pc, "DCIM"));
        // A file named Camera blocks that subfolder, so a.jpg is the one file counted as failed.
        File.WriteAllText(Path.Combine(pc, "DCIM", "Camera"), "");

        var (operation, finished) = await CopyAsync(dcim, pc);

        Assert.Equal(FilesOperationStatus.FinishedWithError, finished?.Status);
        Assert.Equal(1, operation.FailedCount);
        // The sibling file outside the blocked subfolder is still copied.
        Assert.Equal("notes", File.ReadAllText(Path.Combine(pc, "DCIM", "notes.txt")));
    }

    [Fact]
    public async Task ACancelledCopyStopsBeforeTheNextFile()
    {
        var (_, client) = await PhoneAsync();
        var dcim = await Child<DeviceFolder>(await RootAsync(client), "DCIM");
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;

        // The page's cancel button calls Cancel on the running operation.
        var operation = new FileTransferOperation();
        // Cancelling on the first progress report stops the copy before any file is written.
        operation.OnProgressUpdated += (_, _) => operation.Cancel();
        await operation.StartTransfer([dcim], pc);

        Assert.Equal(0, operation.ProcessedCount);
        Assert.Empty(Directory.GetFiles(pc, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task PcFilesAndFoldersAreUploadedIntoAPhoneFolder()
    {
        var (storage, client) = await PhoneAsync();
        var root = await RootAsync(client);
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;
        var upload = Path.Combine(pc, "Trip");
        Directory.CreateDirectory(Path.Combine(upload, "Day1"));
        Directory.CreateDirectory(Path.Combine(upload, "Empty"));
        File.WriteAllText(Path.Combine(upload, "plan.txt"), "plan");
        File.WriteAllText(Path.Combine(upload, "Day1", "map.png"), "map");

        var operation = new FilesImportOperation();
        FilesOperationEventArgs? finished = null;
        operation.OnOperationFinished += (_, e) => finished = e;
        // The upload takes PC paths and the DeviceFolder they go into, here the storage root.
        await operation.ImportAsync([upload], root);

        Assert.Equal(FilesOperationStatus.Finished, finished?.Status);
        Assert.Equal("plan", File.ReadAllText(Path.Combine(storage, "sdcard", "Trip", "plan.txt")));
        Assert.Equal("map", File.ReadAllText(Path.Combine(storage, "sdcard", "Trip", "Day1", "map.png")));
        // An empty PC folder is still created on the phone.
        Assert.True(Directory.Exists(Path.Combine(storage, "sdcard", "Trip", "Empty")));
        // The root's Children gains Trip without being listed again.
        Assert.Contains(root.Children, e => e is DeviceFolder { Name: "Trip" });
    }

    [Fact]
    public async Task AnUploadOverAFileOfTheSameNameKeepsItWhenTheUserDeclines()
    {
        var (storage, client) = await PhoneAsync();
        var dcim = await Child<DeviceFolder>(await RootAsync(client), "DCIM");
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;
        File.WriteAllText(Path.Combine(pc, "notes.txt"), "new notes");

        // The page answers the overwrite prompt from its dialog; here the answer is "don't replace".
        var operation = new FilesImportOperation();
        var asked = 0;
        // Setting AllowOverwrite to false is the "don't replace" answer.
        operation.RequiresOverwritePermission += (_, e) => { asked++; e.AllowOverwrite = false; };
        var import = operation.ImportAsync([Path.Combine(pc, "notes.txt")], dcim);

        // The import is raced against a 20-second delay, so a hang fails the test instead of
        // blocking it. Assert.Same requires the import to finish first.
        Assert.Same(import, await Task.WhenAny(import, Task.Delay(TimeSpan.FromSeconds(20))));
        // The prompt is raised exactly once for the one clashing file.
        Assert.Equal(1, asked);
        Assert.Equal("notes", File.ReadAllText(Path.Combine(storage, "sdcard", "DCIM", "notes.txt")));
    }

    [Fact]
    public async Task AFileAddedToAListedFolderIsReachedByItsPhonePath()
    {
        var (storage, client) = await PhoneAsync();
        var dcim = await Child<DeviceFolder>(await RootAsync(client), "DCIM");
        var pc = Directory.CreateTempSubdirectory("pc001-").FullName;
        File.WriteAllText(Path.Combine(pc, "new.txt"), "new");
        // The folder is listed before the upload, so the new file is added to an existing list.
        Assert.True(await dcim.RetrieveChildrenAsync());

        Assert.True(await dcim.AddFileAsync(Path.Combine(pc, "new.txt")));
        // The new entry appears in Children without another listing.
        var added = Assert.IsType<DeviceFile>(dcim.Children.Single(e => e.Name == "new.txt"));

        // A later device operation on the new entry reaches the uploaded file.
        Assert.True(await added.DeleteAsync());
        Assert.False(File.Exists(Path.Combine(storage, "sdcard", "DCIM", "new.txt")));
    }

    [Fact]
    public async Task DeletedEntriesLeaveThePhoneAndTheirFolder()
    {
        var (storage, client) = await PhoneAsync();
        var root = await RootAsync(client);
        var dcim = await Child<DeviceFolder>(root, "DCIM");
        var camera = await Child<DeviceFolder>(dcim, "Camera");
        await camera.RetrieveChildrenAsync();
        var notes = await Child<DeviceFile>(dcim, "notes.txt");

        var operation = new FilesTransfer();
        FilesOperationEventArgs? finished = null;
        operation.OnOperationFinished += (_, e) => finished = e;
        // A file and a non-empty folder are deleted in one operation.
        await operation.TransferAsync([notes, camera]);

        Assert.Equal(FilesOperationStatus.Finished, finished?.Status);
        Assert.False(File.Exists(Path.Combine(storage, "sdcard", "DCIM", "notes.txt")));
        // The folder goes with its contents.
        Assert.False(Directory.Exists(Path.Combine(storage, "sdcard", "DCIM", "Camera")));
        // Both entries leave the parent's Children without another listing.
        Assert.Empty(dcim.Children);
    }
}
