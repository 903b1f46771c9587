/*
 * Hosts a single-instance named pipe that exchanges UTF-8 JSON frames, each with a length prefix,
 * with one client at a time. Start creates the pipe and begins an asynchronous wait, and
 * OnConnected then loops reading frames and forwards each non-empty one through MediatR as an
 * IpcMessageReceivedCommand. When the client goes away, the pipe is disposed and a fresh one is
 * created unless Stop has set _stopped. Writes pass through a semaphore, so concurrent senders
 * never interleave frames.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using MediatR;
using Microsoft.Extensions.Logging;
using PRIDARA.WinTray.Events;

namespace PRIDARA.WinTray.Services;

/// <summary>
/// Envelope for outgoing frames; Data defaults to an empty anonymous object, so it serializes as {}
/// rather than null.
/// </summary>
internal record IpcMessage
{
    [JsonPropertyName("kind")]
    public required string Kind { get; init; }

    [JsonPropertyName("data")]
    public object? Data { get; init; } = new { };
}

public class PridaraTrayPipeServer
{
    private readonly ILogger<PridaraTrayPipeServer> _logger;
    private readonly ISender _sender;
    private NamedPipeServerStream? _pipe;
    private const int PAYLOAD_SIZE_PREFIX_LENGTH = 4; // writing HostPipeMessage length as Int32 - 4 bytes
    private const int CHUNK_SIZE = 512; //bytes
    /// <summary>
    /// _sb, _buffer and _chars are reused for every frame by the read loop; _sb is cleared after
    /// each message, or the next message would be appended to it.
    /// </summary>
    private readonly StringBuilder _sb = new ();
    private readonly byte[] _buffer = new byte[CHUNK_SIZE];
    /// <summary>
    /// Sized to the most chars that 512 UTF-8 bytes can decode to, so decoding a full chunk cannot
    /// overflow it.
    /// </summary>
    private readonly char[] _chars = new char[Encoding.UTF8.GetMaxCharCount(CHUNK_SIZE)];
    private readonly SemaphoreSlim _semaphore = new(1,1);
    /// <summary>
    /// Read by OnConnected after a client leaves, to decide whether to recreate the pipe; Stop sets
    /// it before disposing so that no new pipe is made.
    /// </summary>
    private volatile bool _stopped;

    public PridaraTrayPipeServer(ILogger<PridaraTrayPipeServer> logger, ISender sender)
    {
        _logger = logger;
        _sender = sender;
    }

    private void CreatePipeAndWait()
    {
        var security = GetPipeSecurity();
        
        // Only one server instance of this name is allowed, which is why OnConnected creates a new
        // pipe only after disposing the previous one.
        _pipe = NamedPipeServerStreamAcl.Create("dorriro_tray_app", PipeDirection.InOut, 1, 
                                                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, inBufferSize: 0, outBufferSize: 0, 
                                                security, HandleInheritability.None);
        _pipe.BeginWaitForConnection(OnConnected, null);
    }

    private static PipeSecurity GetPipeSecurity()
    {
        var pipeSecurity = new PipeSecurity();

        // Allow users and administrators to read and write to the pipe.
        IdentityReference userIdentityReference =
            new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null)
                .Translate(typeof(NTAccount));
        IdentityReference adminIdentityReference =
            new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null)
                .Translate(typeof(NTAccount));
        pipeSecurity.AddAccessRule(new PipeAccessRule(userIdentityReference,
                                        PipeAccessRights.ReadWrite,
                                        AccessControlType.Allow));
        pipeSecurity.AddAccessRule(new PipeAccessRule(adminIdentityReference,
                                        PipeAccessRights.ReadWrite,
                                        AccessControlType.Allow));
        return pipeSecurity;
    }
    public void Start()
    {
        _stopped = false;
        CreatePipeAndWait();
    }

    /// <summary>
    /// A second caller waits on the semaphore until the first frame is fully written; a cancelled
    /// token throws from WaitAsync before anything is written.
    /// </summary>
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
        if (!_pipe!.IsConnected)
        {
            return;
        }
        
        // serialize the payload
        var raw = JsonSerializer.SerializeToUtf8Bytes(payload);
        
        // add additional space to prefix the size
        var payloadToWrite = new byte[PAYLOAD_SIZE_PREFIX_LENGTH + raw.Length];
        
        // write into the first 4 bytes the length of the packet
        BinaryPrimitives.WriteInt32BigEndian(payloadToWrite.AsSpan()[..4], raw.Length);
        
        // send the rest of the raw payload
        raw.AsSpan().CopyTo(payloadToWrite.AsSpan()[4..]);
        //sent the actual payload
        try
        {
            // Example: a 30-byte JSON payload goes out as 34 bytes, 00 00 00 1E followed by the
            // JSON. Write failures are only logged, so callers never see them.
            await _pipe.WriteAsync(payloadToWrite, token);
        }
        catch (Exception e)
        {
            _logger.LogError("Pipe crashed amidst writing: {Error}", e.Message);
        }
    }
    
    private async void OnConnected(IAsyncResult result)
    {
        _logger.LogInformation("Pipe connection with client established");
        try
        {
            _pipe!.EndWaitForConnection(result);
        }
        catch (ObjectDisposedException)
        {
            return; // pipe was disposed by Stop
        }
        catch (Exception e)
        {
            // After any other failure, the IsConnected check in the loop decides whether reading
            // starts; if the pipe is not connected, it is disposed and recreated.
            _logger.LogError("Pipe failed to connect: {Message}", e.Message);
        }

        byte[] size = new byte[4];
        
        while (_pipe is { IsConnected: true, CanRead: true })
        {
            int bytesRead = 0;
            try
            {
                // first read to check the size of the incoming payload
                bytesRead = await _pipe.ReadAtLeastAsync(size, size.Length, throwOnEndOfStream: false);
            }
            catch (Exception e)
            {
                _logger.LogError("Pipe crashed amidst reading: {Message}", e.Message);
                bytesRead = 0;
            }
            _logger.LogDebug("Bytes read: {Bytes}", bytesRead);
            // Fewer than four bytes means the client closed the pipe or a read failed, which ends
            // this connection.
            if (bytesRead < PAYLOAD_SIZE_PREFIX_LENGTH)
            {
                _logger.LogDebug("Cannot read size prefix, reached EOS");
                break;
            }
            var length = BinaryPrimitives.ReadInt32BigEndian(size);
            
            _logger.LogDebug("Buff alloc: {Size} byte(s)", length);
            
            // Example: a length of 1200 gives 3 chunks of 512, 512 and 176 bytes; a length of 0
            // gives no chunks and an empty string, which is skipped below.
            int chunkCount = (int)Math.Ceiling((double)length / CHUNK_SIZE);
            // A fresh decoder for each frame carries a multi-byte UTF-8 character that is split
            // across two chunks into the next GetChars call.
            var decoder = Encoding.UTF8.GetDecoder();
            var received = 0;
            for (int i = 0; i < chunkCount; i++)
            {
                try
                {
                    var chunk = _buffer.AsMemory(0, Math.Min(CHUNK_SIZE, length - i * CHUNK_SIZE));
                    bytesRead = await _pipe.ReadAtLeastAsync(chunk, chunk.Length, throwOnEndOfStream: false);
                }
                catch (Exception e)
                {
                    _logger.LogError("Pipe crashed amidst reading: {Message}", e.Message);
                    bytesRead = 0;
                }
                if (bytesRead <= 0)
                {
                    _logger.LogDebug("Cannot read buffer, reached EOS");
                    break;
                }
                
                // flush is true only on the last chunk, so any incomplete sequence is emitted
                // there instead of being held.
                var charCount = decoder.GetChars(_buffer, 0, bytesRead, _chars, 0, i == chunkCount - 1);
                _sb.Append(_chars, 0, charCount);
                received += bytesRead;
            }

            // A message cut short by a read error or a lost connection is dropped, not sent on.
            if (received < length)
            {
                _sb.Clear();
                break;
            }

            var data = _sb.ToString();
            _sb.Clear();
            if (string.IsNullOrWhiteSpace(data))
            {
                _logger.LogInformation("Empty buffer");
                continue;
            }
            
            // notify
            _logger.LogInformation("Buffer reads: {Data}", data);
            try
            {
                // A handler failure is logged and the loop goes on to the next frame rather than
                // dropping the connection.
                await _sender.Send(new IpcMessageReceivedCommand(data));
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to handle pipe message: {Message}", e.Message);
            }
        }
        _logger.LogInformation("Pipe connection with client released");
        try
        {
            await _pipe.DisposeAsync();
        }
        catch (Exception e)
        {
            _logger.LogError("Pipe failed to dispose: {Message}", e.Message);
        }
        // The check keeps Stop final; without it, a stopped server would reopen the pipe once the
        // client left.
        if (!_stopped)
        {
            CreatePipeAndWait(); // recreate a wait for another
        }
    }

    public void Stop()
    {
        _stopped = true;
        // Closing a connected pipe ends the pending read, so OnConnected leaves its loop and,
        // seeing _stopped, does not recreate the pipe. Disposing an unconnected pipe makes
        // EndWaitForConnection throw ObjectDisposedException, which OnConnected handles by
        // returning early.
        if (_pipe?.IsConnected == true)
        {
            _pipe.Close();
        }
        _pipe?.Dispose();
    }
}
