using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Backend.Tests.SelfHost;
using Backend.Tests.Tickets;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.Controllers;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.LiveViewApi;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.SqlParser;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;
using Backend.Tests.RestApi;

namespace Backend.Tests.Insight;

/// <summary>
/// The live view (165): its API query parser over the SQL tokenizer stand-in, and the query route of its controller.
/// </summary>
public sealed class LiveViewTests
{
    private static ParsedApiQuery Parse(string query) => new ApiQueryParser(new SqlParsingConfiguration()).Parse(query);

    [Fact]
    public void DeviceQuery_ParsesIntoDevicesFiltersAndTimeWindow()
    {
        var query = Parse("SELECT dNm FROM deviceId IN ('dev-1', \"dev-2\") WHERE relTime = '(-60, 0)'");

        Assert.Equal(ParsedQueryKind.DeviceTopics, query.Kind);
        Assert.Equal(["DeviceName"], query.Select);
        Assert.Equal(["dev-1", "dev-2"], query.DeviceIds);
        Assert.Equal([-60, 0], query.RelTime);
    }

    [Fact]
    public void DeviceQuery_WithoutTimeWindow_IsRejected()
    {
        var error = Assert.Throws<ArgumentException>(() => Parse("SELECT dNm FROM deviceId = 'dev-1'"));

        Assert.Contains("relative time", error.Message);
    }

    [Fact]
    public void TopicQuery_ReadsTopicMetadata()
    {
        var query = Parse("SELECT * FROM topics WHERE tId IN (3, 7)");

        Assert.Equal(ParsedQueryKind.TopicMetadata, query.Kind);
        Assert.Equal([3, 7], query.TopicIds);
    }

    internal static async Task<IHost> StartAsync(ILiveViewService service)
    {
        var host = new HostBuilder()
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddSingleton(service);
                    services.AddTestAuthentication(TestAuthenticationHandler.WorkflowServiceUser);
                    services.AddAuthorization();
                    services.AddControllers().AddApplicationPart(typeof(LiveViewController).Assembly);
                })
                .Configure(app => app.UseWebSockets().UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await host.StartAsync();
        return host;
    }

    [Fact]
    public async Task QueryRoute_HandsTheQueryToTheServiceAndAnswersItsResult()
    {
        string received = null;
        var service = FakeOf.Create<ILiveViewService>(("ApiQuery", (_, args) =>
        {
            received = (string)args[0];
            return Task.FromResult("{\"devLst\":[]}");
        }));
        using var host = await StartAsync(service);

        var response = await host.GetTestClient().PostAsJsonAsync("/liveview", new { query = "SELECT dNm FROM topics WHERE tId = 3" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("SELECT dNm FROM topics WHERE tId = 3", received);
        Assert.Contains("devLst", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task QueryRoute_WithAnIncompleteWaitingTime_IsABadRequest()
    {
        using var host = await StartAsync(FakeOf.Create<ILiveViewService>());

        var response = await host.GetTestClient().PostAsJsonAsync("/liveview", new { query = "SELECT dNm FROM topics", waitingTimes = new { XDS_wait = 5 } });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("LANDANIX_wait", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task QueryRoute_WhenTheServiceFails_AnswersWithoutTheErrorText()
    {
        var service = FakeOf.Create<ILiveViewService>(("ApiQuery", (_, _) => Task.FromException<string>(new IOException("Cannot open database InsightLv on 127.0.0.1"))));
        using var host = await StartAsync(service);

        var response = await host.GetTestClient().PostAsJsonAsync("/liveview", new { query = "SELECT dNm FROM topics WHERE tId = 3" });

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.DoesNotContain("InsightLv", await response.Content.ReadAsStringAsync());
    }
}
