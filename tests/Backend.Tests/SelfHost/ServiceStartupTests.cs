using Xunit;
using System.Net;
using System.Security.Claims;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Backend.Tests.SystemManagement;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.SelfHost.Filters;
using Dratavo.DorriRo.Framework.SelfHost.Middleware;

namespace Backend.Tests.SelfHost;

[Collection(SystemServiceCollection.Name)]
public class ServiceStartupTests
{
    private readonly SystemServiceFixture _system;

    public ServiceStartupTests(SystemServiceFixture system)
    {
        _system = system;
    }

    [Fact]
    public async Task TheServiceAnswersUnderItsEndPointOnly()
    {
        var underEndPoint = await _system.Client.SendAsync(_system.AdminRequest(HttpMethod.Get, "/dorriro/system/hosts"));
        var elsewhere = await _system.Client.SendAsync(_system.AdminRequest(HttpMethod.Get, "/dorriro/other/hosts"));

        Assert.Equal(HttpStatusCode.OK, underEndPoint.StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, elsewhere.StatusCode);
    }

    [Fact]
    public async Task TheLicenceFilterRefusesWhatTheLicenceDoesNotAllow()
    {
        // The licence has no dates, and the API clients ask for a development licence.
        var response = await _system.Client.SendAsync(_system.AdminRequest(HttpMethod.Get, "/dorriro/system/apiClients"));

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Contains("licence status Inactive", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AnUnauthenticatedRequestIsRefused()
    {
        var response = await _system.Client.GetAsync("/dorriro/system/hosts");

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    [Fact]
    public async Task AUserWithoutASessionIsRefusedWhateverTheQueryNames()
    {
        var token = _system.Tokens.GenerateHelpDeskToken(new ClaimsIdentity(new[] { new Claim("UserId", Guid.NewGuid().ToString()) }), 600);
        foreach (var uri in new[] { "/dorriro/system/hosts", "/dorriro/system/hosts?next=/account/login" })
        {
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Authorization = new("Bearer", token);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _system.Client.SendAsync(request)).StatusCode);
        }
    }

    [Fact]
    public async Task ResponsesCarryTheSecurityHeaders()
    {
        var response = await _system.Client.GetAsync("/dorriro/system/hosts");

        Assert.Equal("SAMEORIGIN", response.Headers.GetValues("X-Frame-Options").Single());
        Assert.Equal("nosniff", response.Headers.GetValues("X-Content-Type-Options").Single());
        Assert.Equal("max-age=31536000; includeSubdomains", response.Headers.GetValues("Strict-Transport-Security").Single());
        Assert.Equal("strict-origin-when-cross-origin", response.Headers.GetValues("Referrer-Policy").Single());
        Assert.Contains("geolocation=()", response.Headers.GetValues("Permissions-Policy").Single());
    }

    [Fact]
    public async Task TheApiDescriptionIsSentWithoutInternalOperationsOnAServerThatDisallowsSynchronousWrites()
    {
        using var host = new HostBuilder().ConfigureWebHost(web => web.UseTestServer().Configure(app => app
            .UseMiddleware<SwaggerResponseMiddleware>()
            .Run(context => context.Response.WriteAsync("{\"paths\":{\"/a\":{\"get\":{}},\"/b\":{\"get\":{\"x-dratavo-internal\":true}}}}"))))
            .Start();

        var document = JObject.Parse(await host.GetTestClient().GetStringAsync("/swagger/docs/v1"));

        Assert.Equal(new[] { "/a" }, ((JObject)document["paths"]).Properties().Select(p => p.Name));
    }

    [Fact]
    public void ALicenceMeetsARequirementFromItsLowestStatusUp()
    {
        Assert.True(LicenseValidationFilter.IsMet(LicenseStatus.Inactive, LicenseStatus.New));
        Assert.True(LicenseValidationFilter.IsMet(LicenseStatus.GracePeriod, LicenseStatus.Full | LicenseStatus.GracePeriod));
        Assert.False(LicenseValidationFilter.IsMet(LicenseStatus.Expired, LicenseStatus.Active));
        Assert.False(LicenseValidationFilter.IsMet(LicenseStatus.Active, LicenseStatus.Development));
        Assert.False(LicenseValidationFilter.IsMet(null, LicenseStatus.New));
    }
}
