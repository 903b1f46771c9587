/*
 * Client end of a local named pipe to a tray application that sends and receives messages framed
 * as a 4-byte big-endian length followed by that many bytes of UTF-8 JSON. StartAsync must run
 * before Write or BeginRead, since both use the pipe it creates. Writes pass through a one-slot
 * semaphore so frames from concurrent callers never interleave. BeginRead decodes frames and
 * raises DataReceived with each message text; when the connection drops it disposes the pipe and
 * reconnects through StartAsync until the token is cancelled.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Application.Abstractions;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Windows.Pipes;

public sealed class PridaraTrayPipeClient : IWinTrayConnection
{
    private readonly ILogger<PridaraTrayPipeClient> _logger;
    /// <summary>
    /// Replaced by each StartAsync call, including the reconnects BeginRead makes.
    /// </summary>
    private NamedPipeClientStream _pipe;
    public event EventHandler<string>? DataReceived;
    
    private const int PAYLOAD_SIZE_PREFIX_LENGTH = 4;
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public PridaraTrayPipeClient(ILogger<PridaraTrayPipeClient> logger)
    {
        _logger = logger;
    }

    public async Task StartAsync(CancellationToken token)
    {
        _logger.LogDebug("Attempting named pipe connection");
        _pipe = new NamedPipeClientStream(".", "dorriro_tray_app", PipeDirection.InOut, PipeOptions.Asynchronous);
        await _pipe.ConnectAsync(token);
    }

    public async Task Write<T>(T payload, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);
        try
        {
            await UnsafeWrite(payload, token);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private async Task UnsafeWrite<T>(T payload, CancellationToken token)
    {
        _logger.LogDebug("Write data to pipe: {Data}", payload?.GetType()?.Name);
        
        // Before StartAsync or after a disconnect the payload is dropped with only a warning.
        if (_pipe == null)
        {
            _logger.LogWarning("Pipe is not initialized yet!");
            return;
        }

        if (!_pipe.IsConnected)
        {
            _logger.LogWarning("Pipe is not connected yet!");
            return;
        }
        
#pragma warning disable CA1869
        var serialized = JsonSerializer.SerializeToUtf8Bytes(payload);
#pragma warning restore CA1869

        // alloc buffer that contains 4 bytes for length and rest for payload
        var buffer = new byte[PAYLOAD_SIZE_PREFIX_LENGTH + serialized.Length];
        
        // payload creation
        {
            var _span = buffer.AsSpan();
            // Example: a 300-byte body gets the prefix 00 00 01 2C in front of it.
            BinaryPrimitives.WriteInt32BigEndian(_span[..PAYLOAD_SIZE_PREFIX_LENGTH], serialized.Length);

            _span = serialized.AsSpan();
            _span.CopyTo(buffer.AsSpan()[PAYLOAD_SIZE_PREFIX_LENGTH..]);
        }
        
        // Prefix and body go out in one write call.
        await _pipe.WriteAsync(buffer, token);
    }

    public async Task StopAsync(CancellationToken token)
    {
        if (_pipe != null)
        {
            if (_pipe.IsConnected)
            {
                _pipe.Close();
            }

            await _pipe.DisposeAsync();
        }
    }

    public async Task BeginRead(CancellationToken token)
    {
        // Each pass of this loop serves one connection; leaving the inner loop means that
        // connection ended.
        while (!token.IsCancellationRequested)
        {
            while (_pipe.IsConnected && _pipe.CanRead)
            {
                // Cancellation here throws out of BeginRead instead of ending the loop quietly.
                token.ThrowIfCancellationRequested();

                var size = new byte[PAYLOAD_SIZE_PREFIX_LENGTH];
                var sizeRead = 0;
                try
                {
                    // With throwOnEndOfStream off, a closed pipe returns fewer than four bytes,
                    // which ends this connection just below.
                    sizeRead = await _pipe.ReadAtLeastAsync(size, size.Length, throwOnEndOfStream: false, token);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Pipe crashed amidst reading size prefix: {Message}", ex.Message);
                    break;
                }

                if (sizeRead < size.Length)
                {
                    break;
                }

                var payloadSize = BinaryPrimitives.ReadInt32BigEndian(size);

                var buffString = new StringBuilder();
                var decoder = Encoding.UTF8.GetDecoder();
                var received = 0;

                while (received < payloadSize)
                {
                    var buffer = new byte[512];
                    var bytesRead = 0;

                    try
                    {
                        // Each read is capped at 512 bytes and at what the frame still needs, so
                        // the next frame's prefix is never consumed; a 1200-byte body is read as
                        // 512, 512 and 176.
                        bytesRead = await _pipe.ReadAsync(buffer.AsMemory(0, Math.Min(buffer.Length, payloadSize - received)), token);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Pipe crash amidst data transfer: {Message}", ex.Message);
                    }

                    // A failed read leaves bytesRead at zero and is handled like end of stream.
                    if (bytesRead <= 0)
                    {
                        _logger.LogDebug("Cannot read buffer, reached EOS");

                        break;
                    }

                    // The decoder keeps the leading bytes of a multi-byte UTF-8 character split
                    // across a 512-byte boundary until the next chunk completes it.
                    received += bytesRead;
                    var chars = new char[decoder.GetCharCount(buffer, 0, bytesRead)];
                    decoder.GetChars(buffer, 0, bytesRead, chars, 0);
                    buffString.Append(chars);
                }

                // A partly received frame is discarded and the connection is dropped.
                if (received < payloadSize)
                {
                    break;
                }

                OnDataReceived(buffString.ToString());
            }

            await _pipe.DisposeAsync();

            if (!token.IsCancellationRequested)
            {
                // Opens a new pipe and waits for the server before the outer loop reads again.
                await StartAsync(token);
            }
        }
    }

    private void OnDataReceived(string e)
    {
        DataReceived?.Invoke(this, e);
    }
}
