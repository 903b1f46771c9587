/*
 * Runs one side of a chunked file transfer over a caller-supplied send function, using a sliding
 * acknowledgement window. A sender reads chunks from the file and sends up to one window ahead of
 * the acknowledged prefix. ProceedAcknowledgement slides that window, and
 * ProceedNonAcknowledgement resends the chunks it lists. A receiver writes incoming chunks at
 * their file offsets, tracks the contiguous received prefix, acknowledges its last index and, when
 * a timer fires, lists missing chunks. Each side uses one semaphore, one reused frame buffer and
 * one-shot timers that abort the session or prompt that list. Completion or abort closes the file
 * and reports success or failure to the completion callback.
 */
namespace Dratavo.Mellerex.SignalingService.Common.Model;

public class FileTransferSession
{
    /// <summary>
    /// The abort timer fires after 20 s unless it is reset, by an acknowledgement on the sender or
    /// by an in-window data chunk on the receiver.
    /// </summary>
    private const int DefaultAcknowledgementPostponeTimeoutMs = 20_000;
    /// <summary>
    /// The receiver's missing-chunk report fires 2 s after the last acknowledgement or the last
    /// report.
    /// </summary>
    private const int DefaultNonAcknowledgementPostponeTimeoutMs = 2_000;

    private readonly bool _isSender;
    private readonly ulong _chunkSize;
    private readonly ulong _totalChunksCount;
    private readonly uint _ackWindow;
    private readonly FileStream _fileStream;
    private readonly Func<byte[], int, int, Task> _send;
    private readonly Func<bool, Task> _onTransferComplete;
    
    /// <summary>
    /// Cleared on completion or abort, after which the Proceed methods and every send helper do
    /// nothing.
    /// </summary>
    private bool _inProgress;
    private readonly SemaphoreSlim _locker;
    /// <summary>
    /// Outgoing frame buffer, reused for every frame. Byte 0 is the frame type (0 data, 1
    /// acknowledgement, 2 missing list), bytes 1 to 16 hold the session GUID, and little-endian
    /// 8-byte values follow.
    /// </summary>
    private readonly byte[] _buffer;
    
    // Sender part
    private ulong _nextChunkForTransmission;
    /// <summary>
    /// On the sender this is one past the highest acknowledged chunk, and on the receiver it is the
    /// length of the contiguous received prefix. On both sides it is the start of the window.
    /// </summary>
    private ulong _transmittedCount;
    
    // Receiver part
    private readonly ulong[] _receivedChunks;
    public Guid SessionId { get; }
    private readonly Timer? _acknowledgementPostponeTimer;
    private readonly Timer? _nonAcknowledgementPostponeTimer;

