using System.Net;
using System.Security;
using System.Security.Claims;
using System.Text;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Unity;
using Xunit;
using Backend.Tests.LocationAdapters;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.ExternalIncident;
using Dratavo.DorriRo.ExternalIncident.Implementation;
using Dratavo.DorriRo.ExternalIncident.Implementation.Models;
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Services;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Group;
using Dratavo.DorriRo.Service.Ticket;
using Dratavo.DorriRo.Service.Ticket.Model;

namespace Backend.Tests.ExternalIncident;

/// <summary>
/// The external incident services as AddExternalIncident registers them, over faked settings
/// storage, and the ServiceNow service against a local listener standing in for the instance.
/// </summary>
public sealed class ExternalIncidentTests
{
    private static readonly string Token = """{"access_token":"sn-token","scope":"useraccount","token_type":"Bearer","expires_in":"1799"}""";

    private static IDistributedCache NewCache() => new MemoryDistributedCache(Options.Create(new MemoryDistributedCacheOptions()));

    [Fact]
    public void Configuration_SyncSettingsWrittenAreReadBack()
    {
        var stored = new Dictionary<Type, object>();
        var container = new UnityContainer();
        container.AddExternalIncident();
        container.RegisterInstance(FakeOf.Create<IAuthorizationServersProvider>());
        container.RegisterInstance(FakeOf.Create<IXSightGroupService>());
        container.RegisterInstance(FakeOf.Create<IEmailServiceClient>());
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>());
        container.RegisterInstance(FakeOf.Create<IApiClientService>());
        container.RegisterInstance(NewCache());
        container.RegisterInstance(FakeOf.Create<IConfigurationProvider>(
            ("UpdateConfiguration", (_, args) => stored[args[0].GetType()] = args[0]),
            ("ReadConfiguration", (method, _) => stored.GetValueOrDefault(method.ReturnType) ?? Activator.CreateInstance(method.ReturnType))));
        var service = container.Resolve<IExternalIncidentConfigurationService>();

        service.ConfigSetSyncSettings(new ExternalIncidentSyncSettings
        {
            SyncActivitiesAndDevices = true,
            SyncFiles = false,
            IndividualSyncOptions = new Dictionary<string, bool> { ["devices"] = false }
        });
        var settings = service.ConfigGetSyncSettings();

