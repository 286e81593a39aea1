using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace was.droidtransfer.features.music.sync.iTunes.itlreader;

/// <summary>
/// Reads the tracks of an iTunes library file (.itl). The file is an "hdfm" header followed by a
/// payload that is AES-128 (ECB) encrypted, at most its first 100 KB for newer versions, and then
/// zlib compressed. The payload is a walk of tagged chunks: each "htim" chunk is a track, and the
/// "hohm" chunks after it carry that track's strings.
/// </summary>
internal sealed class ITLReader : IDisposable
{
    private const int MaxEncryptedLength = 102400;
    private static readonly byte[] LibraryKey = Encoding.ASCII.GetBytes("BHUILuilfghuila3");

    private readonly string path;

    public ITLReader(string path)
    {
        this.path = path;
    }

    public List<ITLTrack> Library { get; private set; }

    public async Task<bool> InitializeAsync(CancellationToken cancellationToken)
    {
        try
        {
            var bytes = await File.ReadAllBytesAsync(path, cancellationToken);
            Library = ReadLibrary(Decode(bytes));
            return true;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            Library = null;
            return false;
        }
    }

    private static byte[] Decode(byte[] file)
    {
        if (file.Length < 16 || Encoding.ASCII.GetString(file, 0, 4) != "hdfm")
        {
            throw new InvalidDataException("Not an iTunes library file.");
        }

        // The header length is stored big-endian right after the tag.
        var headerLength = file[4] << 24 | file[5] << 16 | file[6] << 8 | file[7];
        var payload = new byte[file.Length - headerLength];
        Array.Copy(file, headerLength, payload, 0, payload.Length);

        var encryptedLength = Math.Min(payload.Length, MaxEncryptedLength) / 16 * 16;
        using (var aes = Aes.Create())
        {
            aes.Key = LibraryKey;
            var decrypted = aes.DecryptEcb(payload.AsSpan(0, encryptedLength), PaddingMode.None);
            decrypted.CopyTo(payload, 0);
        }

        // A zlib stream starts with 0x78; an uncompressed payload is used as it is.
        if (payload.Length > 2 && payload[0] == 0x78)
        {
            using var input = new ZLibStream(new MemoryStream(payload), CompressionMode.Decompress);
            using var output = new MemoryStream();
            input.CopyTo(output);
            return output.ToArray();
        }

        return payload;
    }

    private static List<ITLTrack> ReadLibrary(byte[] data)
    {
        var tracks = new List<ITLTrack>();
        ITLTrack current = null;
        var position = 0;

        while (position + 12 <= data.Length)
        {
            var tag = Encoding.ASCII.GetString(data, position, 4);
            var headerLength = BitConverter.ToInt32(data, position + 4);
            var recordLength = BitConverter.ToInt32(data, position + 8);
            if (headerLength <= 0)
            {
                break;
            }

            var reader = new BinaryReaderHelper(data, position);
            switch (tag)
            {
                case "htim":
                    current = ItlTrackReader.ReadTrack(ref reader, (uint)recordLength);
                    tracks.Add(current);
                    position += recordLength;
                    continue;
                case "hohm" when current != null:
                    var type = BitConverter.ToInt32(data, position + 12);
                    var text = ItlStringReader.ReadStringChunk(ref reader, (uint)recordLength);
                    switch (type)
                    {
                        case 0x02: current.Title = text; break;
                        case 0x03: current.Album = text; break;
                        case 0x04: current.Artist = text; break;
                        case 0x05: current.Genre = text; break;
                        case 0x06: current.Kind = text; break;
                        case 0x0B: current.Location = text; break;
                        case 0x1B: current.AlbumArtist = text; break;
                    }
                    position += recordLength;
                    continue;
                default:
                    // Container chunks (library, lists) are entered by their header length only.
                    position += tag is "hohm" or "htim" ? recordLength : headerLength;
                    continue;
            }
        }

        return tracks;
    }

    public void Dispose()
    {
    }
}
