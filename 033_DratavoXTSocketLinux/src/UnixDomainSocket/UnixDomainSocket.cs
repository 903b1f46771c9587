/*
 * Shared base for the client and server Unix domain socket wrappers. Subclasses keep the connected
 * socket in the abstract Socket property, and this class reads and writes through it, reports
 * connection state and raises ConnectionEvent. It also caches data about the peer process.
 * Disposal and socket teardown share one lock, and after Dispose, GetConnectionData throws
 * ObjectDisposedException.
 */
using System.Net.Sockets;
using System.Runtime.Versioning;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Common.Models;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux.UnixDomainSocket;

[SupportedOSPlatform("LINUX")]
[SupportedOSPlatform("OSX")]
internal abstract class UnixDomainSocket : ISocket
{
    private readonly ICallerInfo callerInfo;
    private readonly ILogger<UnixDomainSocket> logger;
    private readonly string id;
    /// <summary>
    /// Set when GetConnectionData receives a process ID, and cleared by InvokeConnectionEvent(true)
    /// on each new connection.
    /// </summary>
    private ProcessData? connectedProcessData;
    private volatile bool isDisposed;
    private readonly object disposeLock;

    protected abstract Socket? Socket { get; set; }

    protected UnixDomainSocket(ICallerInfo callerInfo, ILogger<UnixDomainSocket>? logger = null)
    {
        this.callerInfo = callerInfo;
        this.logger = logger ?? NullLogger<UnixDomainSocket>.Instance;
        id = Guid.NewGuid().ToString();
        disposeLock = new object();
    }

    public event EventHandler<bool>? ConnectionEvent;

    public ConnectionData GetConnectionData(ProcessData? receivedData = null)
    {
        logger.LogDebug("GetConnectionData receivedData: {receivedData}, cachedProcessData: {processData}", receivedData, connectedProcessData);
        ThrowIfDisposed();

        // Without a received process ID, the last cached process data is returned, which is null
        // until one has been received.
        if (receivedData?.processId is not { } receivedProcessId)
        {
            return new ConnectionData(GetId(), connectedProcessData, IsSocketConnected(Socket));
        }

        // Caches the peer's ID with its name from callerInfo; the third field is left null.
        connectedProcessData = new ProcessData(
            receivedProcessId,
            callerInfo.Name(receivedProcessId),
            null);

        return new ConnectionData(GetId(), connectedProcessData, IsSocketConnected(Socket));
    }

    public string GetId() => id;

    /// <summary>
    /// Returns the bytes received, or 0 when Socket is null or any error other than cancellation
    /// occurs. An offset or count outside the buffer also gives 0, because AsMemory throws inside
    /// the try. A stream receive likewise returns 0 once the peer closes.
    /// </summary>
    public async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken = default)
    {
        try
        {
            if (Socket is not { } udsSocket)
            {
                logger.LogDebug("Socket is null while trying to read for id: {Id}", id);
                return 0;
            }

            return await udsSocket.ReceiveAsync(buffer.AsMemory(offset, count), SocketFlags.None, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException ex)
        {
            logger.LogDebug(ex, "Read operation was canceled");
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cannot read socket");
        }

        return 0;
    }

    /// <summary>
    /// Returns true once SendAsync completes, and false when Socket is null or any non-cancellation
    /// error occurs; cancellation propagates.
    /// </summary>
    public async Task<bool> WriteAsync(byte[] msg, int offset, int count, CancellationToken cancellationToken = default)
    {
        try
        {
            if (Socket is not { } udsSocket)
            {
                logger.LogDebug("Socket is null while trying to write for id: {Id}", id);
                return false;
            }

            await udsSocket.SendAsync(msg.AsMemory(offset, count), SocketFlags.None, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (OperationCanceledException ex)
        {
            logger.LogDebug(ex, "Write operation was cancelled");
            throw;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Cannot write to socket");
        }

        return false;
    }

    /// <summary>
    /// A new connection clears the cached process data, so data about an earlier peer is not
    /// reported for the new one.
    /// </summary>
    protected void InvokeConnectionEvent(bool isConnected)
    {
        if (isConnected)
        {
            connectedProcessData = null;
        }

        ConnectionEvent?.Invoke(this, isConnected);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// DisposeSocket takes the same lock, and C# locks are re-entrant, so the nested call does not
    /// block. A second Dispose returns early.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        lock (disposeLock)
        {
            logger.LogDebug("Dispose disposing: {disposing}", disposing);

            if (isDisposed)
            {
                return;
            }

            DisposeSocket();
            isDisposed = true;
        }
    }

    protected void DisposeSocket()
    {
        lock (disposeLock)
        {
            if (Socket == null)
            {
                return;
            }

            try
            {
                // Shutdown is only tried on a connected socket, and its failures are logged
                // because Dispose below still closes it.
                if (Socket.Connected)
                {
                    Socket.Shutdown(SocketShutdown.Both);
                }
            }
            catch (SocketException ex)
            {
                logger.LogDebug(ex, "Socket shutdown failed (likely already closed)");
            }
            catch (ObjectDisposedException ex)
            {
                logger.LogDebug(ex, "Socket already disposed");
            }

            Socket.Dispose();
            // Clearing the property makes ReadAsync, WriteAsync and IsSocketConnected treat the
            // connection as gone.
            Socket = null;
        }
    }

    private void ThrowIfDisposed()
    {
        lock (disposeLock)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(UnixDomainSocket));
            }
        }
    }

    /// <summary>
    /// Poll with a 1 microsecond timeout reports readable both when data waits and when the peer
    /// has closed, and Available separates the two. An idle open socket gives Poll false, so the
    /// result is true. A closed peer gives Poll true and Available 0, so false. Waiting data gives
    /// Poll true and Available above 0, so true.
    /// </summary>
    private bool IsSocketConnected(Socket? socket)
    {
        if (socket == null)
        {
            return false;
        }

        try
        {
            return !socket.Poll(1, SelectMode.SelectRead) || socket.Available != 0;
        }
        catch (Exception ex)
        {
            logger.LogDebug(ex, "Socket connection check failed (likely already closed)");
            return false;
        }
    }
}
