internal sealed partial class DeflateEncoder
{
  /// <summary>
  /// MaxChainLength caps the candidates checked per search, and GoodLength quarters that cap once a
  /// match reaches it. NiceLength ends a search early, and 0 turns matching off. MaxLazy is the
  /// length from which no lazy check is made.
  /// </summary>
  private sealed class CompressionConfig
  {
    public static readonly CompressionConfig Default;
    public int GoodLength;
    public int MaxLazy;
    public int NiceLength;
    public int MaxChainLength;

    static CompressionConfig()
    {
      Default = new CompressionConfig { GoodLength = 8, MaxLazy = 32, NiceLength = 128, MaxChainLength = 256 };
    }
  }

  /// <summary>
  /// Tracks earlier positions by a hash of their first three bytes. For each hash, heads holds the
  /// absolute position of the latest insert, with 65535 meaning none. chain, indexed by position
  /// modulo windowSize, holds the step back to the previous position with the same hash, and a step
  /// of 0 ends the list. position counts both inserted and skipped bytes and must stay in step with
  /// the window.
  /// </summary>
  private sealed class HashChain
  {
    private int windowSize;
    private ushort[] chain;
    private int[] heads;
    private int position;

    internal HashChain(int windowSize)
    {
      this.windowSize = windowSize;
      chain = new ushort[this.windowSize];
      heads = new int[256];
      for (int i = 0; i < 256; i++)
        heads[i] = 65535;
    }

    internal void Reset()
    {
      position = 0;
      for (int i = 0; i < 256; i++)
        heads[i] = 65535;
    }

    /// <summary>
    /// This is called before the current position is inserted, so the offset is the distance back
    /// from it. A head more than windowSize back gives no candidate.
    /// </summary>
    internal Candidate FindCandidate(byte[] data, int index)
    {
      int hash = Hash(data, index);
      if (heads[hash] == 65535)
        return null;
      if (position - heads[hash] <= windowSize)
        return new Candidate(this, position - heads[hash]);
      return null;
    }

    internal void Insert(byte[] data, int index)
    {
      int hash = Hash(data, index);
      int slot = position % windowSize;
      if (heads[hash] == 65535 || position - heads[hash] >= windowSize)
        chain[slot] = 0;
      else
        chain[slot] = (ushort)(position - heads[hash]);
      heads[hash] = position;
      position++;
      // When position reaches 16777216, positions are rebased by a multiple of windowSize so each
      // position keeps its chain slot. Example: with windowSize 32768 the rebase is 16744448,
      // leaving position at 32768, and heads older than that become 0.
      if (position < 16777216)
        return;
      int rebase = position - windowSize;
      rebase -= rebase % windowSize;
      for (int i = 0; i < heads.Length; i++)
      {
        if (heads[i] >= rebase)
          heads[i] -= rebase;
        else
          heads[i] = 0;
      }
      position -= rebase;
    }

    internal void InsertRange(byte[] data, int index, int count)
    {
      for (int i = 0; i < count; i++)
        Insert(data, index + i);
    }

    internal void Skip(int count)
    {
      position += count;
    }

    private static int Hash(byte[] data, int index)
    {
      return (byte)(data[index] + data[index + 1] + data[index + 2]);
    }

    internal sealed class Candidate
    {
      private HashChain owner;
      private int offset;
      private int state;

      internal int Offset
      {
        get
        {
          return offset;
        }
      }

      internal Candidate(HashChain owner, int offset)
      {
        this.owner = owner;
        this.offset = offset;
      }

      /// <summary>
      /// The first call yields the head offset. Later calls add the stored step from that
      /// position's slot, stopping on a 0 step or an offset past windowSize, after which every call
      /// returns false.
      /// </summary>
      internal bool MoveNext()
      {
        if (state == 0)
        {
          state = 1;
          return true;
        }
        if (state == 1)
        {
          ushort step = owner.chain[(owner.position - offset) % owner.windowSize];
          if (step != 0)
          {
            offset += step;
            if (offset <= owner.windowSize)
              return true;
          }
          state = 2;
        }
        return false;
      }
    }
  }

  private sealed class SlidingWindow
  {
    private int capacity;
    private byte[] buffer;
    private int count;

    public byte[] Buffer
    {
      get
      {
        return buffer;
      }
    }

    public int Capacity
    {
      get
      {
        return capacity;
      }
    }

    public int Count
    {
      get
      {
        return count;
      }
    }

    public SlidingWindow(int capacity)
    {
      this.capacity = capacity;
      buffer = new byte[capacity];
      count = 0;
    }

    /// <summary>
    /// There is no capacity check here, so callers must Shift first, as LzMatchFinder does.
    /// </summary>
    public void Append(byte[] data, int offset, int length)
    {
      System.Array.Copy(data, offset, buffer, count, length);
      count += length;
    }

    public void Shift(int length)
    {
      System.Array.Copy(buffer, length, buffer, 0, Count - length);
      count -= length;
    }

    public void Reset()
    {
      count = 0;
    }
  }

  /// <summary>
  /// Packs bits least significant first, and between calls fewer than 8 bits wait in bitBuffer.
  /// BitOffset is the number of bits left to fill the current byte: 3 pending bits give 5, and none
  /// gives 0.
  /// </summary>
  private sealed class BitWriter
  {
    private uint bitBuffer;
    private int bitCount;
    private System.IO.Stream stream;

    internal System.IO.Stream Stream
    {
      get
      {
        return stream;
      }
    }

    internal int BitOffset
    {
      get
      {
        return (32 - bitCount) % 8;
      }
    }

    internal BitWriter(System.IO.Stream stream)
    {
      this.stream = stream;
    }

    internal void WriteBit(bool value)
    {
      WriteBits(value ? 1 : 0, 1);
    }

    /// <summary>
    /// Precondition: value must not be negative, since the checked cast throws, and must fit in
    /// length bits.
    /// </summary>
    internal void WriteBits(int value, int length)
    {
      uint pending = bitBuffer | checked((uint)value) << bitCount;
      int pendingCount = bitCount + length;
      for (; pendingCount >= 8; pendingCount -= 8)
      {
        Stream.WriteByte((byte)pending);
        pending >>= 8;
      }
      bitBuffer = pending;
      bitCount = pendingCount;
    }

    /// <summary>
    /// Example: value 0b110 with length 3 is written as 0b011.
    /// </summary>
    internal void WriteReversedBits(int value, int length)
    {
      int reversed = 0;
      for (int i = length - 1; i >= 0; i--)
      {
        reversed <<= 1;
        reversed |= value & 1;
        value >>= 1;
      }
      WriteBits(reversed, length);
    }

    /// <summary>
    /// Pads the current byte with zero bits.
    /// </summary>
    internal void AlignToByte()
    {
      if (bitCount > 0)
      {
        Stream.WriteByte((byte)bitBuffer);
        bitBuffer = 0u;
        bitCount = 0;
      }
    }
  }
}
