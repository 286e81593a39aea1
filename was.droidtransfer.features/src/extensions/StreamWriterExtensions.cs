using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace was.droidtransfer.features.extensions
{
    public static class StreamWriterExtensions
    {
        /// <summary>
        /// Writes the text representation of the specified value(s) using a composite format string to a StreamWriter asynchronously.
        /// </summary>
        /// <param name="streamWriter">The StreamWriter to write to.</param>
        /// <param name="format">The string format for the value(s).</param>
        /// <param name="args">The value(s) to format.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public static Task WriteFormatAsync(this StreamWriter streamWriter, string format, params object[] args)
        {
            return streamWriter.WriteAsync(string.Format(format, args));
        }

        /// <summary>
        /// Writes the text representation of the specified value(s) using a composite format string to a StreamWriter, followed by a line terminator, asynchronously.
        /// </summary>
        /// <param name="streamWriter">The StreamWriter to write to.</param>
        /// <param name="format">The string format for the value(s).</param>
        /// <param name="args">The value(s) to format.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public static Task WriteLineFormatAsync(this StreamWriter streamWriter, string format, params object[] args)
        {
            return streamWriter.WriteLineAsync(string.Format(format, args));
        }

        /// <summary>
        /// Encodes the stream as one continuous Base64 string without padding between chunks, so
        /// the output matches encoding the whole stream at once.
        /// </summary>
        public static async Task WriteBase64StreamInChunksAsync(this StreamWriter streamWriter, IRandomAccessStream randomAccessStream, int chunkSize = 81920, CancellationToken cancellationToken = default)
        {
            using var stream = randomAccessStream.AsStreamForRead();

            var buffer = new byte[chunkSize];
            byte[] carryOver = null;
            int bytesRead;

            while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
            {
                int totalLength = bytesRead + (carryOver?.Length ?? 0);
                // Only whole 3-byte groups are encoded mid-stream; for example 81920 bytes read
                // gives 81918 encoded and 2 carried into the next read.
                int processLength = (totalLength / 3) * 3;

                byte[] dataToProcess;

                // Leftover bytes go in front of the new read so group boundaries stay aligned
                // across chunks.
                if (carryOver != null && carryOver.Length > 0)
                {
                    dataToProcess = new byte[bytesRead + carryOver.Length];
                    System.Buffer.BlockCopy(carryOver, 0, dataToProcess, 0, carryOver.Length);
                    System.Buffer.BlockCopy(buffer, 0, dataToProcess, carryOver.Length, bytesRead);
                }
                else
                {
                    // The read buffer is reused directly when nothing is carried over; its first
                    // bytesRead bytes are the only valid data.
                    dataToProcess = buffer;
                }

                if (processLength > 0)
                {
                    string encodedChunk = Convert.ToBase64String(dataToProcess, 0, processLength);
                    await streamWriter.WriteAsync(encodedChunk);
                }

                int remainingBytesCount = totalLength - processLength;
                if (remainingBytesCount > 0)
                {
                    carryOver = new byte[remainingBytesCount];
                    // Copied out because buffer is overwritten by the next read.
                    System.Buffer.BlockCopy(dataToProcess, processLength, carryOver, 0, remainingBytesCount);
                }
                else
                {
                    carryOver = null;
                }
                cancellationToken.ThrowIfCancellationRequested();
                dataToProcess = null;
            }

            // Process any remaining bytes
            if (carryOver != null && carryOver.Length > 0)
            {
                string encodedChunk = Convert.ToBase64String(carryOver, 0, carryOver.Length);
                await streamWriter.WriteAsync(encodedChunk);
            }

            // Flushing pushes the buffered text through the writer before the caller uses the
            // underlying stream.
            await streamWriter.FlushAsync(cancellationToken);
        }
    }
}
