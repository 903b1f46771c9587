/*
 * Registers the device service's database providers, device providers, configuration factory and
 * service implementation in a Unity container. The three database providers share one connection
 * string. A named string factory, "MobiControlUri", returns a URI from the memory cache. On a
 * cache miss it fetches the URI from the account service using a help-desk token. The
 * DeviceServiceConfig factory uses that URI together with the MobiControl version of the default
 * connection. The device watcher service is resolved as a client created by the service client
 * factory.
 */
using System;
using System.Security.Claims;
using Microsoft.Extensions.Caching.Memory;
using Dratavo.DorriRo.Framework.Caching.Implementation;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using Dratavo.DorriRo.Service.Device.RestApi.Providers;
using Dratavo.DorriRo.Service.Device.RestApi.Services;
using Unity;
using Unity.Injection;

namespace Dratavo.DorriRo.Service.Device.RestApi
{
    /// <summary>
    ///     Extension methods to configure Dependency Injection.
    /// </summary>
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        ///     The service name
        /// </summary>
        public const string ServiceName = "device";

        /// <summary>
        ///     Registers the types for the service.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <returns>The container.</returns>
        public static IUnityContainer AddDeviceService(this IUnityContainer container)
        {
            // Read once, when the registrations are made, from ConfigurationManager.Default rather
            // than from the container.
            var connectionString = ConfigurationManager.Default.GetConnectionString("DeviceDatabaseConnection");
            container.RegisterType<IDeviceDataProvider, DeviceDataProvider>(
                new InjectionConstructor(connectionString));

            container.RegisterType<IUnmanagedDeviceDataProvider, UnmanagedDeviceDataProvider>(
                new InjectionConstructor(connectionString));

            container.RegisterType<IModelSpecsDataProvider, ModelSpecsDataProvider>(
                new InjectionConstructor(connectionString));

            // The factory runs on every resolve of the named string. Only a cache miss triggers
            // the account-service call.
            container.RegisterFactory<string>("MobiControlUri", c =>
            {
                var cacheStorage = c.Resolve<IMemoryCache>();
                var uri = cacheStorage.Get("McUriCache") as string;

                // Reached on the first resolve, and again once the one-day entry has expired or
                // the key has been removed.
                if (uri == null)
                {
                    var claims = c.Resolve<ClaimsIdentity>();
                    var tokenGenerator = c.Resolve<ITokenGenerator>();
                    var token = tokenGenerator.GenerateHelpDeskToken(claims);
                    var accountService = c.Resolve<IAccountService>();
                    ((IBasicConnection)accountService).Connection.ApplyToken(token);
                    // Blocks the resolving thread until the account service answers.
                    var result = accountService.GetMobiControlUri().Result;
                    uri = result.Uri;
                    // The entry expires one day after it is stored, after which the next resolve
                    // fetches the URI again.
                    cacheStorage.Set("McUriCache", uri,
                        TimeSpan.FromDays(1));
                }

                return uri;
            });

            // Uses the same key string as the factory above, so the two must be changed together.
            container.AddCacheCleanerForKey("McUriCache");

            // Builds a new config object on each resolve, and each build repeats the version
            // lookup and the MobiControlUri resolve.
            container.RegisterFactory<DeviceServiceConfig>(c =>
            {
                var deviceServiceConfig = c.Resolve<IConfigurationProvider>().ReadConfiguration<DeviceServiceConfig>();
                var mcVersionService = c.Resolve<IMobiControlInfoService>();
                var mcClientProvider = c.Resolve<IMobiControlClientProvider>();
                // The version is taken from the default MobiControl connection only.
                deviceServiceConfig.McVersion = mcVersionService.GetVersion(mcClientProvider.GetDefaultConnectionId()).ToString();
                deviceServiceConfig.DeviceDetailsBaseUrl = c.Resolve<string>("MobiControlUri");
                return deviceServiceConfig;
            });

            container.RegisterType<IUnmanagedDeviceProvider, UnmanagedDeviceProvider>();
            container.RegisterType<IDeviceProvider, DeviceProvider>();

            AddDeviceWatcherServiceFactory(container);

            container.RegisterType<IXSightDeviceService, DorriRoDeviceService>();

            return container;
        }

        private static void AddDeviceWatcherServiceFactory(IUnityContainer container)
        {
            // Supplies IDeviceWatcherService as a client made by IServiceClientFactory, not as a
            // local implementation.
            container.RegisterFactory<Service.Contracts.DeviceWatcher.IDeviceWatcherService>(_ =>
            {
                var serviceClientFactory = container.Resolve<IServiceClientFactory>();
                return serviceClientFactory.CreateServiceClient<Service.Contracts.DeviceWatcher.IDeviceWatcherService>();
            });
        }
    }
}
