/*
 * Connects to a producer's Unix domain socket as a client. ConnectAsync turns a program ID into a
 * socket path and replaces any earlier socket. On success it raises ConnectionEvent through the
 * base class. Reads and writes then run in the base class over the same Socket property.
 */
using System.Net.Sockets;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux.UnixDomainSocket;

[SupportedOSPlatform("LINUX")]
[SupportedOSPlatform("OSX")]
internal class UdsClientSocket : UnixDomainSocket, IClientSocket
{
    private readonly ILogger<UdsClientSocket> logger;

    public UdsClientSocket(ICallerInfo callerInfo, ILogger<UdsClientSocket>? logger = null)
        : base(callerInfo, logger)
    {
        this.logger = logger ?? NullLogger<UdsClientSocket>.Instance;
    }

    public async Task<bool> ConnectAsync(string path, CancellationToken cancellationToken = default)
    {
        logger.LogDebug("ConnectAsync {Path}", path);
        // connect (again) to make a new connection
        // we must dispose the current socket, and create a new one. This works like a reset of connection attempts
        // see https://learn.microsoft.com/en-us/dotnet/api/system.net.sockets.socket?view=net-10.0#remarks
        if (Socket != null)
        {
            DisposeSocket();
        }

        Socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
        // The path argument is a program ID, and PathUtil adds the prefix, so abc connects to
        // /tmp/net.dratavo.abc.
        var endpoint = new UnixDomainSocketEndPoint(PathUtil.GetSocketPath(path));

        if (!await TryConnectAsync(endpoint, cancellationToken).ConfigureAwait(false))
        {
            // Dropping the failed socket leaves Socket null, so later reads return 0 and writes
            // return false.
            DisposeSocket();
            return false;
        }

        // Raising the event with true also clears the cached process data in the base class.
        InvokeConnectionEvent(true);
        return true;
    }

    protected override Socket? Socket { get; set; }

    private async Task<bool> TryConnectAsync(UnixDomainSocketEndPoint endpoint, CancellationToken cancellationToken)
    {
        try
        {
            if (Socket == null)
            {
                return false;
            }

            await Socket.ConnectAsync(endpoint, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException ex)
        {
            logger.LogDebug(ex, "Connect operation was canceled");
            // Cancellation is rethrown rather than turned into false, so callers can tell a
            // canceled attempt from a refused one.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Error Connecting with Unix Domain Socket");
            return false;
        }
    }
}
