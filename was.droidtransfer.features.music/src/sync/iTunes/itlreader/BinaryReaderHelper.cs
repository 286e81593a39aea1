using System;

namespace was.droidtransfer.features.music.sync.iTunes.itlreader;

/// <summary>
/// Reads little-endian values from the decoded library bytes and counts the bytes read since the
/// last StartCounting, so the record readers can skip to the end of each record.
/// </summary>
internal struct BinaryReaderHelper
{
    private readonly byte[] data;
    private int position;

    public BinaryReaderHelper(byte[] data, int position = 0)
    {
        this.data = data;
        this.position = position;
        ByteCount = 0;
    }

    public uint ByteCount { get; private set; }

    public int Position => position;

    public int Length => data.Length;

    public void StartCounting() => ByteCount = 0;

    public void Skip(uint count) => Advance((int)Math.Min(count, (uint)Math.Max(0, data.Length - position)));

    public byte ReadByte()
    {
        var value = data[position];
        Advance(1);
        return value;
    }

    public ushort ReadUInt16()
    {
        var value = BitConverter.ToUInt16(data, position);
        Advance(2);
        return value;
    }

    public int ReadInt32()
    {
        var value = BitConverter.ToInt32(data, position);
        Advance(4);
        return value;
    }

    public byte[] ReadBytes(int count)
    {
        count = Math.Max(0, Math.Min(count, data.Length - position));
        var value = new byte[count];
        Array.Copy(data, position, value, 0, count);
        Advance(count);
        return value;
    }

    public char[] ReadChars(int count)
    {
        var bytes = ReadBytes(count);
        var value = new char[bytes.Length];
        for (var i = 0; i < bytes.Length; i++)
        {
            value[i] = (char)bytes[i];
        }
        return value;
    }

    /// <summary>
    /// Reads an integer stored in 7-bit groups, low group first; the high bit of each byte says
    /// another byte follows. With littleEndian false the groups come high group first.
    /// </summary>
    public uint ReadEncodedInt(bool littleEndian)
    {
        uint value = 0;
        var shift = 0;
        byte b;
        do
        {
            b = ReadByte();
            value = littleEndian ? value | (uint)(b & 0x7F) << shift : value << 7 | (uint)(b & 0x7F);
            shift += 7;
        }
        while ((b & 0x80) != 0 && shift < 35);
        return value;
    }

    private void Advance(int count)
    {
        position += count;
        ByteCount += (uint)count;
    }
}
