using System;

using Dratavo.DorriRo.Framework.Security.Clients;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// The HTTP connection of a client: the REST API connection (settings, named end points,
    /// token, headers, cookies) and the service's base address.
    /// </summary>
    public interface IConnection : IRestApiConnection
    {
        /// <summary>
        /// The address of the service, ending with a slash; relative request URIs are resolved
        /// against it.
        /// </summary>
        Uri BaseAddress { get; }

        /// <summary>
        /// Drops the token applied to the connection, so the next call goes out with the token applied after this.
        /// </summary>
        void ResetClient();
    }
}
