using System.Security.Claims;
using System.Security.Principal;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.IdentityServer4;
using Dratavo.IdentityServer4.Hosting;
using Dratavo.IdentityServer4.Services;
using Dratavo.IdentityServer4.Stores;
using Dratavo.IdentityServer4.Validation;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Service.Account.RestApi.Authentication;
using Dratavo.DorriRo.Service.Account.RestApi.Handlers;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Unity;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Account.RestApi
{
    /// <summary>
    /// The account service: the token server (under "connect/token" of the service's path), the
    /// configuration, licence, permission and resource endpoints, and the clean-up of expired grants.
    /// </summary>
    public class Startup : ServiceStartup
    {
        public const string ServiceName = "account";

        public override string ConfigSectionName => ServiceName;

        public override bool UseDependencyResolver => true;

        public override System.Collections.Generic.IEnumerable<string> ConnectionStringNames => new[] { "AccountDatabaseConnection" };

        protected override void RegisterTypes(IUnityContainer container)
        {
            base.RegisterTypes(container);
            container.RegisterFactory<IIdentity>(c => c.Resolve<ClaimsIdentity>());
            container.RegisterFactory<System.Security.Principal.IPrincipal>(c => new ClaimsPrincipal(c.Resolve<ClaimsIdentity>()));
            container.RegisterType<ILicenseAutoUpdateHandler, LicenseAutoUpdateHandler>(new ContainerControlledLifetimeManager());
            container.RegisterFactory<IConfigDbProvider>(c => new SqlConfigDbProvider(c.Resolve<string>("SystemDatabaseConnection"),
                c.Resolve<ISettingsDataProvider>(), c.Resolve<IApiClientProvider>(), c.Resolve<IIdentity>()));
            container.RegisterType<IServiceLevelAgreementProvider, ServiceLevelAgreementProvider>();
            if (!container.IsRegistered<IPersistedGrantDataProvider>())
            {
                container.RegisterFactory<IPersistedGrantDataProvider>(c => new SqlPersistedGrantDataProvider(
                    c.Resolve<IConfigurationManager>().GetConnectionString("AccountDatabaseConnection")));
            }
        }

        public override void ConfigureServicesWithUnity(IServiceCollection services, IUnityContainer unityContainer)
        {
            base.ConfigureServicesWithUnity(services, unityContainer);
            var issuer = unityContainer.Resolve<IAudienceDictionary>()["DefaultApiClient"].Issuer;
            services.AddIdentityServer(options => options.IssuerUri = issuer);
            services.AddTransient<IClientStore, ClientStore>();
            services.AddTransient<IClaimsService, ClaimsService>();
            services.AddTransient<ISecretValidator, NoSecretValidator>();
            services.AddTransient<IEndpointRouter, EndpointRouter>();
            if (unityContainer.IsRegistered<IPersistedGrantDataProvider>())
            {
                services.AddHostedService<PersistedGrantCleanupService>();
            }
        }

        protected override void ConfigureMiddleware(IApplicationBuilder appBuilder)
        {
            base.ConfigureMiddleware(appBuilder);
            appBuilder.UseIdentityServer();
        }
    }
}
