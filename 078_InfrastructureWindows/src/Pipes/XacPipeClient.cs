/*
 * Keeps one named-pipe connection to a local server and exchanges JSON messages framed with a
 * 4-byte big-endian length prefix. StartAsync connects, marks the connection status, sends a fixed
 * series of startup commands through MediatR, subscribes to mux messages and then enters the read
 * loop. That loop raises DataReceived for each complete non-blank frame. When the pipe drops, it
 * disposes the pipe, unsubscribes and calls StartAsync again, so reconnects nest inside the
 * running call until the token is cancelled. Writes share the _pipe field and are serialized by a
 * one-slot semaphore.
 */
using System.Buffers.Binary;
using Application.Abstractions;
using Application.Core.XacBus;
using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.DataTypes.Messages;
using Dratavo.MobiControl.DeploymentServer.Processors;
using System.IO.Pipes;
using System.Text.Json;

#pragma warning disable IDE0130
namespace Infrastructure.Windows.Pipes;

/// <summary>
/// A stateful, auto-reconnecting IPC client using length-prefixed framing.
/// Manages a single, persistent named pipe connection to the XACServer.
/// </summary>
public sealed class XacPipeClient : IXacConnection
{
    #pragma warning restore IDE0130
    private const string DRATAVO_MUX_SUBSCRIPTION_KEY = "net.dratavo.dorriro.chat";
    private readonly ILogger<XacPipeClient> _logger;
    private readonly ISender _sender;
    private readonly MellerexStatusHandler _mellerexStatusHandler;
    /// <summary>
    /// This one-slot semaphore lets only one Write run at a time, so the length prefix and body of
    /// two frames can never interleave on the pipe.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private NamedPipeClientStream? _pipe;

    public XacPipeClient(
        ILogger<XacPipeClient> logger,
        ISender sender,
        MellerexStatusHandler mellerexStatusHandler)
    {
        _logger = logger;
        _sender = sender;
        _mellerexStatusHandler = mellerexStatusHandler;
    }

    public event EventHandler<string>? DataReceived;

    public async Task StartAsync(CancellationToken token)
    {
        if (token.IsCancellationRequested)
        {
            return;
        }

        _pipe = new NamedPipeClientStream(
            ".",
            "dorriro-mellerex-pipe",
            PipeDirection.InOut,
            PipeOptions.Asynchronous);

        _logger.LogDebug("Attempting pipe connection with server");
        // Waits with no timeout until the server accepts the connection or the token is cancelled.
        await _pipe.ConnectAsync(token);
        _logger.LogDebug("Pipe connected with server!");
        _mellerexStatusHandler.SetPipeConnectionStatus(true);
        await OnConnected(token);
        // Subscribes only after the startup commands have been sent, so mux traffic is forwarded
        // only once the connection is set up.
        MuxMsgProcessor.Subscribe(DRATAVO_MUX_SUBSCRIPTION_KEY, HandleMellerexMuxMessage);
        await BeginRead(token);
    }

    private async Task OnConnected(CancellationToken token)
    {
        await _sender.Send(new SendLogLevelCommand(), default);
        await _sender.Send(new SendDeviceNameCommand(), default);
        await _sender.Send(new SendMellerexConfigCommand(), default);
        await _sender.Send(new SendSupportQueueCommand(), default);
        await _sender.Send(new SendCommStatusCommand(), default);
    }

