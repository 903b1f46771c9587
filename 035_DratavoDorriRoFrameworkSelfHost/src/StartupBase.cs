using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.Framework.Security.Models;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// A web service that the <see cref="Host"/> starts: its section in the "services" configuration,
    /// and how it configures its services and its request pipeline.
    /// </summary>
    public abstract class StartupBase
    {
        /// <summary>
        /// Gets the name of the service's entry in the "services" section; it is also the service's name.
        /// </summary>
        public abstract string ConfigSectionName { get; }

        /// <summary>
        /// Gets or sets the service's own configuration; when set it is used instead of its entry in "services".
        /// </summary>
        public ServiceConfigSection Config { get; set; }

        /// <summary>
        /// Gets a value indicating whether the web host resolves its services through the Unity container.
        /// </summary>
        public virtual bool UseDependencyResolver => false;

        /// <summary>
        /// Gets a value indicating whether this service exposes a public API.
        /// </summary>
        public virtual bool HasPublicApi => true;

        /// <summary>
        /// Gets the REST client types whose services this service depends on, or null.
        /// </summary>
        public virtual IEnumerable<Type> RestApiTypes => null;

        /// <summary>
        /// Gets the connection strings of the databases this service uses, or null.
        /// </summary>
        public virtual IEnumerable<string> ConnectionStringNames => null;

        /// <summary>
        /// Gets the database name prefix the health checks use instead of the configured one, or null.
        /// </summary>
        public virtual string DatabasePrefixOverride => null;

        /// <summary>
        /// Configures the request pipeline.
        /// </summary>
        /// <param name="appBuilder">Application builder.</param>
        /// <param name="unityContainer">The service's container.</param>
        public abstract void Configuration(IApplicationBuilder appBuilder, IUnityContainer unityContainer);

        /// <summary>
        /// Configures the services of the web host.
        /// </summary>
        /// <param name="services">Services to configure.</param>
        /// <param name="unityContainer">The service's container.</param>
        public virtual void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
        }

        /// <summary>
        /// Runs after every service has started.
        /// </summary>
        public virtual void PostStartup()
        {
        }
    }
}
