using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.Share.Wrappers.Interfaces
{
    public interface IWebSocketClientWrapper : ISocketWrapper
    {
        /// <summary>
        ///     A wrapper around the Websocket Start function
        ///     Initializes a new instance of the WebSocket class on the client side and associated parameters.
        /// </summary>
        void StartSocket(string subProtocol = null, TimeSpan? timeSpan = null, RemoteCertificateValidationCallback certificateValidationCallback = null);

        /// <summary>
        ///     A wrapper around the Websocket COnnectAsync function
        ///     Connects to a WebSocket server as an asynchronous operation.
        /// </summary>
        Task ConnectAsync(string uri, CancellationToken? cancellationToken = null);

        /// <summary>
        ///     A wrapper around the Websocket AddRemoteCertificateValidationCallBack function
        ///     Adds remote certificate callback
        /// </summary>
        void AddRemoteCertificateValidationCallBack(RemoteCertificateValidationCallback callback);

        /// <summary>
        ///     A wrapper around the Websocket ModifyKeepAliveInterval function
        ///     modifies keepalive interval.
        /// </summary>
        void ModifyKeepAliveInterval(TimeSpan timeSpan);
        
        /// <summary>
        ///     A wrapper around the Websocket AddSubProtocol function
        ///     Adds a sub protocol .
        /// </summary>
        void AddSubProtocol(string subProtocol);
        
        /// <summary>
        ///     A wrapper around the Websocket Close function
        ///     Closes client connection of WebSocket.
        /// </summary>
        Task Close();
    }
}
