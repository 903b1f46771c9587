/*
 * Wires the live-view services into a Unity container. The two data providers receive their
 * connection strings through InjectionConstructor. Three message processors are registered under
 * ILiveViewMessageProcessor with the names "GetMenuInfo", "GetTopics" and "GetTowerDetails" so
 * that each can be resolved by name. LiveViewSessionStorage is one container-wide instance, and
 * both session-storage interfaces resolve to it through factories. The SQL parsing configuration
 * comes from apiconfig.json, and a default one is used when loading fails.
 */
using log4net;
using System;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;
using Landanix.Contracts;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds
{
    public static class LiveViewTypeRegistration
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveViewTypeRegistration));

        public static void Register(IUnityContainer container, string liveViewConnectionString, string dataWarehouseConnectionString)
        {
            container
                .RegisterType<ILiveViewDataProvider, LiveViewDataProvider>(
                    new InjectionConstructor(liveViewConnectionString))
                .RegisterType<IDataWarehouseDataProvider, DataWarehouseDataProvider>(
                    new InjectionConstructor(dataWarehouseConnectionString))
                .RegisterType<IMobiControlLiveViewClientFactory, MobiControlLiveViewClientFactory>()
                .RegisterType<ILiveViewMessageProcessor, GetMenuInfoProcessor>("GetMenuInfo")
                .RegisterType<ILiveViewMessageProcessor, GetTopicsProcessor>("GetTopics")
                .RegisterType<ILiveViewMessageProcessor, GetTowerDetailsProcessor>("GetTowerDetails")
                .RegisterType<ILiveViewMessageHandler, LiveViewMessageHandler>()
                .RegisterType<LiveViewSessionStorage>(new ContainerControlledLifetimeManager())
                .RegisterFactory<ILiveViewSessionStorage>(s => s.Resolve<LiveViewSessionStorage>())
                .RegisterFactory<LocationService.Framework.Contracts.LiveView.ILiveViewSessionStorage>(s => s.Resolve<LiveViewSessionStorage>())
                .RegisterType<ITowerInfoService, TowerInfoService>();

            SqlParsingConfiguration parserConfiguration = null;
            try
            {
                // The path is relative, so the file is looked up from the process's current
                // working directory.
                parserConfiguration = SqlParsingConfiguration.LoadFromFileOrDefault(".\\apiconfig.json");
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed so that registration goes on with the
                // default configuration.
                Logger.Error($"Error loading Api configuration from {".\\apiconfig.json"}: {e}");
            }
            // This covers both a thrown exception and a null result from the loader.
            parserConfiguration ??= new SqlParsingConfiguration();

            container.RegisterInstance(parserConfiguration);
            container.RegisterInstance(new LiveViewApiSettings());
            container.RegisterType<IApiRequestBuilder, ApiRequestBuilder>();
            container.RegisterType<ILocToAddressService, LocToAddressService>();
            container.RegisterType<IApiQueryParser, ApiQueryParser>();
            // LiveViewService is given a container-controlled lifetime before the two interface
            // mappings below point to it.
            container.RegisterType<LiveViewService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ILiveViewXdsService, LiveViewService>();
            container.RegisterType<ILiveViewService, LiveViewService>();
        }
    }
}
