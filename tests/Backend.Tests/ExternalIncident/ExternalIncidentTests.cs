using System.Net;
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
using Dratavo.DorriRo.ExternalIncident.Implementation.Providers;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;
using Dratavo.DorriRo.ExternalIncident.Model;
using Dratavo.DorriRo.Framework.Client.Services;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Service.Contracts.Email;
using Dratavo.DorriRo.Service.Group;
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
    public async Task Credentials_WhoseTokenCannotReachTheDorriRoApp_AreReportedAsInvalid()
    {
        using var serviceNow = new VendorHttpServer(new Dictionary<string, string> { ["/oauth_token.do"] = Token });
        var service = new ServiceNowService(new ServiceNowClient(NewCache()) { Scheme = Uri.UriSchemeHttp });

        await Assert.ThrowsAsync<ExternalIncidentBusinessLogicException>(() => service.VerifyClientCredentials(new Uri(serviceNow.Url).Authority, "client", "secret"));

        Assert.Equal("/api/x_dratavo_dorriro/v1/dorriro/version", serviceNow.Requests[1]);
    }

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
