using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using Backend.Tests.Rooms;
using Backend.Tests.Signaling;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.LiveSupport.Models;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Models;
using Dratavo.DorriRo.LiveSupport.Integration.Xds;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Middlewares;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.SupportRequestService.Implementation.Interfaces;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Device;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Xunit;
using ChatAccessControl = Dratavo.DorriRo.LiveSupport.AccessControl.Abstractions.IAccessControlService;

namespace Backend.Tests.LiveSupportHosts;

/// <summary>015's controllers under integrations/, supportqueue and configuration/ and its chat-start redirect; the services behind them are fakes.</summary>
[Collection(HostServicesCollection.Name)]
public class IntegrationXdsControllerTests
{
    private static readonly Guid User = Guid.NewGuid();

    private readonly Fake<IChatIntegrationService> chat = Fake<IChatIntegrationService>.Create();
    private readonly Fake<ChatAccessControl> access = Fake<ChatAccessControl>.Create();
    private readonly Fake<IMCPermissionService> permissions = Fake<IMCPermissionService>.Create();
    private readonly Fake<IChatArchiveService> archive = Fake<IChatArchiveService>.Create();
    private readonly Fake<ISupportQueueService> queues = Fake<ISupportQueueService>.Create();
    private readonly Fake<ISupportRequestService> requests = Fake<ISupportRequestService>.Create();
    private readonly Fake<IXSightRoleService> roles = Fake<IXSightRoleService>.Create();
    private readonly Fake<IConfigurationService> configuration = Fake<IConfigurationService>.Create();

    /// <summary>An Android device with the agent and the chat app installed, allowed to the caller.</summary>
    public IntegrationXdsControllerTests()
    {
        access.On[nameof(ChatAccessControl.CheckAccess)] = _ => Task.FromResult(new AccessControlResult { HasPermission = true, IsFeatureEnabled = true });
        permissions.On[nameof(IMCPermissionService.GetPermissionName)] = a => (string)a[0] + "Permission";
        permissions.On[nameof(IMCPermissionService.HasPermissionToDevice)] = _ => Task.FromResult(true);
    }

