using System.Linq;
using System.Reflection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Hosting.Startup;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Unity;
using Xunit;

namespace Backend.Tests.Hosting
{
    // HostBundle reads the toggles of FeatureToggles; chat integration is off here (no system database).
    [Collection(nameof(FeatureToggles))]
    public sealed class HostBundleTests : System.IDisposable
    {
        public void Dispose()
        {
            FeatureToggles.IsReadonlyModeEnabled = false;
            FeatureToggles.Toggles = null;
        }

        private static string[] ServicesOf(HostBundle bundle)
        {
            var host = (Host)typeof(HostBundle).GetProperty("Host", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bundle);
            return host.Services.Keys.ToArray();
        }

        private static void Toggles(params string[] on)
        {
            FeatureToggles.IsReadonlyModeEnabled = false;
            FeatureToggles.Toggles = on.Select(id => new FeatureToggleConfigElement { Id = id, IsEnabled = true }).ToList();
        }

        [Fact]
        public void Adds_exactly_the_services_whose_toggles_are_on_in_the_codes_order()
        {
            Toggles("EnableAspNetCore", "EnableAspNetCore_MockService", "EnableAspNetCore_GroupService", "EnableAspNetCore_NotificationService", "EnableAspNetCore_EmailService");

            using var bundle = new HostBundle();

            Assert.Equal(new[] { "group", "saFileServer", "search", "reports", "email", "mock", "notification", "system" }, ServicesOf(bundle));
        }

        [Fact]
        public async Task Kestrel_binds_every_endpoint_of_a_service_with_its_own_path_base()
        {
            Toggles("EnableAspNetCore", "EnableAspNetCore_GroupService", "UseKestrelServer");
            using var bundle = new HostBundle();
            var host = (Host)typeof(HostBundle).GetProperty("Host", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(bundle);
            var startWebApp = (Func<IEnumerable<string>, IUnityContainer, Action<IApplicationBuilder>, Action<IServiceCollection>, IDisposable>)
                typeof(ServiceHost).GetProperty("StartWebApp", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Services["group"]);
            var url = $"http://127.0.0.1:{Backend.Tests.CommConnections.CommPeers.FreePort()}";

            using var web = startWebApp([url + "/a", url + "/b"], null, app => app.Run(c => c.Response.WriteAsync(c.Request.PathBase)), _ => { });
            using var client = new HttpClient();

            Assert.Equal("/a", await client.GetStringAsync(url + "/a/x"));
            Assert.Equal("/b", await client.GetStringAsync(url + "/b/x"));
        }
    }
}
