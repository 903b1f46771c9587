using System.Net;
using System.Net.Http.Json;
using Backend.Tests.Rooms;
using Dratavo.DorriRo.LiveSupport.Host.Common;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Settings;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.LiveSupportHosts;

/// <summary>021's two controllers, registered by its AddMellerexDependency; the settings table is a fake.</summary>
[Collection(HostServicesCollection.Name)]
public class HostCommonControllerTests
{
    // No SQL Server here: nothing listens on port 1, so a connection fails at once.
    private const string Unreachable = "Server=127.0.0.1,1;Connect Timeout=1;Connect Retry Count=0";

    private static async Task<HttpResponseMessage> Send(Fake<ISettingsDataProvider> settings, Func<HttpClient, Task<HttpResponseMessage>> request)
    {
        using var host = await new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(services =>
            {
                services.AddSingleton<IConfiguration>(new ConfigurationBuilder().Build());
                services.AddMellerexDependency(Unreachable);
                services.AddSingleton(settings.Object);
            })
            // The authorization check is the host's; the test starts behind it.
            .Configure(app => app.UseRouting().UseAuthorization().UseEndpoints(e => e.MapControllers().AllowAnonymous()))).StartAsync();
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
    public async Task McLicensePutStoresTheRegistrationCodeAndInstallation()
    {
        var settings = Fake<ISettingsDataProvider>.Create();
        var installation = Guid.NewGuid();

        var response = await Send(settings, c => c.PutAsJsonAsync("config/api/v1/mclicense", new { regCode = "REG-1", installationId = installation.ToString() }));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var stored = (McLicenseDetails)Assert.Single(settings.CallsTo(nameof(ISettingsDataProvider.SetMcLicenseDetails)))[0];
        Assert.Equal(("REG-1", installation), (stored.McRegistrationCode, stored.McInstallationId));
    }

    [Fact]
    public async Task DbCheckWithoutAConnectionStringIsABadRequest()
    {
        var response = await Send(Fake<ISettingsDataProvider>.Create(), c => c.GetAsync("api/v1/config/db/check"));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
    }

    [Fact]
    public async Task DbCheckWithAMalformedConnectionStringIsABadRequestWithTheReason()
    {
        var response = await Send(Fake<ISettingsDataProvider>.Create(), c => c.GetAsync("api/v1/config/db/check?connectionString=" + Uri.EscapeDataString("NoSuchKeyword=1")));

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("nosuchkeyword", (await response.Content.ReadAsStringAsync()).ToLowerInvariant());
    }

    [Fact]
    public async Task DbCheckOfAnUnreachableServerAnswersWithTheSqlErrorAndNumber()
    {
        var response = await Send(Fake<ISettingsDataProvider>.Create(), c => c.GetAsync("api/v1/config/db/check?connectionString=" + Uri.EscapeDataString(Unreachable)));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Matches(@"\(-?\d+\)""?$", await response.Content.ReadAsStringAsync());
    }
}
