using System.IO;

namespace Ida.Server.Utils;

/// <summary>
/// Provides helper methods for working with streams.
/// </summary>
/// <remarks>Use these methods to read streams in chunks into strings. All methods are
/// static and do not require instantiation of the StreamHelper class.</remarks>
internal static class StreamHelper
{
    /// <summary>
    /// Reads the contents of the specified stream in fixed-size chunks and returns the complete data as a string.
    /// </summary>
    /// <remarks>The method resets the stream position to the beginning before reading. It is suitable for
    /// processing large streams or streams where the content size is not known in advance. The input stream is
    /// disposed when reading completes.</remarks>
    /// <param name="stream">The input stream to read from. The stream must support seeking.</param>
    /// <returns>A string containing the entire contents of the stream.</returns>
    public static string ReadStreamInChunks(Stream stream)
    {
        stream.Seek(0, SeekOrigin.Begin);

        using (var writer = new StringWriter())
        {
            using (var reader = new StreamReader(stream))
            {
                const int bufferSize = 4096 * 1;

                var readChars = new char[bufferSize];
                int readCount;

                do
                {
                    readCount = reader.ReadBlock(readChars, 0, bufferSize);
                    writer.Write(readChars, 0, readCount);
                } while (readCount > 0);

                return writer.ToString();
            }
        }
    }
}