    public FileTransferSession(bool isSender, Guid sessionId, ulong chunkSize, ulong totalSize, uint ackWindow, string fileName,
        Func<byte[], int, int, Task> sendFunc, Func<bool, Task> onTransferComplete)
    {
        // A total size of zero would make totalSize - 1 underflow in the chunk count, so it is
        // rejected, as is a zero window.
        ArgumentOutOfRangeException.ThrowIfZero(totalSize);
        ArgumentOutOfRangeException.ThrowIfLessThan(ackWindow, 1u);
        
        _isSender = isSender;
        SessionId = sessionId;
        _chunkSize = chunkSize;
        // Ceiling division: totalSize 10 with chunkSize 4 gives 9 / 4 + 1 = 3 chunks.
        _totalChunksCount = (totalSize - 1) / chunkSize + 1;
        _ackWindow = ackWindow;
        _send = sendFunc;
        _onTransferComplete = onTransferComplete;
        _inProgress = true;
        _transmittedCount = 0;
        if (_isSender)
        {
            _fileStream = File.OpenRead(fileName);
            // A data frame holds 1 type byte, 16 GUID bytes, 8 index bytes and up to one chunk of
            // payload.
            _buffer = new byte[1 + 16 + 8 + _chunkSize];
            _buffer[0] = 0;
            GuidToBytes(_buffer, 1, sessionId);
            // The semaphore starts taken, so acknowledgements wait until the task below has sent
            // the first window and released it.
            _locker = new SemaphoreSlim(0, 1);
            _acknowledgementPostponeTimer = new Timer(async void (_) =>
            {
                try
                {
                    await AbortTransferAsync();
                }
                catch (Exception)
                {
                }
            });
            
            ResetAcknowledgementPostponeTimer();
            _ = Task.Run(async () =>
            {
                try
                {
                    await TransmitN();
                }
                finally
                {
                    _locker.Release();
                }
            });
            return;
        }

        // The receiver creates a new file, which fails if one already exists, and preallocates the
        // full size.
        var stream = new FileStreamOptions
        {
            Mode = FileMode.CreateNew,
            Access = FileAccess.Write,
            PreallocationSize = (long)totalSize
        };
        _fileStream = new FileStream(fileName, stream);
        // A receiver frame has room for one index per window slot, enough for a full missing list.
        _buffer = new byte[1 + 16 + 8 * _ackWindow];
        GuidToBytes(_buffer, 1, sessionId);
        // The ring is capped at the chunk count. With window 8 and 3 chunks it has 3 slots, and
        // chunk % 8 is at most 2.
        _receivedChunks = new ulong[ulong.Min(_ackWindow, _totalChunksCount)];
        for (long i = 0; i < _receivedChunks.Length; i++)
        {
            // MaxValue marks an empty slot, since every valid chunk index is below the chunk
            // count.
            _receivedChunks[i] = ulong.MaxValue;
        }

        _locker = new SemaphoreSlim(1, 1);
        // ReSharper disable once AsyncVoidLambda
        _acknowledgementPostponeTimer = new Timer(async void (_) =>
        {
            try
            {
                await AbortTransferAsync();
            }
            catch (Exception)
            {
            }
        });
        _nonAcknowledgementPostponeTimer = new Timer(async void (_) =>
        {
            try
            {
                await SendNonAcknowledgement();
            }
            catch (Exception)
            {
            }
        });

        ResetAcknowledgementPostponeTimer();
        ResetNonAcknowledgementPostponeTimer();
    }

    /// <summary>
    /// Counts are reported only while the session is active, and afterwards the method returns
    /// false with zeros. On the receiver the second count is the contiguous prefix.
    /// </summary>
    public bool GetProgress(out ulong total, out ulong acknowledged)
    {
        if (!_inProgress)
        {
            total = 0;
            acknowledged = 0;
            return false;
        }
        total = _totalChunksCount;
        acknowledged = _transmittedCount;
        return true;
    }

    /// <summary>
    /// Receiver path for one data chunk. Chunks outside [_transmittedCount, _transmittedCount +
    /// _ackWindow) are dropped without resetting the abort timer. If the chunk fills the window
    /// start, the prefix advances over already-held chunks and its last index is acknowledged. For
    /// example, with window 4, prefix 2 and chunks 3 and 4 held, chunk 2 moves the prefix to 5 and
    /// acknowledges chunk 4.
    /// </summary>
    public async Task ProceedData(ulong chunkIdx, byte[] data, int offset, int size)
    {
        if (_isSender || !_inProgress || chunkIdx >= _totalChunksCount || chunkIdx < _transmittedCount || chunkIdx >= _transmittedCount + _ackWindow)
        {
            return;
        }
        ResetAcknowledgementPostponeTimer();
        await _locker.WaitAsync();
        ulong? chunksToAcknowledge = null;
        try
        {
            var writeTask = Task.CompletedTask;
            // A duplicate chunk within the window is not written again.
            if (!IsReceived(chunkIdx))
            {
                AddReceived(chunkIdx);
                _fileStream.Seek((long)(_chunkSize * chunkIdx), SeekOrigin.Begin);
                writeTask = _fileStream.WriteAsync(new ReadOnlyMemory<byte>(data, offset, size - offset)).AsTask();
            }
            if (chunkIdx == _transmittedCount) {
                while(_transmittedCount < _totalChunksCount && _transmittedCount < _transmittedCount + _ackWindow && IsReceived(_transmittedCount)) {
                    _transmittedCount++;
                }
                
                chunksToAcknowledge = _transmittedCount;
            }
            // Each call awaits its write before it releases the lock, so the prefix being
            // acknowledged is already written.
            await writeTask;
            if (chunksToAcknowledge != null)
            {
                ResetNonAcknowledgementPostponeTimer();
                await SendAcknowledgement(chunksToAcknowledge.Value - 1);
            }
        }
        finally
        {
            _locker.Release();
        }
        // Completion runs after the lock is released. Once the prefix covers every chunk, it
        // closes the file and reports success.
        if (chunksToAcknowledge == _totalChunksCount)
        {
            _acknowledgementPostponeTimer?.Dispose();
            _nonAcknowledgementPostponeTimer?.Dispose();
            _fileStream.Close();
            _inProgress = false;
            await _onTransferComplete(true);
        }
    }
    
