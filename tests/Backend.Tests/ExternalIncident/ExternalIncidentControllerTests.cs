using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ExternalIncident.Implementation;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.ExternalIncident.RestApi.Controllers;
using Dratavo.DorriRo.Framework.Client.Services;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Group;
using Backend.Tests.RestApi;

namespace Backend.Tests.ExternalIncident;

/// <summary>
/// 139's controllers in a test server over the services AddExternalIncident registers, with the
/// settings storage, access control and licence faked; the workbench services are faked where a
/// launch would reach the ticket database.
/// </summary>
public sealed class ExternalIncidentControllerTests : IAsyncDisposable
{
    private readonly Dictionary<Type, object> _stored = new();

    private readonly List<object[]> _launchCalls = [];

    private readonly IHost _host;

    private readonly HttpClient _client;

    public ExternalIncidentControllerTests()
        : this(LicenseStatus.Active)
    {
    }

    private ExternalIncidentControllerTests(LicenseStatus license)
    {
        var container = new UnityContainer();
        container.AddExternalIncident();
        container.RegisterInstance(FakeOf.Create<IAuthorizationServersProvider>());
        container.RegisterInstance(FakeOf.Create<IXSightGroupService>());
        container.RegisterInstance(FakeOf.Create<IEmailServiceClient>(("get_Connection", (_, _) => FakeOf.Create<Dratavo.DorriRo.Framework.Client.Connection.IConnection>())));
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Service.Device.RestApi.Providers.IDeviceProvider>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Service.Ticket.IXSightTicketService>());
        container.RegisterInstance(FakeOf.Create<Dratavo.DorriRo.Framework.Client.Connection.IServiceClientFactory>());
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>());
        container.RegisterInstance(FakeOf.Create<IApiClientService>());
        container.RegisterInstance<IDistributedCache>(new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions())));
        container.RegisterInstance(FakeOf.Create<IConfigurationProvider>(
            ("UpdateConfiguration", (_, args) => _stored[args[0].GetType()] = args[0]),
            ("ReadConfiguration", (method, _) => _stored.GetValueOrDefault(method.ReturnType) ?? Activator.CreateInstance(method.ReturnType))));
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(("IsUserSystemAdmin", (_, _) => Task.FromResult(true))));
        container.RegisterInstance(FakeOf.Create<ILicenseProvider>(("GetLicenseDetailsStatus", (_, _) => Task.FromResult(license))));
        container.RegisterInstance(FakeOf.Create<IWorkbenchService>(("CreateOrGetWorkbench", (_, args) =>
        {
            _launchCalls.Add(args);
            return (object)Task.FromResult(new WorkbenchSessionCreationResult { SessionReferenceId = Session, WorkbenchActionType = WorkbenchActionType.DeviceTextChat, WorkbenchActionParameter = "dev-1", Watermark = 4 });
        })));
        container.RegisterInstance(FakeOf.Create<IPublicWorkbenchService>(("ExternalCreateOrGetWorkbench", (_, args) =>
        {
            _launchCalls.Add(args);
            return (object)Task.FromResult(new WorkbenchLaunchUrlResult { WorkbenchId = Workbench, LaunchId = Launch, ExpiresAt = DateTime.UtcNow.AddMinutes(1), DeviceReconcileResult = null });
        })));

        _host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddHttpContextAccessor();
                    // A DorriRo user with a session.
                    services.AddTestAuthentication(_ => [new Claim("UserId", Guid.NewGuid().ToString()), new Claim("DorriRoSessionId", Guid.NewGuid().ToString())]);
                    services.AddAuthorization();
                    services.AddControllers().AddApplicationPart(typeof(WorkbenchController).Assembly).AddNewtonsoftJson();
                })
                .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        _host.Start();
        _client = _host.GetTestClient();
    }

    private static readonly Guid Session = Guid.NewGuid();

    private static readonly Guid Workbench = Guid.NewGuid();

    private static readonly Guid Launch = Guid.NewGuid();

    public async ValueTask DisposeAsync()
    {
        _client.Dispose();
        await _host.StopAsync();
        _host.Dispose();
    }

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");

    [Fact]
    public async Task Configuration_WrittenThroughTheControllerIsReadBack()
    {
        using var enabled = await _client.PutAsync("config/enabled", Json("""{"enabled":true}"""));
        using var sync = await _client.PostAsync("config/sync", Json("""{"syncActivitiesAndDevices":true,"syncFiles":false,"individualSyncOptions":{"devices":false,"activities":true}}"""));

        Assert.Equal(HttpStatusCode.OK, enabled.StatusCode);
        Assert.Equal(HttpStatusCode.OK, sync.StatusCode);
        Assert.True((bool)JObject.Parse(await _client.GetStringAsync("config/enabled"))["enabled"]);
        var settings = JObject.Parse(await _client.GetStringAsync("config/sync"));
        Assert.True((bool)settings["syncActivitiesAndDevices"]);
        Assert.False((bool)settings["syncFiles"]);
        Assert.False((bool)settings["individualSyncOptions"]["devices"]);
        Assert.True((bool)settings["individualSyncOptions"]["activities"]);
    }

    [Fact]
    public async Task Launch_FromServiceNow_RedirectsToTheWorkbenchSession()
    {
        using var response = await _client.GetAsync("workbench/from/ServiceNow?host=sn.example&session_id=s-1");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal($"/sotixsight/session/chat/dev-1?startType=text&wbreferenceId={Session}&watermark=4", response.Headers.Location.PathAndQuery);
        var call = Assert.Single(_launchCalls);
        Assert.Equal(IntegrationType.ServiceNow, call[0]);
        Assert.Equal("s-1", call[2]);
        Assert.Equal(new Uri("https://sn.example"), call[3]);
    }

    [Fact]
    public async Task Launch_FromServiceNowWithoutAnActiveLicence_RedirectsHome()
    {
        await using var unlicensed = new ExternalIncidentControllerTests(LicenseStatus.Expired);

        using var response = await unlicensed._client.GetAsync("workbench/from/ServiceNow?host=sn.example&session_id=s-1");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/sotixsight/i", response.Headers.Location.AbsolutePath);
        Assert.Empty(unlicensed._launchCalls);
    }

    [Fact]
    public async Task PublicLaunch_GivesTheLaunchUrlOfTheExternalIncidentsWorkbench()
    {
        using var response = await _client.PostAsync("api/workbench/launch", Json("""{"externalTenantUrl":"https://tenant.example","externalTicket":{"externalTicketId":"INC1"}}"""));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = JObject.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(Workbench, (Guid)body["workbenchId"]);
        Assert.EndsWith($"/api/workbench/launch?launch_id={Launch}", (string)body["launchUrl"]);
        Assert.Equal(IntegrationType.ExternalIncidents, Assert.Single(_launchCalls)[0]);
    }

    [Fact]
    public async Task PublicLaunch_WithoutATenantUrl_IsRefused()
    {
        using var response = await _client.PostAsync("api/workbench/launch", Json("""{"externalTenantUrl":""}"""));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Empty(_launchCalls);
    }
}
