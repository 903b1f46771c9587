using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Xunit;

namespace Backend.Tests.RestApi
{
    public class HealthCheckTests
    {
        private readonly FakeHealthCheck _database = new FakeHealthCheck("database", HealthStatus.Unhealthy);

        private readonly FakeHealthCheck _api = new FakeHealthCheck("api", HealthStatus.Healthy);

        [Fact]
        public async Task HealthCheck_RunsTheAskedTypesAndReportsTheWorstStatus()
        {
            using var host = await StartAsync();
            var client = host.GetTestClient();

            var api = JsonConvert.DeserializeObject<HealthCheckResult>(await client.GetStringAsync("/healthcheck?types=api"));
            var all = JsonConvert.DeserializeObject<HealthCheckResult>(await client.GetStringAsync("/healthcheck"));

            Assert.Equal(HealthStatus.Healthy, api.Status);
            Assert.Single(api.Results);
            Assert.Equal(HealthStatus.Unhealthy, all.Status);
            Assert.Equal(2, System.Linq.Enumerable.Count(all.Results));
        }

        [Fact]
        public async Task HealthCheck_TestsTheChecksAgainstTheConnectionStringPosted()
        {
            using var host = await StartAsync();
            var request = new HealthCheckRequestModel { HealthCheckTypes = new[] { "database" }, ConnectionString = "Server=other" };

            var response = await host.GetTestClient().PostAsync("/healthcheck", new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json"));

            Assert.Equal(HealthStatus.Unhealthy, JsonConvert.DeserializeObject<HealthCheckResult>(await response.Content.ReadAsStringAsync()).Status);
            Assert.Equal("Server=other", _database.TestedConnectionString);
            Assert.Null(_api.TestedConnectionString);
        }

        private Task<Microsoft.Extensions.Hosting.IHost> StartAsync() => RestApiTestHost.StartAsync(services =>
        {
            services.AddSingleton<IHealthCheckProvider>(new DefaultHealthCheckProvider(null, new IHealthCheck[] { _database, _api }));
            services.AddSingleton<IServiceClientFactory>(new ServiceClientFactory(new Backend.Tests.FrameworkClient.FakeServicesConfigurationManager(1), new Backend.Tests.FrameworkClient.FakeHostProvider()));
            services.AddSingleton(new HealthCheckControllerConfig());
        });
    }
}
