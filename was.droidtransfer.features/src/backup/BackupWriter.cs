/*
 * Writes a backup file whose header is a four-character format identifier, a size field, major and
 * minor version shorts and a device version, followed by typed blocks and boxes. Subclasses supply
 * the version numbers and call the protected helpers, which run each type string and payload
 * through the CryptoKey, salted by the stream offset where those bytes start. A block is written
 * in three steps: BeginBlockAsync, the caller's own content writes, then EndBlockAsync, which
 * fills in the block's size. UpdateDataSizeAsync patches the header size once all content is
 * written.
 */
using System.IO;

using was.std.android.connect.extensions;
using was.winui.extensions;

namespace was.droidtransfer.features.backup
{

    public abstract class BackupWriter : IDisposable
    {
        protected readonly SemaphoreSlim _lock = new(1, 1);

        protected CryptoKey _cryptoKey;
        protected DataStream _stream;
        protected string _formatIdentifier;

        public abstract int VersionMajor { get; }
        public abstract int VersionMinor { get; }


        protected BackupWriter(string path, string formatIdentifier, CryptoKey cryptoKey)
        {
            // The identifier must be exactly four characters because UpdateDataSizeAsync expects
            // the size field to start at offset 4.
            if (string.IsNullOrWhiteSpace(formatIdentifier) || formatIdentifier.Length != 4)
                throw new ArgumentException(nameof(formatIdentifier));

            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException(nameof(path));

            _cryptoKey = cryptoKey;
            _formatIdentifier = formatIdentifier;
            _stream = new DataStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 1024 * 4, true);
        }

        /// <summary>
        /// FORMAT = format-identifier (4 chars)
        /// - SIZE: 	Integer (4 bytes)
        /// - VERSION_MAJOR:	Shorts (2 bytes)
        /// - VERSION_MINOR:	Shorts (2 bytes)
        /// - DEVICE_VERSION: Integer (4 bytes)
        /// </summary>
        public async Task WriteHeaderAsync(int deviceVersion, CancellationToken cancellationToken = default)
        {
            await _lock.WaitAsync(cancellationToken);
            try
            {
                if (!_stream.CanWrite)
                    throw new InvalidDataException(U.Cacd);

                //format-identifier
                await _stream.WriteAsync(_formatIdentifier, cancellationToken);

                //size: dataLength
                await _stream.WriteIntAsync(4, cancellationToken);

                //version
                await _stream.WriteClrAsync((short)VersionMajor, cancellationToken);
                await _stream.WriteClrAsync((short)VersionMinor, cancellationToken);

                //version-device
                await _stream.WriteIntAsync(deviceVersion, cancellationToken);

                await _stream.FlushAsync(cancellationToken);
            }
            finally
            {
                _lock.Release();
            }
        }


        /// <summary>
        /// Overwrites the header size field at offset 4 with the file length minus 8, the bytes
        /// taken by the identifier and the size field itself. For example, a 108-byte file stores
        /// 100. The position is left at 8, so it must be moved back to the end before writing more.
        /// </summary>
        protected async Task UpdateDataSizeAsync(CancellationToken cancellationToken = default)
        {
            //position
            _stream.Position = 4;

            //size
            await _stream.WriteIntAsync((int)_stream.Length - 8, cancellationToken);
        }

        /// <summary>
        /// Block
        /// - type
        /// - size: int
        /// - data...
        /// 
        /// Return (long, int) = (sizePosition, bytesWritten [exc type && size])
        /// </summary>
        protected async ValueTask<(long position, int byteSize)> BeginBlockAsync(string type, CancellationToken cancellationToken = default)
        {
            await WriteStringAsync(type, cancellationToken);

            //placeholder for size
            await _stream.WriteIntAsync(0, cancellationToken);

            // Returns the offset of the zero placeholder so EndBlockAsync can seek back to it. The
            // caller adds up the bytes of its content writes to fill the second value.
            return (_stream.Position - 4, 0);
        }

        protected async ValueTask<int> EndBlockAsync(long position, int bytesWritten, CancellationToken cancellationToken = default)
        {
            //rewrite stream position for size, now when we know actual size
            _stream.Position = position;
            await _stream.WriteIntAsync(bytesWritten, cancellationToken);
            // Moves from just after the size field to the block's end, which is correct only if
            // exactly bytesWritten bytes were written since BeginBlockAsync.
            _stream.Position += bytesWritten;

            // Adds 4 for the type tag and 4 for the size field, which is right only for a
            // four-byte type. For example, 20 content bytes give 28.
            return bytesWritten + 8;
        }

        protected async ValueTask<int> WriteTextBoxAsync(string type, string? value, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(value))
                return 0;

            var data = System.Text.Encoding.UTF8.GetBytes(value);
            return await WriteDataBoxAsync(data, type, cancellationToken);
        }

        protected async ValueTask<int> WriteDataBoxAsync(byte[] data, string type = "DATA", CancellationToken cancellationToken = default)
        {
            if (data.Length == 0)
                return 0;

            await WriteStringAsync(type, cancellationToken);
            // The stored length is the plaintext byte count, and it is written without passing
            // through the key.
            await _stream.WriteIntAsync(data.Length, cancellationToken);

            // XORs the caller's array in place, salted by the offset where the payload starts, so
            // a reader must decrypt with that same offset.
            _cryptoKey.Encrypt(ref data, (int)_stream.Position);
            await _stream.WriteAsync(data, cancellationToken);
            return data.Length + 8;
        }

        protected async ValueTask<int> WriteStringAsync(string? value, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrEmpty(value))
                return 0;

            var data = System.Text.Encoding.UTF8.GetBytes(value);

            _cryptoKey.Encrypt(ref data, (int)_stream.Position);
            await _stream.WriteAsync(data, cancellationToken);
            return data.Length;
        }

        public void Dispose()
        {
            _stream.TryDispose();
        }

        public ValueTask DisposeAsync()
        {
            return _stream.DisposeAsync();
        }
    }
}
