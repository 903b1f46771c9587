using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Exceptions.UnifiedMessages;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.FileTransfer;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model
{
    /// <summary>
    /// Transfer session for single file.
    /// </summary>
    public class FileTransferSession : IDisposable
    {
        /// <summary>
        /// Timeout in milliseconds without transfer activity.
        /// Otherwise timeout error occurs.
        /// </summary>
        private const int StepZeroTimeout = 20000;
        
        /// <summary>
        /// Period of acknowledgements in milliseconds.
        /// </summary>
        private const int AcknowledgementTimeout = 2000;
        
        /// <summary>
        /// Sender/generator or recipient/recorder of the file?
        /// </summary>
        public bool IsSender { get; }
        
        /// <summary>
        /// Pid of sender if this instance is recipient or vice versa.
        /// I.e. recipient of file determines <see cref="OwnerPid"/> of Sender and vice versa.
        /// </summary>
        public Guid OwnerPid { get; }
        
        /// <summary>
        /// Unique transfer session identifier.
        /// </summary>
        public Guid SessionId { get; }
        
        /// <summary>
        /// <see cref="IDisposable.Dispose"/> is called?
        /// </summary>
        private bool _disposed;
        
        /// <summary>
        /// Data chunk size that is read by one read operation.
        /// </summary>
        private readonly long _chunkSize;
        
        /// <summary>
        /// Total chunks in file transfer.
        /// </summary>
        private readonly long _totalChunks;
        
        /// <summary>
        /// Acknowledgement window size.
        /// </summary>
        private readonly int _ackWindow;
        
        /// <summary>
        /// File stream for read or write operations.
        /// </summary>
        private readonly FileStream _fileStream;
        
        /// <summary>
        /// Function that is used for send generated packages.
        /// </summary>
        private readonly Func<byte[], int, int, Task> _sendFunc;
        
        /// <summary>
        /// Function that is called after file transfer completion with its status.
        /// </summary>
        private readonly Func<FileTransferStatus, Task> _onTransferComplete;
        
        /// <summary>
        /// Session is not stopped via <see cref="StopAllTimers"/> (<see cref="Dispose()"/> is not called)?
        /// </summary>
        private bool _isActive;
        
        /// <summary>
        /// Semaphore for thread sync of proceed-operations of acknowledgement, non-acknowledgement and data.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        
        /// <summary>
        /// Data package preallocated buffer for file read / send.
        /// </summary>
        private readonly byte[] _sendBuffer;
        
        /// <summary>
        /// For sender: next chunk to send, relative to start.
        /// </summary>
        private long _sendPosition;
        
        /// <summary>
        /// For sender: next chunk to acknowledge, relative to start.
        /// For recipient: next chunk to write, relative to start.
        /// </summary>
        private long _ackStartIdx;
        
        /// <summary>
        /// For recipient: preallocated buffer for tracking gaps between <see cref="_ackStartIdx"/>
        /// and <c>min(<see cref="_ackStartIdx"/> + <see cref="_ackWindow"/>, <see cref="_totalChunks"/>)</c>.
        /// </summary>
        private readonly long[] _ackChunks;
        
        /// <summary>
        /// Timer for periodic acknowledgements of recipient.
        /// </summary>
        private readonly Timer _acknowledgeTimer;
        
        /// <summary>
        /// Timer for timeout of transfer without activity.
        /// </summary>
        private readonly Timer _stepZeroTimer;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isSender">Is session sends subsequent chunks of file?</param>
        /// <param name="ownerPid">
        ///     Owner pid of recipient or sender, that is transmitter of subsequent chunks, if
        ///     <see cref="IsSender"/> is <c>true</c> or <c>false</c> respectively.
        ///     Must be connected to this signaling server node via websocket.
        /// </param>
        /// <param name="sessionId">Unique transfer session id.</param>
        /// <param name="chunkSize">Data chunk size that is read by one read operation.</param>
        /// <param name="totalSize">File transfer size in bytes.</param>
        /// <param name="ackWindow">Acknowledgement window size.</param>
        /// <param name="fileName">Absolute path to read or write file.</param>
        /// <param name="sendFunc">Function that is used for send generated packages.</param>
        /// <param name="onTransferComplete">Function that is called after file transfer completion with its status.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="totalSize"/>, <paramref name="chunkSize"/> or <paramref name="ackWindow"/> less then <c>1</c>.</exception>
        /// <exception cref="FileTransferFailedException">Cannot open or cannot create reading or writing file.</exception>
        public FileTransferSession(bool isSender, Guid ownerPid, Guid sessionId, long chunkSize, long totalSize, int ackWindow,
            string fileName, Func<byte[], int, int, Task> sendFunc, Func<FileTransferStatus, Task> onTransferComplete)
        {
            ArgumentOutOfRangeException.ThrowIfLessThan(chunkSize, 1, nameof(chunkSize));
            ArgumentOutOfRangeException.ThrowIfLessThan(totalSize, 1, nameof(totalSize));
            ArgumentOutOfRangeException.ThrowIfLessThan(ackWindow, 1, nameof(ackWindow));
            
            IsSender = isSender;
            OwnerPid = ownerPid;
            SessionId = sessionId;
            _chunkSize = chunkSize;
            // Ceiling division without floating point: totalSize 10, chunkSize 4 gives (9 / 4) + 1
            // = 3 chunks. Relies on totalSize being at least 1, checked above.
            _totalChunks = (totalSize - 1) / chunkSize + 1;
            _ackWindow = ackWindow;
            _sendFunc = sendFunc;
            _onTransferComplete = onTransferComplete;
            _isActive = true;
            _ackStartIdx = 0;
            if (IsSender)
            {
                try
                {
                    _fileStream = File.OpenRead(fileName);
                }
                catch (Exception)
                {
                    throw new FileTransferFailedException(ErrorCode.FileNotFound,
                        HttpStatusCode.BadRequest, "Failed to open file");
                }
                // Data packet layout: byte 0 is the type (0 = data), bytes 1..16 the session id,
                // bytes 17..24 the chunk index, then up to chunkSize bytes of file data from
                // offset 25.
                _sendBuffer = new byte[25 + _chunkSize];
                _sendBuffer[0] = 0;
                WriteGuid(_sendBuffer, 1, sessionId);
                // Starts at zero because the initial SendPackets task owns the semaphore; it is
                // released only after the first window has been sent, so acknowledgements wait for
                // it.
                _semaphore = new SemaphoreSlim(0, 1);
                _stepZeroTimer = new Timer(async _ => await OnStepZeroFailed());
                UpdateStepZeroTimer();
                // Fire-and-forget initial send so the constructor returns at once; any send or
                // read failure is reported through _onTransferComplete, not thrown here.
                Task.Run(async () =>
                {
                    await SendPackets();
                    _semaphore.Release();
                });
                return;
            }

            try
            {
                // CreateNew makes creation fail if the file already exists, so an existing file is
                // never overwritten.
                var fileStreamOptions = new FileStreamOptions
                {
                    Mode = FileMode.CreateNew,
                    Access = FileAccess.Write,
                    PreallocationSize = totalSize
                };
                _fileStream = new FileStream(fileName, fileStreamOptions);
            }
            catch (DirectoryNotFoundException)
            {
                throw new FileTransferFailedException(ErrorCode.PathNotFound,
                    HttpStatusCode.BadRequest, "Failed to create file: path not found");
            }
            catch (IOException)
            {
                // Any IOException other than a missing directory, including the file already
                // existing, is reported as disk full.
                throw new FileTransferFailedException(ErrorCode.WriteFileFailedDiskFull,
                    HttpStatusCode.BadRequest, "Failed to create file: disk full");
            }
            catch (Exception)
            {
                throw new FileTransferFailedException(ErrorCode.FileNotFound,
                    HttpStatusCode.BadRequest, "Failed to create file");
            }

            // Recipient buffer holds type, session id and either one 8-byte index
            // (acknowledgement) or up to _ackWindow indexes (missing-chunk report).
            _sendBuffer = new byte[17 + 8 * _ackWindow];
            WriteGuid(_sendBuffer, 1, sessionId);
            // Slot per window position; -1 never equals a valid index, so every slot starts
            // unacknowledged.
            _ackChunks = new long[long.Min(_ackWindow, _totalChunks)];
            for (long i = 0; i < _ackChunks.Length; i++)
                _ackChunks[i] = -1;
            // Recipient starts with the semaphore free because it only reacts to incoming data and
            // timers.
            _semaphore = new SemaphoreSlim(1, 1);
            _stepZeroTimer = new Timer(async _ => await OnStepZeroFailed());
            _acknowledgeTimer = new Timer(async _ => await OnAcknowledgementTimerFired());
            UpdateStepZeroTimer();
            UpdateAcknowledgeTimer();
        }
        
        /// <summary>
        /// <see cref="IDisposable.Dispose"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Gets file transfer progress.
        /// </summary>
        /// <param name="total">Total chunks in transfer.</param>
        /// <param name="acknowledged">Acknowledged chunks in transfer. Means reached bytes for recipient.</param>
        /// <returns><c>True</c> if session is active, <c>false</c> otherwise.</returns>
        public bool GetProgress(out long total, out long acknowledged)
        {
            // After a stop the counters are no longer reported, so callers cannot tell a finished
            // transfer from a failed one here.
            if (!_isActive)
            {
                total = 0;
                acknowledged = 0;
                return false;
            }
            
            total = _totalChunks;
            acknowledged = _ackStartIdx;
            return true;
        }
        
        /// <summary>
        /// Proceed chunk data from sender and saves it in file.
        /// </summary>
        /// <param name="chunkIdx">Relative data chunk index.</param>
        /// <param name="data">Package data.</param>
        /// <param name="offset">Package data offset to starting data chunk.</param>
        /// <param name="size">Package data <i>full</i> size.</param>
        public async Task ProceedData(long chunkIdx, byte[] data, int offset, int size)
        {
            // Chunks outside the current window, already written or beyond the file are dropped
            // without resetting the inactivity timer.
            if (IsSender || chunkIdx >= _totalChunks || chunkIdx < _ackStartIdx ||
                chunkIdx >= _ackStartIdx + _ackWindow)
                return;

            await _semaphore.WaitAsync();
            if (!_isActive)
            {
                _semaphore.Release();
                return; // disposed while await, skip
            }
            UpdateStepZeroTimer();
            Task task = Task.CompletedTask;
            // A duplicate chunk is not written again, but may still trigger a fresh
            // acknowledgement below.
            if (!IsAcknowledged(chunkIdx))
            {
                MarkAcknowledged(chunkIdx);
                _fileStream.Seek(_chunkSize * chunkIdx, SeekOrigin.Begin);
                // size is the full packet length, so the chunk payload length is size - offset.
                task = _fileStream.WriteAsync(data.AsMemory(offset, size - offset)).AsTask();
            }

            long? chunksToAcknowledge = null;
            // Only an arrival at the window start can advance it; chunks received out of order
            // just fill slots until the gap closes.
            if (chunkIdx == _ackStartIdx)
            {
                // extend first gap as possible
                while (_ackStartIdx < _totalChunks && _ackStartIdx < _ackStartIdx + _ackWindow &&
                       IsAcknowledged(_ackStartIdx))
                    _ackStartIdx++;

                chunksToAcknowledge = _ackStartIdx;
            }

            try
            {
                await task;
            }
            catch (Exception)
            {
                StopAllTimers();
                _semaphore.Release();
                await _onTransferComplete(FileTransferStatus.FileError);
                return;
            }

            if (chunksToAcknowledge != null)
            {
                UpdateAcknowledgeTimer();
                // Acknowledges the last contiguous chunk, i.e. one below the new window start;
                // resetting the timer first postpones the next missing-chunk report.
                await AcknowledgeChunk(chunksToAcknowledge.Value - 1);
            }

            // Released before the completion callback so the callback can dispose the session
            // without deadlocking on the semaphore.
            _semaphore.Release();
            
            // data transfer is finished, acknowledged last package
            if (chunksToAcknowledge == _totalChunks)
            {
                StopAllTimers();
                await _onTransferComplete(FileTransferStatus.Completed);
            }
        }
        
        /// <summary>
        /// Proceeds chunk acknowledgement from recipient.
        /// </summary>
        /// <param name="chunkIdx">Chunk index that was acknowledged.</param>
        public async Task ProceedAcknowledgement(long chunkIdx)
        {
            if (!IsSender || chunkIdx < 0)
                return;

            await _semaphore.WaitAsync();
            if (!_isActive)
            {
                _semaphore.Release();
                return; // disposed while await, skip
            }
            UpdateStepZeroTimer();
            // Acknowledgements are cumulative and may arrive out of order; Max keeps the window
            // start from moving backward.
            _ackStartIdx = long.Max(_ackStartIdx, chunkIdx + 1);
            if (_ackStartIdx == _totalChunks)
            {
                StopAllTimers();
                _semaphore.Release();
                await _onTransferComplete(FileTransferStatus.Completed);
                return;
            }

            // A moved window start frees room, so newly allowed chunks beyond _sendPosition are
            // sent now.
            await SendPackets();
            _semaphore.Release();
        }
        
        /// <summary>
        /// Proceeds chunk non-acknowledgement from recipient.
        /// </summary>
        /// <param name="chunks">Chunk indexes that were not received.</param>
        public async Task ProceedNonAcknowledgement(long[]? chunks)
        {
            if (!IsSender || chunks == null)
                return;
            
            await _semaphore.WaitAsync();
            if (!_isActive)
            {
                _semaphore.Release();
                return; // disposed while await, skip
            }
            
            foreach (var chunkIdx in chunks)
            {
                // A failed retransmission stops the session; the remaining indexes are then
                // skipped.
                if (!_isActive)
                    break;
                await RetransmitChunk(chunkIdx);
            }
            
            _semaphore.Release();
        }
        
        /// <summary>
        /// Dispose all timers and close file stream.
        /// </summary>
        private void StopAllTimers()
        {
            _isActive = false;
            // Null-conditional because the sender never creates an acknowledgement timer.
            _stepZeroTimer?.Dispose();
            _acknowledgeTimer?.Dispose();
            _fileStream.Close();
        }

        /// <summary>
        /// Is data packet with chunk with specified index already received?
        /// </summary>
        /// <param name="idx">Chunk index to check.</param>
        /// <returns><c>True</c> if chunk is received, <c>false</c> otherwise.</returns>
        private bool IsAcknowledged(long idx)
        {
            // Slot idx % _ackWindow is reused by chunks one window apart; storing the index itself
            // tells which of them the slot holds.
            return _ackChunks[idx % _ackWindow] == idx;
        }
        
        /// <summary>
        /// Marks acknowledged data package with specified chunk index.
        /// </summary>
        /// <param name="idx">Chunk index to mark.</param>
        private void MarkAcknowledged(long idx)
        {
            _ackChunks[idx % _ackWindow] = idx;
        }

        /// <summary>
        /// Sends data packages from current send position up to the end of acknowledgement window.
        /// Retransmission requested by recipient is done in <see cref="ProceedNonAcknowledgement"/>.
        /// </summary>
        /// <remarks>Update send position.</remarks>
        private async Task SendPackets()
        {
            // Upper bound is recomputed each pass, but _ackStartIdx cannot change here because
            // callers hold the semaphore or own it from the start.
            for (long i = _sendPosition; i < long.Min(_totalChunks, _ackStartIdx + _ackWindow); i++)
            {
                if (!_isActive)
                    break;
                await RetransmitChunk(i);
                _sendPosition++;
            }
        }

        /// <summary>
        /// Reads data with specified chunk index, writes it to send buffer and sends it as package.
        /// </summary>
        /// <param name="idx">Chunk index.</param>
        /// <remarks>Update data of send buffer and send it.</remarks>
        private async Task RetransmitChunk(long idx)
        {
            if (!_isActive || idx < 0 || idx >= _totalChunks)
                return;
            // Overwrites only the index and payload; type byte 0 and session id stay as written in
            // the constructor.
            WriteLongInt(_sendBuffer, 17, idx);

            int size;
            try
            {
                _fileStream.Seek(_chunkSize * idx, SeekOrigin.Begin);
                // Reads at most one chunk; the last chunk may be shorter, and the packet length
                // follows the bytes actually read.
                size = _fileStream.Read(_sendBuffer, 25, (int)_chunkSize);
            }
            catch (Exception)
            {
                StopAllTimers();
                _ = Task.Run(() => _onTransferComplete(FileTransferStatus.FileError));
                return;
            }

            try
            {
                await _sendFunc(_sendBuffer, 0, 25 + size);
            }
            catch (Exception)
            {
                StopAllTimers();
                _ = Task.Run(() => _onTransferComplete(FileTransferStatus.SendError));
            }
        }

        /// <summary>
        /// Sends acknowledgement of all chunks up to specified index.
        /// </summary>
        /// <param name="chunkIdx">Last chunk index that is acknowledged.</param>
        private async Task AcknowledgeChunk(long chunkIdx)
        {
            if (!_isActive || chunkIdx < 0 || chunkIdx >= _totalChunks)
                return;
            
            // Type 1 marks an acknowledgement; the recipient buffer is reused, so the type is set
            // before each send.
            _sendBuffer[0] = 1;
            WriteLongInt(_sendBuffer, 17, chunkIdx);
            {
                try
                {
                    await _sendFunc(_sendBuffer, 0, 25);
                    return;
                }
                catch (Exception)
                {
                    // fallback
                }
                StopAllTimers();
                _ = Task.Run(() => _onTransferComplete(FileTransferStatus.SendError));
            }
        }

        /// <summary>
        /// Sends non-acknowledgement with indexes of chunks that still not received.
        /// </summary>
        /// <param name="chunks">Chunks that still not received.</param>
        private async Task SendChunkNotifications(List<long> chunks)
        {
            if (!_isActive || chunks.Count <= 0)
                return;
            
            // Type 2 marks a missing-chunk report; the list never exceeds _ackWindow entries,
            // matching the buffer size.
            _sendBuffer[0] = 2;
            for (int i = 0; i < chunks.Count; i++)
                WriteLongInt(_sendBuffer, 17 + 8 * i, chunks[i]);
            try
            {
                await _sendFunc(_sendBuffer, 0, 17 + 8 * chunks.Count);
                return;
            }
            catch (Exception)
            {
                // fallback
            }
            StopAllTimers();
            _ = Task.Run(() => _onTransferComplete(FileTransferStatus.SendError));
        }

        /// <summary>
        /// Schedules next acknowledgement with <see cref="AcknowledgementTimeout"/> latency.
        /// </summary>
        private void UpdateAcknowledgeTimer()
        {
            if (_isActive)
                _acknowledgeTimer.Change(AcknowledgementTimeout, 0);
        }

        /// <summary>
        /// Determines time without transfer activity with <see cref="StepZeroTimeout"/> latency.
        /// </summary>
        private void UpdateStepZeroTimer()
        {
            if (_isActive)
                _stepZeroTimer.Change(StepZeroTimeout, 0);
        }

        /// <summary>
        /// Periodic acknowledgement for recipient: sends indexes of chunks within window that still not received.
        /// </summary>
        private async Task OnAcknowledgementTimerFired()
        {
            await _semaphore.WaitAsync();
            if (!_isActive)
            {
                _semaphore.Release();
                return; // disposed while await, skip
            }

            var notAcknowledgedChunks = new List<long>();
            // Scans only the current window; chunks past it are neither expected nor reported.
            for (long i = _ackStartIdx; i < long.Min(_totalChunks, _ackStartIdx + _ackWindow); i++)
            {
                if (!IsAcknowledged(i))
                    notAcknowledgedChunks.Add(i);
            }

            if (_isActive)
            {
                await SendChunkNotifications(notAcknowledgedChunks);
                // Rescheduled only while active, so the report repeats every
                // AcknowledgementTimeout until the transfer stops.
                UpdateAcknowledgeTimer();
            }

            _semaphore.Release();
        }

        /// <summary>
        /// Timeout of transfer without activity.
        /// </summary>
        private async Task OnStepZeroFailed()
        {
            // Waits for any in-progress operation; skipped if the session already stopped.
            await _semaphore.WaitAsync();
            if (!_isActive)
            {
                _semaphore.Release();
                return;
            }
            StopAllTimers();
            _semaphore.Release();
            await _onTransferComplete(FileTransferStatus.Timeout);
        }

        /// <summary>
        /// Writes guid to buffer.
        /// </summary>
        /// <param name="buffer">Buffer with size greater than 16 + offset.</param>
        /// <param name="offset">Buffer offset.</param>
        /// <param name="value">Value to write.</param>
        private void WriteGuid(byte[] buffer, int offset, Guid value)
        {
            // Big-endian byte order, matching ReadGuid below.
            value.TryWriteBytes(new Span<byte>(buffer, offset, 16), true, out _);
        }
        
        /// <summary>
        /// Writes 8 bytes of long int in little-endian format.
        /// </summary>
        /// <param name="buffer">Buffer with size greater than 8 + offset.</param>
        /// <param name="offset">Buffer offset.</param>
        /// <param name="value">Value to write.</param>
        private void WriteLongInt(byte[] buffer, int offset, long value)
        {
            for (int i = 0; i < 8; i++)
                buffer[offset + i] = (byte)(value >> (8 * i));
        }

        /// <summary>
        /// Tries to read guid from buffer.
        /// </summary>
        /// <param name="buffer">Buffer that contains guid.</param>
        /// <param name="offset">Buffer offset to guid in buffer.</param>
        /// <param name="size">Size in bytes to parse.</param>
        /// <param name="value">Value that was parsed from buffer.</param>
        /// <returns><c>True</c> if parse succeeds, <c>false</c> otherwise.</returns>
        public static bool ReadGuid(byte[] buffer, ref int offset, int size, out Guid value)
        {
            // size is the usable byte count; at least 16 bytes must remain after offset.
            if (size < offset + 16)
            {
                value = Guid.Empty;
                return false;
            }

            value = new Guid(new ReadOnlySpan<byte>(buffer, offset, 16), true);
            offset += 16;
            return true;
        }
        
        /// <summary>
        /// Tries to read 8 bytes long int from buffer in little-endian format.
        /// </summary>
        /// <param name="buffer">Buffer that contains long int.</param>
        /// <param name="offset">Buffer offset to long int in buffer.</param>
        /// <param name="size">Size in bytes to parse.</param>
        /// <param name="value">Value that was parsed from buffer.</param>
        /// <returns><c>True</c> if parse succeeds, <c>false</c> otherwise.</returns>
        public static bool ReadLongInt(byte[] buffer, ref int offset, int size, out long value)
        {
            value = 0;
            // The buffer must really hold size bytes and 8 bytes must fit after offset; offset
            // advances only on success.
            if (buffer == null || buffer.Length < size || size < offset + 8)
                return false;
            for (int i = 0; i < 8; i++)
                value ^= ((long)buffer[offset + i]) << (8 * i);
            offset += 8;
            return true;
        }
        
        /// <summary>
        /// Dispose pattern.
        /// </summary>
        /// <param name="disposing"><c>True</c> if called manually, <c>false</c> on destructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Cleared before the disposed check so timers and pending operations stop even on a
            // repeated call.
            _isActive = false;
            if (_disposed)
                return;
            if (disposing)
            {
                // Waits for any running operation to finish so the file stream is not closed mid
                // read or write.
                _semaphore.Wait();
                StopAllTimers();
                _semaphore.Release();
            }
            _disposed = true;
        }
    }
}
