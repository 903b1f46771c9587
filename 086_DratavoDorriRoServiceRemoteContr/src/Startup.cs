using System;
using System.Collections.Generic;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.RemoteControl.Database;
using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;
using Dratavo.DorriRo.Service.RemoteControl.Providers;
using Unity;

namespace Dratavo.DorriRo.Service.RemoteControl.RestApi
{
    /// <summary>
    /// The remote control service: its settings, sessions and attachment downloads, and the
    /// viewers' WebSockets, which the remote control server (started with the service) takes.
    /// </summary>
    public class Startup : ServiceStartup
    {
        public const string ServiceName = "remotecontrol";

        public const string ConnectionStringName = "RemoteControlDatabaseConnection";

        public override string ConfigSectionName => ServiceName;

        public override bool UseDependencyResolver => true;

        public override IEnumerable<string> ConnectionStringNames => new[] { ConnectionStringName };

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            container.RegisterFactory<IRcSessionDataProvider>(c => new SqlRcSessionDataProvider(
                c.Resolve<IConfigurationManager>().GetConnectionString(ConnectionStringName),
                c.Resolve<IReadOnlyHostProvider>().CurrentHost.HostPublicId), FactoryLifetime.Singleton);
            container.RegisterType<IRemoteControlSessionProvider, RemoteControlSessionProvider>();
            container.RegisterSingleton<IRemoteControlServerService, RemoteControlService>();
            // The standalone remote control activity is read on first use, under a token of its own.
            container.RegisterFactory<Lazy<int?>>(c => new Lazy<int?>(() =>
            {
                var activityService = c.Resolve<IActivityService>();
                var identity = new ClaimsIdentity(new[] { new Claim("Service", "Activity"), new Claim("UserId", Guid.Empty.ToString()) });
                activityService.Connection.ApplyToken(c.Resolve<ITokenGenerator>().GenerateHelpDeskToken(identity));
                return activityService.GetStandaloneRCActivity().Result?.ActivityId;
            }));
        }

        protected override void ConfigurePostAuthenticationMiddleware(IApplicationBuilder appBuilder)
        {
            base.ConfigurePostAuthenticationMiddleware(appBuilder);
            appBuilder.UseWebSockets();
        }

        protected override void PostConfiguration(IApplicationBuilder appBuilder)
        {
            base.PostConfiguration(appBuilder);
            Container.Resolve<IRemoteControlServerService>().Start();
        }
    }
}
