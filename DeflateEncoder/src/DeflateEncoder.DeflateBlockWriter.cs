/*
 * Turns chunks of bytes into Deflate blocks on an output stream, one block per WriteBlock call.
 * WriteBlock gets a TokenBlock from the LzMatchFinder, counts symbol frequencies, estimates the
 * cost of the stored, fixed-code and dynamic-code forms, and writes the cheapest. WriteTokens
 * emits the token stream and WriteDynamicHeader emits the dynamic code tables. All bits pass
 * through one BitWriter, except stored payloads, which go straight to the stream once the bit
 * position is byte-aligned. The block header values are static, so every writer shares them.
 */
using System;
using System.IO;

internal sealed partial class DeflateEncoder
{
  public sealed class DeflateBlockWriter
  {
    public const int ChunkSize = 32768;

    private Stream outputStream;
    private BitWriter bitWriter;
    private LzMatchFinder matchFinder;
    /// <summary>
    /// The static constructor sets each of these to -1, which makes the matching getter return its
    /// built-in value. Any other value set through a property replaces that value for all
    /// instances.
    /// </summary>
    private static int headerBitLength;
    private static int storedLengthMask;
    private static int storedBlockHeader;
    private static int staticBlockHeader;
    private static int dynamicBlockHeader;

    public Stream OutputStream
    {
      get
      {
        return outputStream;
      }
    }

    public static int HeaderBitLength
    {
      get
      {
        if (headerBitLength == -1)
          return 3;
        return headerBitLength;
      }
      set
      {
        headerBitLength = value;
      }
    }

    public static int StoredLengthMask
    {
      get
      {
        if (storedLengthMask == -1)
          return 46877;
        return storedLengthMask;
      }
      set
      {
        storedLengthMask = value;
      }
    }

    public static int StoredBlockHeader
    {
      get
      {
        if (storedBlockHeader == -1)
          return 6;
        return storedBlockHeader;
      }
      set
      {
        storedBlockHeader = value;
      }
    }

    public static int StaticBlockHeader
    {
      get
      {
        if (staticBlockHeader == -1)
          return 3;
        return staticBlockHeader;
      }
      set
      {
        staticBlockHeader = value;
      }
    }

    public static int DynamicBlockHeader
    {
      get
      {
        if (dynamicBlockHeader == -1)
          return 1;
        return dynamicBlockHeader;
      }
      set
      {
        dynamicBlockHeader = value;
      }
    }

    public DeflateBlockWriter(Stream stream)
    {
      outputStream = stream;
      bitWriter = new BitWriter(stream);
      matchFinder = new LzMatchFinder();
    }

    /// <summary>
    /// Codes holds one slot per literal or end-of-block symbol (256 or less) and four slots per
    /// match: length code, length extra value, distance code, distance extra value. ExtraBits holds
    /// the two extra-bit counts of each match. The arrays are sized for Deflate's 286
    /// literal/length and 30 distance symbols.
    /// </summary>
    internal void CountFrequencies(TokenBlock block, out int[] literalFrequencies, out int[] distanceFrequencies, out int extraBitCount)
    {
      literalFrequencies = new int[286];
      distanceFrequencies = new int[30];
      extraBitCount = 0;
      int index = 0;
      int extraIndex = 0;
      while (index < block.Codes.aet)
      {
        ushort code = (ushort)block.Codes[index];
        if (code > 256)
        {
          literalFrequencies[code]++;
          distanceFrequencies[(ushort)block.Codes[index + 2]]++;
          index += 4;
          extraBitCount = extraBitCount + (block.ExtraBits[extraIndex] + block.ExtraBits[extraIndex + 1]);
          extraIndex += 2;
        }
        else
        {
          literalFrequencies[code]++;
          index++;
        }
      }
    }

    /// <summary>
    /// The stored form ends byte-aligned, so everything written before it reaches the stream. The
    /// other form writes only entry 256, the same end-of-block symbol that AddEndOfBlock appends.
    /// </summary>
    public void WriteEmptyBlock(bool stored, bool isFinal)
    {
      this.bitWriter.WriteBit(isFinal);
      if (stored)
      {
        this.bitWriter.WriteBits(StoredBlockHeader, HeaderBitLength);
        this.bitWriter.AlignToByte();
        this.bitWriter.WriteBits((ushort)(0 ^ StoredLengthMask), 16);
      }
      else
      {
        this.bitWriter.WriteBits(StaticBlockHeader, HeaderBitLength);
        aw endCode = ar.qh[256];
        this.bitWriter.WriteReversedBits(endCode.ro, endCode.rp);
      }
      if (isFinal)
        this.bitWriter.AlignToByte();
    }

    public void WriteStoredBlock(byte[] data, int offset, int count, bool isFinal)
    {
      this.bitWriter.WriteBit(isFinal);
      this.bitWriter.WriteBits(StoredBlockHeader, HeaderBitLength);
      // Raw bytes bypass the BitWriter, so no bits may be pending. After alignment, the 16-bit
      // length field fills exactly two bytes and leaves the bit buffer empty.
      this.bitWriter.AlignToByte();
      int storedLength = count ^ StoredLengthMask;
      this.bitWriter.WriteBits((ushort)storedLength, 16);
      WriteRaw(data, offset, count);
    }

