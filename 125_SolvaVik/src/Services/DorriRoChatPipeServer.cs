/*
 * Hosts a named pipe that serves one client at a time and exchanges UTF-8 JSON messages, each
 * preceded by a four-byte big-endian length. Start creates the pipe and begins an asynchronous
 * wait for a client. The OnConnected callback then loops, reading a size header and that many body
 * bytes, and raises AgentMessageRecievedEvent with each decoded text. Send serializes an object to
 * JSON, frames it the same way, and lets only one writer at a time touch the pipe. When the read
 * loop ends, the pipe is disposed, and unless Stop has run, a new pipe is created on the WPF
 * dispatcher to wait for the next client.
 */
using System.Buffers.Binary;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Windows;
using Microsoft.Extensions.Logging;
using SolvaVik.Interfaces;

namespace SolvaVik.Services;

public sealed class DorriRoChatPipeServer : IChatPipeServer
{
    /// <summary>
    /// Replaced with a new instance for each connection; it stays null until Start runs.
    /// </summary>
    private NamedPipeServerStream? _pipe;
    private readonly ILogger<DorriRoChatPipeServer> _logger;
    /// <summary>
    /// Byte length of the big-endian size header that precedes every message in both directions.
    /// </summary>
    private const int PayloadSizePrefixLength = 4;
    /// <summary>
    /// Largest number of bytes asked for in one read while a message body is collected.
    /// </summary>
    private const int ChunkSize = 512;
    /// <summary>
    /// Collects the decoded text of the message being read and is cleared after each message,
    /// including a truncated one.
    /// </summary>
    private readonly StringBuilder _sb;
    private readonly byte[] _buffer;
    /// <summary>
    /// Sized with GetMaxCharCount, so the characters decoded from one full chunk always fit.
    /// </summary>
    private readonly char[] _chars = new char[Encoding.UTF8.GetMaxCharCount(ChunkSize)];
    private readonly SemaphoreSlim _semaphore;
    /// <summary>
    /// Set by Stop and read in OnDisconnected, which runs on another thread once the read loop
    /// ends.
    /// </summary>
    private volatile bool _stopped;

    /// <summary>
    /// Fired when the connection state with the DorriRo Agent changes.
    /// </summary>
    public event EventHandler? AgentConnectionStatusChangedEvent;

    /// <summary>
    /// Fired when a message is received from the DorriRo Agent.
    /// </summary>
    public event EventHandler<string>? AgentMessageRecievedEvent;
    /// <summary>
    /// Determines whether the connection with the DorriRo Agent is established.
    /// </summary>
    public bool IsConnected { get; set; }

    /// <summary>
    /// Initializes a new instance of <see cref="DorriRoChatPipeServer"/> instance.
    /// </summary>
    /// <param name="logger">Logger</param>
    public DorriRoChatPipeServer(
        ILogger<DorriRoChatPipeServer> logger)
    {
        this._logger = logger;
        this._pipe = null;
        this._sb = new StringBuilder();
        this._buffer = new byte[ChunkSize];
        // Serialize writes to avoid writing a message part while
        // another message part is being written.
        this._semaphore = new SemaphoreSlim(1, 1);
    }

    /// <inheritdoc />
    public IAsyncResult Start()
    {
        // Cleared so that, after an earlier Stop, later disconnections go back to recreating the
        // pipe.
        _stopped = false;
        return CreatePipeAndWait();
    }
    /// <inheritdoc />
    public async Task Send<T>(T msg)
    {
        await Write(msg);
    }
    /// <inheritdoc />
    public ValueTask Stop()
    {
        // Set before the pipe closes, so the read loop's OnDisconnected disposes the pipe without
        // creating a new one.
        _stopped = true;
        if (_pipe!.IsConnected)
        {
            _pipe?.Close();
        }

        return _pipe!.DisposeAsync();
    }

