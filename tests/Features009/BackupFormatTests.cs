using was.droidtransfer.features.backup;
using Xunit;

namespace Tests.Features009;

/// <summary>The backup block format (004's contact backup writes and reads it through these bases).</summary>
public class BackupFormatTests
{
    private static CryptoKey Key() => new("be679b1f", 0x11, 0x22, 0x33, 0x44);

    private sealed class NoteWriter(string path) : BackupWriter(path, "NOTE", Key())
    {
        public override int VersionMajor => 1;
        public override int VersionMinor => 2;

        public async Task WriteNoteAsync(int id, string text)
        {
            _stream.SeekToEnd();
            var (position, size) = await BeginBlockAsync("NOTE");
            size += await _stream.WriteInt32Async(id);
            size += await WriteTextBoxAsync("TEXT", text);
            await EndBlockAsync(position, size);
            await UpdateDataSizeAsync();
            await _stream.FlushAsync();
        }
    }

    private sealed class NoteReader(string path) : BackupReader(path, "NOTE", Key())
    {
        public override int VersionMajor => 1;
        public List<(string Type, int Id, string Box, string Text)> Notes { get; } = new();

        protected override async Task ParseBlockAsync(string type, long position, int size, CancellationToken cancellationToken)
        {
            using var data = await _stream.ReadDataAsync(size, cancellationToken);
            var id = await data.ReadInt32Async(cancellationToken);
            var box = await ParseStringAsync(data, 4, (int)(position + data.Position), cancellationToken);
            var length = await data.ReadInt32Async(cancellationToken);
            var text = await ParseStringAsync(data, length, (int)(position + data.Position), cancellationToken);
            Notes.Add((type, id, box, text));
        }
    }

    [Fact]
    public async Task BlocksWrittenAreReadBack()
    {
        var path = Path.GetTempFileName();
        try
        {
            using (var writer = new NoteWriter(path))
            {
                await writer.WriteHeaderAsync(33);
                await writer.WriteNoteAsync(7, "first note");
                await writer.WriteNoteAsync(8, "zweite Notiz ü");
            }

            Assert.True(BackupFileValidator.IsFileValid(path, "NOTE", out var major, out var error), error?.ToString());
            Assert.Equal(1, major);

            using var reader = new NoteReader(path);
            await reader.OpenAsync();
            Assert.Equal((2, 33), (reader.VersionMinor, reader.DeviceVersion));
            Assert.Equal(new[] { ("NOTE", 7, "TEXT", "first note"), ("NOTE", 8, "TEXT", "zweite Notiz ü") }, reader.Notes);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
