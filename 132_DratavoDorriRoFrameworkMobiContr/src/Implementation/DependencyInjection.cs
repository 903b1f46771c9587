/*
 * Wires the MobiControl integration into a Unity container. The two public entry points register
 * the SQL-backed data providers with their connection strings, then both call one private routine
 * that registers caches, REST service factories, facade services and the connections provider.
 * Most registrations here are factories, so their lambdas run only when a type is resolved, not
 * when it is registered. The user-token encryption key is the exception: it is read immediately,
 * so IEncryptionManager must already be registered before either entry point is called.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;

using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Info;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Permissions;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Properties;
using Dratavo.DorriRo.Framework.Session.Services;

using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation
{
    /// <summary>
    /// Provides extension methods to add MobiControl service dependencies to the Unity container.
    /// </summary>
    public static class DependencyInjection
    {
        /// <summary>
        /// Registers Mobicontrol services.
        /// </summary>
        /// <param name="container">The <see cref="IUnityContainer"/> the services will be added to.</param>
        /// <param name="connectionString">Defines the connection string used by MobiControl.</param>
        /// <param name="dwConnectionString">DataWarehouse connection string</param>
        public static void AddMobiControlIntegration(this IUnityContainer container, string connectionString, string dwConnectionString)
        {
            // InjectionConstructor with one string makes Unity pick the constructor that takes a
            // single string and pass it this literal value, so every resolved provider gets the
            // same connection string.
            container.RegisterType<IMcConnectionsDataProvider, McConnectionsDataProvider>(
                new InjectionConstructor(connectionString));
            container.RegisterType<IMcLicenseDataProvider, McLicenseDataProvider>(
                new InjectionConstructor(connectionString));
            // This provider uses the DataWarehouse connection string rather than the MobiControl
            // one. A null dwConnectionString fails only when the type is resolved, because its
            // constructor then throws ArgumentNullException.
            container.RegisterType<IMcDeploymentServerAddressProvider, McDeploymentServerAddressProvider>(
                new InjectionConstructor(dwConnectionString));

            ConfigureMobicontrol(container);
        }

        /// <summary>
        /// Registers Mobicontrol services.
        /// </summary>
        /// <param name="container">The <see cref="IUnityContainer"/> the services will be added to.</param>
        /// <param name="connectionStringParameter">Defines the connection string used by MobiControl.</param>
        /// <param name="dwConnectionString">DataWarehouse connection string</param>
        public static void AddMobiControlIntegration(this IUnityContainer container, ResolvedParameter<string> connectionStringParameter, ResolvedParameter<string> dwConnectionString)
        {
            // Here the connection strings are ResolvedParameter values, so Unity resolves each
            // string from the container when the provider is built instead of capturing a fixed
            // value. The string registrations must exist by the time these providers are first
            // resolved.
            container.RegisterType<IMcConnectionsDataProvider, McConnectionsDataProvider>(
                new InjectionConstructor(connectionStringParameter));
            container.RegisterType<IMcLicenseDataProvider, McLicenseDataProvider>(
                new InjectionConstructor(connectionStringParameter));
            container.RegisterType<IMcDeploymentServerAddressProvider, McDeploymentServerAddressProvider>(
                new InjectionConstructor(dwConnectionString));

            ConfigureMobicontrol(container);
        }

        private static void ConfigureMobicontrol(IUnityContainer container)
        {
            // Registers the named cache "McConns" with a 10-minute TimeSpan; the
            // IMcConnectionsProvider factory at the end of this method resolves it by that name.
            container.ConfigureCacheStorage(
                "McConns",
                TimeSpan.FromMinutes(10),
                false);

            container.RegisterFactory<IMcPublicService>(
                c =>
                {
                    var config = c.Resolve<IConfigurationManager>()
                        .GetSection<IRestApiConfigCollection>("restApis")
                        .GetConfig("mobiControlRestApi");
                    // The config lookup runs on every resolve. A null connection id makes
                    // McServiceFactory ask for the version of connection 1, while its license
                    // check still receives null.
                    return c.Resolve<IMcServiceFactory>().CreateMcPublicService(config, null);
                });
            container.RegisterFactory<IMcPrivateService>(
                c =>
                {
                    var config = c.Resolve<IConfigurationManager>()
                        .GetSection<IRestApiConfigCollection>("restApis")
                        .GetConfig("mobiControlRestApi");
                    // The private service gets the same mobiControlRestApi config and a null
                    // connection id, which McServiceFactory passes unchanged to the license check.
                    return c.Resolve<IMcServiceFactory>().CreateMcPrivateService(config, null);
                });
            container.RegisterFactory<IMcLicenseProvider>(
                c =>
                {
                    var licenseProvider = c.Resolve<IMcLicenseDataProvider>();
                    // "LicenseCache" is configured further down in this method. That order works
                    // because this lambda runs only at resolve time, after the whole method has
                    // finished.
                    var cacheStorage = c.Resolve<ICacheStorage>("LicenseCache");
                    return new McLicenseProvider(licenseProvider, cacheStorage);
                });
            container.RegisterType<IMCPermissionService, MobicontrolPermissionService>();
            container.RegisterType<IUserPrincipalService, MobicontrolFacadeService>();
            container.RegisterType<IMcRolesService, MobicontrolFacadeService>();
            container.RegisterType<IDirectoryService, MobicontrolFacadeService>();
            container.RegisterType<IMcRolesService, MobicontrolFacadeService>();
            container.RegisterType<IUserPrincipalService, MobicontrolFacadeService>();
            container.RegisterType<IMcServiceFactory, McServiceFactory>();
            container.RegisterType<IMobiControlInfoService, MobiControlInfoService>();
            // ContainerControlledLifetimeManager keeps one client provider instance per container.
            // The other type registrations here use Unity's default lifetime, which creates a new
            // instance on each resolve.
            container.RegisterType<IMobiControlClientProvider, MobiControlClientProvider>(new ContainerControlledLifetimeManager());

            // Resolved once, at registration time, and captured by the IMcConnectionsProvider
            // factory below, so every connections provider built later gets this same key value.
            var key = container.Resolve<IEncryptionManager>().GetEncryptionKey(EncryptionKeyName.UserToken);

            container.RegisterFactory<ILicenseDataProvider>(c =>
            {
                var dataProvider = c.Resolve<IMcConnectionsDataProvider>();
                var cacheStorage = c.Resolve<ICacheStorage>("LicenseCache");
                var licensePublicKey = RsaKey.CreateKey(Resources.HelpDeskLicense_PublicKey, isPublic: true);
                return new CachedLicenseDataProvider(dataProvider, cacheStorage, licensePublicKey);
            });
            container.RegisterType<IMcIntegrationProvider, McIntegrationProvider>();
            container.ConfigureCacheStorage("LicenseCache", TimeSpan.FromHours(1), false);
            container.RegisterFactory<IMcConnectionsProvider>(c =>
            {
                var dataProvider = c.Resolve<IMcConnectionsDataProvider>();
                var mcIntegrationProvider = c.Resolve<IMcIntegrationProvider>();
                var validityHelperObject = c.Resolve<ClaimsPrincipal>();
                var mcEmailConfigurationProvider = c.Resolve<ISessionService>();
                // IMessenger is optional: when it is not registered, the connections provider is
                // built with a null messenger instead of the resolve failing.
                IMessenger messenger = c.IsRegistered<IMessenger>() ? c.Resolve<IMessenger>() : null;
                var mcServiceFactory = c.Resolve<IMcServiceFactory>();
                var hostProvider = c.Resolve<IReadOnlyHostProvider>();
                var cacheStorage = c.Resolve<ICacheStorage>("McConns");
                // The name "IsSystemAdminFunc" selects one specific registered delegate with this
                // signature, which maps an identity to an asynchronous yes/no answer.
                var isUserAdminEvaluator = c.Resolve<Func<System.Security.Principal.IIdentity, Task<bool>>>("IsSystemAdminFunc");
                return new DefaultMcConnectionsProvider(
                    dataProvider,
                    mcIntegrationProvider,
                    validityHelperObject,
                    key,
                    messenger,
                    mcServiceFactory,
                    mcEmailConfigurationProvider,
                    hostProvider,
                    cacheStorage,
                    isUserAdminEvaluator);
            });
        }
    }
}