    private async Task Write<T>(T payload, CancellationToken token = default)
    {
        // Release sits in finally, so a write that fails or is cancelled cannot leave later
        // senders waiting forever.
        await _semaphore.WaitAsync(token);
        try {
            await this.UnsafeWrite(payload, token);
        } finally {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// The caller must hold the semaphore. As an example, a 10-byte JSON body goes out as 14 bytes
    /// beginning 00 00 00 0A, all in a single WriteAsync call.
    /// </summary>
    private async Task UnsafeWrite<T>(T payload, CancellationToken token = default)
    {
        _logger.LogDebug("Write data to pipe: {Data}", 
            System.Text.Json.JsonSerializer.Serialize(payload));

        // With no client attached, the message is dropped after a warning rather than queued.
        if (!_pipe!.IsConnected)
        {
            _logger.LogWarning("Pipe is not connected yet!");
            return;
        }

        byte[] jsonBytes = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(payload);
        byte[] buffer = new byte[PayloadSizePrefixLength + jsonBytes.Length];
        Span<byte> span = buffer.AsSpan();
        BinaryPrimitives.WriteInt32BigEndian(span.Slice(0, PayloadSizePrefixLength), jsonBytes.Length); // prefix
        span = jsonBytes.AsSpan();
        span.CopyTo(buffer.AsSpan()[PayloadSizePrefixLength..]); // content
        
        await _pipe.WriteAsync(buffer, token);
    }

    /// <summary>
    /// Initializes a new instance <see cref="NamedPipeServerStream"/> with security settings.
    /// </summary>
    public NamedPipeServerStream CreatePipe()
    {
        _logger.LogDebug("Creating pipe {Name}", "dorriro-mellerex-pipe");
        // Only one server instance is allowed, so a new pipe object is made for each connection.
        // Users and Administrators get read/write access.
        return NamedPipeServerStreamAcl.Create(
                "dorriro-mellerex-pipe",
                PipeDirection.InOut,
                1,
                PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous,
                inBufferSize: 0,
                outBufferSize: 0,
                GetPipeSecurity(),
                HandleInheritability.None);
    }

    private IAsyncResult CreatePipeAndWait()
    {
        _pipe = CreatePipe();

        _logger.LogDebug("Awaiting pipe connection");
        return _pipe.BeginWaitForConnection(OnConnected, null);
    }
    /// <summary>
    /// Invoked when the connection with the DorriRo Agent in client mode is established.
    /// </summary>
    /// <param name="result">Asynchronous result</param>
    public async void OnConnected(IAsyncResult result)
    {
        _logger.LogInformation("Pipe connection with client established");

        if (_pipe!.IsConnected)
        {
            _pipe.EndWaitForConnection(result);
            UpdateAgentConnectionStatus(true);
        }
        
        // Each pass reads one whole message: the size header first, then the body in chunks.
        while (_pipe != null && _pipe.IsConnected && _pipe.CanRead)
        {
            byte[] size = new byte[PayloadSizePrefixLength];
            // Fewer than four bytes means the client closed the pipe or the read failed, and
            // either ends the loop.
            if (await TryRead(() => _pipe.ReadAtLeastAsync(size, PayloadSizePrefixLength, throwOnEndOfStream: false)) < PayloadSizePrefixLength)
            {
                _logger.LogDebug("Cannot read size prefix, reached EOS");
                break;
            }

            // The header is big-endian, so the bytes 00 00 05 14 give 1300.
            int prefix = BinaryPrimitives.ReadInt32BigEndian(size);

            _logger.LogDebug("Buff alloc: {Size} byte(s)", prefix);

            var decoder = Encoding.UTF8.GetDecoder();
            int remaining = prefix;
            while (remaining > 0)
            {
                // Never reads past the current message. For 1300 bytes with full reads, the
                // requests are 512, 512 and then 276.
                int read = await TryRead(() => _pipe.ReadAsync(_buffer.AsMemory(0, Math.Min(ChunkSize, remaining))));
                if (read <= 0)
                {
                    _logger.LogDebug("Cannot read buffer, reached EOS");
                    break;
                }

                // The decoder keeps a UTF-8 sequence split across chunks until its remaining bytes
                // arrive. It flushes only on the read that completes the message.
                int charCount = decoder.GetChars(_buffer, 0, read, _chars, 0, read == remaining);
                _sb.Append(_chars, 0, charCount);

                remaining -= read;
            }

            // A message cut short by a lost connection is dropped, not raised.
            if (remaining > 0)
            {
                _sb.Clear();
                break;
            }

            var data = _sb.ToString();
            _sb.Clear();

            // Whitespace-only messages are logged and skipped without raising the event.
            if (string.IsNullOrWhiteSpace(data))
            {
                _logger.LogInformation("Empty buffer");
                continue;
            }

            _logger.LogInformation("Buffer reads: {Data}", data);

            // A handler exception is logged, so one bad message does not end the read loop.
            try
            {
                AgentMessageRecievedEvent?.Invoke(this, data);
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to handle pipe message: {Message}", e.Message);
            }
        }

        // Reached at end of stream, on a failed read, or after a truncated message.
        await OnDisconnected();
    }

    // A read that throws, as when the connection is lost, counts as reaching the end of the stream.
    private async ValueTask<int> TryRead(Func<ValueTask<int>> read)
    {
        try
        {
            return await read();
        }
        catch (Exception e)
        {
            _logger.LogError("Pipe crashed amidst reading: {Message}", e.Message);
            return 0;
        }
    }

    private async Task OnDisconnected()
    {
        _logger.LogInformation("Pipe connection with client released");
        UpdateAgentConnectionStatus(false);
        AgentConnectionStatusChangedEvent?.Invoke(this,EventArgs.Empty);
        if (_pipe!.IsConnected)
        {
            _pipe.Close();
        }

        await _pipe.DisposeAsync();

        // After Stop no new pipe is made.
        if (_stopped)
        {
            return;
        }

        // The new pipe is created on the WPF dispatcher thread, and CreatePipeAndWait starts the
        // wait for the next client.
        await Application.Current.Dispatcher.InvokeAsync(CreatePipeAndWait);
    }

    private static PipeSecurity GetPipeSecurity()
    {
        PipeSecurity pipeSecurity = new PipeSecurity();
        
        // Well-known SIDs are translated to account names before being used in the access rules.
        IdentityReference localUsersSid = new SecurityIdentifier(
            WellKnownSidType.BuiltinUsersSid,
            null)
                .Translate(typeof(NTAccount));
        
        IdentityReference localAdminsSid = new SecurityIdentifier(
            WellKnownSidType.BuiltinAdministratorsSid,
            null)
                .Translate(typeof(NTAccount));

        pipeSecurity.AddAccessRule(new PipeAccessRule(
            localUsersSid,
            PipeAccessRights.ReadWrite,
            System.Security.AccessControl.AccessControlType.Allow));
        
        pipeSecurity.AddAccessRule(new PipeAccessRule(
            localAdminsSid,
            PipeAccessRights.ReadWrite,
            System.Security.AccessControl.AccessControlType.Allow));

        return pipeSecurity;
    }

    /// <summary>
    /// Keeps IsConnected in step with the pipe and notifies listeners on each change.
    /// </summary>
    private void UpdateAgentConnectionStatus(bool isConnected)
    {
        _logger.LogInformation("DorriRo agent {Status}",
            isConnected ? "connected" : "disconnected");

        this.IsConnected = isConnected;
        AgentConnectionStatusChangedEvent?.Invoke(this, EventArgs.Empty);
    }
}