    /// <summary>
    /// Sender path. Max keeps the window from moving backwards when an older acknowledgement
    /// arrives. When every chunk is acknowledged the session finishes, and otherwise the newly
    /// opened window slots are sent.
    /// </summary>
    public async Task ProceedAcknowledgement(ulong chunkIdx)
    {
        if (!_isSender)
        {
            return;
        }

        await _locker.WaitAsync();
        if (!_inProgress)
        {
            _locker.Release();
            return;
        }
        ResetAcknowledgementPostponeTimer();
        _transmittedCount = ulong.Max(_transmittedCount, chunkIdx + 1);
        if (_transmittedCount == _totalChunksCount)
        {
            _acknowledgementPostponeTimer?.Dispose();
            _nonAcknowledgementPostponeTimer?.Dispose();
            _fileStream.Close();
            _inProgress = false;
            // The lock is released first, so the completion callback runs outside it.
            _locker.Release();
            await _onTransferComplete(true);
            return;
        }
        
        try
        {
            await TransmitN();
        }
        finally
        {
            _locker.Release();
        }
    }

    /// <summary>
    /// Resends each listed chunk under the lock, and SendOneChunkAsync ignores indices at or beyond
    /// the chunk count.
    /// </summary>
    public async Task ProceedNonAcknowledgement(ulong[] chunks)
    {
        if (!_isSender || chunks == null)
        {
            return;
        }
        await _locker.WaitAsync();
        try
        {
            foreach (var chunk in chunks)
            {
                await SendOneChunkAsync(chunk);
            }
        }
        finally
        {
            _locker.Release();
        }
    }

    /// <summary>
    /// The answer is meaningful only for indices inside the current window, where each slot maps to
    /// exactly one chunk.
    /// </summary>
    private bool IsReceived(ulong chunk)
    {
        return _receivedChunks[chunk % _ackWindow] == chunk;
    }
    
    private void AddReceived(ulong chunk)
    {
        _receivedChunks[chunk % _ackWindow] = chunk;
    }
    
    /// <summary>
    /// Sends every chunk not yet sent up to the end of the window. For example, with window 4 and
    /// prefix 2, chunks up to 5 are allowed, so if chunks 0 to 3 were sent, chunks 4 and 5 go out.
    /// </summary>
    private async Task TransmitN()
    {
        for (var i = _nextChunkForTransmission; i < ulong.Min(_totalChunksCount, _transmittedCount + _ackWindow); ++i)
        {
            await SendOneChunkAsync(i);
            ++_nextChunkForTransmission;
        }
    }

    private void ResetAcknowledgementPostponeTimer()
    {
        // A period of 0 makes the timer fire once, and each call pushes that single firing 20 s
        // ahead.
        _acknowledgementPostponeTimer?.Change(DefaultAcknowledgementPostponeTimeoutMs, 0);
    }
    
    private void ResetNonAcknowledgementPostponeTimer()
    {
        _nonAcknowledgementPostponeTimer?.Change(DefaultNonAcknowledgementPostponeTimeoutMs, 0);
    }

    /// <summary>
    /// The flag is cleared before the file closes, so send paths that check it stop, and failure is
    /// reported to the callback.
    /// </summary>
    private async Task AbortTransferAsync()
    {
        _inProgress = false;
        _acknowledgementPostponeTimer?.Dispose();
        _nonAcknowledgementPostponeTimer?.Dispose();
        _fileStream.Close();
        await _onTransferComplete(false);
    }

