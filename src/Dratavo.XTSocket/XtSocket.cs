using System.Diagnostics;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Error.Authentication;
using Dratavo.XTSocket.Ipc;
using Dratavo.XTSocket.Ipc.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using IpcConnection = Dratavo.XTSocket.Ipc.Interfaces.Ipc;

namespace Dratavo.XTSocket;

/// <summary>A consumer's entry point: finds the producers on this machine and connects to them.</summary>
public interface IXtSocket
{
    Task<List<Socket>> DiscoverAsync(string TargetOs = null, string DataType = null, CancellationToken CancellationToken = default);

    List<Socket> Discover(string host, string type);

    Task<IpcConnection> ConnectAsync(string programId, string sign = null, CancellationToken cancellationToken = default);
}

public static class XtSocketTokenExtensions
{
    public static Task<IpcConnection> ConnectAsync(this IXtSocket socket, string programId, string sign = null, CancellationToken token = default) =>
        socket.ConnectAsync(programId, sign, cancellationToken: token);
}

public static class XtSocketCancellationTokenExtensions
{
    public static Task<IpcConnection> ConnectAsync(this IXtSocket socket, string programId, string sign = null, CancellationToken CancellationToken = default) =>
        socket.ConnectAsync(programId, sign, cancellationToken: CancellationToken);
}

internal sealed class XtSocket : IXtSocket
{
    private readonly Func<IClientSocket> _createSocket;
    private readonly IDiscoverController _discover;
    private readonly IAuthController _auth;
    private readonly ILogger _logger;

    public XtSocket(Func<IClientSocket> createSocket, IDiscoverController discover, IAuthController auth, ILogger<XtSocket> logger = null)
    {
        _createSocket = createSocket;
        _discover = discover;
        _auth = auth;
        _logger = logger ?? NullLogger<XtSocket>.Instance;
    }

    private static string Name => Process.GetCurrentProcess().ProcessName;

    public async Task<List<Socket>> DiscoverAsync(string TargetOs = null, string DataType = null, CancellationToken CancellationToken = default)
    {
        var found = new List<Socket>();
        foreach (var programId in _discover.ActiveProducers())
        {
            CancellationToken.ThrowIfCancellationRequested();
            using var socket = _createSocket();
            if (!await socket.ConnectAsync(programId, CancellationToken).ConfigureAwait(false))
            {
                continue;
            }

            var info = await Exchange(socket, new Frame { t = "info", from = Name, pid = Environment.ProcessId }, CancellationToken).ConfigureAwait(false);
            if (info?.socket is not { } details)
            {
                continue;
            }

            if ((TargetOs == null || details.Host == TargetOs) && (DataType == null || details.Type == DataType))
            {
                found.Add(details);
            }
        }

        return found;
    }

    public List<Socket> Discover(string host, string type) => DiscoverAsync(host, type).GetAwaiter().GetResult();

    public async Task<IpcConnection> ConnectAsync(string programId, string sign = null, CancellationToken cancellationToken = default)
    {
        var socket = _createSocket();
        if (!await socket.ConnectAsync(programId, cancellationToken).ConfigureAwait(false))
        {
            socket.Dispose();
            return null;
        }

        var welcome = await Exchange(socket, new Frame { t = "hello", from = Name, pid = Environment.ProcessId }, cancellationToken).ConfigureAwait(false);
        if (welcome?.t != "welcome")
        {
            socket.Dispose();
            return null;
        }

        if (sign != null && !_auth.IsAuthentic(new ProcessData(welcome.pid, welcome.from, null), sign))
        {
            socket.Dispose();
            throw new SignatureMismatchException(programId);
        }

        var ipc = new XtsIpc(programId, welcome.socket, (IClientSocket)socket, _logger);
        ipc.StartReading();
        return ipc;
    }

    private static async Task<Frame> Exchange(ISocket socket, Frame frame, CancellationToken token)
    {
        var bytes = frame.ToBytes();
        if (!await socket.WriteAsync(bytes, 0, bytes.Length, token).ConfigureAwait(false))
        {
            return null;
        }

        return await Frame.ReadAsync(socket, token).ConfigureAwait(false);
    }
}
