// Replaces the maker's library was.std.android.connect (namespace was.std.android.connect.extensions):
// only the stream writers was.droidtransfer.features BackupWriter calls. Numbers are written little-endian; text as UTF-8.
using System.Buffers.Binary;
using System.Text;

namespace was.std.android.connect.extensions;

public static class StreamWriteExtensions
{
    public static Task WriteAsync(this Stream stream, string value, CancellationToken cancellationToken = default)
        => stream.WriteAsync(Encoding.UTF8.GetBytes(value ?? string.Empty), cancellationToken).AsTask();

    public static Task WriteIntAsync(this Stream stream, int value, CancellationToken cancellationToken = default)
    {
        var data = new byte[sizeof(int)];
        BinaryPrimitives.WriteInt32LittleEndian(data, value);
        return stream.WriteAsync(data, cancellationToken).AsTask();
    }

    public static Task WriteClrAsync(this Stream stream, short value, CancellationToken cancellationToken = default)
    {
        var data = new byte[sizeof(short)];
        BinaryPrimitives.WriteInt16LittleEndian(data, value);
        return stream.WriteAsync(data, cancellationToken).AsTask();
    }
}
