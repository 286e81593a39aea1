/*
 * Reads a binary backup file whose contents are decrypted by a CryptoKey according to each byte's
 * offset in the file. The constructor checks its arguments and opens the file for reading.
 * OpenAsync must be called next: it checks the header, stores the version fields, then hands the
 * rest of the file to ParseInfoAsync. ParseInfoAsync reads one block after another and passes each
 * to the subclass's ParseBlockAsync.
 */
using System.Text;
namespace was.droidtransfer.features.backup;

public abstract class BackupReader : IDisposable {
  protected CryptoKey _cryptoKey;
  protected DataStream _stream;
  protected string _formatIdentifier;
  public int VersionMinor { get; private set; }
  public abstract int VersionMajor { get; }
  public int DeviceVersion { get; private set; }
  /// <summary>
  /// Single-permit lock, held for the whole block walk in ParseInfoAsync.
  /// </summary>
  protected readonly SemaphoreSlim _lock = new(1, 1);

  protected BackupReader(string path, string formatIdentifier, CryptoKey cryptoKey) {
    // Length is counted in characters, and it must match the four bytes that OpenAsync reads from
    // the header.
    if(string.IsNullOrWhiteSpace(formatIdentifier) || formatIdentifier.Length != 4) {
      throw new ArgumentException("Format identifier must be exactly four ASCII characters.", nameof(formatIdentifier));
    }
    if(string.IsNullOrWhiteSpace(path)) {
      throw new ArgumentException("Path cannot be null or empty.", nameof(path));
    }
    if(!File.Exists(path)) {
      throw new FileNotFoundException("Input backup file not found.", path);
    }
    _cryptoKey = cryptoKey;
    _formatIdentifier = formatIdentifier;
    _stream = DataStream.OpenStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, true);
  }

  public async Task OpenAsync(CancellationToken cancellationToken = new()) {
    if(_stream.CanRead) {
      if(await _stream.ReadStringAsync(4, cancellationToken) != _formatIdentifier) { throw new InvalidDataException("Not a valid SMS Backup & Restore file."); }
      // A header integer below 4 rejects the file.
      if(await _stream.ReadInt32Async(cancellationToken) < 4) { throw new InvalidDataException("Not a valid SMS Backup & Restore file."); }
      if(await _stream.ReadInt16Async(cancellationToken) != VersionMajor) { throw new InvalidOperationException("Incompatible format version"); }
      VersionMinor = await _stream.ReadInt16Async(cancellationToken);
      DeviceVersion = await _stream.ReadInt32Async(cancellationToken);
      await ParseInfoAsync(cancellationToken);
    } else {
      throw new InvalidDataException("The backup file cannot be read.");
    }
  }

  private async Task ParseInfoAsync(CancellationToken cancellationToken = new()) {
    await _lock.WaitAsync(cancellationToken);
    try {
      // Nothing in this loop skips a block's bytes, so ParseBlockAsync must leave the stream after
      // its block or the same bytes are read again.
      while(!_stream.IsEndOfStream()) {
        string type = await ParseStringAsync(4, cancellationToken);
        int count = await _stream.ReadInt32Async(cancellationToken);
        // The position right after the count field, which is where the block's payload starts.
        long position = _stream.Position;
        if(count > 0) { await ParseBlockAsync(type, position, count, cancellationToken); }
        type = null;
      }
    } finally {
      _lock.Release();
    }
  }

  protected async Task<string> ParseStringAsync(int length, CancellationToken cancellationToken = new()) {
    byte[] data = await ParseDataAsync(length, cancellationToken);
    return Encoding.UTF8.GetString(data);
  }

  protected async Task<string> ParseStringAsync(Stream stream, int length, int delta, CancellationToken cancellationToken = new()) {
    byte[] data = await ParseDataAsync(stream, length, delta, cancellationToken);
    return Encoding.UTF8.GetString(data);
  }

  protected async Task<byte[]> ParseDataAsync(int length, CancellationToken cancellationToken = new()) {
    byte[] data = new byte[length];
    await _stream.ReadAsync(data.AsMemory(0, length), cancellationToken);
    // Decrypts using the offset where the data began: reading 4 bytes that end at position 20
    // gives offset 16.
    _cryptoKey.Decrypt(ref data, (int)_stream.Position - length);
    return data;
  }

  /// <summary>
  /// Reads from a caller-supplied stream, so the caller passes the decryption offset as delta.
  /// </summary>
  protected async Task<byte[]> ParseDataAsync(Stream stream, int length, int delta, CancellationToken cancellationToken = new()) {
    byte[] data = new byte[length];
    await stream.ReadAsync(data.AsMemory(0, length), cancellationToken);
    _cryptoKey.Decrypt(ref data, delta);
    return data;
  }

  protected abstract Task ParseBlockAsync(string type, long position, int size, CancellationToken cancellationToken);

  public void Dispose() {
    _stream.Dispose();
  }

  public ValueTask DisposeAsync() {
    return _stream.DisposeAsync();
  }
}
