using Xunit;
using System.Net;
using Newtonsoft.Json.Linq;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Service.SystemManagement.Database.Interface;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;

namespace Backend.Tests.SystemManagement;

[Collection(SystemServiceCollection.Name)]
public class SystemManagementTests
{
    private readonly SystemServiceFixture _system;

    public SystemManagementTests(SystemServiceFixture system)
    {
        _system = system;
    }

    private async Task<JToken> GetAsync(string uri)
    {
        var response = await _system.Client.SendAsync(_system.AdminRequest(HttpMethod.Get, uri));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TheHostRegistersAtStartAndThePingJobPingsIt()
    {
        var registered = _system.HostData.GetAll().Single(host => host.HostPublicId == SystemServiceFixture.ThisHost);
        Assert.Equal(1, registered.Status);
        Assert.Equal("dorriro", registered.Path);

        // The ping job runs at once, then every PingIntervalInSeconds.
        for (var wait = 0; wait < 50 && !Pinged(registered.Id); wait++)
        {
            await Task.Delay(100);
        }

        Assert.True(Pinged(registered.Id));
    }

    private bool Pinged(int hostId)
    {
        lock (_system.HostData.Updates)
        {
            return _system.HostData.Updates.Any(update => update.Value.Id == hostId && update.Value.LastPingDate != null && update.IgnoreColumns == ~HostDataColumns.LastPingDate);
        }
    }

    [Fact]
    public async Task HostsListsTheRegisteredHosts()
    {
        var hosts = await GetAsync("/dorriro/system/hosts");

        Assert.Contains(hosts, host => (string)host["host"] == "other.example" && !(bool)host["isCurrent"]);
        Assert.Contains(hosts, host => (Guid)host["hostPublicId"] == SystemServiceFixture.ThisHost && (bool)host["isCurrent"]);
    }

    [Fact]
    public async Task ServicesReportsTheStatusOfTheHostedServices()
    {
        var services = await GetAsync("/dorriro/system/services");

        var system = Assert.Single(services);
        Assert.Equal("system", (string)system["serviceId"]);
        Assert.Equal("Started", (string)system["serviceStatus"]);
    }

    [Fact]
    public async Task LogsReadsTheEntriesOfALogFileThatMatchTheFilter()
    {
        var logs = await GetAsync("/dorriro/system/logs");
        var errors = await GetAsync("/dorriro/system/logs/" + SystemServiceFixture.LogName + "?filter=Level:ERROR");

        Assert.Contains(logs, log => (string)log["name"] == SystemServiceFixture.LogName);
        Assert.Equal("failed", (string)Assert.Single(errors)["Message"]);
    }

    [Fact]
    public async Task LogsCloseTheLogFileOnceRead()
    {
        var before = OpenHandles(_system.LogFile);

        await GetAsync("/dorriro/system/logs/" + SystemServiceFixture.LogName);

        Assert.Equal(before, OpenHandles(_system.LogFile));
    }

    private static int OpenHandles(string file) => new DirectoryInfo("/proc/self/fd").EnumerateFileSystemInfos().Count(fd =>
    {
        try { return fd.LinkTarget == file; } catch (IOException) { return false; }
    });

    [Fact]
    public async Task ApiClientsListsTheRegisteredClientsButTheDefaultOne()
    {
        var clients = new[]
        {
            new ApiClientData { Id = 1, Name = "Default", ClientId = "default", IsDefault = true },
            new ApiClientData { Id = 2, Name = "Reports", ClientId = "reports", AllowedGrantTypes = 1 },
        };
        var data = FakeOf.Create<IApiClientDataProvider>(("GetAllAsync", (_, _) => Task.FromResult<IEnumerable<ApiClientData>>(clients)));
        var cache = FakeOf.Create<ICacheStorage>(("GetOrCreateAsync", (_, args) => ((Delegate)args[1]).DynamicInvoke(args[0])));
        var provider = new DefaultApiClientProvider(null, data, new OAuthConfigSection(), FakeOf.Create<IMessenger>(), cache);

        var result = await new ApiClientController(provider, new OAuthConfigSection()).GetApiClientsAsync();

        var client = Assert.Single(result);
        Assert.Equal("reports", client.ClientId);
        Assert.Equal(ApiClientGrantTypes.ClientCredentials, client.AllowedGrantTypes);
    }

    [Fact]
    public async Task MessagingConfigIsReadFromTheSystemSettings()
    {
        var stored = new MessagingConfig { TransportsEnabled = false };
        var settings = FakeOf.Create<IConfigurationProvider>(("ReadConfiguration", (_, _) => stored));

        Assert.Same(stored, await new MessagingController(settings).GetMessagingConfig());
    }
}
