using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Hosting.Startup;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;
using Xunit;

namespace Backend.Tests.Hosting
{
    [Collection(nameof(FeatureToggles))]
    public sealed class ContainerBootstrapperTests
    {
        /// <summary>
        /// The program's container, where the test's fakes of the database reads (and the master key that
        /// Host registers before ContainerBootstrapper runs) stay: the program's own registration of a faked
        /// type and name is skipped.
        /// </summary>
        private sealed class FakesFirstContainer : IUnityContainer
        {
            private readonly IUnityContainer inner = new UnityContainer();
            private readonly HashSet<(Type, string)> faked = new();

            public FakesFirstContainer Fake<T>(T instance, string name = null)
            {
                inner.RegisterInstance(typeof(T), name, instance, new ContainerControlledLifetimeManager());
                faked.Add((typeof(T), name));
                return this;
            }

            public IUnityContainer Parent => inner.Parent;

            public IEnumerable<IContainerRegistration> Registrations => inner.Registrations;

            public bool IsRegistered(Type type, string name) => inner.IsRegistered(type, name);

            public IUnityContainer RegisterType(Type registeredType, Type mappedToType, string name, ITypeLifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
            {
                if (!faked.Contains((registeredType ?? mappedToType, name)))
                {
                    inner.RegisterType(registeredType, mappedToType, name, lifetimeManager, injectionMembers);
                }

                return this;
            }

            public IUnityContainer RegisterInstance(Type type, string name, object instance, IInstanceLifetimeManager lifetimeManager)
            {
                if (!faked.Contains((type ?? instance.GetType(), name)))
                {
                    inner.RegisterInstance(type, name, instance, lifetimeManager);
                }

                return this;
            }

            public IUnityContainer RegisterFactory(Type type, string name, Func<IUnityContainer, Type, string, object> factory, IFactoryLifetimeManager lifetimeManager)
            {
                if (!faked.Contains((type, name)))
                {
                    inner.RegisterFactory(type, name, factory, lifetimeManager);
                }

                return this;
            }

            public object Resolve(Type type, string name, params ResolverOverride[] overrides) => inner.Resolve(type, name, overrides);

            public object BuildUp(Type type, object existing, string name, params ResolverOverride[] overrides) => inner.BuildUp(type, existing, name, overrides);

            public IUnityContainer CreateChildContainer() => inner.CreateChildContainer();

            public void Dispose() => inner.Dispose();
        }

        /// <summary>The configuration shipped beside the console program (052).</summary>
        private static IConfigurationManager ConsoleConfiguration()
        {
            var file = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppContext.BaseDirectory, "Dratavo.DorriRo.Hosting.Console.dll.config") };
            var config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
            return FakeOf.Create<IConfigurationManager>(
                ("GetSection", (_, args) => config.GetSection((string)args[0])),
                ("GetConnectionString", (_, args) => config.ConnectionStrings.ConnectionStrings[(string)args[0]]?.ConnectionString));
        }

        [Fact]
        public void The_program_container_resolves_the_service_clients_the_messenger_the_refusing_licence_and_the_health_checks()
        {
            var settings = FakeOf.Create<ISettingsDataProvider>(
                ("GetAll", (_, _) => new List<SettingsData>()),
                ("GetAllByGroupId", (_, _) => new List<SettingsData>()));
            var defaultClient = new ApiClientData { Name = "default", ClientId = "dorriro", IsDefault = true };
            // This machine, as the system database lists it: the host of the tests' "services" section.
            var thisHost = new HostData { Id = 1, Host = "127.0.0.1", Path = "/sotixsight", HostPublicId = ((ServiceConfigCollection)System.Configuration.ConfigurationManager.GetSection("services")).HostId };
            var config = ConsoleConfiguration();
            var container = new FakesFirstContainer()
                .Fake<IEncryptionManager>(EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData()))
                .Fake(config)
                .Fake(config.GetConnectionString("SystemDatabaseConnection"), "SystemDatabaseConnection")
                .Fake(config.GetConnectionString("InsightDwDatabaseConnection"), "InsightDwDatabaseConnection")
                .Fake(config.GetConnectionString("UserInfoDatabaseConnection"), "UserInfoDatabaseConnection")
                .Fake(settings, "System")
                .Fake(settings)
                .Fake(FakeOf.Create<IApiClientDataProvider>(("GetByIsDefaultAsync", (_, _) => Task.FromResult<IEnumerable<ApiClientData>>(new[] { defaultClient }))))
                .Fake(FakeOf.Create<IHostDataProviderEx>(("GetAll", (_, _) => new List<HostData> { thisHost })))
                .Fake(FakeOf.Create<IMcConnectionsDataProvider>())
                .Fake(FakeOf.Create<IMcConnectionsProvider>());

            ContainerBootstrapper.RegisterTypes(container);

            var clients = typeof(ContainerBootstrapper).Assembly.GetReferencedAssemblies().Select(System.Reflection.Assembly.Load)
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsInterface && typeof(IBasicConnection).IsAssignableFrom(type) && container.IsRegistered(type, null))
                .ToList();
            Assert.True(clients.Count > 40);
            Assert.All(clients, client => Assert.IsAssignableFrom(client, container.Resolve(client, null)));

            // As ServiceStartup does for each service: its messenger over the REST transport.
            var service = container.CreateChildContainer();
            var transport = service.Resolve<RestMessageTransport>();
            service.RegisterInstance<IMessageTransport>(transport.TransportName, transport);
            service.RegisterInstance<IMessenger>(service.Resolve<Messenger>());

            var licence = service.Resolve<ILicenseProvider>().GetLicenseDetails();
            Assert.NotEqual(LicenseStatus.Active, licence.Status);
            Assert.NotEqual(LicenseStatus.Active, service.Resolve<LicenseDetails>().Status);
            Assert.IsType<DefaultHealthCheckProvider>(service.Resolve<IHealthCheckProvider>());
        }
    }
}
