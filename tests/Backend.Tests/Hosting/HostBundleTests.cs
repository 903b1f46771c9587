using System.Linq;
using System.Reflection;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Hosting.Startup;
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
    }
}
