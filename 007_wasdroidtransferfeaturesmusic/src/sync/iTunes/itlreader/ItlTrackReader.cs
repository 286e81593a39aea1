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
        ITLTrack track = Holder328.iod();
        // Offsets below count from here, and the final skip uses the bytes consumed to reach
        // exactly trackLen.
        Holder326.inz(reader);
        reader.ReadInt32();
        reader.ReadInt32();

        // Track ID
        Holder329.iof(track, reader.ReadInt32());

        reader.ReadInt32();

        // Next 12 bytes are ignored
        Holder304.img(reader, 12u);

        Holder330.ioh(track, reader.ReadInt32());
        reader.ReadInt32();
        Holder331.ioj(track, reader.ReadInt32());
        Holder332.iol(track, reader.ReadInt32());
        Holder333.ion(track, reader.ReadUInt16());

        // Next 22 bytes are ignored
        Holder304.img(reader, 22u);

        // Play count
        Holder334.iop(track, reader.ReadInt32());

        // Next 28 bytes are ignored
        Holder304.img(reader, 28u);

        // Track rating
        Holder335.ior(track, reader.ReadByte());

        // Next 19 bytes are ignored
        Holder304.img(reader, 19u);

        // Track persistent ID
        byte[] persistentIdBytes = reader.ReadBytes(8);
        // In this layout the persistent ID is stored in reverse byte order, so it is flipped
        // before conversion; the encoded layout does not flip it.
        Array.Reverse(persistentIdBytes);
        Holder337.iov(track, Holder336.iot(persistentIdBytes));

        // The flag bytes are read only when more than 564 bytes remain; shorter records keep the
        // defaults of false.
        if (trackLen - reader.ByteCount > 564)
        {
            Holder304.img(reader, 564u);

            Holder338.iox(track, reader.ReadByte() == 0x01);

            Holder304.img(reader, 1u);

            Holder339.ioz(track, reader.ReadByte() == 0x01);
            Holder340.ipb(track, reader.ReadByte() == 0x01);
        }

        // Skips whatever remains so the reader ends exactly at the record boundary, whichever
        // branch ran.
        Holder304.img(reader, trackLen - reader.ByteCount);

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
        ITLTrack track = Holder328.iod();
        Holder326.inz(reader);
        // Each value here is read in encoded form, so how many bytes it uses depends on its value;
        // the fixed skips only line up if every read happens in this order.
        Holder303.ime(reader, true);
        Holder303.ime(reader, true);

        // Track ID
        Holder329.iof(track, (int)Holder303.ime(reader, true));

        Holder303.ime(reader, true);

        // Next 12 bytes are ignored
        Holder304.img(reader, 12u);

        Holder330.ioh(track, (int)Holder303.ime(reader, true));
        // This one field stays a fixed 4-byte integer even in the encoded layout.
        reader.ReadInt32();
        Holder331.ioj(track, (int)Holder303.ime(reader, true));
        Holder332.iol(track, (int)Holder303.ime(reader, true));
        Holder333.ion(track, (ushort)Holder303.ime(reader, true));

        // Next 20 bytes are ignored
        Holder304.img(reader, 20u);

        // Play count
        Holder334.iop(track, (int)Holder303.ime(reader, true));

        // Next 28 bytes are ignored
        Holder304.img(reader, 28u);

        // Track rating
        Holder335.ior(track, reader.ReadByte());

        // Next 19 bytes are ignored
        Holder304.img(reader, 19u);

        // Track persistent ID
        byte[] persistentIdBytes = reader.ReadBytes(8);
        Holder337.iov(track, Holder336.iot(persistentIdBytes));

        if (trackLen - reader.ByteCount > 564)
        {
            Holder304.img(reader, 564u);

            Holder338.iox(track, reader.ReadByte() == 0x01);

            Holder304.img(reader, 1u);

            Holder339.ioz(track, reader.ReadByte() == 0x01);
            // Unlike the older layout, any nonzero byte counts as true here, not only 0x01.
            Holder340.ipb(track, reader.ReadByte() != 0x00);
        }

        Holder304.img(reader, trackLen - reader.ByteCount);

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
            hex.AppendFormat(StringTable.flb(20505), b);
        }
        // The whole string is uppercased, so the result does not depend on the case the format
        // string produces.
        return hex.ToString().ToUpper();
    }
}
