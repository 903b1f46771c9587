using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Hosting.Service;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.Hosting
{
    // The Windows service (009): ServiceBase runs only on Windows, so the test starts the generic host's
    // hosted service that its OnStart starts. The test configuration has no system database, so the
    // start of the services stops at the master key read.
    [Collection(nameof(FeatureToggles))]
    public sealed class WindowsServiceTests : IDisposable
    {
        public void Dispose()
        {
            FeatureToggles.IsReadonlyModeEnabled = false;
            FeatureToggles.Toggles = null;
        }

        [Fact]
        public async Task The_service_starts_the_bundles_services_and_its_run_fails_with_the_start()
        {
            using var host = Dratavo.DorriRo.Hosting.Service.Program.CreateHostBuilder(Array.Empty<string>()).Build();
            var service = host.Services.GetServices<IHostedService>().OfType<DorriRoService>().Single();

            await service.StartAsync(CancellationToken.None);

            var failure = await Assert.ThrowsAnyAsync<Exception>(() => service.ExecuteTask);
            Assert.Contains("SystemDatabaseConnection", failure.Message);
            await service.StopAsync(CancellationToken.None);
        }
    }
}
