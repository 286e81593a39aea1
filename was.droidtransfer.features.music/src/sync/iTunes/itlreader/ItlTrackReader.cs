using System;
using System.Text;

namespace was.droidtransfer.features.music.sync.iTunes.itlreader;

/// <summary>
/// Track parsing functions for ITL database.
/// </summary>
internal static class ItlTrackReader
{
    /// <summary>
    /// Parses a track record in the older fixed-width layout at the current reader position.
    /// </summary>
    /// <param name="reader">The reader positioned at the track record.</param>
    /// <param name="trackLen">The length of the track record.</param>
    /// <returns>The parsed track.</returns>
    public static ITLTrack ReadTrackLegacy(ref BinaryReaderHelper reader, uint trackLen)
    {
        ITLTrack track = new ITLTrack();
        // Offsets below count from here, and the final skip uses the bytes consumed to reach
        // exactly trackLen.
        reader.StartCounting();
        reader.ReadInt32();
        reader.ReadInt32();

        // Track ID
        track.SongId = reader.ReadInt32();

        reader.ReadInt32();

        // Next 12 bytes are ignored
        reader.Skip(12u);

        track.Size = reader.ReadInt32();
        reader.ReadInt32();
        track.TrackNumber = reader.ReadInt32();
        track.TrackCount = reader.ReadInt32();
        track.Year = reader.ReadUInt16();

        // Next 22 bytes are ignored
        reader.Skip(22u);

        // Play count
        track.PlayCount = reader.ReadInt32();

        // Next 28 bytes are ignored
        reader.Skip(28u);

        // Track rating
        track.Rating = reader.ReadByte();

        // Next 19 bytes are ignored
        reader.Skip(19u);

        // Track persistent ID
        byte[] persistentIdBytes = reader.ReadBytes(8);
        // In this layout the persistent ID is stored in reverse byte order, so it is flipped
        // before conversion; the encoded layout does not flip it.
        Array.Reverse(persistentIdBytes);
        track.PersistentId = ConvertByteArrayToHexString(persistentIdBytes);

        // The flag bytes are read only when more than 564 bytes remain; shorter records keep the
        // defaults of false.
        if (trackLen - reader.ByteCount > 564)
        {
            reader.Skip(564u);

            track.IsLoved = reader.ReadByte() == 0x01;

            reader.Skip(1u);

            track.IsSourcedFromICloud = reader.ReadByte() == 0x01;
            track.IsAppleMusic = reader.ReadByte() == 0x01;
        }

        // Skips whatever remains so the reader ends exactly at the record boundary, whichever
        // branch ran.
        reader.Skip(trackLen - reader.ByteCount);

        return track;
    }

    /// <summary>
    /// Parses a track record in the encoded-number layout at the current reader position.
    /// </summary>
    /// <param name="reader">The reader positioned at the track record.</param>
    /// <param name="trackLen">The length of the track record.</param>
    /// <returns>The parsed track.</returns>
    public static ITLTrack ReadTrack(ref BinaryReaderHelper reader, uint trackLen)
    {
        ITLTrack track = new ITLTrack();
        reader.StartCounting();
        // Each value here is read in encoded form, so how many bytes it uses depends on its value;
        // the fixed skips only line up if every read happens in this order.
        reader.ReadEncodedInt(true);
        reader.ReadEncodedInt(true);

        // Track ID
        track.SongId = (int)reader.ReadEncodedInt(true);

        reader.ReadEncodedInt(true);

        // Next 12 bytes are ignored
        reader.Skip(12u);

        track.Size = (int)reader.ReadEncodedInt(true);
        // This one field stays a fixed 4-byte integer even in the encoded layout.
        reader.ReadInt32();
        track.TrackNumber = (int)reader.ReadEncodedInt(true);
        track.TrackCount = (int)reader.ReadEncodedInt(true);
        track.Year = (ushort)reader.ReadEncodedInt(true);

        // Next 20 bytes are ignored
        reader.Skip(20u);

        // Play count
        track.PlayCount = (int)reader.ReadEncodedInt(true);

        // Next 28 bytes are ignored
        reader.Skip(28u);

        // Track rating
        track.Rating = reader.ReadByte();

        // Next 19 bytes are ignored
        reader.Skip(19u);

        // Track persistent ID
        byte[] persistentIdBytes = reader.ReadBytes(8);
        track.PersistentId = ConvertByteArrayToHexString(persistentIdBytes);

        if (trackLen - reader.ByteCount > 564)
        {
            reader.Skip(564u);

            track.IsLoved = reader.ReadByte() == 0x01;

            reader.Skip(1u);

            track.IsSourcedFromICloud = reader.ReadByte() == 0x01;
            // Unlike the older layout, any nonzero byte counts as true here, not only 0x01.
            track.IsAppleMusic = reader.ReadByte() != 0x00;
        }

        reader.Skip(trackLen - reader.ByteCount);

        return track;
    }

    /// <summary>
    /// Converts a byte array to a hex string (uppercase).
    /// </summary>
    static string ConvertByteArrayToHexString(byte[] bytes)
    {
        StringBuilder hex = new StringBuilder(bytes.Length * 2);
        foreach (byte b in bytes)
        {
            hex.AppendFormat(StringTable.Lookup(20505), b);
        }
        // The whole string is uppercased, so the result does not depend on the case the format
        // string produces.
        return hex.ToString().ToUpper();
    }
}
