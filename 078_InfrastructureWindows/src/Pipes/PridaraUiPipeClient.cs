/*
 * Client end of a local named pipe to a UI application, using the same 4-byte big-endian length
 * plus UTF-8 JSON framing as the tray client. StartAsync connects and then stays in the read loop,
 * so its task lasts until cancellation or a failed connect. After connecting it sends a ping
 * command through the MediatR sender. On every disconnect it sends a disconnect command, disposes
 * the pipe and calls StartAsync again, which runs a new read loop nested in the current one.
 * Writes share a one-slot semaphore and log write errors instead of throwing them.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using Application.Abstractions;
using Application.Core.PridaraBus;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Windows.Pipes;

public sealed class PridaraUiPipeClient : IPridaraConnection
{
    private readonly ILogger<PridaraUiPipeClient> _logger;
    private readonly ISender _sender;
    /// <summary>
    /// Replaced on every StartAsync call, so a Write during reconnection may see a pipe that is not
    /// yet connected.
    /// </summary>
    private NamedPipeClientStream _pipe;
    
    public event EventHandler<string>? DataReceived;
    
    private const int PAYLOAD_SIZE_PREFIX_LENGTH = 4;
    private readonly SemaphoreSlim _semaphore = new(1, 1);

    public PridaraUiPipeClient(ILogger<PridaraUiPipeClient> logger, ISender sender)
    {
        _logger = logger;
        _sender = sender;
    }

    public async Task StartAsync(CancellationToken token)
    {
        _pipe = new NamedPipeClientStream(".", "dorriro_ui_app", PipeDirection.InOut, PipeOptions.Asynchronous);
        _logger.LogDebug("Attempting pipe connection with server");
        try
        {
            await _pipe.ConnectAsync(token);
        }
        catch
        {
            // Any connect failure, cancellation included, returns without reading or reconnecting.
            return;
        }
        _logger.LogDebug("Pipe connected with server!");
        
        // Awaited, so StartAsync completes only when reading stops.
        await BeginRead(token);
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
            // Example: a 300-byte body gets the prefix 00 00 01 2C.
            BinaryPrimitives.WriteInt32BigEndian(_span[..PAYLOAD_SIZE_PREFIX_LENGTH], serialized.Length);

            _span = serialized.AsSpan();
            _span.CopyTo(buffer.AsSpan()[PAYLOAD_SIZE_PREFIX_LENGTH..]);
        }

        try
        {
            await _pipe.WriteAsync(buffer, token);
        }
        catch (Exception ex)
        {
            // A failed write is logged and swallowed; the caller sees a completed task.
            _logger.LogError("Pipe crashed amidst writing: {Message}", ex.Message);
        }
        
    }

    private async Task BeginRead(CancellationToken token)
    {
        _logger.LogDebug("Listening for data");

        // The ping is sent once per connection, before any frame is read.
        await _sender.Send(new PingPridaraUiCommand(), token);
        
        while (!token.IsCancellationRequested)
        {
            while (_pipe.IsConnected && _pipe.CanRead)
            {
                var size = new byte[PAYLOAD_SIZE_PREFIX_LENGTH];
                
                try
                {
                    // ReadExactlyAsync throws if the pipe closes before four bytes arrive, so that
                    // case is caught and ends the connection.
                    await _pipe.ReadExactlyAsync(size, token);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Pipe crashed amidst reading size prefix: {Message}", ex.Message);
                    break;
                }

                var payloadSize = BinaryPrimitives.ReadInt32BigEndian(size);
                _logger.LogDebug("Buff alloc: {Size} byte(s)", payloadSize);

                var buffString = new StringBuilder();
                var decoder = Encoding.UTF8.GetDecoder();
                var remaining = payloadSize;

                while (remaining > 0)
                {
                    var buffer = new byte[512];
                    var bytesRead = 0;

                    try
                    {
                        // Reads stop at the bytes still owed to this frame, e.g. 1200 remaining
                        // gives reads of 512, 512 and 176.
                        bytesRead = await _pipe.ReadAsync(buffer.AsMemory(0, Math.Min(buffer.Length, remaining)), token);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Pipe crashed amidst data transfer: {Message}", ex.Message);
                    }

                    // A caught read error leaves bytesRead at zero and ends the frame like end of
                    // stream.
                    if (bytesRead <= 0)
                    {
                        _logger.LogDebug("Cannot read buffer, reached EOS");

                        break;
                    }

                    remaining -= bytesRead;

                    // One decoder spans all chunks, so a UTF-8 character crossing a 512-byte
                    // boundary decodes intact.
                    var chars = new char[decoder.GetCharCount(buffer, 0, bytesRead)];
                    decoder.GetChars(buffer, 0, bytesRead, chars, 0);
                    buffString.Append(chars);
                }

                // An unfinished frame is discarded and the connection is treated as lost.
                if (remaining > 0)
                {
                    break;
                }

                var buffStr = buffString.ToString();
                
                // Empty or whitespace-only messages are not raised.
                if (!string.IsNullOrWhiteSpace(buffStr))
                {
                    OnDataReceived(buffStr);
                }
            }

            // Sent before the pipe is disposed, once per lost connection.
            await _sender.Send(new ManageFinderOnPridaraDisconnect(), token);
            await _pipe.DisposeAsync();

            if (!token.IsCancellationRequested)
            {
                // Each reconnect nests another StartAsync and read loop inside this one.
                await StartAsync(token);
            }
        }
    }

    public async Task StopAsync(CancellationToken token)
    {
        if (_pipe != null)
        {
            if (_pipe.IsConnected)
            {
                _pipe.Close();
            }

            // Disposes through the private helper, which also checks for a null pipe.
            await DisposeAsync();
        }
    }

    private void OnDataReceived(string e)
    {
        DataReceived?.Invoke(this, e);
    }

    private async ValueTask DisposeAsync()
    {
        if (_pipe != null)
        {
            await _pipe.DisposeAsync();
        }
    }
}