    private async Task<HttpResponseMessage> Send(Func<HttpClient, Task<HttpResponseMessage>> request)
    {
        using var host = await new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(services =>
            {
                services.AddAuthorization();
                services.AddControllers().AddApplicationPart(typeof(Startup).Assembly);
                services.AddSingleton(chat.Object).AddSingleton(access.Object).AddSingleton(permissions.Object)
                    .AddSingleton(archive.Object).AddSingleton(queues.Object).AddSingleton(requests.Object)
                    .AddSingleton(roles.Object).AddSingleton(configuration.Object)
                    .AddSingleton(new Lazy<ISupportRequestService>(() => null));
                services.AddSingleton(Stub.Of<IXSightDeviceService>((_, _) => new DeviceModel
                    { DeviceName = "Phone", Family = "Android", OSVersion = "12.0", McVersion = "2025.0.0", McDeviceId = "dev-1", McConnectionId = 2 }));
                services.AddSingleton(Stub.Of<IMobiControlClientProvider>((m, _) => m == "GetMConnection"
                    ? new McConnectionModel { Id = 2 }
                    : Stub.Of<IMcPublicService>((n, _) => n == "get_Connection" ? Stub.Of<IConnection>() : new[]
                    {
                        new McDeviceInstalledApplicationInfoContract { ApplicationId = "net.dratavo.dorriro", Status = McDeviceInstalledApplicationStatus.Installed },
                        new McDeviceInstalledApplicationInfoContract { ApplicationId = "net.dratavo.sabhalib", Status = McDeviceInstalledApplicationStatus.Installed },
                    }.AsEnumerable())));
                services.AddSingleton(Stub.Of<ISessionService>((_, _) => new JsonWebTokenResponse { Token = "t", TokenType = "Bearer" }));
                // What the tested actions do not reach: stand-ins for the rest of the constructors.
                // (The controllers are the compat shim's ApiControllers, not ControllerBases; [IsSystemAdmin] takes the framework's access control.)
                services.AddSingleton(Stub.Of<Dratavo.DorriRo.Framework.Security.UserAccessControl.IAccessControlService>());
                foreach (var parameter in typeof(Startup).Assembly.GetTypes().Where(t => t.Name.EndsWith("Controller") && !t.IsAbstract)
                    .SelectMany(t => t.GetConstructors().Single().GetParameters()).Where(p => p.ParameterType.IsInterface && !p.ParameterType.IsGenericType))
                {
                    services.TryAddSingleton(parameter.ParameterType, _ => typeof(Stub).GetMethod(nameof(Stub.Of))!.MakeGenericMethod(parameter.ParameterType).Invoke(null, [null]));
                }
            })
            .Configure(app => app.UseRouting()
                // The authentication is the host's; the test starts behind it with a system administrator.
                .Use((context, next) =>
                {
                    context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", User.ToString()), new Claim("SystemAdmin", "true")], "test"));
                    return next(context);
                })
                .UseAuthorization().UseEndpoints(e => e.MapControllers()))).StartAsync();
        try
        {
            return await request(host.GetTestClient());
        }
        finally
        {
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task RoomForTheTechnicianAndADeviceIsCreatedAfterTheDevicePermissionCheck()
    {
        var room = Guid.NewGuid();
        chat.On[nameof(IChatIntegrationService.GetOrCreateRoomAsync)] = a => Task.Run(async () =>
        {
            await ((Func<Task>)a[3])();
            return new Room { Id = room };
        });

        var response = await Send(c => c.PostAsJsonAsync("integrations/room", new CreateRoomRequest { DeviceId = "dev-1" }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<CreateRoomResponse>();
        Assert.Equal((room, "dev-1"), (body.RoomId, body.DeviceParticipantId));
        var created = Assert.Single(chat.CallsTo(nameof(IChatIntegrationService.GetOrCreateRoomAsync)));
        Assert.Equal((User, "Phone"), ((Guid)created[0], (string)created[2]));
        Assert.Equal(("ContactMellerexDevicePermission", 2, "dev-1"),
            Assert.Single(permissions.CallsTo(nameof(IMCPermissionService.HasPermissionToDevice))) is var p ? ((string)p[0], (int)p[1], (string)p[2]) : default);
    }

    [Fact]
    public async Task RoomForADeviceTheTechnicianMayNotContactIsForbiddenWithThePermissionName()
    {
        permissions.On[nameof(IMCPermissionService.HasPermissionToDevice)] = _ => Task.FromResult(false);
        chat.On[nameof(IChatIntegrationService.GetOrCreateRoomAsync)] = a => Task.Run(async () =>
        {
            await ((Func<Task>)a[3])();
            return new Room();
        });

        var response = await Send(c => c.PostAsJsonAsync("integrations/room", new CreateRoomRequest { DeviceId = "dev-1" }));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("ContactMellerexDevicePermission", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ParticipantUpdateOfASupportRequestRoomIsCheckedAgainstSupportRequestAccess()
    {
        var room = Guid.NewGuid();
        chat.On[nameof(IChatIntegrationService.GetRoomAsync)] = _ => Task.FromResult(new Room { Id = room, RoomType = RoomType.SupportRequest });
        var participant = Guid.NewGuid();
        chat.On[nameof(IChatIntegrationService.AddParticipantToRoomAsync)] = _ =>
            Task.FromResult(new ActionResult<AddDeviceToRoomResponse>(new AddDeviceToRoomResponse { Success = true, ParticipantId = participant }));

        var response = await Send(c => c.PutAsJsonAsync($"integrations/room/{room}/participants", new AddDeviceToRoomRequest { DeviceId = "dev-1" }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(participant, (await response.Content.ReadFromJsonAsync<AddDeviceToRoomResponse>()).ParticipantId);
        Assert.Equal("SupportRequest", Assert.Single(access.CallsTo(nameof(ChatAccessControl.CheckAccess)))[1]);
        Assert.Equal(room, Assert.Single(chat.CallsTo(nameof(IChatIntegrationService.AddParticipantToRoomAsync)))[1]);
    }

    [Fact]
    public async Task ParticipantUpdateOfAnUnknownRoomIsNotFound()
    {
        var response = await Send(c => c.PutAsJsonAsync($"integrations/room/{Guid.NewGuid()}/participants", new AddDeviceToRoomRequest { DeviceId = "dev-1" }));

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Empty(access.Calls);
    }

    [Fact]
    public async Task HistoryIsStreamedAsAZipNamedAfterTheRoom()
    {
        configuration.On[nameof(IConfigurationService.GetBoolAsync)] = _ => Task.FromResult(true);
        var room = Guid.NewGuid();
        archive.On[nameof(IChatArchiveService.GetRoomDataExtended)] = _ => Task.FromResult(new RoomArchiveDataExtended { Room = new RoomArchiveData { Id = room, Name = "Support" }, Participants = [] });
        archive.On[nameof(IChatArchiveService.StreamSessionArchive)] = a => ((Stream)a[4]).WriteAsync("zip"u8.ToArray()).AsTask();

        var response = await Send(c => c.GetAsync($"integrations/room/{room}/history?tzOffset=0"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/zip", response.Content.Headers.ContentType!.MediaType);
        Assert.Equal("zip", await response.Content.ReadAsStringAsync());
        var streamed = Assert.Single(archive.CallsTo(nameof(IChatArchiveService.StreamSessionArchive)));
        Assert.Matches(@"^Support _ \d{4}-\d\d-\d\d-\d\d-\d\d-\d\d\.txt$", (string)streamed[1]);
        Assert.Equal((User, room), Assert.Single(archive.CallsTo(nameof(IChatArchiveService.GetRoomDataExtended))) is var g ? ((Guid)g[0], (Guid)g[1]) : default);
    }

    [Fact]
    public async Task HistoryIsNotFoundWhileChatLogsAreDisabled()
    {
        var response = await Send(c => c.GetAsync($"integrations/room/{Guid.NewGuid()}/history?tzOffset=0"));

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Empty(archive.Calls);
    }

    [Fact]
    public async Task SupportQueuesAreListed()
    {
        queues.On[nameof(ISupportQueueService.GetAllSupportQueues)] = _ => Task.FromResult(new List<SupportQueue> { new() { Id = 4, DisplayName = "Desk" } });

        var response = await Send(c => c.GetAsync("supportqueue"));

        Assert.Equal("Desk", Assert.Single((await response.Content.ReadFromJsonAsync<List<SupportQueue>>())!).DisplayName);
    }

    [Fact]
    public async Task SupportQueueSaveStoresTheQueueAndTheCreateConversationPermissions()
    {
        queues.On[nameof(ISupportQueueService.AddOrUpdateSupportQueue)] = a => Task.FromResult(((SupportQueue)a[0], (IEnumerable<string>)null));
        var role = 9;

        var response = await Send(c => c.PutAsJsonAsync("supportqueue", new
        {
            queue = new SupportQueue { Id = 4, DisplayName = "Desk" },
            mcConnectionId = 2,
            permissions = new[] { new { roleId = role, isAllowed = true } },
        }));

        Assert.Equal("4", await response.Content.ReadAsStringAsync());
        Assert.Equal(2, Assert.Single(queues.CallsTo(nameof(ISupportQueueService.AddOrUpdateSupportQueue)))[1]);
        var update = Assert.Single((IEnumerable<UpdateResourceRolesEntity>)Assert.Single(roles.CallsTo(nameof(IXSightRoleService.UpdateResourcesRolePermissions)))[2]);
        Assert.Equal(role, update.RoleId);
        Assert.Equal(((int)Permission.CreateConversation, true), update.Permissions.Single() is var p ? (p.Id, p.IsAllowed) : default);
    }

    [Fact]
    public async Task SupportQueueSaveRefusedByTheServiceIsForbiddenWithTheErrors()
    {
        queues.On[nameof(ISupportQueueService.AddOrUpdateSupportQueue)] = _ => Task.FromResult(((SupportQueue)null, (IEnumerable<string>)["prefix taken"]));

        var response = await Send(c => c.PutAsJsonAsync("supportqueue", new { queue = new SupportQueue { Id = 4 } }));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("prefix taken", await response.Content.ReadAsStringAsync());
        Assert.Empty(roles.Calls);
    }

    [Fact]
    public async Task SupportQueueSaveWhosePermissionsFailIsNotAnsweredAsSaved()
    {
        queues.On[nameof(ISupportQueueService.AddOrUpdateSupportQueue)] = a => Task.FromResult(((SupportQueue)a[0], (IEnumerable<string>)null));
        roles.On[nameof(IXSightRoleService.UpdateResourcesRolePermissions)] = _ => Task.FromException(new InvalidOperationException("no database"));

        var failure = await Assert.ThrowsAsync<InvalidOperationException>(() => Send(c => c.PutAsJsonAsync("supportqueue", new
        {
            queue = new SupportQueue { Id = 4, DisplayName = "Desk" },
            permissions = new[] { new { roleId = 9, isAllowed = true } },
        })));

        Assert.Equal("no database", failure.Message);
    }

    [Fact]
    public async Task DeletingAnEnabledSupportQueueDisablesItAndClosesItsNewRequestsFirst()
    {
        queues.On[nameof(ISupportQueueService.GetSupportQueue)] = _ => Task.FromResult(new SupportQueue { Id = 4, Enabled = true });

        var response = await Send(c => c.DeleteAsync("supportqueue/4"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal(["GetSupportQueue", "EnableOrDisableSupportQueue", "DeleteSupportQueue"], queues.Calls.Select(c => c.Method));
        Assert.Equal(false, queues.CallsTo(nameof(ISupportQueueService.EnableOrDisableSupportQueue))[0][1]);
        Assert.Equal(4, Assert.Single(requests.CallsTo(nameof(ISupportRequestService.CloseAllNewRequests)))[0]);
    }

    [Fact]
    public async Task SessionsConfigurationIsReadAndMarkedUnsupportedWhenEmpty()
    {
        configuration.On[nameof(IConfigurationService.GetSessionsConfigurationAsync)] = _ =>
            Task.FromResult((new SessionsConfiguration { SessionRetentionPeriod = 30 }, true));

        var response = await Send(c => c.GetAsync("configuration/sessions"));

        Assert.Equal(30, (await response.Content.ReadFromJsonAsync<SessionsConfiguration>())!.SessionRetentionPeriod);
        Assert.Equal("true", response.Headers.GetValues("X-Mc-Unsupported").Single());
    }

    [Fact]
    public async Task SessionsConfigurationIsUpdated()
    {
        var response = await Send(c => c.PostAsJsonAsync("configuration/sessions", new SessionsConfiguration { SessionRetentionPeriod = 7, IsChatLogEnabled = true }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var stored = (SessionsConfiguration)Assert.Single(configuration.CallsTo(nameof(IConfigurationService.UpdateSessionsConfigurationAsync)))[0];
        Assert.Equal((7, true), (stored.SessionRetentionPeriod, stored.IsChatLogEnabled));
    }

    [Theory]
    [InlineData("", "/sotixsight/unauthorized")]
    [InlineData("AccessLV", "/sotixsight/i/liveView/chat/device?startType=1")]
    [InlineData("AccessSupportRequest", "/sotixsight/supportrequests/chat/device?startType=1")]
    public async Task ChatStartIsRedirectedToTheFirstPageTheUserMaySee(string right, string location)
    {
        var context = new DefaultHttpContext
        {
            User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", User.ToString())], "test")),
            RequestServices = new ServiceCollection().AddSingleton(Stub.Of<Dratavo.DorriRo.Framework.Security.UserAccessControl.IAccessControlService>(
                (m, a) => m == "IsUserAllowed" && ((string[])a[1]).Contains(right))).BuildServiceProvider(),
        };
        context.Request.Path = "/device";
        context.Request.QueryString = new QueryString("?startType=1");

        await new StartChatMiddleware(_ => Task.CompletedTask).InvokeAsync(context, Stub.Of<ILoginService>());

        Assert.Equal(location, context.Response.Headers.Location.ToString());
    }
}
