using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.Search.RestApi.Controllers;
using Dratavo.DorriRo.Service.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;
using Backend.Tests.RestApi;

namespace Backend.Tests.Tickets;

/// <summary>
/// The search service's "devices/{deviceId}/tickets" over a faked ticket service that knows one device.
/// </summary>
public sealed class SearchControllerTests : IAsyncLifetime
{
    private readonly List<object[]> _searches = [];

    private IHost _host;

    private HttpClient _client;

    public async Task InitializeAsync()
    {
        var container = new UnityContainer();
        container.RegisterInstance(FakeOf.Create<IXSightTicketService>(("SearchTicketsForDevice", (_, args) =>
        {
            _searches.Add(args);
            return (string)args[0] != "eMC1-dev" ? null : new SearchResult<ExtendedTicketModel>
            {
                Results = [new ExtendedTicketModel { TicketId = "12", Title = "Screen broken", Status = "open", GroupId = 1 }],
                Total = 1,
            };
        })));

        _host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddTestAuthentication(TestAuthenticationHandler.WorkflowServiceUser);
                    services.AddAuthorization();
                    services.AddControllers().AddApplicationPart(typeof(SearchController).Assembly).AddNewtonsoftJson();
                })
                .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await _host.StartAsync();
        _client = _host.GetTestClient();
    }

    public async Task DisposeAsync()
    {
        _client.Dispose();
        await _host.StopAsync();
        _host.Dispose();
    }

    [Fact]
    public async Task DeviceTickets_ReturnsThePageOfTheDevicesTickets()
    {
        using var response = await _client.GetAsync("/devices/eMC1-dev/tickets?take=5&skip=10&order=title&filter=title:Screen");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(1, (int)body["total"]);
        Assert.Equal(12, (int)body["results"][0]["ticketId"]);
        Assert.Equal("Screen broken", (string)body["results"][0]["title"]);
        var search = Assert.Single(_searches);
        Assert.Equal(["eMC1-dev", "Screen", true, TestAuthenticationHandler.UserId, "title", 10, 5], search);
    }

    [Fact]
    public async Task UnknownDevice_IsNotFound()
    {
        using var response = await _client.GetAsync("/devices/nothing/tickets");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