    public void WriteBlock(byte[] data, int offset, int count, bool isFinal)
    {
      int[] literalFrequencies;
      int[] distanceFrequencies;
      int extraBitCount;
      aw[] literalCodes;
      aw[] distanceCodes;
      TokenBlock block = this.matchFinder.FindMatches(data, offset, count);
      block.AddEndOfBlock();
      CountFrequencies(block, out literalFrequencies, out distanceFrequencies, out extraBitCount);
      int[] literalLengths = ar.ra(literalFrequencies);
      int[] distanceLengths = ar.ra(distanceFrequencies);
      // Stored cost is 4 bytes of length fields plus the data, plus a bit count taken from
      // BitOffset. With no pending bits, BitOffset is 0 and 5 bits are added; with 5 pending bits,
      // BitOffset is 3 and none are added.
      int storedBits = (4 + count) * 8;
      if (this.bitWriter.BitOffset >= 3)
        storedBits += this.bitWriter.BitOffset - 3;
      else
        storedBits += 5 + this.bitWriter.BitOffset;
      int dynamicBits = ar.qp(literalLengths, literalFrequencies) + ar.qp(distanceLengths, distanceFrequencies) + extraBitCount;
      int staticBits = ar.qq(literalFrequencies, distanceFrequencies) + extraBitCount;
      // The dynamic header is only costed when the dynamic body alone beats both other forms.
      // avoidDynamic ends true if the static or stored form is at least as cheap once that header
      // is added.
      bool avoidDynamic = staticBits <= dynamicBits || storedBits <= dynamicBits;
      if (!avoidDynamic)
      {
        int dynamicTotal = dynamicBits + this.DynamicHeaderSize(literalLengths, distanceLengths);
        avoidDynamic = staticBits <= dynamicTotal || storedBits <= dynamicTotal;
      }
      // Stored is used only when it beats static and dynamic is already ruled out. Example: stored
      // 1000, static 900 and dynamic 950 bits give avoidDynamic true and preferStored false, so
      // the static form is written.
      bool preferStored = storedBits < staticBits;
      this.bitWriter.WriteBit(isFinal);
      if (preferStored & avoidDynamic)
      {
        this.bitWriter.WriteBits(StoredBlockHeader, HeaderBitLength);
        this.bitWriter.AlignToByte();
        int storedLength = count ^ StoredLengthMask;
        this.bitWriter.WriteBits(storedLength, 16);
        this.bitWriter.AlignToByte();
        this.WriteRaw(data, offset, count);
      }
      else
      {
        if (avoidDynamic)
        {
          this.bitWriter.WriteBits(StaticBlockHeader, HeaderBitLength);
          literalCodes = ar.qh;
          distanceCodes = ar.qi;
        }
        else
        {
          this.bitWriter.WriteBits(DynamicBlockHeader, HeaderBitLength);
          this.WriteDynamicHeader(literalLengths, distanceLengths);
          literalCodes = ar.qr(literalLengths);
          distanceCodes = ar.qr(distanceLengths);
        }
        this.WriteTokens(block, literalCodes, distanceCodes);
      }
      if (isFinal)
        this.bitWriter.AlignToByte();
    }

    /// <summary>
    /// A new match finder drops the window history, so later blocks cannot refer back to earlier
    /// data.
    /// </summary>
    public void ResetMatcher()
    {
      this.matchFinder = new LzMatchFinder();
    }

    /// <summary>
    /// Reads the token layout described at CountFrequencies, writing an extra value only when its
    /// bit count is above zero. Codes go through WriteReversedBits because Deflate packs Huffman
    /// codes starting from their most significant bit, while other fields go least significant bit
    /// first.
    /// </summary>
    private void WriteTokens(TokenBlock block, aw[] literalCodes, aw[] distanceCodes)
    {
      int index = 0;
      int extraIndex = 0;
      while (index < block.Codes.aet)
      {
        int code = (ushort)block.Codes[index];
        if (code <= 256)
        {
          aw literalCode = literalCodes[code];
          this.bitWriter.WriteReversedBits(literalCode.ro, literalCode.rp);
          index++;
          continue;
        }
        aw lengthCode = literalCodes[code];
        this.bitWriter.WriteReversedBits(lengthCode.ro, lengthCode.rp);
        if (block.ExtraBits[extraIndex] > 0)
          this.bitWriter.WriteBits((ushort)block.Codes[index + 1], block.ExtraBits[extraIndex]);
        index += 2;
        extraIndex++;
        aw distanceCode = distanceCodes[(ushort)block.Codes[index]];
        this.bitWriter.WriteReversedBits(distanceCode.ro, distanceCode.rp);
        if (block.ExtraBits[extraIndex] > 0)
          this.bitWriter.WriteBits((ushort)block.Codes[index + 1], block.ExtraBits[extraIndex]);
        index += 2;
        extraIndex++;
      }
    }

