/*
 * Moves one file between two participants in fixed-size chunks, either as sender or as receiver.
 * The sender reads chunks from disk and sends them while no more than the acknowledgement window
 * is unacknowledged. Each cumulative acknowledgement moves the window forward, and a
 * non-acknowledgement makes it resend the listed chunks. The receiver writes each chunk at its
 * file offset and tracks the received indexes in a ring. It acknowledges the highest contiguous
 * chunk and, when no progress is made, asks for the chunks still missing. All handlers share one
 * buffer, file and set of counters under a single semaphore, and two one-shot timers end or nudge
 * a stalled transfer.
 */
using System.Buffers.Binary;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model;

public class FileTransferSession : IDisposable
{
    /// <summary>
    /// Inactivity limit: incoming data or an acknowledgement rearms a one-shot timer, and if the
    /// timer fires the session closes with Timeout.
    /// </summary>
    private const int cTimeoutMs = 20000;
    /// <summary>
    /// Receiver only: the wait after the last acknowledgement before it requests the missing chunks
    /// of the window.
    /// </summary>
    private const int cAckWindowMs = 2000;

    private bool _disposed;

    public bool IsSender { get; }
    public Guid OwnerPid { get; }
    public Guid SessionId { get; }

    private readonly long _chunkSize;
    private readonly long _chunksCount;
    /// <summary>
    /// The most chunks that may be in flight past the last cumulative acknowledgement. It is also
    /// the size of the receiver's ring of received indexes.
    /// </summary>
    private readonly int _ackWindow;

    private readonly FileStream _file;
    // (bytes[] value, int offset, int size) -> Task
    private readonly Func<byte[], int, int, Task> _sendFunc;
    private readonly Func<FileTransferStatus, Task> _onTransferComplete;
    private bool _active;

    /// <summary>
    /// Lets one operation at a time touch the shared buffer, the file position and the counters.
    /// </summary>
    private readonly SemaphoreSlim _semaphore;
        
    private readonly byte[] _buffer;
        
    // SENDER only: next chunk to send
    private long _nextChunkIdx;
    // acknowledged chunks
    private long _acknowledgement;

    // RECEIVER only: acknowledged chunks by idx % _ackWindow
    private readonly long[]? _acknowledgements;
        
    private readonly System.Threading.Timer? _timerTimeout;
    private readonly System.Threading.Timer? _timerAcknowledgement;

    public FileTransferSession(bool isSender, Guid ownerPid, Guid sessionId,
        long chunkSize, long totalSize, int ackWindow,
        string fileName,
        Func<byte[], int, int, Task> sendFunc,
        Func<FileTransferStatus, Task> onTransferComplete)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(chunkSize, 1, nameof(chunkSize));
        ArgumentOutOfRangeException.ThrowIfLessThan(totalSize, 1, nameof(totalSize));
        ArgumentOutOfRangeException.ThrowIfLessThan(ackWindow, 1, nameof(ackWindow));

        IsSender = isSender;
        OwnerPid = ownerPid;
        SessionId = sessionId;

        _chunkSize = chunkSize;
        // Ceiling division. For example, totalSize 10 with chunkSize 4 gives 9/4+1 = 3 chunks, and
        // totalSize 8 gives 7/4+1 = 2.
        _chunksCount = (totalSize - 1) / chunkSize + 1;
        _ackWindow = ackWindow;

        _sendFunc = sendFunc;
        _onTransferComplete = onTransferComplete;
        _active = true;

        _acknowledgement = 0;

