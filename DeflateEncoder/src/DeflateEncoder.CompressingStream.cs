/*
 * Buffers written bytes in 8192-byte pieces and hands each piece to a DeflateBlockWriter, which
 * compresses it as a non-final block onto the wrapped stream. Large writes skip the buffer and go
 * out as blocks of at most 32768 bytes, which is the most the match finder's window takes per
 * call. Flush drains the buffer and appends an empty stored block, so any pending bits reach the
 * stream. Dispose writes the single final block and disposes the wrapped stream unless leaveOpen
 * was given. The stream is write-only, and its read, seek and length members do nothing.
 */
using System;
using System.IO;

internal sealed partial class DeflateEncoder
{
  public sealed class CompressingStream : Stream, IDisposable
  {
    private Stream baseStream;
    private bool leaveOpen;
    private bool isOpen;
    private DeflateBlockWriter writer;
    private byte[] buffer;
    private int bufferCount;

    public Stream BaseStream
    {
      get
      {
        return baseStream;
      }
    }

    public CompressingStream(Stream stream)
      : this(stream, false)
    {
    }

    public CompressingStream(Stream stream, bool leaveOpen)
    {
      baseStream = stream;
      this.leaveOpen = leaveOpen;
      isOpen = true;
      buffer = new byte[8192];
      writer = new DeflateBlockWriter(stream);
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override bool CanRead
    {
      get
      {
        return false;
      }
    }

    public override bool CanWrite
    {
      get
      {
        return true;
      }
    }

    public override long Length
    {
      get
      {
        return 0L;
      }
    }

    public override long Position
    {
      get
      {
        return 0L;
      }
      set
      {
      }
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return 0L;
    }

    public override void SetLength(long value)
    {
    }

    private void EnsureOpen()
    {
      if (!isOpen)
        throw new InvalidOperationException("Stream is closed.");
    }

    public override int Read(byte[] data, int offset, int count)
    {
      return 0;
    }

    /// <summary>
    /// After every call bufferCount stays below 8192, because pending bytes are flushed first
    /// whenever new data would overflow the buffer, which also keeps output in order. Example: a
    /// 70000-byte write goes out as blocks of 32768, 32768 and 4464 bytes.
    /// </summary>
    public override void Write(byte[] data, int offset, int count)
    {
      this.EnsureOpen();
      if (this.bufferCount + count > 8192)
        this.FlushBuffer();
      if (count >= 8192)
      {
        int written = 0;
        while (count - written > 32768)
        {
          this.writer.WriteBlock(data, offset + written, 32768, false);
          written += 32768;
        }
        this.writer.WriteBlock(data, offset + written, count - written, false);
        return;
      }
      Array.Copy(data, offset, this.buffer, this.bufferCount, count);
      this.bufferCount += count;
      if (this.bufferCount == 8192)
        this.FlushBuffer();
    }

    private void FlushBuffer()
    {
      if (this.bufferCount <= 0)
        return;
      this.writer.WriteBlock(this.buffer, 0, this.bufferCount, false);
      this.bufferCount = 0;
    }

    public override void Flush()
    {
      this.EnsureOpen();
      if (this.bufferCount > 0)
        this.FlushBuffer();
      this.writer.WriteEmptyBlock(true, false);
      this.BaseStream.Flush();
    }

    /// <summary>
    /// The last buffered bytes carry the final flag themselves. With nothing buffered, a separate
    /// empty final block is written instead.
    /// </summary>
    private void WriteFinalBlock()
    {
      if (this.bufferCount > 0)
        this.writer.WriteBlock(this.buffer, 0, this.bufferCount, true);
      else
        this.writer.WriteEmptyBlock(false, true);
    }

    /// <summary>
    /// Close, Dispose and a using block all come here, so the final block is written once.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (isOpen)
      {
        this.WriteFinalBlock();
        this.buffer = null;
        this.writer = null;
        if (!leaveOpen)
        {
          this.baseStream.Dispose();
          this.baseStream = null;
        }
        isOpen = false;
      }
      base.Dispose(disposing);
    }
  }
}
