using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json.Linq;
using Xunit;
using Backend.Tests.SelfHost;
using Backend.Tests.SystemManagement;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Framework.TorreRel;
using Dratavo.DorriRo.Service.Account.RestApi.Authentication;
using Dratavo.DorriRo.Service.Account.RestApi.Models;
using Dratavo.DorriRo.Service.Account.RestApi.Services;
using Dratavo.DorriRo.Service.SystemManagement.RestApi.Providers;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Security.Providers;

namespace Backend.Tests.Accounts;

// The started service reads the process-wide feature toggles on each request (GroupMiddleware,
// Swagger at start), which other tests set: it runs in their collection, one test at a time.
[Collection(SystemServiceCollection.Name)]
public class AccountServiceTests : IClassFixture<AccountServiceFixture>
{
    private readonly AccountServiceFixture _account;

    public AccountServiceTests(AccountServiceFixture account)
    {
        _account = account;
    }

    /// <summary>
    /// A password login as the login page makes it: a request to this server, whose login
    /// service asks the token endpoint of the account service.
    /// </summary>
    private async Task<(long? Expiry, HttpContext Context)> SignInWithPassword(string username, string password)
    {
        var context = new DefaultHttpContext { RequestServices = _account.Services };
        context.Request.Method = "POST";
        context.Request.Scheme = "http";
        context.Request.Host = new HostString(_account.BaseAddress.Authority);
        context.Request.Path = "/sotixsight/account/login";
        context.Request.Form = new FormCollection(new Dictionary<string, StringValues>
        {
            ["username"] = username,
            ["password"] = password,
            ["scope"] = "openid profile offline_access",
        });
        var settings = FakeOf.Create<IConfigurationProvider>(("ReadConfiguration", (method, _) => Activator.CreateInstance(method.ReturnType)));
        var login = new LoginService(FakeOf.Create<ISessionService>(), settings, FakeOf.Create<IMcConnectionsProvider>(),
            FakeOf.Create<IReadOnlyHostProvider>(), FakeOf.Create<IMobiControlClientProvider>(), FakeOf.Create<IMobiControlIdentityProvider>(),
            FakeOf.Create<ITorreRelConfigurationHandler>(), _account.Keys, FakeOf.Create<IAudienceDictionary>(("get_Item", (_, _) => _account.Audience)),
            _account.OAuth, FakeOf.Create<IApiClientProvider>());
        return (await login.SignInWithPassword(context), context);
    }

    [Fact]
    public async Task PasswordLoginIssuesATokenForAValidUser()
    {
        var (expiry, context) = await SignInWithPassword("alice", "secret");

        Assert.InRange(expiry.Value, DateTimeOffset.UtcNow.AddSeconds(590).ToUnixTimeSeconds(), DateTimeOffset.UtcNow.AddSeconds(610).ToUnixTimeSeconds());
        // The refresh token is kept in its own cookie.
        Assert.Contains("XSAuthRefresh=", string.Join("\n", context.Response.Headers.Select(h => h.Key + ": " + h.Value)));
    }

    [Fact]
    public async Task PasswordLoginRefusesABadPassword()
    {
        var error = await Assert.ThrowsAsync<LoginException>(() => SignInWithPassword("alice", "wrong"));

        Assert.Equal("invalid_grant", error.Error);
        Assert.Equal(HttpStatusCode.BadRequest, error.StatusCode);
    }

    [Theory]
    [InlineData("/sotixsight/tickets?id=1", "/sotixsight/tickets?id=1")]
    [InlineData("https://elsewhere.example/tickets", "/sotixsight/dashboard")]
    public async Task TheLoginRedirectStaysOnThisServer(string redirectPath, string expected)
    {
        var context = new DefaultHttpContext { RequestServices = _account.Services };
        context.Request.Method = "GET";
        context.Request.Scheme = "https";
        context.Request.Host = new HostString("127.0.0.1");
        context.Request.Path = "/sotixsight/account/login";
        context.Request.QueryString = QueryString.Create("redirectPath", redirectPath);
        var login = new LoginService(FakeOf.Create<ISessionService>(), FakeOf.Create<IConfigurationProvider>(), FakeOf.Create<IMcConnectionsProvider>(),
            FakeOf.Create<IReadOnlyHostProvider>(), FakeOf.Create<IMobiControlClientProvider>(), FakeOf.Create<IMobiControlIdentityProvider>(),
            FakeOf.Create<ITorreRelConfigurationHandler>(), _account.Keys, FakeOf.Create<IAudienceDictionary>(), _account.OAuth, FakeOf.Create<IApiClientProvider>());

        Assert.Equal(expected, await login.GetLoginRedirect(context));
    }

