using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.Framework.Security.Models;
using Unity;

namespace Dratavo.DorriRo.Framework.SelfHost
{
    /// <summary>
    /// The system service: it manages the other services, so its container holds the <see cref="IHost"/>,
    /// and it cannot itself be started or stopped through service management.
    /// </summary>
    public class SystemServiceHost : ServiceHost
    {
        public SystemServiceHost(string name, StartupBase startup, ServiceConfigSection serviceConfig, Func<IEnumerable<string>, IUnityContainer, Action<IApplicationBuilder>, Action<IServiceCollection>, IDisposable> startWebApp, IHost host)
            : base(name, startup, serviceConfig, startWebApp, false)
        {
            Host = host ?? throw new ArgumentNullException(nameof(host));
        }

        private IHost Host { get; }

        protected override IUnityContainer CreateContainer(IUnityContainer hostContainer)
        {
            var container = base.CreateContainer(hostContainer);
            container.RegisterInstance<IHost>(Host);
            return container;
        }
    }
}