    /// <summary>
    /// Reads up to one chunk at its file offset. The last chunk may be shorter, so only the bytes
    /// read are sent.
    /// </summary>
    private async Task SendOneChunkAsync(ulong chunkIdx)
    {
        if (!_inProgress || chunkIdx >= _totalChunksCount)
        {
            return;
        }
        WriteUlong(_buffer, 1 + 16, chunkIdx);
        _fileStream.Seek((long)(_chunkSize * chunkIdx), SeekOrigin.Begin);
        var bytes = _fileStream.Read(_buffer, 1 + 16 + 8, (int) _chunkSize);
        await _send(_buffer, 0, 1 + 16 + 8 + bytes);
    }

    /// <summary>
    /// Frame type 1 carries the last index of the contiguous prefix.
    /// </summary>
    private async Task SendAcknowledgement(ulong chunkIdx)
    {
        if (!_inProgress || chunkIdx >= _totalChunksCount)
        {
            return;
        }
        _buffer[0] = 1;
        WriteUlong(_buffer, 1 + 16, chunkIdx);
        await _send(_buffer, 0, 1 + 16 + 8);
    }

    /// <summary>
    /// Lists every index in the window that has not arrived and sends the list, then re-arms the
    /// timer while the session is active. For example, with prefix 5, window 4, chunk 7 held and at
    /// least 9 chunks, it lists 5, 6 and 8.
    /// </summary>
    private async Task SendNonAcknowledgement()
    {
        await _locker.WaitAsync();
        try
        {
            var chunksIndices = new List<ulong>();
            for (var i = _transmittedCount; i < ulong.Min(_totalChunksCount, _transmittedCount + _ackWindow); ++i)
            {
                if (!IsReceived(i))
                {
                    chunksIndices.Add(i);
                }
            }
            await SendCumulativeAcknowledgement(chunksIndices);
            if (_inProgress)
            {
                ResetNonAcknowledgementPostponeTimer();
            }
        }
        finally
        {
            _locker.Release();
        }
    }
    
    private async Task SendCumulativeAcknowledgement(List<ulong> chunks)
    {
        // Nothing is sent for an empty list, which happens when the whole window has arrived.
        if (!_inProgress || chunks.Count <= 0)
        {
            return;
        }
        _buffer[0] = 2;
        for (var i = 0; i < chunks.Count; ++i)
        {
            WriteUlong(_buffer, 1 + 16 + 8 * i, chunks[i]);
        }
        await _send(_buffer, 0, 1 + 16 + 8 * chunks.Count);
    }

    /// <summary>
    /// The GUID is written big-endian, as ReadGuid reads it.
    /// </summary>
    private void GuidToBytes(byte[] buffer, int offset, Guid value)
    {
        value.TryWriteBytes(new Span<byte>(buffer, offset, 16), true, out _);
    }
    
    /// <summary>
    /// Little-endian: the value 258 becomes the bytes 02 01 00 00 00 00 00 00.
    /// </summary>
    private void WriteUlong(byte[] buffer, int offset, ulong value)
    {
        for (var i = 0; i < 8; i++)
        {
            buffer[offset + i] = (byte)(value >> (8 * i));
        }
    }

    /// <summary>
    /// Parse helpers for incoming frames. Each reads at offset and advances it on success, and
    /// returns false without advancing when fewer bytes than needed lie before size.
    /// </summary>
    public static bool ReadGuid(byte[] buffer, ref int offset, int size, out Guid value)
    {
        if (size < offset + 16)
        {
            value = Guid.Empty;
            return false;
        }
        value = new Guid(new ReadOnlySpan<byte>(buffer, offset, 16), true);
        offset += 16;
        return true;
    }

    public static bool ReadUlong(byte[] buffer, ref int offset, int size, out ulong value)
    {
        value = 0;
        if (size < offset + 8)
        {
            return false;
        }
        for (var i = 0; i < 8; i++)
        {
            // XOR into zero over bytes that do not overlap acts as OR, which reverses WriteUlong.
            value ^= (ulong)buffer[offset + i] << (8 * i);
        }
        offset += 8;
        return true;
    }
}
