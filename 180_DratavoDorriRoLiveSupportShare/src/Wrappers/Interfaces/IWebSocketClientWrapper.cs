/*
 * Client-side socket wrapper that sets up and opens a connection. The sub-protocol, keep-alive
 * interval and certificate validation callback can be passed to StartSocket or set through the
 * separate modifiers. ConnectAsync takes the URI as a string.
 */
using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Share.Wrappers.Interfaces
{
    public interface IWebSocketClientWrapper : ISocketWrapper
    {
        /// <summary>
        /// Every StartSocket parameter defaults to null, so each one is optional.
        /// </summary>
        void StartSocket(string subProtocol = null, TimeSpan? timeSpan = null, RemoteCertificateValidationCallback certificateValidationCallback = null);
        Task ConnectAsync(string uri, CancellationToken? cancellationToken = default);
        void AddRemoteCertificateValidationCallBack(RemoteCertificateValidationCallback callback);
        void ModifyKeepAliveInterval(TimeSpan timeSpan);
        void AddSubProtocol(string subProtocol);
        Task Close();
    }
}
