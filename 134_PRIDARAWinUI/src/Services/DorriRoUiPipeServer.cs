/*
 * Hosts a single-instance named pipe that one local client process connects to, exchanging JSON
 * messages framed by a 4-byte big-endian length. Start begins an asynchronous wait for a client.
 * When a client attaches, OnConnected signals the window through MediatR, then loops reading
 * length-prefixed messages and dispatches each as an IpcMessageReceivedCommand. When the loop
 * ends, it signals the disconnect, disposes the pipe and creates a fresh one to wait again, until
 * the application lifetime token is cancelled. Writes from the request handlers go through a
 * semaphore and are dropped with a warning while no client is connected.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.Requests;
using PRIDARA.WinUI.Events;

namespace PRIDARA.WinUI.Services;

internal sealed class DorriRoUiPipeServer
{
    private readonly ILogger<DorriRoUiPipeServer> _logger;
    /// <summary>
    /// Lets only one writer in at a time, so frames from concurrent handlers never interleave on
    /// the pipe.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly ISender _sender;
    private readonly CustomApplicationLifetime _lifetime;
    /// <summary>
    /// Only CreatePipeAndWait assigns this, and it replaces it on every reconnect, so Start must
    /// run before Write or Stop.
    /// </summary>
    private NamedPipeServerStream _pipe;
    /// <summary>
    /// These three buffers are reused for every message by the single read loop. _chars is sized
    /// for the most characters that 512 bytes can decode to, so one decoded chunk always fits.
    /// </summary>
    private readonly StringBuilder _sb = new();
    private readonly byte[] _buffer = new byte[CHUNK_SIZE];
    private readonly char[] _chars = new char[Encoding.UTF8.GetMaxCharCount(CHUNK_SIZE)];
    private const int PAYLOAD_SIZE_PREFIX_LENGTH = 4;
    private const int CHUNK_SIZE = 512;

    public DorriRoUiPipeServer(
        ILogger<DorriRoUiPipeServer> logger,
        ISender sender,
        CustomApplicationLifetime lifetime
    )
    {
        _logger = logger;
        _sender = sender;
        _lifetime = lifetime;
    }

    public IAsyncResult Start() => CreatePipeAndWait();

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

    /// <summary>
    /// The caller must hold _semaphore; Write is its only caller.
    /// </summary>
    private async Task UnsafeWrite<T>(T payload, CancellationToken token)
    {
        _logger.LogDebug(
            "Write data to pipe: {Data}",
            JsonSerializer.Serialize(payload)
        );
        // cannot write to pipe if disconnected
        if (!_pipe.IsConnected)
        {
            _logger.LogWarning("Pipe is not connected yet!");
            return;
        }

        // For a 10-byte JSON body the frame is 14 bytes: 00 00 00 0A followed by the body.
        var jsonUtf8Bytes = JsonSerializer.SerializeToUtf8Bytes(payload);
        var buff = new byte[PAYLOAD_SIZE_PREFIX_LENGTH + jsonUtf8Bytes.Length];
        // 4-bytes (32bits) of 'length' prefixed to the payload
        // the entirety of the body should not exceed 2^32 in bytes
        jsonUtf8Bytes
            .AsSpan()
            .CopyTo(buff.AsSpan()[PAYLOAD_SIZE_PREFIX_LENGTH..]);
        BinaryPrimitives.WriteInt32BigEndian(
            buff.AsSpan()[..4],
            jsonUtf8Bytes.Length
        );
        try
        {
            // A failed write is logged and swallowed, so the handler that called Write still
            // completes normally.
            await _pipe.WriteAsync(buff, token);
        }
        catch (Exception e)
        {
            _logger.LogError("Pipe crashed amidst writing: {Error}", e.Message);
        }
    }

    /// <summary>
    /// Closes the pipe only if a client is attached, then disposes it in either case.
    /// </summary>
    public ValueTask Stop()
    {
        if (_pipe.IsConnected)
        {
            _pipe.Close();
        }

        return _pipe.DisposeAsync();
    }

    /// <summary>
    /// Runs as the BeginWaitForConnection callback. Because it is async void, any exception
    /// escaping it is returned to no caller. Each call owns one connection from attach to teardown
    /// and ends by starting the next wait.
    /// </summary>
    private async void OnConnected(IAsyncResult result)
    {
        _logger.LogInformation("Pipe connection with client established");
        if (_pipe.IsConnected)
        {
            // Completes the asynchronous wait before the window is told that a client is
            // connected.
            _pipe.EndWaitForConnection(result);
            // send signal
            await TrySend(new PipeConnectedCommand(true));
        }

        while (_pipe is { IsConnected: true, CanRead: true })
        {
            var size = new byte[PAYLOAD_SIZE_PREFIX_LENGTH];
            try
            {
                // Fewer than 4 bytes without an exception means the client closed its end.
                if (await _pipe.ReadAtLeastAsync(size, PAYLOAD_SIZE_PREFIX_LENGTH, throwOnEndOfStream: false) < PAYLOAD_SIZE_PREFIX_LENGTH)
                {
                    _logger.LogDebug("Cannot read size prefix, reached EOS");
                    break;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(
                    "Pipe crashed amidst reading size prefix: {Error}",
                    e.Message
                );
                break;
            }

            var totalSize = BinaryPrimitives.ReadInt32BigEndian(size);
            _logger.LogDebug(
                "Buff alloc: {Size} byte(s)",
                totalSize
            );
            // read in chunks
            var iter = (int)Math.Ceiling(totalSize / (double)CHUNK_SIZE);
            // A fresh decoder for each message keeps a multi-byte UTF-8 character that straddles
            // two chunks intact. The flush flag is set only on the last chunk.
            var decoder = Encoding.UTF8.GetDecoder();
            var received = 0;
            for (int i = 0; i < iter; i++)
            {
                int r;
                try
                {
                    var chunk = _buffer.AsMemory(0, Math.Min(CHUNK_SIZE, totalSize - i * CHUNK_SIZE));
                    // Waits until the whole chunk has arrived, unless the stream ends first.
                    r = await _pipe.ReadAtLeastAsync(chunk, chunk.Length, throwOnEndOfStream: false);
                }
                catch (Exception e)
                {
                    _logger.LogError(
                        "Pipe crashed amidst reading: {Message}",
                        e.Message
                    );
                    r = 0;
                }

                if (r <= 0)
                {
                    _logger.LogDebug("Cannot read buffer, reached EOS");
                    break;
                }

                var charCount = decoder.GetChars(_buffer, 0, r, _chars, 0, i == iter - 1);
                _sb.Append(_chars, 0, charCount);
                received += r;
            }

            // A message cut short by a read error or a lost connection is dropped, not sent on.
            if (received < totalSize)
            {
                _sb.Clear();
                break;
            }

            // The message is taken out of _sb and cleared before it is dispatched, so the next
            // frame starts empty.
            var content = _sb.ToString();
            _sb.Clear();
            // probably means crash on client side
            if (string.IsNullOrWhiteSpace(content))
            {
                _logger.LogInformation("Empty buffer");
            }
            else
            {
                _logger.LogInformation("Buffer reads: {Data}", content);
                await TrySend(new IpcMessageReceivedCommand(content));
            }
        }

        _logger.LogInformation("Pipe connection with client released");
        // Order matters here. The window learns of the disconnect first. Only one server instance
        // is allowed, so the old pipe is disposed before CreatePipeAndWait makes its replacement.
        await TrySend(new PipeConnectedCommand(false));
        await _pipe.DisposeAsync();
        CreatePipeAndWait();
    }

    private IAsyncResult CreatePipeAndWait()
    {
        // Once shutdown is requested, no new pipe is made. A completed Task stands in as the
        // IAsyncResult.
        if (_lifetime.Token.IsCancellationRequested)
        {
            return Task.CompletedTask;
        }

        const string pipeName = "dorriro_ui_app";
        _logger.LogDebug("Creating pipe {Name}", pipeName);
        // One instance with byte transmission: a second client cannot attach while one is
        // connected, and message boundaries come only from the length prefix.
        _pipe = NamedPipeServerStreamAcl.Create(
            pipeName,
            PipeDirection.InOut,
            maxNumberOfServerInstances: 1,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous,
            0,
            0,
            GetPipeSecurity()
        );
        _logger.LogDebug("Awaiting pipe connection");
        return _pipe.BeginWaitForConnection(OnConnected, null);
    }

    /// <summary>
    /// Sends a request through MediatR and logs any handler failure, so one bad message never stops
    /// the read loop or the reconnect cycle.
    /// </summary>
    private async Task TrySend(object request)
    {
        try
        {
            await _sender.Send(request);
        }
        catch (Exception e)
        {
            _logger.LogError("Failed to handle pipe message: {Message}", e.Message);
        }
    }

    /// <summary>
    /// Grants read/write to the built-in Users and Administrators groups. The groups are looked up
    /// by well-known SID, so their names resolve in any system language.
    /// </summary>
    private static PipeSecurity GetPipeSecurity()
    {
        var ps = new PipeSecurity();
        // Get the security identifier for the Built-in Users group.
        var usersSi = new SecurityIdentifier(
            WellKnownSidType.BuiltinUsersSid,
            null
        );

        // Get the security identifier for the BUILTIN\Administrators group.
        var adminSi = new SecurityIdentifier(
            WellKnownSidType.BuiltinAdministratorsSid,
            null
        );

        // Get the name of the Built-in Users group.
        IdentityReference usersGroup = usersSi.Translate(typeof(NTAccount));

        // Get the name of the Administrators group.
        var adminsGroup = adminSi.Translate(typeof(NTAccount));

        // Add the access rule to the security settings.
        ps.AddAccessRule(
            new PipeAccessRule(
                usersGroup,
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            )
        );
        ps.AddAccessRule(
            new PipeAccessRule(
                adminsGroup,
                PipeAccessRights.ReadWrite,
                AccessControlType.Allow
            )
        );
        return ps;
    }
}
