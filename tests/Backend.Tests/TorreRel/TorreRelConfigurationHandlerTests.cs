using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Backend.Tests.FrameworkClient;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.TorreRel;
using Dratavo.DorriRo.Framework.TorreRel.Implementation;
using Unity;
using Xunit;

namespace Backend.Tests.TorreRel
{
    public class TorreRelConfigurationHandlerTests
    {
        private readonly Settings settings = new();
        private readonly McConnectionModel connection = new()
        {
            IsDefault = true, AccessUrl = "https://MC.example/MobiControl/", ClientId = "client", StoreClientSecret = "secret", McVersion = new Version(24, 0, 0)
        };
        private readonly List<HostModel> hosts = new()
        {
            new HostModel { Host = "node2", Transport = "https", Port = 443, Path = "/dorriro" },
            new HostModel { Host = "dorriro.example", Transport = "https", Port = 443, Path = "/dorriro" }
        };
        private string torreRelRootUri;
        private readonly UnityContainer container = new();

        public TorreRelConfigurationHandlerTests()
        {
            var mcService = Fake<IMcPublicService>.Of(
                ("get_Connection", _ => Fake<IConnection>.Of(("ApplyToken", _ => null))),
                ("GetTorreRelRootUri", _ => Task.FromResult(torreRelRootUri)),
                // A token exchange yields the TorreRel token; the service-account request the MobiControl one.
                ("RequestToken", a => Task.FromResult(new JsonWebTokenResponse
                {
                    Token = a[0] is MobiControlTokenExchangeRequest exchange ? "torrerel-for-" + exchange.SubjectToken : "mc-principal",
                    ExpiresInSeconds = 3600
                })));

            container.RegisterInstance<IMobiControlClientProvider>(Fake<IMobiControlClientProvider>.Of(
                ("GetMConnection", _ => Task.FromResult(connection)),
                ("GetAllMConnections", _ => Task.FromResult<IEnumerable<McConnectionModel>>(new[] { connection })),
                ("GetMcPublicServiceClient", _ => Task.FromResult(mcService)),
                ("GetDefaultConnectionId", _ => 1),
                ("GetMcServiceToken", _ => Task.FromResult(new JsonWebTokenResponse { Token = "mc-service" }))));
            container.RegisterInstance<ISettingsDataProvider>(settings);
            container.RegisterInstance<IConfigurationProvider>(new DefaultConfigurationProvider(settings));
            container.RegisterInstance<IReadOnlyHostProvider>(Fake<IReadOnlyHostProvider>.Of(("GetHosts", _ => hosts)));
            container.AddTorreRelIntegration();
        }

        [Fact]
        public void AddTorreRelIntegration_RegistersOneHandlerWithItsProviders()
        {
            var handler = container.Resolve<ITorreRelConfigurationHandler>();

            Assert.Same(handler, container.Resolve<ITorreRelConfigurationHandler>());
        }

        [Theory]
        [InlineData("1", 24, true)]
        [InlineData("0", 24, false)]
        [InlineData(null, 24, false)]
        [InlineData("1", 23, false)]
        public async Task IsIntegrationEnabled_NeedsTheEnabledSettingAndMobiControl24(string enabled, int mcMajorVersion, bool expected)
        {
            settings.SetGlobalSetting("TorreRel.IsEnabled", null, enabled);
            connection.McVersion = new Version(mcMajorVersion, 0, 0);

            Assert.Equal(expected, await container.Resolve<ITorreRelConfigurationHandler>().IsIntegrationEnabled());
        }

        [Fact]
        public async Task SyncConfiguration_RegistersTheHostsWithTorreRelThenRemoveConfiguraitionRemovesThem()
        {
            using var torreRel = new LocalHttpServer(200, "{}");
            torreRelRootUri = $"\"http://127.0.0.1:{torreRel.Port}/tenant\"";
            settings.SetGlobalSetting("TorreRel.IsEnabled", null, "1");
            settings.SetGlobalSetting("ValraNix.Host", null, "dorriro.example");
            settings.SetGlobalSetting("ValraNix.Transport", null, "https");
            settings.SetGlobalSetting("ValraNix.Port", null, "443");
            settings.SetGlobalSetting("ValraNix.Path", null, "/dorriro");
            var handler = container.Resolve<ITorreRelConfigurationHandler>();

            await handler.SyncConfiguration();

            Assert.Equal(("PUT", "Bearer torrerel-for-mc-principal"), (torreRel.Method, torreRel.Authorization));
            var extension = JsonDocument.Parse(torreRel.Body).RootElement.GetProperty("applicationExtensions")[0];
            Assert.Equal("ADD", extension.GetProperty("operation").GetString());
            var details = JsonDocument.Parse(extension.GetProperty("value").GetString()).RootElement;
            Assert.Equal("https://dorriro.example/dorriro", details.GetProperty("DorriroInstance").GetString());
            Assert.Equal(new[] { "https://mc.example/mobicontrol" }, details.GetProperty("MobiControlEntityIds").EnumerateArray().Select(e => e.GetString()));
            Assert.Equal(new[] { "dorriro.example", "node2" },
                details.GetProperty("DorriRoManagementServers").EnumerateArray().Select(s => s.GetProperty("Name").GetString()));
            Assert.Equal("Configured", settings.Get("TorreRel.SyncState").Data);

            await handler.DisableIntegration();

            Assert.Equal("REMOVE", JsonDocument.Parse(torreRel.Body).RootElement.GetProperty("applicationExtensions")[0].GetProperty("operation").GetString());
            Assert.Equal("Unconfigured", settings.Get("TorreRel.SyncState").Data);
        }

        /// <summary>
        /// The global settings table: a setting keeps the text value, or else the number, as its data.
        /// </summary>
        private sealed class Settings : ISettingsDataProvider
        {
            private readonly Dictionary<string, SettingsData> rows = new();

            public void SetGlobalSetting(string settingName, int? intValue, string strValue) =>
                rows[settingName] = new SettingsData { Name = settingName, Data = strValue ?? intValue?.ToString() };

            public SettingsData Get(string name) => rows.GetValueOrDefault(name);

            public ICollection<SettingsData> GetAllByGroupId(int? groupId) => rows.Values.ToList();

            public ICollection<SettingsData> GetAll(int? groupId) => GetAllByGroupId(groupId);

            public ICollection<SettingsData> GetAll() => GetAllByGroupId(null);

            public void Delete(int groupId, string settingList) => throw new NotSupportedException();

            public void Delete(IEnumerable<string> settingList) => throw new NotSupportedException();

            public void Update(IEnumerable<SettingsData> entities) => throw new NotSupportedException();
        }
    }
}
