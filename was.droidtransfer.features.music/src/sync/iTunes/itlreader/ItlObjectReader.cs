using System;

namespace was.droidtransfer.features.music.sync.iTunes.itlreader;

/// <summary>
/// Object parsing functions for ITL database.
/// </summary>
internal static class ItlObjectReader
{
    /// <summary>
    /// Reads a short string object at the current reader position.
    /// </summary>
    /// <param name="reader">The reader positioned at the object.</param>
    /// <param name="objectLen">The length of the object.</param>
    /// <returns>The string, or null if the object holds no string.</returns>
    public static object ReadStringObject(ref BinaryReaderHelper reader, uint objectLen)
    {
        reader.StartCounting();
        // A nonzero first integer means no string is held; the object is skipped to its end and
        // null is returned.
        if (reader.ReadInt32() != 0)
        {
            reader.Skip(objectLen - reader.ByteCount);
            return null;
        }

        reader.Skip(4u);
        // The length is a single byte, so at most 255 characters are read.
        byte length = reader.ReadByte();
        string value = new string(reader.ReadChars(length));

        // Skips any padding after the characters so the next object starts aligned.
        reader.Skip(objectLen - reader.ByteCount);

        return value;
    }
}
