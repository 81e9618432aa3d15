// Stands in for the Windows Runtime streams: Windows.Storage.Streams.IRandomAccessStream and
// InMemoryRandomAccessStream, and System.IO.WindowsRuntimeStreamExtensions, which turns a .NET
// stream into one and back. Each is a plain .NET stream underneath.
using System.IO;

namespace Windows.Storage.Streams
{
    public interface IRandomAccessStream : System.IDisposable
    {
    }

    /// <summary>
    /// A random-access stream kept in memory.
    /// </summary>
    public sealed class InMemoryRandomAccessStream : IRandomAccessStream
    {
        internal Stream Stream { get; } = new MemoryStream();

        public void Dispose()
        {
            Stream.Dispose();
        }
    }

    /// <summary>
    /// A .NET stream seen as a random-access stream.
    /// </summary>
    internal sealed class StreamRandomAccessStream : IRandomAccessStream
    {
        internal StreamRandomAccessStream(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }

        public void Dispose()
        {
            Stream.Dispose();
        }
    }
}

namespace System.IO
{
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeStreamExtensions
    {
        public static IRandomAccessStream AsRandomAccessStream(this Stream stream)
        {
            return new StreamRandomAccessStream(stream);
        }

        /// <summary>
        /// The stream underneath, to be read from its start.
        /// </summary>
        public static Stream AsStreamForRead(this IRandomAccessStream windowsRuntimeStream)
        {
            Stream stream = Unwrap(windowsRuntimeStream);
            stream.Position = 0;
            return stream;
        }

        internal static Stream Unwrap(IRandomAccessStream windowsRuntimeStream)
        {
            if (windowsRuntimeStream is InMemoryRandomAccessStream inMemory)
            {
                return inMemory.Stream;
            }
            return ((StreamRandomAccessStream)windowsRuntimeStream).Stream;
        }
    }
}
