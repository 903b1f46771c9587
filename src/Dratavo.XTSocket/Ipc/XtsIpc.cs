using System.Collections.Concurrent;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Microsoft.Extensions.Logging;

namespace Dratavo.XTSocket.Ipc;

/// <summary>
/// A consumer's connection to a producer: requests wait for the reply with the same id; events and
/// messages go to the registered listeners.
/// </summary>
internal sealed class XtsIpc : Interfaces.Ipc
{
    private readonly IClientSocket _socket;
    private readonly ILogger _logger;
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly ConcurrentDictionary<long, TaskCompletionSource<Frame>> _pending = new();
    private readonly ConcurrentDictionary<XTSockListener, byte> _listeners = new();
    private readonly CancellationTokenSource _cts = new();
    private long _nextId;
    private volatile bool _connected = true;

    public XtsIpc(string programId, Socket info, IClientSocket socket, ILogger logger)
    {
        ProgramId = programId;
        Info = info;
        _socket = socket;
        _logger = logger;
    }

    public string ProgramId { get; }
    public Socket Info { get; }

    internal void StartReading() => _ = Task.Run(ReadLoop);

    private async Task ReadLoop()
    {
        try
        {
            while (!_cts.IsCancellationRequested)
            {
                var frame = await Frame.ReadAsync(_socket, _cts.Token).ConfigureAwait(false);
                if (frame == null)
                {
                    break;
                }

                switch (frame.t)
                {
                    case "resp":
                        if (_pending.TryRemove(frame.id, out var waiter))
                        {
                            waiter.TrySetResult(frame);
                        }
                        break;
                    case "evt":
                        foreach (var item in frame.data ?? [])
                        {
                            foreach (var listener in _listeners.Keys)
                            {
                                listener.OnEvent(ProgramId, item.Value);
                            }
                        }
                        break;
                    case "msg":
                        foreach (var listener in _listeners.Keys)
                        {
                            listener.OnMessage(ProgramId, new XTSResponse { value = frame.message, status = XTSStatus.XTS_STATUS_OK });
                        }
                        break;
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "XT socket {ProgramId} read failed", ProgramId);
        }

        Closed();
    }

    private void Closed()
    {
        if (!_connected)
        {
            return;
        }

        _connected = false;
        foreach (var waiter in _pending.Values)
        {
            waiter.TrySetResult(null);
        }

        _pending.Clear();
        foreach (var listener in _listeners.Keys)
        {
            listener.OnDisconnected(ProgramId);
        }
    }

    internal async Task<bool> Send(Frame frame, CancellationToken token)
    {
        var bytes = frame.ToBytes();
        await _writeLock.WaitAsync(token).ConfigureAwait(false);
        try
        {
            return await _socket.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false);
        }
        finally
        {
            _writeLock.Release();
        }
    }

    public Dictionary<string, XTSResponse> RequestData(List<Request> requests) =>
        RequestDataAsync(requests).GetAwaiter().GetResult();

    public async Task<Dictionary<string, XTSResponse>> RequestDataAsync(List<Request> requests, CancellationToken token = default)
    {
        if (!_connected)
        {
            return null;
        }

        var id = Interlocked.Increment(ref _nextId);
        var waiter = new TaskCompletionSource<Frame>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pending[id] = waiter;
        await using var registration = token.Register(() => waiter.TrySetCanceled(token));
        if (!await Send(new Frame { t = "req", id = id, keys = requests.Select(r => r.key).ToList() }, token).ConfigureAwait(false))
        {
            _pending.TryRemove(id, out _);
            return null;
        }

        var reply = await waiter.Task.ConfigureAwait(false);
        return reply?.data;
    }

    public void RegisterXtsListener(XTSockListener listener, List<string> events) =>
        RegisterXtsListenerAsync(listener, events).GetAwaiter().GetResult();

    public async Task RegisterXtsListenerAsync(XTSockListener listener, List<string> events, CancellationToken token = default)
    {
        _listeners[listener] = 0;
        if (events is { Count: > 0 })
        {
            await Send(new Frame { t = "sub", keys = events }, token).ConfigureAwait(false);
        }
    }

    public void UnregisterXtsListener(XTSockListener listener) => _listeners.TryRemove(listener, out _);

    public Task SendMessageAsync(string message, CancellationToken token = default) =>
        Send(new Frame { t = "msg", message = message }, token);

    /// <summary>The requested keys in one answer: its value is a JSON object of each key's value.</summary>
    public XTSResponse GetInfo(List<Request> requests)
    {
        var data = RequestData(requests);
        if (data is null)
        {
            return new XTSResponse { key = "info", status = XTSStatus.XTS_STATUS_NOT_CONNECTED };
        }

        var info = new Newtonsoft.Json.Linq.JObject();
        foreach (var (key, response) in data)
        {
            info[key] = response.value is null ? null : Newtonsoft.Json.Linq.JToken.FromObject(response.GetValue());
        }

        return new XTSResponse { key = "info", value = info.ToString(Newtonsoft.Json.Formatting.None), status = XTSStatus.XTS_STATUS_OK };
    }

    public bool IsConnected() => _connected;

    public void Disconnect()
    {
        _cts.Cancel();
        _socket.Dispose();
        Closed();
    }
}
