// Stand-in for Windows.Storage.Streams: the WinRT stream interfaces over .NET streams, and
// DataReader/DataWriter doing real reads and writes on them.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// The stream interfaces here declare no members. WinRT's IInputStream has ReadAsync,
    /// IOutputStream has WriteAsync and FlushAsync, and IRandomAccessStream adds Size, Position and
    /// Seek.
    /// </summary>
    public interface IInputStream : IDisposable
    {
    }

    public interface IOutputStream : IDisposable
    {
    }

    public interface IRandomAccessStream : IInputStream, IOutputStream
    {
    }

    /// <summary>
    /// IBuffer is empty here, unlike WinRT's, which has Capacity and Length.
    /// </summary>
    public interface IBuffer
    {
    }

    internal sealed class ByteBuffer : IBuffer
    {
        public ByteBuffer(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }
    }

    /// <summary>
    /// A WinRT stream over a .NET stream (a socket, a file or a datagram sender).
    /// </summary>
    internal sealed class StreamAdapter : IRandomAccessStream
    {
        public StreamAdapter(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }

        public void Dispose() => Stream.Dispose();
    }

    public enum InputStreamOptions
    {
        None = 0,
        Partial = 1,
    }

    public sealed class DataReader : IDisposable
    {
        private Stream stream;
        private byte[] buffer = Array.Empty<byte>();
        private int position;

        public DataReader(IInputStream inputStream)
        {
            // Only a StreamAdapter is accepted here, and any other IInputStream fails the cast
            // with InvalidCastException, whereas WinRT's DataReader takes any input stream.
            stream = ((StreamAdapter)inputStream).Stream;
        }

        internal DataReader(byte[] data)
        {
            buffer = data;
        }

        public InputStreamOptions InputStreamOptions { get; set; }

        public uint UnconsumedBufferLength => (uint)(buffer.Length - position);

        /// <summary>
        /// Reads up to count bytes into the buffer. With Partial it returns once some bytes have
        /// arrived; otherwise it waits for all of them (or the end of the stream).
        /// </summary>
        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return AsyncOperation.Run(async token =>
            {
                var received = new byte[count];
                int total = 0;
                while (total < count)
                {
                    int read = await stream.ReadAsync(received.AsMemory(total), token);
                    total += read;
                    if (read == 0 || InputStreamOptions == InputStreamOptions.Partial)
                        break;
                }
                var unconsumed = new byte[UnconsumedBufferLength + total];
                Buffer.BlockCopy(buffer, position, unconsumed, 0, (int)UnconsumedBufferLength);
                Buffer.BlockCopy(received, 0, unconsumed, (int)UnconsumedBufferLength, total);
                buffer = unconsumed;
                position = 0;
                return (uint)total;
            });
        }

        public void ReadBytes(byte[] value)
        {
            if (value.Length > UnconsumedBufferLength)
                throw new InvalidOperationException("The buffer holds fewer bytes than asked for.");
            Buffer.BlockCopy(buffer, position, value, 0, value.Length);
            position += value.Length;
        }

        public IInputStream DetachStream()
        {
            var detached = stream == null ? null : new StreamAdapter(stream);
            stream = null;
            return detached;
        }

        public void Dispose()
        {
            stream?.Dispose();
            stream = null;
        }
    }

    public sealed class DataWriter : IDisposable
    {
        private Stream stream;
        private readonly MemoryStream pending = new MemoryStream();

        public DataWriter(IOutputStream outputStream)
        {
            stream = ((StreamAdapter)outputStream).Stream;
        }

        public void WriteBytes(byte[] value) => pending.Write(value, 0, value.Length);

        /// <summary>
        /// Sends what was written since the last store; returns the number of bytes sent.
        /// </summary>
        public IAsyncOperation<uint> StoreAsync()
        {
            var data = pending.ToArray();
            pending.SetLength(0);
            return AsyncOperation.Run(async token =>
            {
                await stream.WriteAsync(data, token);
                return (uint)data.Length;
            });
        }

        public IAsyncOperation<bool> FlushAsync()
        {
            return AsyncOperation.Run(async token =>
            {
                await stream.FlushAsync(token);
                return true;
            });
        }

        public IOutputStream DetachStream()
        {
            var detached = stream == null ? null : new StreamAdapter(stream);
            stream = null;
            return detached;
        }

        public void Dispose()
        {
            stream?.Dispose();
            stream = null;
        }
    }
}
