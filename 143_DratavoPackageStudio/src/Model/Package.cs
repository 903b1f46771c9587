/*
 * Represents an open package stream. In read mode the constructor parses the header, metadata and
 * chunk table and groups the chunks into PackagePart objects. In write mode it requires a
 * writable, seekable stream and starts from an empty header, empty metadata and no parts. A
 * background task drains a channel of parts queued by EnqueueExtraction and awaits each part's
 * ProcessAsync in turn. Disposal completes the channel, waits for queued parts to finish, and then
 * closes the stream unless leaveOpen was set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Channels;
using System.Threading.Tasks;

using Dratavo.Comm.Protocol;
using Dratavo.PackageStudio.Utils;

namespace Dratavo.PackageStudio.Model;
#pragma warning disable CA1515

public sealed class Package : IDisposable, IAsyncDisposable
{
    public PackageHeader Header { get; }
    public PackageMetadata Metadata { get; }

    public IReadOnlyCollection<PackagePart> Parts => _parts;
    private readonly bool _leaveOpen;
    private bool _disposed;
    private readonly Stream _archiveStream;
    private readonly FileAccess _packageFileAccess;
    private readonly Channel<PackagePart> _partsExtractor = Channel.CreateUnbounded<PackagePart>();
    private readonly IReadOnlyList<PackagePart> _parts;
    private readonly Task _processor;

    public Package(Stream pcgStream, FileAccess packageFileAccess, PackageTypeFlags format, bool leaveOpen)
    {
        _archiveStream = pcgStream ?? throw new ArgumentNullException(nameof(pcgStream));
        _packageFileAccess = packageFileAccess;
        _leaveOpen = leaveOpen;

        (Header, Metadata, _parts) = packageFileAccess == FileAccess.Write
            ? OpenAsWrite(pcgStream, format)
            : OpenAsRead(_archiveStream);

        // The processor starts only after the parts exist. It runs until the channel writer is
        // completed by Dispose or DisposeAsync.
        _processor = Task.Run(StartExtractProcessor);
    }

    public Package(Stream pcgStream, FileAccess packageFileAccess, bool leaveOpen)
        : this(pcgStream, packageFileAccess, PackageTypeFlags.Compressed | PackageTypeFlags.Encoded, leaveOpen)
    {
    }

    /// <summary>
    /// Only OpenAsWrite uses the format argument, so None has no effect in read mode. Readers take
    /// the encoding from the header read from the stream.
    /// </summary>
    public Package(Stream pcgStream)
        : this(pcgStream, FileAccess.Read, PackageTypeFlags.None, leaveOpen: false)
    {
    }

    public PackageProject ToProject()
    {
        return new PackageProject(Header)
        {
            PackageInfo = Metadata,
            FileList = [..Parts.Select(p => p.ToMetadata())],
        };
    }

    public async ValueTask DisposeAsync()
    {
        _partsExtractor.Writer.TryComplete();

        // Awaiting the processor lets queued parts finish before Dispose closes the stream. After
        // that, Dispose's own TryComplete and wait return at once.
        await _processor;

        Dispose();
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            _partsExtractor.Writer.TryComplete();
            // Blocks until every queued part has been processed, so the stream is not closed under
            // a running part.
            _processor.GetAwaiter().GetResult();

            if (!_leaveOpen)
            {
                _archiveStream.Dispose();
            }

            _disposed = true;
        }
    }

    internal void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(Package));
        }
    }

    /// <summary>
    /// With leaveOpen set to true, disposing the reader leaves the archive stream open for other
    /// parts.
    /// </summary>
    internal EncodedBinaryReader CreateBinaryReader() => new(_archiveStream, Header.TypeFlags, true);

    internal void IfCanSeek(PackageFileChunk chunk)
    {
        if (_archiveStream.CanSeek)
        {
            // Chunk offsets count from the end of the header, so FileOffset 100 with TotalLength
            // 512 seeks to byte 612. A non-seekable stream keeps its position.
            _archiveStream.Seek(chunk.FileOffset + Header.TotalLength, SeekOrigin.Begin);
        }
    }

    private (PackageHeader header, PackageMetadata metadata, IReadOnlyList<PackagePart> parts) OpenAsRead(Stream pcgStream)
    {
        if (pcgStream.CanRead is false)
        {
            throw new ArgumentException(nameof(pcgStream.CanRead));
        }

        var reader = new DratavoStreamReader(pcgStream);
      
        var (headerInfo, packageMetadata, chunks) = reader.ReadPackageHeader();

        return (headerInfo, packageMetadata, [..CreateEntriesFromChunks(chunks)]);
    }

    private (PackageHeader header, PackageMetadata metadata, IReadOnlyList<PackagePart> parts) OpenAsWrite(Stream pcgStream, PackageTypeFlags format)
    {
        if (pcgStream.CanWrite is false || pcgStream.CanSeek is false)
        {
            throw new InvalidOperationException(nameof(pcgStream.CanWrite));
        }

        return (new PackageHeader(format), new PackageMetadata(), Array.Empty<PackagePart>());
    }

    private IEnumerable<PackagePart> CreateEntriesFromChunks(IReadOnlyCollection<PackageFileChunk> chunks)
    {
        // All chunks except the last are grouped. Chunk equality compares Id only, so continuation
        // chunks fall into their first chunk's group. With no chunks, Take(-1) yields nothing.
        var groups = chunks.Take(chunks.Count - 1).GroupBy(c => c);

        foreach (var group in groups)
        {
            Package package = this;

            yield return new PackagePart(package, [..@group]);
        }
    }

    private async Task StartExtractProcessor()
    {
        var reader = _partsExtractor.Reader;
        
        // Parts run one at a time in queue order, and the loop ends once the channel is completed
        // and drained.
        while (await reader.WaitToReadAsync())
        {
            while (reader.TryRead(out var next))
            {
                await next.ProcessAsync();
            }
        }   
    }

    internal void EnqueueExtraction(PackagePart part)
    {
        while (!_partsExtractor.Writer.TryWrite(part))
        {
            
        }
    }
}
