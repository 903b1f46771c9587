/*
 * Keeps one temporary stream per part id, written through a PipeWriter and read back through a
 * PipeReader. A part with a known capacity of up to 1 GB gets a MemoryStream, as long as the total
 * reserved by such parts stays within 4 GB. Any other part gets a temp file that is deleted on
 * close. Pipes are created with leaveOpen, so the streams live until Dispose closes them all.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipelines;
using System.Threading;

using Dratavo.Diagnostics;

namespace Dratavo.PackageStudio.Utils;

internal sealed class TempPackagePartProvider : IDisposable
{
    private const int ChunkBufferLength = 64_000;
    private readonly Guid _fileId;
    private const long MaxTotalCapacity = 4L * 1_024L * 1_024L * 1_024L; // 4 GB
    private const long MaxCapacity = 1L * 1_024L * 1_024L * 1_024L; // 1 GB
    private readonly IProgramTrace _trace;
    private readonly ConcurrentDictionary<int, Stream> _streams = new();
    private bool _disposed;
    private long _totalCapacity;

    public TempPackagePartProvider(IProgramTrace trace)
    {
        _fileId = Guid.NewGuid();
        _trace = trace ?? throw new ArgumentNullException(nameof(trace));
    }

    public PipeWriter GetWriter(int partId, long capacity)
    {
        ThrowIfDisposed();

        // GetOrAdd reuses an existing stream for the same partId, so capacity matters only on the
        // first call.
        return PipeWriter.Create(_streams.GetOrAdd(partId, id => CreateOptimalStream(id, capacity)), new StreamPipeWriterOptions(leaveOpen: true));
    }

    public PipeReader GetReader(int partId)
    {
        ThrowIfDisposed();

        var stream = _streams[partId];
        // Rewinds so reading starts at the beginning after writing. An id never passed to
        // GetWriter throws KeyNotFoundException.
        stream.Position = 0;

        return PipeReader.Create(stream, new StreamPipeReaderOptions(minimumReadSize: ChunkBufferLength, leaveOpen: true));
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            _disposed = true;

            foreach (var stream in _streams.Values)
            {
                stream.Dispose();
            }

            _streams.Clear();
        }
    }

    private FileStream CreateFileStream(int partId)
    {
        // The per-instance GUID keeps the file names of separate providers apart, which matters
        // because CreateNew fails on an existing file.
        var path = Path.Combine(Path.GetTempPath(), $"pcg_{_fileId:N}_{partId}.tmp");

        return CreateTempFileStream(path);
    }

    private Stream CreateOptimalStream(int partId, long capacity)
    {
        if (capacity > 0 && capacity <= MaxCapacity)
        {
            // The space is reserved first and checked afterwards. With 3.5 GB reserved, a 0.8 GB
            // request reaches 4.3 GB, so it is taken back and a file is used instead.
            if (Interlocked.Add(ref _totalCapacity, capacity) <= MaxTotalCapacity)
            {
                _trace.LogDebug("Create MemoryStream for Part Id:" + partId);

                return new MemoryStream();
            }

            Interlocked.Add(ref _totalCapacity, -capacity);
        }

        _trace.LogDebug("Create FileStream for Part Id:" + partId);

        return CreateFileStream(partId);
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(TempPackagePartProvider));
        }
    }

    internal static FileStream CreateTempFileStream(string path)
    {
        return new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, bufferSize: 4096, FileOptions.DeleteOnClose | FileOptions.SequentialScan);
    }
}
