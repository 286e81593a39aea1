/*
 * Decodes text fields from ITL database records. Both readers skip an 11-byte header, read a type
 * byte and a length, skip 8 more bytes and take that many bytes. They then advance to the field's
 * end and choose an encoding from the byte pattern, with a fallback encoding on error.
 * RemoveZeroBytes drops zero bytes before decoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace was.droidtransfer.features.music.sync.iTunes.itlreader;

/// <summary>
/// Text field reading functions for ITL database.
/// </summary>
internal static class ItlStringReader
{
    /// <summary>
    /// Reads a text field whose length is stored as a 32-bit integer.
    /// </summary>
    public static string ReadStringChunk(ref BinaryReaderHelper reader, uint fieldLen)
    {
        reader.StartCounting();
        reader.Skip(11u);

        byte encryptionType = (byte)reader.ReadByte();
        int encodedLen = reader.ReadInt32();

        reader.Skip(8u);

        byte[] encodedBytes = reader.ReadBytes(encodedLen);

        if (encodedBytes != null && encodedBytes.Length > 0 && encodedBytes.Last() == 0)
        {
            encodedBytes = RemoveZeroBytes(encodedBytes);
        }

        // ByteCount counts from StartCounting. With fieldLen 40 and a 10-byte text, 11+1+4+8+10 =
        // 34 bytes have been read, so this skips 6 and leaves the reader at the next field.
        reader.Skip(fieldLen - (uint)reader.ByteCount);

        if (encodedBytes == null)
            return null;

        try
        {
            System.Text.Encoding.GetEncoding(StringTable.Lookup(21173));
            // Only an even length above one with a leading zero byte picks the first encoding. For
            // example, 00 41 00 42 ends nonzero, stays whole and takes it, while an odd length
            // takes the second.
            return (encodedLen > 1 && encodedLen % 2 == 0 && encodedBytes[0] == 0) ? System.Text.Encoding.GetEncoding(StringTable.Lookup(21101)).GetString(encodedBytes) : System.Text.Encoding.GetEncoding(StringTable.Lookup(21146)).GetString(encodedBytes);
        }
        catch (Exception) { return encodedBytes != null ? System.Text.Encoding.GetEncoding(StringTable.Lookup(21173)).GetString(encodedBytes) : null; }
    }

    /// <summary>
    /// Reads a text field whose length is stored in encoded form.
    /// </summary>
    public static string ReadStringChunkLong(ref BinaryReaderHelper reader, uint fieldLen)
    {
        reader.StartCounting();
        reader.Skip(11u);

        byte encryptionType = (byte)reader.ReadByte();
        // The layout matches ReadStringChunk, but the bytes consumed here depend on
        // ReadEncodedInt, so the final skip relies on ByteCount.
        uint encodedLen = reader.ReadEncodedInt(true);

        reader.Skip(8u);

        byte[] encodedBytes = reader.ReadBytes((int)encodedLen);

        if (encodedBytes != null && encodedBytes.Length > 0 && encodedBytes.Last() == 0)
        {
            encodedBytes = RemoveZeroBytes(encodedBytes);
        }

        reader.Skip(fieldLen - (uint)reader.ByteCount);

        if (encodedBytes == null)
            return null;

        try
        {
            var d = System.Text.Encoding.GetEncoding(StringTable.Lookup(21094));
            return (encodedLen > 1 && encodedLen % 2 == 0 && encodedBytes[0] == 0) ? System.Text.Encoding.GetEncoding(StringTable.Lookup(22265)).GetString(encodedBytes) : System.Text.Encoding.GetEncoding(StringTable.Lookup(21472)).GetString(encodedBytes);
        }
        catch (Exception) { return System.Text.Encoding.GetEncoding(StringTable.Lookup(21094)).GetString(encodedBytes); }
    }

    /// <summary>
    /// Strips zero bytes from an array.
    /// </summary>
    public static byte[] RemoveZeroBytes(byte[] bytes)
    {
        if (bytes.Length == 0)
            return bytes;

        List<byte> nonZeroBytes = new List<byte>();
        // Every zero byte is dropped, not only trailing ones, so 41 00 42 00 becomes 41 42.
        foreach (byte b in bytes)
        {
            if (b != 0x00)
            {
                nonZeroBytes.Add(b);
            }
        }
        return nonZeroBytes.ToArray();
    }
}
