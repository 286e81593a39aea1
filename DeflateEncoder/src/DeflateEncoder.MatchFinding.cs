internal sealed partial class DeflateEncoder
{
  private sealed class LzMatchFinder
  {
    private SlidingWindow window;
    private HashChain hashChain;
    private CompressionConfig config;
    private int hashedCount;

    internal CompressionConfig Config
    {
      get
      {
        return config;
      }
    }

    internal LzMatchFinder()
      : this(CompressionConfig.Default)
    {
    }

    internal LzMatchFinder(CompressionConfig config)
    {
      this.config = config;
      window = new SlidingWindow(65536);
      hashChain = new HashChain(32768);
      hashedCount = 0;
    }

    /// <summary>
    /// Adds bytes to the window as history without producing tokens, and the next FindMatches
    /// hashes them. When the window would overflow, all but its last 32768 bytes are dropped and
    /// hashedCount moves down with them. If unhashed bytes are dropped, the chain position is
    /// advanced past them so chain positions stay in step with window offsets.
    /// </summary>
    public void AddData(byte[] data, int offset, int count)
    {
      if (window.Count + count > window.Capacity)
      {
        int shift = window.Count - 32768;
        window.Shift(shift);
        if (hashedCount < shift)
        {
          hashChain.Skip(shift - hashedCount);
          hashedCount = 0;
        }
        else
        {
          hashedCount -= shift;
        }
      }
      window.Append(data, offset, count);
    }

    public TokenBlock FindMatches(byte[] data, int offset, int count)
    {
      TokenBlock block;
      // This relies on chunks of at most 32768 bytes. If Count plus count exceeds 65536, then
      // Count exceeds 32768, so the shift is positive and the remaining 32768 bytes leave room for
      // the new chunk.
      if (window.Count + count > window.Capacity)
      {
        int shift = window.Count - 32768;
        window.Shift(shift);
        if (hashedCount < shift)
        {
          hashChain.Skip(shift - hashedCount);
          hashedCount = 0;
        }
        else
        {
          hashedCount -= shift;
        }
      }
      int start = window.Count;
      window.Append(data, offset, count);
      // Bytes added since the last search are put into the chain before searching, whether they
      // came from AddData or from the unhashed tail of the previous block.
      if (hashedCount < start)
        hashChain.InsertRange(window.Buffer, hashedCount, start - hashedCount);
      // A NiceLength of 0 disables matching. hashedCount is then left unchanged, so these bytes
      // are hashed on the next call.
      if (Config.NiceLength > 0)
        block = FindLazyMatches(hashChain, window.Buffer, start, count, out hashedCount);
      else
        block = CollectLiterals(window.Buffer, start, count);
      return block;
    }

    private TokenBlock CollectLiterals(byte[] data, int start, int count)
    {
      TokenBlock block = new TokenBlock();
      for (int i = 0; i < count; i++)
        block.AddLiteral(data[start + i]);
      return block;
    }

    /// <summary>
    /// A match found at index is held back if the next position yields a longer one; a literal is
    /// then emitted and that longer match is reused on the next step. The loop stops two bytes
    /// short because hashing reads three bytes, so those last bytes become literals and stay
    /// unhashed, as reported through hashedEnd.
    /// </summary>
    private TokenBlock FindLazyMatches(HashChain chain, byte[] data, int start, int count, out int hashedEnd)
    {
      TokenBlock block = new TokenBlock();
      Match? pendingMatch = null;
      int index = 0;
      while (index < count - 2)
      {
        HashChain.Candidate candidate = chain.FindCandidate(data, start + index);
        if (candidate != null)
        {
          Match match;
          if (pendingMatch != null)
          {
            match = pendingMatch.Value;
            pendingMatch = null;
          }
          else
          {
            match = FindLongestMatch(data, start, count, index, candidate, 3);
          }
          bool useMatch = match.Length2 >= 3;
          if (useMatch && index < count - 3 && match.Length2 < config.MaxLazy)
          {
            HashChain.Candidate nextCandidate = chain.FindCandidate(data, start + index + 1);
            if (nextCandidate != null)
            {
              Match nextMatch = FindLongestMatch(data, start, count, index + 1, nextCandidate, match.Length2 + 1);
              if (nextMatch.Length2 > match.Length2)
              {
                pendingMatch = nextMatch;
                useMatch = false;
              }
            }
          }
          if (useMatch)
          {
            block.AddMatch(index - match.Distance, match.Length2);
            // Only the match's first position is inserted. The rest are skipped, which advances
            // the chain position without hashing them.
            chain.Insert(data, start + index);
            index += match.Length2;
            chain.Skip(match.Length2 - 1);
            continue;
          }
          block.AddLiteral(data[start + index]);
          chain.Insert(data, start + index);
          index++;
          continue;
        }
        block.AddLiteral(data[start + index]);
        chain.Insert(data, start + index);
        index++;
      }
      hashedEnd = start + index;
      for (; index < count; index++)
        block.AddLiteral(data[start + index]);
      return block;
    }

    /// <summary>
    /// Each candidate must first agree at checkIndex, which starts at minLength-1 and then becomes
    /// the best length so far, so only candidates that could win get a full compare. Ties go to the
    /// later, more distant candidate, and lengths stop at 258 or at the end of the block data. Once
    /// a match reaches GoodLength, the chain limit is quartered each time a candidate passes the
    /// check. With no match, Length2 is 0 and Distance is -1.
    /// </summary>
    private Match FindLongestMatch(byte[] data, int start, int count, int position, HashChain.Candidate candidate, int minLength)
    {
      int chainLimit = config.MaxChainLength;
      int bestLength = 0;
      int bestPosition = -1;
      int chainCount = 0;
      int checkIndex = minLength - 1;
      int current = start + position;
      while (candidate.MoveNext())
      {
        int length = 0;
        int matchPosition = position - candidate.Offset;
        if (position + checkIndex >= count)
          break;
        int matchStart = start + matchPosition;
        if (data[matchStart + checkIndex] == data[current + checkIndex])
        {
          while (length < 258 && position + length < count && data[matchStart + length] == data[current + length])
            length++;
          if (length >= bestLength)
          {
            bestLength = length;
            checkIndex = length;
            bestPosition = matchPosition;
            if (bestLength >= config.NiceLength)
              break;
          }
          if (bestLength >= config.GoodLength)
            chainLimit >>= 2;
        }
        if (++chainCount >= chainLimit)
          break;
      }
      return new Match { Length2 = bestLength, Distance = bestPosition };
    }

    /// <summary>
    /// Distance holds the match start relative to the block start, which may be negative when the
    /// match lies in history, and AddMatch receives index minus it. Example: position 10 with
    /// candidate offset 4 gives 6, and 10 - 6 = 4.
    /// </summary>
    internal struct Match
    {
      public int Distance;
      public int Length2;
    }
  }

  /// <summary>
  /// ByteCount counts the input bytes covered by literals and matches; the end-of-block symbol adds
  /// nothing to it.
  /// </summary>
  public sealed class TokenBlock
  {
    internal int ByteCount;
    internal av Codes = new av();
    internal av ExtraBits = new av();

    public void AddLiteral(byte value)
    {
      this.Codes.rm(value);
      ++this.ByteCount;
    }

    public void AddMatch(int distance, int length)
    {
      int distanceCode;
      int distanceExtra;
      int distanceExtraBits;
      int lengthCode;
      int lengthExtra;
      int lengthExtraBits;
      ar.qx(length, out lengthCode, out lengthExtra, out lengthExtraBits);
      ar.qy(distance, out distanceCode, out distanceExtra, out distanceExtraBits);
      this.Codes.rm((ushort)lengthCode);
      this.Codes.rm((ushort)lengthExtra);
      this.ExtraBits.rm((byte)lengthExtraBits);
      this.Codes.rm((ushort)distanceCode);
      this.Codes.rm((ushort)distanceExtra);
      this.ExtraBits.rm((byte)distanceExtraBits);
      this.ByteCount += length;
    }

    internal void AddEndOfBlock()
    {
      this.Codes.rm((ushort)256);
    }
  }
}
