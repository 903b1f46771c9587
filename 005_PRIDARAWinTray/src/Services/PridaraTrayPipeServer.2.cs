/*
 * Hosts a named pipe that accepts one local client at a time and exchanges length-prefixed JSON
 * messages with it. Start creates the pipe and begins an asynchronous wait. OnConnected then
 * loops: it reads a 4-byte big-endian length, then that many UTF-8 bytes, and hands each non-blank
 * text to MediatR as an IpcMessageReceivedCommand. When the client leaves or the framing breaks,
 * the pipe is disposed and a new one is created unless Stop has set _stopped. Write frames
 * outgoing objects the same way, under a semaphore so that concurrent callers cannot interleave
 * their bytes.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Runtime;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using PRIDARA.WinTray.Events;

namespace PRIDARA.WinTray.Services;

/// <summary>
/// Outgoing envelope serialized as kind plus data; Data defaults to an EmptyPayload so a message
/// without content still carries a data property.
/// </summary>
internal record IpcMessage
{
    [System.Text.Json.Serialization.JsonPropertyName("kind")]
    public required string Kind { get; init; }
    [System.Text.Json.Serialization.JsonPropertyName("data")]
    public object Data { get; init; } = new EmptyPayload();
}

public class PridaraTrayPipeServer
{
    private readonly ILogger<PridaraTrayPipeServer> _logger;
    private readonly MediatR.ISender _sender;
    /// <summary>
    /// Replaced by a new instance after every disconnection, so Write and Stop always act on the
    /// current connection's pipe.
    /// </summary>
    private NamedPipeServerStream _pipe;
    private const int PAYLOAD_SIZE_PREFIX_LENGTH = 4;
    private const int CHUNK_SIZE = 512;
    /// <summary>
    /// _sb, _buffer and _chars are reused across messages by the read loop in OnConnected;
    /// maxInstances of 1 means only one such loop reads at a time.
    /// </summary>
    private readonly StringBuilder _sb = new();
    private readonly byte[] _buffer = new byte[CHUNK_SIZE];
    /// <summary>
    /// Sized with GetMaxCharCount so decoding one full 512-byte chunk, plus any bytes the decoder
    /// carried over, always fits.
    /// </summary>
    private readonly char[] _chars = new char[Encoding.UTF8.GetMaxCharCount(CHUNK_SIZE)];
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Volatile because Stop may set it from a different thread than the pipe callback that reads
    /// it before recreating the pipe.
    /// </summary>
    private volatile bool _stopped;
    public PridaraTrayPipeServer(ILogger<PridaraTrayPipeServer> logger, MediatR.ISender sender)
    {
        _logger = logger;
        _sender = sender;
    }

    private void CreatePipeAndWait()
    {
        _pipe = NamedPipeServerStreamAcl.Create(
            "dorriro_tray_app",
            PipeDirection.InOut,
            1,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            inBufferSize: 0,
            outBufferSize: 0,
            pipeSecurity: GetPipeSecurity(),
            HandleInheritability.None,
            additionalAccessRights: 0
        );
        // OnConnected runs as a callback when a client connects, or when the pipe is closed while
        // still waiting.
        _pipe.BeginWaitForConnection(OnConnected, null);
    }

    private static PipeSecurity GetPipeSecurity()
    {
        var pipeSa = new PipeSecurity();
        var identityReference = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null).Translate(typeof(NTAccount));
        var identityReferenceBuiltin = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).Translate(typeof(NTAccount));

        // The ACL holds two allow rules granting read/write, one for the built-in Users group and
        // one for the built-in Administrators group.
        pipeSa.AddAccessRule(new PipeAccessRule(identityReference, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));
        pipeSa.AddAccessRule(new PipeAccessRule(identityReferenceBuiltin, PipeAccessRights.ReadWrite, System.Security.AccessControl.AccessControlType.Allow));

        return pipeSa;
    }

    public void Start()
    {
        _stopped = false;
        CreatePipeAndWait();
    }

    public async Task Write<T>(T payload, CancellationToken token)
    {
        // If the token is cancelled while waiting, this throws before the try block, so the
        // semaphore is not released for a slot that was never taken.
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

    /// <summary>
    /// Not connected means the message is dropped silently. For a 300-byte JSON body, the frame is
    /// 00 00 01 2C followed by the 300 bytes, 304 bytes in all. Write failures, including
    /// cancellation, are logged rather than thrown.
    /// </summary>
    private async Task UnsafeWrite<T>(T payload, CancellationToken token)
    {
        if (!_pipe.IsConnected)
        {
            return;
        }

        var json = JsonSerializer.SerializeToUtf8Bytes(payload);
        var msg = new byte[PAYLOAD_SIZE_PREFIX_LENGTH + json.Length];
        Span<byte> arr = msg.AsSpan();
        BinaryPrimitives.WriteInt32BigEndian(arr[..PAYLOAD_SIZE_PREFIX_LENGTH], json.Length);
        json.AsSpan().CopyTo(arr[PAYLOAD_SIZE_PREFIX_LENGTH..]);
        try
        {
            await _pipe.WriteAsync(msg, token);
        }
        catch (Exception e)
        {
            _logger.LogError("Pipe crashed amidst writing: {Error}", e.Message);
        }
    }

    /// <summary>
    /// async void because it serves as the AsyncCallback for BeginWaitForConnection.
    /// </summary>
    private async void OnConnected(IAsyncResult result)
    {
        _logger.LogInformation("Pipe connection with client established");
        try
        {
            // Throws if the pipe was closed while waiting, for example by Stop; that path returns
            // without recreating the pipe.
            _pipe.EndWaitForConnection(result);
        }
        catch (Exception e)
        {
            _logger.LogError("Pipe crashed amidst waiting: {Message}", e.Message);
            return;
        }
        var size = new byte[PAYLOAD_SIZE_PREFIX_LENGTH];
        while (_pipe is { IsConnected: true, CanRead: true })
        {
            int read = 0;
            try
            {
                // ReadExactlyAsync either fills all 4 bytes or throws EndOfStreamException, so
                // read ends up as either 4 or 0.
                await _pipe.ReadExactlyAsync(size, CancellationToken.None);
                read = size.Length;
            }
            catch (EndOfStreamException)
            {
                read = 0;
            }
            catch (Exception e)
            {
                _logger.LogError("Pipe crashed amidst reading: {Message}", e.Message);
                read = 0;
            }
            _logger.LogDebug("Bytes read: {Bytes}", read);

            // Zero means the client closed the stream or the read failed; leaving the loop
            // disposes the pipe and, unless stopped, opens a new one.
            if (read < PAYLOAD_SIZE_PREFIX_LENGTH)
            {
                _logger.LogDebug("Cannot read size prefix, reached EOS");
                break;
            }

            int bufsize;

            // Big-endian, so the prefix bytes 00 00 00 0A give a 10-byte payload.
            bufsize = BinaryPrimitives.ReadInt32BigEndian(size.AsSpan());
            _logger.LogDebug("Buff alloc: {Size} byte(s)", bufsize);

            // A negative length (high bit set) means the framing cannot be trusted, so the
            // connection is dropped. A zero length passes and is skipped below as blank.
            if (bufsize < 0)
            {
                _logger.LogError("Invalid payload size: {Size}", bufsize);
                break;
            }

            // A new decoder per message keeps any incomplete trailing bytes of one message from
            // leaking into the next.
            var decoder = Encoding.UTF8.GetDecoder();
            int remaining = bufsize;
            while (remaining > 0)
            {
                int bufRead;
                try
                {
                    // Asks for at most min(remaining, 512) bytes so a read never consumes the next
                    // frame; a 1300-byte payload is requested as 512, 512 and 276, or more reads
                    // if the pipe returns fewer bytes.
                    bufRead = await _pipe.ReadAsync(_buffer.AsMemory(0, Math.Min(remaining, CHUNK_SIZE)), CancellationToken.None);
                }
                catch (Exception e)
                {
                    _logger.LogError("Pipe crashed amidst reading: {Message}", e.Message);
                    bufRead = 0;
                }
                if (bufRead <= 0)
                {
                    _logger.LogDebug("Cannot read buffer, reached EOS");
                    break;
                }

                // The decoder carries a multi-byte UTF-8 character that straddles two chunks
                // over to the next chunk.
                int charCount = decoder.GetChars(_buffer.AsSpan(0, bufRead), _chars, bufRead == remaining);
                _sb.Append(_chars, 0, charCount);
                // The last chunk is decoded with flush set, because bufRead equals remaining, so
                // an incomplete trailing sequence becomes a replacement character instead of being
                // held back.
                remaining -= bufRead;
            }

            // Bytes still outstanding mean the client left mid-payload; the partial text is
            // discarded and the connection ends.
            if (remaining > 0)
            {
                _sb.Clear();
                break;
            }

            var data = _sb.ToString();
            _sb.Clear();
            // Blank or zero-length messages are skipped without dispatch, and the loop goes on to
            // read the next frame.
            if(string.IsNullOrWhiteSpace(data))
            {
                _logger.LogInformation("Empty buffer");
                continue;
            }
            _logger.LogInformation("Buffer reads: {Data}", data);
            try
            {
                // Awaited, so messages are handled one at a time in arrival order and the next
                // read waits for the handler. A handler failure is logged and the connection stays
                // open.
                await _sender.Send(new IpcMessageReceivedCommand(data));
            }
            catch (Exception e)
            {
                _logger.LogError("Message handling failed: {Message}", e.Message);
            }
        }

        _logger.LogInformation("Pipe connection with client released");
        await _pipe.DisposeAsync();
        // Unless Stop was called, a new pipe is created so the next client can connect.
        if (!_stopped)
        {
            CreatePipeAndWait();
        }
    }

    public void Stop()
    {
        // Set before closing, so the callback triggered by the close sees it and does not recreate
        // the pipe.
        _stopped = true;
        if (_pipe.IsConnected)
        {
            _pipe.Close();
        }

        _pipe.Dispose();
    }
}
