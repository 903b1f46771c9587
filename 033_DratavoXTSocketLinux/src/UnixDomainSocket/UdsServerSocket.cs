/*
 * Accepts a client connection on a listener socket handed over by the binding.
 * ListenForConnectionAsync drops any previously accepted connection and puts the listener into
 * listening state. It then stores the accepted socket as Socket, which the base class reads and
 * writes. Only the accepted socket is disposed here, because the listener stays owned by the
 * binding.
 */
using System.Net.Sockets;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Linux.UnixDomainSocket.Interfaces;

namespace Dratavo.XTSocket.Linux.UnixDomainSocket;

[SupportedOSPlatform("LINUX")]
[SupportedOSPlatform("OSX")]
internal class UdsServerSocket : UnixDomainSocket, IUdsServerSocket
{
    private readonly ILogger<UdsServerSocket> logger;

    /// <summary>
    /// Backlog passed to Listen: how many pending connections may wait to be accepted.
    /// </summary>
    private const int MAX_ALLOWED_CONNECTIONS = 255;
    private Socket? listener;

    public UdsServerSocket(ICallerInfo callerInfo, ILogger<UdsServerSocket>? logger = null)
        : base(callerInfo, logger)
    {
        this.logger = logger ?? NullLogger<UdsServerSocket>.Instance;
    }

    public async Task ListenForConnectionAsync(CancellationToken cancellationToken = default)
    {
        logger.LogDebug("ListenAsync");

        try
        {
            // If SetSocket was never called there is nothing to listen on, and no connection event
            // is raised.
            if (listener is not { } listenSocket)
            {
                logger.LogDebug("Could not start listening, listener is null");
                return;
            }

            if (Socket != null)
            {
                DisposeSocket();
            }

            listenSocket.Listen(MAX_ALLOWED_CONNECTIONS);
            Socket = await listenSocket.AcceptAsync(cancellationToken).ConfigureAwait(false);
            logger.LogDebug("Accepted connection on {EndPoint}", Socket?.RemoteEndPoint);

            InvokeConnectionEvent(true);
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Listen Connection Failed");
            // Any failure, cancellation included, is not rethrown: the socket is dropped and
            // ConnectionEvent reports false.
            DisposeSocket();
            InvokeConnectionEvent(false);
        }
    }

    public void SetSocket(Socket listenerSocket) => listener = listenerSocket;

    protected override Socket? Socket { get; set; }
}
