using System;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// Names the hosted service (its entry in the "services" section) whose REST API a service
    /// client interface calls. The interface's calls are mapped by its Dratavo.Api.Metadata
    /// attributes: RoutePrefix, Route, the Http verb attributes and FromBody.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = false)]
    public sealed class ServiceClientAttribute : Attribute
    {
        public ServiceClientAttribute(string serviceName)
        {
            ServiceName = serviceName ?? throw new ArgumentNullException(nameof(serviceName));
        }

        public string ServiceName { get; }
    }
}
