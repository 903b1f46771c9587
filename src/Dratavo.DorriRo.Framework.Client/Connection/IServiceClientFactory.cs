using System;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// Creates REST clients of the product's services. Without a host, the client calls the
    /// service on the current host.
    /// </summary>
    public interface IServiceClientFactory
    {
        /// <summary>
        /// The hosts the clients can be addressed to.
        /// </summary>
        IReadOnlyHostProvider HostProvider { get; }

        T CreateServiceClient<T>() where T : class, IBasicConnection;

        T CreateServiceClient<T>(HostModel host) where T : class, IBasicConnection;

        IBasicConnection CreateServiceClient(Type type);

        IBasicConnection CreateServiceClient(Type type, HostModel host);

        /// <summary>
        /// A client with no calls of its own, connected to the named service on the current host.
        /// </summary>
        IBasicConnection CreateServiceClient(string serviceName);
    }
}
