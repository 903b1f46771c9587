/*
 * Extends the server socket contract with SetSocket, which hands over a bound listener.
 */
using System.Net.Sockets;
using Dratavo.XTSocket.Common.SocketLayer.Interfaces;

namespace Dratavo.XTSocket.Linux.UnixDomainSocket.Interfaces;

internal interface IUdsServerSocket : IServerSocket
{
    void SetSocket(Socket listenerSocket);
}