        Assert.True(settings.SyncActivitiesAndDevices);
        Assert.False(settings.SyncFiles);
        Assert.False(settings.IndividualSyncOptions["devices"]);
    }

    [Fact]
    public async Task Sync_PushesTheTicketsActivitiesToTheExternalSystemInOneBatch()
    {
        var created = Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"result":{"sys_id":"sn-1"}}"""));
        var batch = JsonConvert.SerializeObject(new
        {
            batch_request_id = "b",
            serviced_requests = new[] { new { id = "0", status_code = 201, status_text = "Created", headers = Array.Empty<object>(), execution_time = 1, body = created } }
        });
        using var serviceNow = new VendorHttpServer(new Dictionary<string, string> { ["/oauth_token.do"] = Token, ["/api/now/v1/batch"] = batch });
        var service = new ServiceNowService(new ServiceNowClient(NewCache()) { Scheme = Uri.UriSchemeHttp });
        var activity = new ActivityEntity { ReferenceId = Guid.NewGuid(), ActivityType = "note", Description = "called the user", CreationDate = DateTime.UtcNow };

        var result = await service.PushActivityCreation(Server(serviceNow), "INC0001", [activity], false, [], "session-1");

        Assert.True(result.Success);
        Assert.Equal(activity.ReferenceId.ToString(), Assert.Single(result.SyncResults).ItemId);
        Assert.Equal(["/oauth_token.do", "/api/now/v1/batch"], serviceNow.Requests);
        Assert.Equal("Bearer sn-token", serviceNow.Authorizations[1]);
    }

    [Fact]
    public async Task Sync_AnActivityTheExternalSystemRefuses_IsReportedAsFailed()
    {
        var refused = Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"error":{"message":"no such incident"}}"""));
        var batch = JsonConvert.SerializeObject(new
        {
            batch_request_id = "b",
            serviced_requests = new[] { new { id = "0", status_code = 400, status_text = "Bad Request", headers = Array.Empty<object>(), execution_time = 1, body = refused } }
        });
        using var serviceNow = new VendorHttpServer(new Dictionary<string, string> { ["/oauth_token.do"] = Token, ["/api/now/v1/batch"] = batch });
        var service = new ServiceNowService(new ServiceNowClient(NewCache()) { Scheme = Uri.UriSchemeHttp });
        var activity = new ActivityEntity { ReferenceId = Guid.NewGuid(), ActivityType = "note", Description = "called the user", CreationDate = DateTime.UtcNow };

        var result = await service.PushActivityCreation(Server(serviceNow), "INC0001", [activity], false, [], "session-1");

        Assert.False(result.Success);
        Assert.False(Assert.Single(result.SyncResults).Success);
    }

    [Fact]
    public async Task Sync_OfRetiredDevicesOnly_SucceedsWithoutMappings()
    {
        using var serviceNow = new VendorHttpServer(new Dictionary<string, string> { ["/oauth_token.do"] = Token, ["/api/now/v1/batch"] = Batch(200, "OK", "") });
        var service = new ServiceNowService(new ServiceNowClient(NewCache()) { Scheme = Uri.UriSchemeHttp });

        var result = await service.PushDevicesAndMappings(Server(serviceNow), "INC0001", [new DeviceModel { McDeviceId = "dev-1", IsActive = false }], "session-1");

        Assert.True(result.Success);
        Assert.Equal("dev-1", Assert.Single(result.SyncResults, r => r.Success).ItemId);
        Assert.Equal(["/oauth_token.do", "/api/now/v1/batch"], serviceNow.Requests);
    }

    [Fact]
    public async Task Credentials_WhoseTokenCannotReachTheDorriRoApp_AreReportedAsInvalid()
    {
        using var serviceNow = new VendorHttpServer(new Dictionary<string, string> { ["/oauth_token.do"] = Token });
        var service = new ServiceNowService(new ServiceNowClient(NewCache()) { Scheme = Uri.UriSchemeHttp });

        await Assert.ThrowsAsync<ExternalIncidentBusinessLogicException>(() => service.VerifyClientCredentials(new Uri(serviceNow.Url).Authority, "client", "secret"));

        Assert.Equal("/api/x_dratavo_dorriro/v1/dorriro/version", serviceNow.Requests[1]);
    }

    [Fact]
    public async Task Launch_RedeemedAfterItsExpiry_IsRefusedWithoutCreatingASession()
    {
        var sessions = new List<object[]>();
        var container = Workbench(
            FakeOf.Create<IWorkbenchProvider>(("CreateWorkbenchSession", (_, args) =>
            {
                sessions.Add(args);
                return Task.FromResult(Guid.NewGuid());
            })),
            FakeOf.Create<IXSightTicketService>(),
            ApiServer);
        var launchId = Guid.NewGuid();
        await container.Resolve<IDistributedCache>().SetClassAsync(
            launchId.ToString(),
            new LaunchCacheEntry { WorkbenchId = Guid.NewGuid(), ExpirationTime = DateTime.UtcNow.AddSeconds(-1), WorkbenchActionType = WorkbenchActionType.Unknown },
            new DistributedCacheEntryOptions { SlidingExpiration = TimeSpan.FromMinutes(2) });
        var user = new ClaimsIdentity([new Claim("UserId", Guid.NewGuid().ToString()), new Claim("DorriRoSessionId", Guid.NewGuid().ToString())]);

        await Assert.ThrowsAsync<SecurityException>(() => container.Resolve<IPublicWorkbenchService>().ExternalCreateLaunchSession(launchId, user));

        Assert.Empty(sessions);
    }

    [Fact]
    public async Task Export_LeavesOutAndUnmarkedTheActivityTypesTheSyncSettingsSwitchOff()
    {
        var note = new ActivityEntity { ReferenceId = Guid.NewGuid(), ActivityType = "note", Description = "called the user", CreationDate = DateTime.UtcNow };
        var snapshot = new ActivityEntity { ReferenceId = Guid.NewGuid(), ActivityType = "devicesnapshot", Description = "device state", CreationDate = DateTime.UtcNow };
        var marked = new List<Guid>();
        var container = Workbench(
            FakeOf.Create<IWorkbenchProvider>(
                ("GetTicketIdByWorkbenchId", (_, _) => Task.FromResult<int?>(7)),
                ("GetGroupIdByWorkbenchId", (_, _) => Task.FromResult<int?>(5))),
            FakeOf.Create<IXSightTicketService>(
                ("GetActivitiesByReferenceIds", (_, _) => Task.FromResult<IEnumerable<ActivityEntity>>([note, snapshot])),
                ("GetAssociatedDevices", (_, _) => Task.FromResult(Enumerable.Empty<AssociatedDevice>())),
                ("UpdateActivitySyncStatus", (_, args) =>
                {
                    marked.AddRange((IEnumerable<Guid>)args[0]);
                    return Task.FromResult(1);
                })),
            ApiServer);
        container.Resolve<IExternalIncidentConfigurationService>().ConfigSetSyncSettings(new ExternalIncidentSyncSettings
        {
            SyncActivitiesAndDevices = true,
            SyncFiles = false,
            IndividualSyncOptions = new Dictionary<string, bool> { ["note"] = true, ["devicesnapshot"] = false }
        });

        var result = await container.Resolve<IPublicWorkbenchService>().ExportExternalWorkbench(
            new ClaimsIdentity([new Claim("client_id", ApiServer.CustomApiClientId)]), Guid.NewGuid(), SyncMode.All);

        Assert.Equal(note.ReferenceId, Assert.Single(result.Activities).ReferenceId);
        Assert.Equal([note.ReferenceId], marked);
    }

    [Fact]
    public async Task Association_ByTheMcpServiceOfADeviceItCannotSee_ReportsTheDeviceNotAccessible()
    {
        var devices = FakeOf.Create<IDeviceService>(
            ("get_Connection", (_, _) => FakeOf.Create<IConnection>()),
            ("GetDevices", (_, _) => Task.FromResult(Enumerable.Empty<DeviceModel>())));
        var container = Workbench(
            FakeOf.Create<IWorkbenchProvider>(("GetGroupIdByWorkbenchId", (_, _) => Task.FromResult<int?>(5))),
            FakeOf.Create<IXSightTicketService>(),
            ApiServer,
            devices);
        var mcp = new ClaimsIdentity([new Claim("client_id", ApiServer.CustomApiClientId), new Claim("scope", "mcp_scope")]);

        var result = await container.Resolve<IPublicWorkbenchService>().AssociateExternalDevices(mcp, Guid.NewGuid(), ["dev-1"]);

        Assert.Equal("dev-1", Assert.Single(result.NotAccessible));
    }

    [Fact]
    public async Task Sync_TheFileOfAnActivityTheExternalSystemRefused_IsReportedAsAFailedItem()
    {
        var refused = Convert.ToBase64String(Encoding.UTF8.GetBytes("""{"error":{"message":"no such incident"}}"""));
        using var serviceNow = new VendorHttpServer(new Dictionary<string, string>
        {
            ["/oauth_token.do"] = Token,
            ["/api/now/v1/batch"] = Batch(400, "Bad Request", refused),
            ["/api/now/v2/table/x_dratavo_dorriro_activity_attachment"] = """{"result":[]}"""
        });
        var activity = new ActivityEntity
        {
            ReferenceId = Guid.NewGuid(), ActivityType = "attachment", Description = "log", CreationDate = DateTime.UtcNow,
            Details = new FileActivityDetails { FileId = "f-1", FileName = "log.txt", FileSize = 3 }
        };
        var container = Workbench(
            FakeOf.Create<IWorkbenchProvider>(),
            FakeOf.Create<IXSightTicketService>(
                ("GetActivitiesByReferenceIds", (_, _) => Task.FromResult<IEnumerable<ActivityEntity>>([activity])),
                ("AcquireTicketSyncLock", (_, _) => Task.FromResult(true)),
                ("GetActivityAttachments", (_, _) => new Dictionary<Guid, Attachment> { [activity.ReferenceId] = new() { FileName = "log.txt", FileStream = new MemoryStream([1, 2, 3]) } })),
            Server(serviceNow));
        container.Resolve<IExternalIncidentConfigurationService>().ConfigSetSyncSettings(new ExternalIncidentSyncSettings
        {
            SyncActivitiesAndDevices = true,
            SyncFiles = true,
            IndividualSyncOptions = new Dictionary<string, bool> { ["attachment"] = true }
        });
        var session = new WorkbenchSession
        {
            SessionId = Guid.NewGuid(), ReferenceId = Guid.NewGuid(), TicketReferenceId = Guid.NewGuid(), ExternalSessionId = "session-1", TicketId = 7,
            ExternalUserId = "sn-user", UserId = Guid.NewGuid(), ExternalTicketId = "INC0001", TicketGroup = 0, ExternalWatermark = 0, CreationTime = DateTime.UtcNow
        };

        var result = await container.Resolve<IWorkbenchService>().SyncActivities(session, null, 0);

        Assert.False(result.Success);
        var item = Assert.Single(result.SyncResults);
        Assert.Equal(activity.ReferenceId.ToString(), item.ItemId);
        Assert.False(item.Success);
    }

    private static readonly ExternalIncidentServer ApiServer = new()
    {
        ServerType = IntegrationType.ExternalIncidents,
        Url = new Uri("https://tenant.example"),
        ConnectionName = "api",
        ClientId = "client",
        ClientSecret = "secret",
        IsDeleted = false,
        UpdateUserId = Guid.NewGuid(),
        CustomApiClientId = "api-client"
    };

    /// <summary>
    /// The workbench services as AddExternalIncident registers them, with the feature on, over the
    /// given workbench and ticket data, one stored server, full access and the given device service.
    /// </summary>
    private static UnityContainer Workbench(IWorkbenchProvider workbenches, IXSightTicketService tickets, ExternalIncidentServer server, IDeviceService devices = null)
    {
        var stored = new Dictionary<Type, object> { [typeof(ExternalIncidentSettings)] = new ExternalIncidentSettings { Enabled = true } };
        var container = new UnityContainer();
        container.AddExternalIncident();
        container.RegisterInstance(FakeOf.Create<IAuthorizationServersProvider>(
            ("GetAuthorizationServerByTicketReferenceId", (_, _) => Task.FromResult(server)),
            ("GetAll", (_, _) => Task.FromResult<IReadOnlyCollection<ExternalIncidentServer>>([server]))));
        container.RegisterInstance(workbenches);
        container.RegisterInstance(tickets);
        container.RegisterInstance(FakeOf.Create<IServiceClientFactory>(("CreateServiceClient", (_, _) => devices)));
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(
            ("IsUserAllowed", (_, _) => Task.FromResult(true)),
            ("IsUserAllowedFeatures", (_, _) => Task.FromResult(true))));
        container.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions()));
        container.RegisterInstance(FakeOf.Create<IXSightGroupService>());
        container.RegisterInstance(FakeOf.Create<IEmailServiceClient>());
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>());
        container.RegisterInstance(FakeOf.Create<IApiClientService>());
        container.RegisterInstance(NewCache());
        container.RegisterInstance<IServiceNowClient>(new ServiceNowClient(NewCache()) { Scheme = Uri.UriSchemeHttp });
        container.RegisterInstance(FakeOf.Create<IConfigurationProvider>(
            ("UpdateConfiguration", (_, args) => stored[args[0].GetType()] = args[0]),
            ("ReadConfiguration", (method, _) => stored.GetValueOrDefault(method.ReturnType) ?? Activator.CreateInstance(method.ReturnType))));
        return container;
    }

    private static string Batch(int status, string text, string body) => JsonConvert.SerializeObject(new
    {
        batch_request_id = "b",
        serviced_requests = new[] { new { id = "0", status_code = status, status_text = text, headers = Array.Empty<object>(), execution_time = 1, body } }
    });

    private static ExternalIncidentServer Server(VendorHttpServer serviceNow) => new()
    {
        ServerType = IntegrationType.ServiceNow,
        Url = new Uri(serviceNow.Url),
        ConnectionName = "sn",
        ClientId = "client",
        ClientSecret = "secret",
        IsDeleted = false,
        UpdateUserId = Guid.NewGuid()
    };
}