        if (IsSender)
        {
            try
            {
                _file = File.OpenRead(fileName);
            }
            catch
            {
                throw new FileTransferFailedException(ErrorCode.SendFileInvalidFile, 
                    System.Net.HttpStatusCode.BadRequest, "Failed to open file");
            }
            
            // Packet layout: byte 0 is the type, bytes 1 to 16 hold the big-endian session GUID,
            // bytes 17 to 24 hold the chunk index, and the data starts at byte 25. The type and
            // the GUID are written once here, so each send only rewrites the index and the data.
            _buffer = new byte[1 + 16 + 8 + _chunkSize];
            _buffer[0] = (byte)BinaryMessageType.Data;
            WriteGuid(_buffer, 1, sessionId);

            // Starts at zero so that acknowledgement handlers wait until the first window has been
            // sent by the task below.
            _semaphore = new(0, 1);

            _timerTimeout = new(_ => RunTimerHandler(OnTimeout));

            ResetTimer();

            Task.Run(async () =>
            {
                await SendChunks();
                _semaphore.Release();
            });
        }
        else
        {
            try
            {
                FileStreamOptions options = new()
                {
                    Mode = FileMode.CreateNew,
                    Access = FileAccess.Write,
                    PreallocationSize = totalSize
                };
                _file = new(fileName, options);
            }
            catch(DirectoryNotFoundException)
            {
                throw new FileTransferFailedException(ErrorCode.SendFilePathNotFound, 
                    System.Net.HttpStatusCode.BadRequest, "Failed to create file: path not found");
            }
            catch (IOException) when (!File.Exists(fileName))
            {
                throw new FileTransferFailedException(ErrorCode.SendFileDiskFull, 
                    System.Net.HttpStatusCode.BadRequest, "Failed to create file: disk full");
            }
            catch
            {
                throw new FileTransferFailedException(ErrorCode.SendFileInvalidFile, 
                    System.Net.HttpStatusCode.BadRequest, "Failed to create file");
            }

            // This buffer is large enough for a non-acknowledgement that lists every chunk of the
            // window. An acknowledgement uses only the first 25 bytes.
            _buffer = new byte[1 + 16 + 8 * _ackWindow];
            WriteGuid(_buffer, 1, sessionId);

            // The value -1 marks an empty slot, because a slot counts as received only when it
            // holds the matching chunk index.
            _acknowledgements = new long[Math.Min(_ackWindow, _chunksCount)];
            for (long ii = 0; ii < _acknowledgements.Length; ii++)
            {
                _acknowledgements[ii] = -1;
            }

            _semaphore = new(1, 1);

            _timerTimeout = new(_ => RunTimerHandler(OnTimeout));
            _timerAcknowledgement = new(_ => RunTimerHandler(OnAcknowledgement));

            ResetTimer();
            ResetAckTimer();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
        
    public bool GetProgress(out long total, out long acknowledged)
    {
        if (!_active)
        {
            total = 0;
            acknowledged = 0;
            return false;
        }

        total = _chunksCount;
        acknowledged = _acknowledgement;
        return true;
    }

    public async Task ProceedData(long chunkIdx, byte[] data, int offset, int size)
    {
        // The receiver takes only chunks inside the window that runs from _acknowledgement to
        // _acknowledgement + _ackWindow. Anything else, and any call on a sender, is dropped.
        if (IsSender || (chunkIdx >= _chunksCount || chunkIdx < _acknowledgement || chunkIdx >= _acknowledgement + _ackWindow))
        {
            return;
        }
            
        await _semaphore.WaitAsync();

        if (!_active)
        {
            _semaphore.Release();
            return;
        }
            
        ResetTimer();

        Task writeTask = Task.CompletedTask;
        // A chunk that arrives twice is written only once, but it can still trigger the
        // acknowledgement below.
        if (!TryGetAcknowledgement(chunkIdx))
        {
            SetAcknowledgement(chunkIdx);

            _file.Seek(_chunkSize * chunkIdx, SeekOrigin.Begin);
            ReadOnlyMemory<byte> servedData = new(data, offset, size-offset);
            writeTask = _file.WriteAsync(servedData).AsTask();
        }

        long? chunksToAcknowledge = null;
        // When the lowest missing chunk arrives, the edge moves over every contiguous received
        // chunk. For example, with window 4, ack 0 and chunks 1 and 2 already held, chunk 0 moves
        // _acknowledgement to 3.
        if (chunkIdx == _acknowledgement)
        {
            while (_acknowledgement < _chunksCount && 
                   _acknowledgement < _acknowledgement + _ackWindow &&
                   TryGetAcknowledgement(_acknowledgement))
            {
                _acknowledgement++;
            }
            chunksToAcknowledge = _acknowledgement;
        }
        
        try
        {
            await writeTask;
        }
        catch
        {
            Close();
            _semaphore.Release();
            await _onTransferComplete(FileTransferStatus.StorageError);
            return;
        }

        if (chunksToAcknowledge is not null)
        {
            ResetAckTimer();
            // The acknowledgement carries the last contiguous index, so 3 becomes 2, and it rearms
            // the retransmission timer.
            await SendAcknowledgement(chunksToAcknowledge!.Value-1);
        }
        
        _semaphore.Release();
        // Completion is reported after the semaphore is released, once every chunk is contiguous.
        if (chunksToAcknowledge == _chunksCount)
        {
            Close();
            await _onTransferComplete(FileTransferStatus.Success);
        }
    }

    public async Task ProceedAcknowledgement(long chunkIdx)
    {
        if (!IsSender || chunkIdx < 0)
        {
            return;
        }
            
        await _semaphore.WaitAsync();

        if (!_active)
        {
            _semaphore.Release();
            return;
        }
            
        ResetTimer();
            
        // Acknowledgements are cumulative, so one that is stale or repeated never moves the edge
        // back.
        _acknowledgement = long.Max(_acknowledgement, chunkIdx+1);

        if (_acknowledgement == _chunksCount)
        {
            Close();
            _semaphore.Release();
            await _onTransferComplete(FileTransferStatus.Success);
            return;
        }

        // Sends the chunks that have come into the moved window. For example, with window 4 an
        // acknowledgement of chunk 1 permits chunks up to index 5.
        await SendChunks();
            
        _semaphore.Release();
    }

    public async Task ProceedNonAcknowledgement(long[] chunks)
    {
        if (!IsSender || chunks is null)
        {
            return;
        }
            
        await _semaphore.WaitAsync();

        if (!_active)
        {
            _semaphore.Release();
            return;
        }
            
        // Resends only the listed chunks and leaves _nextChunkIdx unchanged. Indexes out of range
        // are ignored by SendChunk.
        foreach (var chunk in chunks)
        {
            if (!_active)
            {
                break;
            }
            await SendChunk(chunk);
        }
        
        _semaphore.Release();
    }

    protected virtual void Dispose(bool disposing)
    {
        _active = false;
        if (!_disposed)
        {
            if (disposing)
            {
                // Waits for a handler that is still running so the timers and the file are not
                // disposed underneath it.
                _semaphore.Wait();
                
                _timerTimeout?.Dispose();
                _timerAcknowledgement?.Dispose();
                _file.Close();
                
                _semaphore.Release();
            }

            _disposed = true;
        }
    }

    /// <summary>
    /// Stops the session without taking the semaphore. Every later handler then sees _active false
    /// and returns at once.
    /// </summary>
    private void Close()
    {
        _active = false;
        _timerTimeout?.Dispose();
        _timerAcknowledgement?.Dispose();
        _file.Close();
    }
    
    private bool TryGetAcknowledgement(long chunkIdx)
    {
        // Slot chunkIdx % _ackWindow belongs to one chunk at a time. With window 4, slot 1 holds 5
        // only after chunk 5 has arrived, so an older value 1 does not count.
        return _acknowledgements![chunkIdx % _ackWindow] == chunkIdx;
    }

    private void SetAcknowledgement(long chunkIdx)
    {
        _acknowledgements![chunkIdx % _ackWindow] = chunkIdx;
    }

    private void ResetTimer()
    {
        if (_active)
        {
            // A period of 0 makes the timer fire once, and each call pushes the deadline back.
            _timerTimeout!.Change(cTimeoutMs, 0);
        }
    }
    
    private void ResetAckTimer()
    {
        if (_active)
        {
            _timerAcknowledgement!.Change(cAckWindowMs, 0);
        }
    }

    
    private async Task SendChunks()
    {
        // Sends from _nextChunkIdx up to the end of the window or the end of the file, so chunks
        // already sent are not sent again here.
        for (var chunkIdx = _nextChunkIdx; chunkIdx < long.Min(_chunksCount, _acknowledgement + _ackWindow); chunkIdx++)
        {
            if (!_active)
            {
                break;
            }

            await SendChunk(chunkIdx);
            _nextChunkIdx++;
        }
    }
    
    private async Task SendChunk(long chunkIdx)
    {
        if (!_active || chunkIdx < 0 || chunkIdx >= _chunksCount)
        {
            return;
        }

        WriteLongInt(_buffer, 17, chunkIdx);
        int size = 0;
        try
        {
            _file.Seek(_chunkSize * chunkIdx, SeekOrigin.Begin);
            // The last chunk can be short. For example, totalSize 10 with chunkSize 4 reads 2
            // bytes for chunk 2 and sends 27 bytes.
            size = _file.Read(_buffer, 25, (int)_chunkSize);
        }
        catch
        {
            Close();
            await _onTransferComplete(FileTransferStatus.StorageError);
            return;
        }

        try
        {
            await _sendFunc(_buffer, 0, 25 + size);
        }
        catch
        {
            Close();
            await _onTransferComplete(FileTransferStatus.ConnectionError);
        }
    }

    /// <summary>
    /// Runs a timer's handler. Nothing awaits a timer callback, so a failure in the handler, such as
    /// a throwing completion callback, is dropped here instead of ending the process.
    /// </summary>
    private static async void RunTimerHandler(Func<Task> handler)
    {
        try
        {
            await handler();
        }
        catch
        {
        }
    }

    private async Task OnTimeout()
    {
        await _semaphore.WaitAsync();

        if (!_active)
        {
            _semaphore.Release();
            return;
        }

        Close();
        _semaphore.Release();
        await _onTransferComplete(FileTransferStatus.Timeout);
    }

    private async Task OnAcknowledgement()
    {
        await _semaphore.WaitAsync();

        if (!_active)
        {
            _semaphore.Release();
            return;
        }
            
        List<long> chunks = [];
        // Collects every chunk of the current window that has not yet arrived.
        for (long chunkIdx = _acknowledgement; chunkIdx < long.Min(_chunksCount, _acknowledgement + _ackWindow); chunkIdx++)
        {
            if (!TryGetAcknowledgement(chunkIdx))
            {
                chunks.Add(chunkIdx);
            }
        }

        if (_active)
        {
            await SendNonAcknowledgement(chunks);

            if (_active)
            {
                ResetAckTimer();
            }
        }

        _semaphore.Release();
    }

    private async Task SendNonAcknowledgement(List<long> chunks)
    {
        if (!_active || chunks.Count <= 0)
        {
            return;
        }
            
        // Layout: the type byte, then the GUID, then 8 bytes for each missing index starting at
        // byte 17.
        _buffer[0] = (byte)BinaryMessageType.Nack;
        for (var chunkIdx = 0; chunkIdx < chunks.Count; chunkIdx++)
        {
            WriteLongInt(_buffer, 17+8*chunkIdx, chunks[chunkIdx]);
        }
            
        try
        {
            await _sendFunc(_buffer, 0, 17+8*chunks.Count);
        }
        catch
        {
            Close();
            await _onTransferComplete(FileTransferStatus.ConnectionError);
        }
    }

    private async Task SendAcknowledgement(long chunkIdx)
    {
        if (!_active || chunkIdx < 0 || chunkIdx >= _chunksCount)
        {
            return;
        }
            
        // Layout: the type byte, then the GUID, then the acknowledged index, for 25 bytes in all.
        _buffer[0] = (byte)BinaryMessageType.Ack;
        WriteLongInt(_buffer, 17, chunkIdx);
        try
        {
            await _sendFunc(_buffer, 0, 25);
        }
        catch
        {
            Close();
            await _onTransferComplete(FileTransferStatus.ConnectionError);
        }
    }
    
    private void WriteGuid(byte[] data, int offset, Guid value)
    {
        value.TryWriteBytes(data.AsSpan(offset, 16), bigEndian: true, out _);
    }
    
    private void WriteLongInt(byte[] data, int offset, long value)
    {
        for (int ii = 0; ii < 8; ii++)
        {
            // Writes the least significant byte first, which is little-endian, unlike the
            // big-endian GUID.
            data[offset + ii] = (byte)((ulong)value >> (8*ii));
        }
    }

    
    public static bool ReadGuid(byte[] buffer, ref int offset, int size, out Guid value)
    {
        if (size < offset + 16)
        {
            value = Guid.Empty;
            return false;
        }

        value = new(buffer.AsSpan(offset, 16), bigEndian: true);
        offset += 16;
        return true;
    }

    public static bool ReadLongInt(byte[]? buffer, ref int offset, int size, out long value)
    {
        value = 0;
        
        // The read needs all 8 bytes to lie within size, and size must not be larger than the
        // buffer.
        if (buffer is null || buffer.Length < size || size < offset + 8)
        {
            return false;
        }

        for (var ii = 0; ii < 8; ii++)
        {
            // Because value starts at zero, XOR works as OR here and puts the bytes back in
            // little-endian order.
            value ^= (long)buffer[offset+ii] << (8*ii);
        }
        offset += 8;
        return true;
    }
}
