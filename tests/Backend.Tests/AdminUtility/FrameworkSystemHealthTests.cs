using System.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Utility.Admin.Framework.Config;
using Dratavo.DorriRo.Utility.Admin.Framework.Data;
using Dratavo.DorriRo.Utility.Admin.Framework.Tests;
using Xunit;

namespace Backend.Tests.AdminUtility;

// System Health page (115): a health test run through HealthCheck shows the state its input gives. The
// system service's health endpoint and the REST APIs' key checks are a local web server; the service's
// "services"/"restApis" sections are read from a config file, the rest of the DorriRo configuration is
// faked at its interface.
public sealed class FrameworkSystemHealthTests : IAsyncLifetime
{
    private WebApplication server;
    private HealthCheckResult serviceHealth;
    private readonly Dictionary<string, IResult> keysHealth = new();
    private string configPath;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        server = builder.Build();
        server.MapGet("/dorriro/system/healthcheck", () => Results.Content(JsonConvert.SerializeObject(serviceHealth), "application/json"));
        server.MapGet("/keys/{api}/healthcheck", (string api) => keysHealth[api]);
        await server.StartAsync();

        configPath = Path.Combine(Path.GetTempPath(), $"admin-health-{Guid.NewGuid():N}.config");
        File.WriteAllText(configPath, $"""
            <configuration>
              <configSections>
                <section name="services" type="Dratavo.DorriRo.Framework.Security.Models.ServiceConfigCollection, Dratavo.DorriRo.Framework.Security" />
                <section name="restApis" type="Dratavo.DorriRo.Framework.Security.Models.RestApiConfigCollection, Dratavo.DorriRo.Framework.Security" />
              </configSections>
              <services hostId="{Guid.NewGuid()}">
                <add name="system" scheme="http" port="0" endPoint="dorriro/system" />
              </services>
              <restApis>
                <add name="systemRestApi" baseUri="{server.Urls.First()}/dorriro/system/">
                  <apiEndPoints><add name="HealthCheck" path="healthcheck" /></apiEndPoints>
                </add>
                <add name="accountRestApi" baseUri="{server.Urls.First()}/keys/account/">
                  <apiEndPoints><add name="HealthCheck" path="healthcheck" /></apiEndPoints>
                </add>
                <add name="emailRestApi" baseUri="{server.Urls.First()}/keys/email/">
                  <apiEndPoints><add name="HealthCheck" path="healthcheck" /></apiEndPoints>
                </add>
                <add name="remoteControlRestApi" baseUri="{server.Urls.First()}/keys/remoteControl/">
                  <apiEndPoints><add name="HealthCheck" path="healthcheck" /></apiEndPoints>
                </add>
              </restApis>
            </configuration>
            """);
    }

    public async Task DisposeAsync()
    {
        await server.DisposeAsync();
        File.Delete(configPath);
    }

    private IHelpDeskConfigModel ServiceConfig(out ServiceConfigSection systemService)
    {
        var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
        var services = (ServiceConfigCollection)config.GetSection("services");
        var restApis = (RestApiConfigCollection)config.GetSection("restApis");
        systemService = services.Single(s => s.Name == "system");
        return FakeOf.Create<IHelpDeskConfigModel>(
            ("get_ServiceNameToRestApiNameMap", (_, _) => new Dictionary<string, string> { { "system", "systemRestApi" } }),
            ("get_MicroServices", (_, _) => services),
            ("get_RestApis", (_, _) => restApis));
    }

    [Fact]
    public async Task SystemServiceTestPassesOnAHealthyServiceAndFailsWithTheUnhealthyChecksMessage()
    {
        var config = ServiceConfig(out var systemService);
        var healthCheck = new HealthCheck();

        serviceHealth = new HealthCheckResult { Name = "system", Status = HealthStatus.Healthy };
        await healthCheck.RunTest(new HealthCheckSystemServiceTest(config, systemService));
        Assert.Equal(StatusState.Success, healthCheck.Status.StatusState);

        serviceHealth = new HealthCheckResult
        {
            Name = "system",
            Type = "aggregate",
            Status = HealthStatus.Unhealthy,
            Results = new[]
            {
                new HealthCheckResult { Name = "database", Type = "database", Status = HealthStatus.Healthy },
                new HealthCheckResult { Name = "enckey", Type = "enckey", Status = HealthStatus.Unhealthy, Message = "Key container missing" }
            }
        };
        await healthCheck.RunTest(new HealthCheckSystemServiceTest(config, systemService));
        Assert.Equal(StatusState.Failed, healthCheck.Status.StatusState);
        var failure = Assert.IsType<AggregateException>(healthCheck.Status.Exception);
        Assert.Contains(failure.Flatten().InnerExceptions, e => e.Message == "Key container missing");
    }

    [Fact]
    public async Task KeysTestChecksEveryRestApiAndShowsAllTheirFailuresTogether()
    {
        var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = configPath }, ConfigurationUserLevel.None);
        var restApis = (RestApiConfigCollection)config.GetSection("restApis");
        var healthCheck = new HealthCheck();
        serviceHealth = new HealthCheckResult { Status = HealthStatus.Healthy };
        keysHealth["account"] = Results.StatusCode(500);
        keysHealth["email"] = Results.Content("not json", "application/json");
        keysHealth["remoteControl"] = Results.Content(JsonConvert.SerializeObject(new HealthCheckResult { Status = HealthStatus.Healthy }), "application/json");

        await healthCheck.RunTest(new KeysTest(FakeOf.Create<ILiveHelpDeskConfig>(("get_RestApis", (_, _) => restApis))));

        Assert.Equal(StatusState.Failed, healthCheck.Status.StatusState);
        var failure = Assert.IsType<AggregateException>(healthCheck.Status.Exception);
        Assert.Equal(2, failure.InnerExceptions.Count);
    }

    [Fact]
    public async Task AServiceWithoutAConfiguredWebConsoleShowsNoStateInsteadOfAFailure()
    {
        var healthCheck = new HealthCheck();

        await healthCheck.RunTest(new WebConsoleTest(FakeOf.Create<IHelpDeskConfigModel>()));

        Assert.Equal(StatusState.None, healthCheck.Status.StatusState);
        Assert.IsType<Dratavo.DorriRo.Utility.Admin.Framework.Exceptions.NotConfiguredException>(healthCheck.Status.Exception);
    }
}