    /// <summary>
    /// An assume-role sign-in with a device server's signed URI for a device, as the remote
    /// control page makes it; the device server finds the device or not.
    /// </summary>
    private Task<string> AssumeRole(bool deviceFound)
    {
        var context = new DefaultHttpContext { RequestServices = _account.Services };
        context.Request.Method = "GET";
        context.Request.Scheme = "https";
        context.Request.Host = new HostString("127.0.0.1");
        context.Request.Path = "/sotixsight/rc/assumeRoleLogin";
        context.Request.QueryString = new QueryString("?deviceId=dev-1&signature=abc");
        var device = FakeOf.Create<Dratavo.DorriRo.Framework.MobiControl.Client.IMcPublicService>(
            ("get_Connection", (_, _) => FakeOf.Create<Dratavo.DorriRo.Framework.Client.Connection.IConnection>()),
            ("RequestToken", (_, _) => Task.FromResult(new Dratavo.DorriRo.Framework.Security.Models.JsonWebTokenResponse { Token = "device-server-token" })),
            ("GetDevice", (_, a) => Task.FromResult(deviceFound && (string)a[0] == "dev-1" ? new Dratavo.DorriRo.Framework.MobiControl.Client.Models.McDeviceModel() : null)));
        var connection = new Dratavo.DorriRo.Framework.MobiControl.Model.McConnectionModel { Id = 1, ClientId = "mc-client", StoreClientSecret = "c2VjcmV0", IsDefault = true };
        var identities = FakeOf.Create<IMobiControlIdentityProvider>(("CreateAssumeRolePrincipal", (_, a) =>
            Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("AssumeRoleDeviceId", (string)a[2] ?? "none") }, "AssumeRole")))));
        var settings = FakeOf.Create<IConfigurationProvider>(("ReadConfiguration", (method, _) => Activator.CreateInstance(method.ReturnType)));
        var login = new LoginService(FakeOf.Create<ISessionService>(), settings,
            FakeOf.Create<IMcConnectionsProvider>(("GetDefaultMcConnectionAsync", (_, _) => Task.FromResult(connection))),
            FakeOf.Create<IReadOnlyHostProvider>(("get_CurrentHost", (_, _) => new Dratavo.DorriRo.Framework.Client.Models.HostModel { Host = "127.0.0.1" })),
            FakeOf.Create<IMobiControlClientProvider>(("GetMcPublicServiceClient", (_, _) => Task.FromResult(device))), identities,
            FakeOf.Create<ITorreRelConfigurationHandler>(), _account.Keys, FakeOf.Create<IAudienceDictionary>(("get_Item", (_, _) => _account.Audience)),
            _account.OAuth, FakeOf.Create<IApiClientProvider>());
        _lastContext = context;
        return login.SignInWithSignedUriExchange(context);
    }

    private HttpContext _lastContext;

    [Fact]
    public async Task AssumeRoleSignsInForTheDeviceOfTheSignedUri()
    {
        Assert.Equal("dev-1", await AssumeRole(deviceFound: true));
        Assert.Contains("XsAssumeRole=", string.Join("\n", _lastContext.Response.Headers.Select(h => h.Key + ": " + h.Value)));
    }

    [Fact]
    public async Task AssumeRoleIsRefusedWhenTheDeviceServerDoesNotKnowTheDevice()
    {
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => AssumeRole(deviceFound: false));
    }

    [Fact]
    public async Task AConfigSectionIsWrittenAndReadBack()
    {
        var put = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Put, "config/mcp", "{\"enabled\":true}"));
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);

        var get = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Get, "config/mcp"));
        Assert.Equal(HttpStatusCode.OK, get.StatusCode);
        Assert.True(JToken.Parse(await get.Content.ReadAsStringAsync()).Value<bool>());
        Assert.True(((McpConfig)_account.SettingsStore[typeof(McpConfig)]).Enabled);
    }

    [Fact]
    public async Task AUsersOnboardingStateIsWrittenAndReadBackFromTheSettingsStore()
    {
        var put = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Put, "config/onboarding", "{\"step\":3}"));
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);

        var get = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Get, "config/onboarding"));
        Assert.Equal(HttpStatusCode.OK, get.StatusCode);
        Assert.Equal(3, JToken.Parse(await get.Content.ReadAsStringAsync())["step"].Value<int>());
        Assert.Contains(_account.StoredSettings, s => s.Name == "OnboardingConfig" && s.UserId != null);
    }

    [Fact]
    public async Task ThePermissionsOfAResourceAreListedForAUserWithAccess()
    {
        var response = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Get, "permission/Group/5/"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var permissions = JToken.Parse(await response.Content.ReadAsStringAsync())["permissions"].Values<string>();
        Assert.Equal(new[] { "ViewTickets", "EditTickets" }, permissions);
    }

    [Fact]
    public async Task ThePermissionsOfAResourceAreRefusedWithoutAccess()
    {
        var response = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Get, "permission/Group/6/"));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task LicenceActivationIsRefusedByTheLicenceServer()
    {
        var response = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Put, "config/license", "{\"serialKey\":\"AAAA-BBBB\"}"));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("refused", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task TheLicenceStatusIsNotValid()
    {
        var response = await _account.Client.SendAsync(_account.AdminRequest(HttpMethod.Get, "config/license/status"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        // The stored licence has no dates and the licence server gives none: inactive, not valid.
        var status = JToken.Parse(await response.Content.ReadAsStringAsync());
        Assert.Equal(Dratavo.DorriRo.Framework.Security.LicenseStatus.Inactive, status.Type == JTokenType.String
            ? Enum.Parse<Dratavo.DorriRo.Framework.Security.LicenseStatus>((string)status) : (Dratavo.DorriRo.Framework.Security.LicenseStatus)(int)status);
    }
}
