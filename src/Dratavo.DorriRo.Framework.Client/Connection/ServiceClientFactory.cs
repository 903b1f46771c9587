using System;
using System.Globalization;
using System.Reflection;

using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// Addresses a service by the host's name and the scheme, port and first end point of the
    /// service's entry in the "services" section, and builds the client interface over that
    /// connection.
    /// </summary>
    public class ServiceClientFactory : IServiceClientFactory
    {
        public ServiceClientFactory(IConfigurationManager configurationManager, IReadOnlyHostProvider hostProvider)
        {
            ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            HostProvider = hostProvider ?? throw new ArgumentNullException(nameof(hostProvider));
        }

        /// <summary>
        /// Addresses the services on this machine, for a process that has no host list.
        /// </summary>
        public ServiceClientFactory(IConfigurationManager configurationManager)
        {
            ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
        }

        public IReadOnlyHostProvider HostProvider { get; }

        private IConfigurationManager ConfigurationManager { get; }

        public T CreateServiceClient<T>() where T : class, IBasicConnection
        {
            return (T)CreateServiceClient(typeof(T));
        }

        public T CreateServiceClient<T>(HostModel host) where T : class, IBasicConnection
        {
            return (T)CreateServiceClient(typeof(T), host);
        }

        public IBasicConnection CreateServiceClient(Type type)
        {
            return CreateServiceClient(type, HostProvider?.CurrentHost ?? new HostModel { Host = "localhost" });
        }

        public IBasicConnection CreateServiceClient(Type type, HostModel host)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            var serviceClient = type.GetCustomAttribute<ServiceClientAttribute>();
            if (!type.IsInterface || serviceClient == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "{0} is not a service client interface with a ServiceClient attribute", type.FullName));
            }

            var client = (ServiceClientProxy)DispatchProxy.Create(type, typeof(ServiceClientProxy));
            client.Connection = CreateConnection(serviceClient.ServiceName, host);
            return (IBasicConnection)client;
        }

        public IBasicConnection CreateServiceClient(string serviceName)
        {
            return new BasicConnection(CreateConnection(serviceName, HostProvider.CurrentHost));
        }

        private RestConnection CreateConnection(string serviceName, HostModel host)
        {
            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            var service = ConfigurationManager.GetSection<ServiceConfigCollection>("services")?.GetConfig(serviceName)
                ?? throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Service {0} is not configured", serviceName));
            // EndPoint may list several end points; the first one is used. For example https,
            // node1, 443 and "dorriro/ticket" give https://node1/dorriro/ticket/.
            var endPoint = service.EndPoint.Split(',')[0].Trim().Trim('/');
            return new RestConnection(new UriBuilder(service.Scheme, host.Host, service.Port, endPoint + "/").Uri, serviceName);
        }
    }
}
