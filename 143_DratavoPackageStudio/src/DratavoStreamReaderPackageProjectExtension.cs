/*
 * Reads a package's leading header, then its header data block, decompressed when the header's
 * type flags include Compressed. From that block it parses the package metadata and then the table
 * of file chunks. A continuation chunk takes the Id of the first chunk before it, so callers can
 * group a file's chunks by Id. The extensions also map a chunk's path to a file type and to a
 * directory name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Dratavo.Comm.Protocol;
using Dratavo.PackageStudio.Model;
using Dratavo.PackageStudio.Utils;

namespace Dratavo.PackageStudio;

internal static class DratavoStreamReaderPackageProjectExtension
{
    internal static (PackageHeader headerInfo, PackageMetadata packageMetadata, IReadOnlyList<PackageFileChunk> chunks) ReadPackageHeader(this DratavoStreamReader reader)
    {
        if (reader is null)
        {
            throw new ArgumentNullException(nameof(reader));
        }

        var headerInfo = PackageHeader.ReadFromStream(reader);

        // Exactly CompressedHeaderLength bytes are taken from the package stream, and the metadata
        // and chunk table are then read from this in-memory copy.
        using var headerStream = new MemoryStream(buffer: ReadHeaderData(reader, headerInfo));

        var packageMetadata = PackageMetadata.ReadFromStream(headerStream);

        // ToList runs the lazy ReadFileChunks iterator now, while headerStream is still open.
        var chunks = ReadFileChunks(headerStream, packageMetadata.NumberOfFileChunks).ToList();

        // The size is every chunk's stored length plus the header length. For example, chunks of
        // 100 and 200 with a TotalLength of 512 give 812.
        packageMetadata.CompressedSize = chunks.Sum(x => (long)x.CompressedLength) + headerInfo.TotalLength;

        return (headerInfo, packageMetadata, chunks);
    }

    private static byte[] ReadHeaderData(DratavoStreamReader reader, PackageHeader headerInfo)
    {
        var data = reader.ReadBytes((int)headerInfo.CompressedHeaderLength);

        if (!headerInfo.TypeFlags.HasFlag(PackageTypeFlags.Compressed))
        {
            return data;
        }

        return PackageCompressionHelper.Decompress(data);
    }

    internal static PackageFileTypes GetFileType(this PackageFileChunk chunk)
    {
        // Package paths are device paths with '\'; as '/' System.IO.Path splits them on any OS.
        var filePath = chunk.GetPath().Replace('\\', '/');

        return Enum.GetValues(typeof(PackageFileTypes)).Cast<PackageFileTypes>().GetFileType(filePath);
    }

    public static string GetDirectoryName(this PackageFileChunk chunk)
    {
        var filePath = chunk.GetPath().Replace('\\', '/');

        if (chunk.Flags.HasFlag(PackageFileFlags.ScriptFile))
        {
            return null;
        }

        // For example, "bin\tool.exe" becomes "bin/tool.exe", whose directory "bin" is returned as
        // "bin\" with a trailing backslash.
        return Path.GetDirectoryName(filePath).Replace('/', '\\') + @"\";
    }

    private static IEnumerable<PackageFileChunk> ReadFileChunks(Stream headerStream, int count)
    {
        using var reader = new DratavoStreamReader(headerStream);

        PackageFileChunk firstChunk = null;

        // Repeat supplies the reader delegate count times. The loop stops early once the header
        // stream is used up, so a count larger than the data yields fewer chunks.
        foreach (var _ in Enumerable.Repeat(PackageFileChunk.ReadFromStream, count))
        {
            if (headerStream.Position >= headerStream.Length)
            {
                break;
            }

            var chunk = _(reader);

            if (chunk.IsFirstChunk)
            {
                firstChunk = chunk;
            }
            else if (firstChunk is not null)
            {
                chunk.Id = firstChunk.Id;
            }

            yield return chunk;
        }
    }
}
