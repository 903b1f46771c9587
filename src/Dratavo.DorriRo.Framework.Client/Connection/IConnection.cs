using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// The HTTP connection of a service client: the service's base address and the bearer token
    /// sent with each request.
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// The address of the service, ending with a slash; relative request URIs are resolved
        /// against it.
        /// </summary>
        Uri BaseAddress { get; }

        string Token { get; }

        bool HasToken { get; }

        /// <summary>
        /// Sends the token as the bearer token of every later request.
        /// </summary>
        void ApplyToken(string token);

        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
