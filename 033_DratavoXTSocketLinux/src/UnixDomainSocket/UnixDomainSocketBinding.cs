/*
 * Owns a producer's listening socket. Bind creates a Unix domain socket bound to the program's
 * path under /tmp. CreateServerSocket then hands that listener to a new server socket from the
 * injected factory, and Unbind closes it. Bind, CreateServerSocket, Unbind and Dispose share one
 * lock. Before Bind or after Unbind, CreateServerSocket returns null.
 */
using System.Net.Sockets;
using System.Runtime.Versioning;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Common.Error.Base;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;
using Dratavo.XTSocket.Linux.UnixDomainSocket.Interfaces;

namespace Dratavo.XTSocket.Linux.UnixDomainSocket;

[SupportedOSPlatform("LINUX")]
[SupportedOSPlatform("OSX")]
internal class UnixDomainSocketBinding : ISocketBinding
{
    private readonly Func<IUdsServerSocket> createUdsServerSocket;
    private Socket? listener;
    private volatile bool isDisposed;
    private readonly object lockObj;

    public UnixDomainSocketBinding(Func<IUdsServerSocket> createUdsServerSocket)
    {
        this.createUdsServerSocket = createUdsServerSocket;
        lockObj = new object();
    }

    public void Bind(string programId)
    {
        lock (lockObj)
        {
            ThrowIfDisposed();
            var socketPath = PathUtil.GetSocketPath(programId);

            // Any existing file at the path, including one left by an earlier process, makes Bind
            // throw AddressInUseException.
            if (File.Exists(socketPath))
            {
                throw new AddressInUseException(programId, XTSStatus.XTS_STATUS_ADDR_IN_USE);
            }

            var tempListener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
            // The listener field is set only after Bind succeeds; on failure the new socket is
            // disposed and the exception rethrown.
            TryBinding(tempListener, socketPath);
        }
    }

    public IServerSocket? CreateServerSocket()
    {
        ThrowIfDisposed();
        lock (lockObj)
        {
            if (listener == null)
            {
                return null;
            }

            // Each call yields a new server socket that shares this one listener.
            var udsServerSocket = createUdsServerSocket();
            udsServerSocket.SetSocket(listener);
            return udsServerSocket;
        }
    }

    public void Unbind()
    {
        lock (lockObj)
        {
            listener?.Close();
            listener?.Dispose();
            listener = null;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        lock (lockObj)
        {
            if (isDisposed)
            {
                return;
            }

            // Unbind takes the same lock again, which works because C# locks are re-entrant.
            Unbind();

            isDisposed = true;
        }
    }

    private void ThrowIfDisposed()
    {
        lock (lockObj)
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(nameof(UnixDomainSocketBinding));
            }
        }
    }

    private void TryBinding(Socket socket, string socketPath)
    {
        try
        {
            socket.Bind(new UnixDomainSocketEndPoint(socketPath));
            listener = socket;
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }
}
