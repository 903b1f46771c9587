using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Backend.Tests.SelfHost;
using Backend.Tests.Tickets;
using Dratavo.Data.SqlClient;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.SelfHost.Providers;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Insight;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.ScheduledJobs;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Providers;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;
using ClientConnection = Dratavo.DorriRo.Framework.Client.Connection.IConnection;
using Backend.Tests.RestApi;

namespace Backend.Tests.Insight;

/// <summary>
/// The device-analysis API's controllers (047) in a test server over the Lib services (122, its own DI),
/// with the Insight database faked; the signed-in user is the tickets test user.
/// </summary>
public sealed class DeviceAnalysisApiTests
{
    private readonly FakeInsightDatabase _database = new();

    private async Task<(IHost Host, HttpClient Client)> StartAsync(bool allowed = true, BatchImportJobResultModel batchResult = null, IMcPublicService mcClient = null, string mcToken = null)
    {
        var container = new UnityContainer();
        Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.DependencyInjection.ConfigureServices(container);
        container.RegisterInstance<IDatabase>(_database);
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(("IsUserAllowed", (_, _) => Task.FromResult(allowed))));
        container.RegisterInstance(FakeOf.Create<IXSightRoleService>());
        container.RegisterInstance(FakeOf.Create<IMessenger>());
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>());
        container.RegisterInstance(FakeOf.Create<ISessionService>(("GetMobicontrolAccessTokenByConnectionId", (_, _) => Task.FromResult(mcToken))));
        container.RegisterInstance(FakeOf.Create<IMobiControlClientProvider>(("GetMcPublicServiceClient", (_, _) => Task.FromResult(mcClient))));
        container.RegisterInstance(FakeOf.Create<IBatchImportService>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.CommConnections.LandanixClient.ILandanixServiceClient>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.Core.Configuration.IConfigurationManager>());
        container.RegisterInstance(FakeOf.Create<IBatchImportDataProvider>(("GetBatchResult", (_, _) => batchResult)));
        container.RegisterInstance(FakeOf.Create<IAccountService>(("get_Connection", (_, _) => FakeOf.Create<ClientConnection>())));
        container.RegisterInstance(FakeOf.Create<IMasterServiceProvider>());
        container.RegisterInstance(FakeOf.Create<ISyncService>());

        var host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddHttpContextAccessor();
                    services.AddTestAuthentication(TestAuthenticationHandler.WorkflowServiceUser);
                    services.AddAuthorization();
                    services.AddControllers().AddApplicationPart(typeof(ProfileController).Assembly).AddNewtonsoftJson();
                })
                .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await host.StartAsync();
        return (host, host.GetTestClient());
    }

    private async Task<string> GetAsync(string path)
    {
        var (host, client) = await StartAsync();
        using (host)
        {
            var response = await client.GetAsync(path);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }
    }

    [Fact]
    public async Task Profiles_AreTheUsersProfilesOfTheType()
    {
        _database.Scalars["conf_GetProfilesV2"] = """[{"id":4,"name":"Stores"}]""";

        var body = await GetAsync("/profiles/2");

        Assert.Contains("\"name\":\"Stores\"", body);
        var (name, parameters) = Assert.Single(_database.Calls);
        Assert.Equal("conf_GetProfilesV2", name);
        Assert.Equal(TestAuthenticationHandler.UserId, parameters["userId"]);
        Assert.Equal(2, parameters["profileTypeId"]);
        Assert.Equal(false, parameters["isAdmin"]);
    }

    [Fact]
    public async Task Watchlists_WhenTheDatabaseHasNone_AreAnEmptyList()
    {
        var body = await GetAsync("/watchlist/config");

        Assert.Equal("[]", body);
        Assert.Equal("wl_GetWatchLists", Assert.Single(_database.Calls).Name);
    }

    [Fact]
    public async Task WatchlistData_CarriesTheServerTiming()
    {
        var (host, client) = await StartAsync();
        using (host)
        {
            var response = await client.GetAsync("/watchlist/data?watchlistId=3");

            Assert.Equal("{}", await response.Content.ReadAsStringAsync());
            Assert.StartsWith("total;dur=", Assert.Single(response.Headers.GetValues("Server-Timing")));
            Assert.True(response.Headers.Contains("x-date-created"));
        }
    }

    [Fact]
    public async Task BatchImportResult_IsTheLastRunOfTheImport()
    {
        var end = new DateTime(2026, 12, 1, 3, 0, 0);
        var (host, client) = await StartAsync(batchResult: new BatchImportJobResultModel { BatchCookAllEndTime = end });
        using (host)
        {
            var body = await client.GetStringAsync("/batchimport/result");

            Assert.Contains("2026-12-01T03:00:00", body);
        }
    }

    [Fact]
    public async Task BatchImportResult_WithoutTheOiPermission_IsForbidden()
    {
        var (host, client) = await StartAsync(allowed: false);
        using (host)
        {
            var response = await client.GetAsync("/batchimport/result");

            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        }
    }

    [Fact]
    public async Task UtilizationWalls_AreReadFromTheDatabase()
    {
        _database.Scalars["ps_GetWallsSrc"] = """[{"wallId":1}]""";

        var body = await GetAsync("/utilization/walls");

        Assert.Contains("wallId", body);
        Assert.Equal("ps_GetWallsSrc", Assert.Single(_database.Calls).Name);
    }

    [Fact]
    public async Task IpMappings_AreTheStoredPrivateMap()
    {
        var body = await GetAsync("/ip/mappings");

        Assert.Equal("[]", body);
        Assert.Equal("xds_GetIP4PrivateMap", Assert.Single(_database.Calls).Name);
    }

    [Fact]
    public async Task IpMappings_KeepStoredTextThatReadsLikeAnEntity()
    {
        _database.Scalars["xds_GetIP4PrivateMap"] = "<A>[{&quot;name&quot;:&quot;Lab &amp;lt;2&amp;gt;&quot;}]</A>";

        var body = await GetAsync("/ip/mappings");

        Assert.Equal("""[{"name":"Lab &lt;2&gt;"}]""", body);
    }

    [Fact]
    public async Task DeviceCustomAttributes_AreAlsoStoredForTheDevice()
    {
        var mcClient = FakeOf.Create<IMcPublicService>(("get_Connection", (_, _) => FakeOf.Create<ClientConnection>()));
        var (host, client) = await StartAsync(mcClient: mcClient, mcToken: "token");
        using (host)
        {
            var response = await client.PutAsync("/profiles/1/devices/dev-1/customAttributes", new StringContent("""{"Site":"North"}""", Encoding.UTF8, "application/json"));

            Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
            var (name, parameters) = Assert.Single(_database.Calls);
            Assert.Equal("conf_SetCustomAttributes", name);
            Assert.Equal("dev-1", parameters["mcDeviceId"]);
            Assert.Equal("""{"Site":"North"}""", parameters["attributes"]);
        }
    }
}