    private void WriteRaw(byte[] data, int offset, int count)
    {
      this.OutputStream.Write(data, offset, count);
    }

    private void WriteDynamicHeader(int[] literalLengths, int[] distanceLengths)
    {
      int[] codeLengthFrequencies = new int[19];
      // Trailing zero lengths are trimmed, keeping at least 257 literal/length entries and 1
      // distance entry, and both lists are then encoded as one sequence.
      int literalCount = 286;
      while (literalCount > 257 && literalLengths[literalCount - 1] == 0)
        literalCount--;
      int distanceCount = 30;
      while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0)
        distanceCount--;
      int[] combined = new int[literalCount + distanceCount];
      Array.Copy(literalLengths, 0, combined, 0, literalCount);
      Array.Copy(distanceLengths, 0, combined, literalCount, distanceCount);
      int[] encodedLengths = ar.rc(combined, 0, combined.Length);
      // In the sequence from ar.rc, each symbol of 16 or more is followed by one slot holding its
      // extra value. That slot is skipped when counting and is written below with ar.rb's bit
      // count.
      for (int i = 0; i < encodedLengths.Length; i++)
      {
        codeLengthFrequencies[encodedLengths[i]]++;
        if (encodedLengths[i] >= 16)
          i++;
      }
      int[] codeLengthLengths = ar.qz(codeLengthFrequencies, 7);
      int[] order = ar.qk;
      // Code-length lengths are sent in the order given by ar.qk, so trailing zeros in that order
      // are trimmed, keeping at least 4.
      int codeLengthCount = 19;
      while (codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0)
        codeLengthCount--;
      int literalHeader = literalCount - 257;
      int distanceHeader = distanceCount - 1;
      int codeLengthHeader = codeLengthCount - 4;
      aw[] codeLengthCodes = ar.qr(codeLengthLengths);
      // The header fields are the literal count minus 257 and the distance count minus 1 in 5 bits
      // each, and the code-length count minus 4 in 4 bits. Then come 3 bits for each code-length
      // length.
      this.bitWriter.WriteBits(literalHeader, 5);
      this.bitWriter.WriteBits(distanceHeader, 5);
      this.bitWriter.WriteBits(codeLengthHeader, 4);
      for (int i = 0; i < codeLengthCount; i++)
        this.bitWriter.WriteBits(codeLengthLengths[order[i]], 3);
      for (int i = 0; i < encodedLengths.Length; i++)
      {
        int symbol = encodedLengths[i];
        aw symbolCode = codeLengthCodes[symbol];
        this.bitWriter.WriteReversedBits(symbolCode.ro, symbolCode.rp);
        if (symbol >= 16)
        {
          i++;
          this.bitWriter.WriteBits(encodedLengths[i], ar.rb(symbol));
        }
      }
    }

    /// <summary>
    /// Estimates the dynamic header's bits without writing anything: 14 bits for the three count
    /// fields, 3 bits per sent code-length length, and the coded length symbols with their extra
    /// bits.
    /// </summary>
    private int DynamicHeaderSize(int[] literalLengths, int[] distanceLengths)
    {
      int[] codeLengthFrequencies = new int[19];
      int extraBits = 0;
      int literalCount = 286;
      while (literalCount > 257 && literalLengths[literalCount - 1] == 0)
        literalCount--;
      int[] literalEncoded = ar.rc(literalLengths, 0, literalCount);
      for (int i = 0; i < literalEncoded.Length; i++)
      {
        codeLengthFrequencies[literalEncoded[i]]++;
        if (literalEncoded[i] >= 16)
        {
          extraBits += ar.rb(literalEncoded[i]);
          i++;
        }
      }
      int distanceCount = 30;
      while (distanceCount > 1 && distanceLengths[distanceCount - 1] == 0)
        distanceCount--;
      int[] distanceEncoded = ar.rc(distanceLengths, 0, distanceCount);
      for (int i = 0; i < distanceEncoded.Length; i++)
      {
        codeLengthFrequencies[distanceEncoded[i]]++;
        if (distanceEncoded[i] >= 16)
        {
          extraBits += ar.rb(distanceEncoded[i]);
          i++;
        }
      }
      int[] codeLengthLengths = ar.ra(codeLengthFrequencies);
      int codeLengthBits = ar.qp(codeLengthFrequencies, codeLengthLengths);
      int[] order = ar.qk;
      int codeLengthCount = 19;
      while (codeLengthCount > 4 && codeLengthLengths[order[codeLengthCount - 1]] == 0)
        codeLengthCount--;
      int codeLengthHeader = codeLengthCount - 4;
      return 14 + (codeLengthHeader + 4) * 3 + codeLengthBits + extraBits;
    }

    static DeflateBlockWriter()
    {
      headerBitLength = -1;
      storedLengthMask = -1;
      storedBlockHeader = -1;
      staticBlockHeader = -1;
      dynamicBlockHeader = -1;
    }
  }
}