    private async Task BeginRead(CancellationToken token)
    {
        _logger.LogDebug("Listening for data");
        while (!token.IsCancellationRequested)
        {
            // The inner loop handles one frame per pass. A failed prefix read or a short body
            // breaks out of it, which disposes the pipe and triggers a reconnect.
            while (_pipe.IsConnected && _pipe.CanRead)
            {
                var size = new byte[4];

                // The first 4 bytes is a high-order big-endian buffer size
                // allocation and the succeeding bytes will be the payload itself.

                try
                {
                    await _pipe.ReadExactlyAsync(size, token);
                }
                catch (Exception e)
                {
                    _logger.LogError("Pipe crashed amidst reading size prefix: {Message}", e.Message);
                    break;
                }

                // For example, a prefix of 00 00 04 B0 gives len 1200. With len 0 the body loop is
                // skipped and the empty payload is dropped.
                var len = BinaryPrimitives.ReadInt32BigEndian(size);

                _logger.LogDebug("Buff alloc: {Size} byte(s)", len);

                var buffString = new System.Text.StringBuilder();
                var remaining = len;
                // A single decoder keeps state across chunks, so a multi-byte UTF-8 character
                // split across a 512-byte read boundary still decodes correctly.
                var decoder = System.Text.Encoding.UTF8.GetDecoder();
                var chars = new char[System.Text.Encoding.UTF8.GetMaxCharCount(512)];

                while (remaining > 0)
                {
                    var buffer = new byte[512];
                    // Each read asks for at most min(512, remaining) bytes, so a read never goes
                    // past the end of this frame into the next prefix. For 1200 bytes the requests
                    // are 512, 512 and then 176 when each read is full, but fewer bytes may arrive
                    // per call.
                    var read = await _pipe.ReadAsync(buffer.AsMemory(0, Math.Min(512, remaining)), token);

                    if (read <= 0)
                    {
                        _logger.LogDebug("Cannot read buffer, reached EOS");
                        break;
                    }

                    remaining -= read;
                    buffString.Append(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                }

                // A shortfall means the stream ended mid-frame, so the partial text is discarded
                // rather than raised.
                if (remaining > 0)
                {
                    break;
                }

                var payload = buffString.ToString();

                // Blank or whitespace-only frames do not raise DataReceived.
                if (!string.IsNullOrWhiteSpace(payload))
                {
                    OnDataReceived(payload);
                }
            }

            await _pipe.DisposeAsync();

            if (!token.IsCancellationRequested)
            {
                MuxMsgProcessor.Unsubscribe(DRATAVO_MUX_SUBSCRIPTION_KEY);
                // Reconnecting calls StartAsync again, which resends the startup commands,
                // resubscribes and starts a new read loop.
                await StartAsync(token);
            }
        }
    }

    private void OnDataReceived(string e)
    {
        DataReceived?.Invoke(this, e);
    }


    public async Task Write<T>(T payload, CancellationToken token)
    {
        await _semaphore.WaitAsync(token);

        try
        {
            // UnsafeWrite is public and takes no lock, so callers that bypass Write must keep
            // their own writes from overlapping.
            await UnsafeWrite(payload, token);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    public async Task UnsafeWrite<T>(T payload, CancellationToken token)
    {
        _logger.LogDebug("Write data to pipe: {Data}", JsonSerializer.Serialize(payload));

        // When there is no pipe yet or it is disconnected, the payload is dropped with only a
        // warning, and the returned task still completes normally.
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

        var json = JsonSerializer.SerializeToUtf8Bytes(payload);

        // Encode 4-byte buffer length before payload
        // The first 4 bytes is a high-order big-endian buffer size
        // allocation and the succeeding bytes will be the payload itself.

        var packed = new byte[4 + json.Length];

        // Set prefix
        BinaryPrimitives.WriteInt32BigEndian(packed.AsSpan(0, 4), json.Length);

        // Write the json into the packet
        json.AsSpan().CopyTo(packed.AsSpan()[4..]);

        try
        {
            // A write failure is logged and swallowed, so callers cannot tell whether the frame
            // was delivered.
            await _pipe.WriteAsync(packed, token);
        }
        catch
        {
            _logger.LogError("Pipe is broken in server side");
        }
    }

    public async Task StopAsync(CancellationToken token)
    {
        // Unsubscribes first so that no mux messages are forwarded while the pipe is being torn
        // down.
        MuxMsgProcessor.Unsubscribe(DRATAVO_MUX_SUBSCRIPTION_KEY);

        if (_pipe != null)
        {
            if (_pipe.IsConnected)
            {
                _pipe.Close();
            }

            await DisposeAsync();
        }

        _mellerexStatusHandler.SetPipeConnectionStatus(false);
    }

    /// <summary>
    /// This handler is async void, so exceptions from the send are not observed by the mux
    /// dispatcher. Only messages addressed to this client's own key are decoded as UTF-8 and
    /// forwarded.
    /// </summary>
    private async void HandleMellerexMuxMessage(MuxMsg msg)
    {
        if (msg.Destination != DRATAVO_MUX_SUBSCRIPTION_KEY)
        {
            return;
        }

        var bytes = msg.Payload.ToArray();
        var message = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

        await _sender.Send(new SendMuxMessageCommand { Message = message });
    }

    private async ValueTask DisposeAsync()
    {
        if (_pipe != null)
        {
            await _pipe.DisposeAsync();
        }
    }
}
