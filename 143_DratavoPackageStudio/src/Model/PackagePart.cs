using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipelines;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.PackageStudio.Utils;

namespace Dratavo.PackageStudio.Model;

/// <summary>
///     Represents a part within a package.
/// </summary>
/// <remarks>
///     This class is not thread-safe.
/// </remarks>
public sealed class PackagePart
{
    /// <summary>
    /// Owning package; it provides the reader, seeking, disposal checks and the extraction queue.
    /// </summary>
    private readonly Package _package;
    /// <summary>
    /// Chunks are streamed in order; the part's name, path, flags and type come from the first
    /// chunk only.
    /// </summary>
    private readonly IReadOnlyCollection<PackageFileChunk> _chunks;
    private readonly string _name;

    /// <summary>
    /// chunks must hold at least one element, otherwise First throws InvalidOperationException.
    /// </summary>
    internal PackagePart(Package package, IReadOnlyCollection<PackageFileChunk> chunks)
    {
        _package = package ?? throw new ArgumentNullException(nameof(package));
        _chunks = chunks;
        // The first chunk carries the file's identity; later chunks only add length.
        var chunk = chunks.First();
        _name = System.IO.Path.GetFileName(chunk.GetPath().Replace('\\', '/'));
        Path = chunk.GetDirectoryName();
        Flags = chunk.Flags;
        Type = chunk.GetFileType();
        // Summed as long so that several large chunks do not overflow an int or uint total.
        Length = chunks.Sum(x => (long)x.UncompressedLength);
    }

    /// <summary>
    ///     Gets the type of the package file.
    /// </summary>
    public PackageFileTypes Type { get; }

    /// <summary>
    ///     Gets the path.
    /// </summary>
    public string Path { get; }

    /// <summary>
    ///     Gets the name of the file.
    /// </summary>
    public string Name => Type.IsPrePostScript() ? $"{Type.GetScriptName()}{System.IO.Path.GetExtension(_name)}" : _name;

    /// <summary>
    ///     Gets the package file flags.
    /// </summary>
    public PackageFileFlags Flags { get; }

    /// <summary>
    ///     Gets the length of the file in bytes.
    /// </summary>
    public long Length { get; }

    /// <summary>
    /// Each read gets a fresh pipe; ProcessAsync writes into whichever pipe is current when it
    /// runs.
    /// </summary>
    private Pipe _pipe = new();

    /// <summary>
    ///     Retrieves a stream for reading the contents of the package part.
    /// </summary>
    /// <returns>A <see cref="Stream" /> containing the contents of the package part.</returns>
    public Stream GetReadStream()
    {
        _package.ThrowIfDisposed();
        // Cancelling the pending read ends any reader still attached to the previous pipe before
        // the pipe is replaced.
        _pipe.Reader.CancelPendingRead();
        _pipe = new Pipe();
        // The pipe must be replaced before enqueueing, or the extraction could write into the old
        // pipe.
        _package.EnqueueExtraction(this);
        // With leaveOpen false, disposing the stream also completes the pipe reader.
        return _pipe.Reader.AsStream(leaveOpen: false);
    }

    /// <summary>
    /// Converts the package part to a package file metadata.
    /// </summary>
    /// <returns>A new instance of the <see cref="PackageFileMetadata"/> class representing the package file metadata.</returns>
    public PackageFileMetadata ToMetadata() => new()
    {
        FileName = _name,
        Path = Path,
        Flags = Flags,
        Type = Type,
        Size = Length
    };

    /// <summary>
    /// Converts the specified <see cref="PackagePart"/> instance to its corresponding <see cref="PackageFileMetadata"/> representation.
    /// </summary>
    /// <param name="part">The <see cref="PackagePart"/> instance to convert.</param>
    /// <returns>A <see cref="PackageFileMetadata"/> instance representing the package file metadata.</returns>
    public static implicit operator PackageFileMetadata(PackagePart part) => part.ToMetadata();

    /// <summary>
    /// Copies each chunk's stored bytes into the pipe in order. The bytes are passed on as stored,
    /// so nothing is decompressed here.
    /// </summary>
    internal async ValueTask ProcessAsync(CancellationToken cancellationToken = default)
    {
        using var partsReader = _package.CreateBinaryReader();
        var writer = _pipe.Writer;
        Exception? exception = null;
        try
        {
            var firstChunk = _chunks.First();
            // Positions the package stream at the first chunk; the chunks after it are read one
            // after another from that point.
            _package.IfCanSeek(firstChunk);
            foreach (var chunk in _chunks)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The length is cast to int, so a single chunk must stay below 2 GiB. A short read
                // yields fewer bytes without any error.
                var bytes = partsReader.ReadBytes((int)chunk.CompressedLength);
                await writer.WriteAsync(bytes, cancellationToken);
            }
        }
        catch (Exception e)
        {
            // Saved so the reader sees the failure when the writer is completed, instead of a
            // normal end of data.
            exception = e;
            throw;
        }
        finally
        {
            // The writer is always completed, even on failure or cancellation, so a reader waiting
            // on the stream never hangs.
            await writer.CompleteAsync(exception);
        }
    }
}
