using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Caching.Implementation.Services;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Database.Interface;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Microsoft.Extensions.Caching.Memory;
using Xunit;

namespace Backend.Tests.MobiControl
{
    public class MobiControlClientProviderTests
    {
        private static IMessage<int> Change(string name, int connectionId) =>
            FakeOf.Create<IMessage<int>>(("get_Name", (_, _) => name), ("get_TypedContent", (_, _) => connectionId));

        [Fact]
        public async Task GetAllMConnections_FollowsConnectionsCreatedAndDeletedAfterTheListWasCached()
        {
            var stored = new List<McConnectionsData>
            {
                new McConnectionsData { Id = 1, ConnectionName = "Main", AccessUrl = "https://mc1.example/MobiControl" }
            };
            var data = FakeOf.Create<IMcConnectionsDataProvider>(
                ("GetAll", (_, _) => stored.ToList()),
                ("GetAsync", (_, args) => Task.FromResult(stored.FirstOrDefault(c => c.Id == (int?)args[0]))));
            var provider = new MobiControlClientProvider(new McConnectionsCacheConfiguration(), FakeOf.Create<ISettingsDataProvider>(), data,
                FakeOf.Create<IReadOnlyHostProvider>(), FakeOf.Create<IMcServiceFactory>(), new MemoryCache(new MemoryCacheOptions()),
                FakeOf.Create<IEncryptionManager>(), FakeOf.Create<IMcDeploymentServerAddressProvider>());

            Assert.Equal(new[] { 1 }, (await provider.GetAllMConnections()).Select(c => c.Id));

            stored.Add(new McConnectionsData { Id = 2, ConnectionName = "Second", AccessUrl = "https://mc2.example/MobiControl" });
            provider.HandleMcConnectionChange(Change("McConnection.Created", 2));
            Assert.Equal(new[] { 1, 2 }, (await provider.GetAllMConnections()).Select(c => c.Id));

            stored.RemoveAt(0);
            provider.HandleMcConnectionChange(Change("McConnection.Deleted", 1));
            Assert.Equal(new[] { 2 }, (await provider.GetAllMConnections()).Select(c => c.Id));
        }

        [Fact]
        public async Task UpdateMcConnectionName_ByAUserWhoIsNoAdmin_IsRefusedAndStoresNothing()
        {
            var written = false;
            var data = FakeOf.Create<IMcConnectionsDataProvider>(
                ("GetByIsDefault", (_, _) => new List<McConnectionsData> { new McConnectionsData { Id = 1, IsDefault = true } }),
                ("GetByConnectionNameAsync", (_, _) => Task.FromResult(Enumerable.Empty<McConnectionsData>())),
                ("GetAsync", (_, _) => Task.FromResult(new McConnectionsData { Id = 2, ConnectionName = "Second" })),
                ("UpdateAsync", (_, _) => { written = true; return Task.FromResult(1); }));
            var provider = new DefaultMcConnectionsProvider(data, FakeOf.Create<IMcIntegrationProvider>(), new ClaimsPrincipal(new ClaimsIdentity()),
                FakeOf.Create<IEncryptionKey>(), null, FakeOf.Create<IMcServiceFactory>(), FakeOf.Create<ISessionService>(), FakeOf.Create<IReadOnlyHostProvider>(),
                new MemoryCacheStorage(TimeSpan.FromHours(1), false), _ => Task.FromResult(false));

            await Assert.ThrowsAsync<NotFoundException>(() => provider.UpdateMcConnectionNameAsync(2, new MCIntegrateConfiguration { MCConnectionName = "Renamed" }, Guid.NewGuid()));
            Assert.False(written);
        }

        [Fact]
        public async Task GetAllAsync_BeforeAnyConnectionIsStored_IsEmpty()
        {
            var data = FakeOf.Create<IMcConnectionsDataProvider>(
                ("GetByIsDefault", (_, _) => new List<McConnectionsData>()),
                ("GetAllAsync", (_, _) => Task.FromResult(Enumerable.Empty<McConnectionsData>())));
            var provider = new DefaultMcConnectionsProvider(data, FakeOf.Create<IMcIntegrationProvider>(), new ClaimsPrincipal(new ClaimsIdentity()),
                FakeOf.Create<IEncryptionKey>(), null, FakeOf.Create<IMcServiceFactory>(), FakeOf.Create<ISessionService>(), FakeOf.Create<IReadOnlyHostProvider>(),
                new MemoryCacheStorage(TimeSpan.FromHours(1), false), _ => Task.FromResult(true));

            Assert.Empty(await provider.GetAllAsync());
        }
    }
}
