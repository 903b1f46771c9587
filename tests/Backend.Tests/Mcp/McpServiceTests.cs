using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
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
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ModelContextProtocol.Implementation;
using Dratavo.DorriRo.Service.ModelContextProtocol.RestApi.Controllers;
using Backend.Tests.RestApi;

namespace Backend.Tests.Mcp;

/// <summary>
/// The MCP service's JSON-RPC endpoint with the workbench tools the program registers
/// (AddModelContextProtocol), over a faked workbench service.
/// </summary>
public sealed class McpServiceTests : IAsyncLifetime
{
    private readonly List<object[]> _deleteCalls = [];

    private IHost _host;

    private HttpClient _client;

    public async Task InitializeAsync()
    {
        var container = new UnityContainer();
        container.RegisterInstance(FakeOf.Create<IPublicWorkbenchService>(
            ("DeleteExternalActivities", (_, args) => { _deleteCalls.Add(args); return Task.FromResult(args.Length > 1 ? ((IReadOnlyCollection<Guid>)args[1]).Count : 0); })));
        container.AddModelContextProtocol();

        _host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    // An API client with the MCP scope, as the token server's client credentials give.
                    services.AddTestAuthentication(_ => [new Claim("client_id", "mcp-client"), new Claim("scope", "mcp_scope")]);
                    services.AddAuthorization(options => options.AddPolicy("McpPolicy", policy => policy.RequireClaim("scope", "mcp_scope")));
                    services.AddControllers().AddApplicationPart(typeof(McpController).Assembly).AddNewtonsoftJson();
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

    private async Task<(HttpStatusCode Status, string Body)> Rpc(string json)
    {
        using var response = await _client.PostAsync("/", new StringContent(json, Encoding.UTF8, "application/json"));
        return (response.StatusCode, await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Initialize_ListsTheWorkbenchTools()
    {
        var (status, body) = await Rpc("""{"jsonrpc":"2.0","id":"7","method":"initialize"}""");

        Assert.Equal(HttpStatusCode.OK, status);
        var reply = JObject.Parse(body);
        Assert.Equal("7", (string)reply["id"]);
        var tools = reply["result"]["tools"].Select(tool => (string)tool["name"]).ToList();
        Assert.Equal(9, tools.Count);
        Assert.Contains("delete_activities", tools);
        Assert.Equal("workbenchId", (string)reply["result"]["tools"].First(tool => (string)tool["name"] == "delete_activities")["inputSchema"]["required"][0]);
    }

    [Fact]
    public async Task ToolCall_RunsTheWorkbenchToolWithItsArguments()
    {
        var workbench = Guid.NewGuid();
        var activities = new[] { Guid.NewGuid(), Guid.NewGuid() };

        var (status, body) = await Rpc($$$"""{"jsonrpc":"2.0","id":"8","method":"delete_activities","params":{"workbenchId":"{{{workbench}}}","activityIds":["{{{activities[0]}}}","{{{activities[1]}}}"]}}""");

        Assert.Equal(HttpStatusCode.OK, status);
        var reply = JObject.Parse(body);
        Assert.Equal("8", (string)reply["id"]);
        Assert.True((bool)reply["result"]["success"]);
        Assert.Equal(2, (int)reply["result"]["data"]);
        var call = Assert.Single(_deleteCalls);
        Assert.Equal("mcp-client", ((ClaimsIdentity)call[0]).FindFirst("client_id").Value);
        Assert.Equal(activities, (IReadOnlyCollection<Guid>)call[1]);
        Assert.Equal(workbench, call[2]);
    }

    [Fact]
    public async Task ToolCall_WithoutARequiredArgument_Fails()
    {
        await Assert.ThrowsAnyAsync<Exception>(() => Rpc("""{"jsonrpc":"2.0","id":"9","method":"delete_activities","params":{"activityIds":[]}}"""));

        Assert.Empty(_deleteCalls);
    }

    [Fact]
    public async Task MalformedRequest_IsRefused()
    {
        var (status, _) = await Rpc("""{"jsonrpc":"2.0","id":"11","method":""");

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Empty(_deleteCalls);
    }

    [Fact]
    public async Task UnknownMethod_IsRefused()
    {
        var (status, _) = await Rpc("""{"jsonrpc":"2.0","id":"10","method":"tools/unknown"}""");

        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Empty(_deleteCalls);
    }
}
