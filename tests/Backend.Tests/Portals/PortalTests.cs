using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Site.Portals;
using Dratavo.DorriRo.Site.Portals.Extensions;
using Backend.Tests.SelfHost;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;

namespace Backend.Tests.Portals
{
    // The site is the "portalsTestSite" section of App.config: the folder PortalsTestSite served at "/".
    [Collection(nameof(FeatureToggles))]
    public sealed class PortalTests : IDisposable
    {
        private const string Script = "window.started = true;";

        private static readonly string AppScript = string.Concat(Enumerable.Repeat("console.log('portal');\n", 40));

        public PortalTests()
        {
            FeatureToggles.IsReadonlyModeEnabled = false;
            FeatureToggles.Toggles = new[]
            {
                new FeatureToggleConfigElement { Id = "AntiForgeryProtection", IsEnabled = true },
                new FeatureToggleConfigElement { Id = "ContentSecurityPolicy", IsEnabled = true },
            };

            var site = Directory.CreateDirectory(Path.GetFullPath("PortalsTestSite"));
            File.WriteAllText(Path.Combine(site.FullName, "index.html"), "<html><head><base href=\"/\"><meta name=\"xsrf-token\" content=\"placeholder\" /></head><body><script>" + Script + "</script></body></html>");
            File.WriteAllText(Path.Combine(site.FullName, "app.js"), AppScript);
        }

        public void Dispose()
        {
            FeatureToggles.Toggles = null;
        }

        [Fact]
        public async Task Portal_ServesFileAndItsPrecompressedForm_WithCspAndCsrfCookie()
        {
            var keys = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());
            using var host = await StartPortalAsync(keys);
            var client = host.GetTestServer().CreateClient();

            var plain = await client.GetAsync("/app.js");
            Assert.Equal(AppScript, await plain.Content.ReadAsStringAsync());
            Assert.Equal(FakeSecurityHeadersProvider.Policy, plain.Headers.GetValues("Content-Security-Policy").Single());

            var request = new HttpRequestMessage(HttpMethod.Get, "/app.js");
            request.Headers.AcceptEncoding.ParseAdd("br");
            var compressed = await client.SendAsync(request);
            Assert.Equal("br", compressed.Content.Headers.ContentEncoding.Single());
            using (var reader = new StreamReader(new BrotliStream(await compressed.Content.ReadAsStreamAsync(), CompressionMode.Decompress)))
            {
                Assert.Equal(AppScript, await reader.ReadToEndAsync());
            }

            var ticket = new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("UserId", Guid.NewGuid().ToString()) }, "XSAuth")), "XSAuth");
            var page = new HttpRequestMessage(HttpMethod.Get, "/index.html");
            page.Headers.Add("Cookie", "XSAuth=" + new EncryptedCookieSecureDataFormat(keys).Protect(ticket));
            var index = await client.SendAsync(page);

            Assert.Contains(index.Headers.GetValues("Set-Cookie"), cookie => cookie.StartsWith(".AspNetCore.Antiforgery.", StringComparison.Ordinal));
            Assert.DoesNotContain("content=\"placeholder\"", await index.Content.ReadAsStringAsync());
            Assert.Contains("'sha256-" + Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(Script))) + "'", index.Headers.GetValues("Content-Security-Policy").Single());
        }

        [Fact]
        public async Task Portal_BindsTheCsrfTokenToTheUserSignedInOnlyThroughAnAssumedRole()
        {
            var keys = EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData());
            using var host = await StartPortalAsync(keys);
            var user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("UserId", Guid.NewGuid().ToString()) }, "AssumeRole"));
            var page = new HttpRequestMessage(HttpMethod.Get, "/index.html?xdmt=7");
            page.Headers.Add("Cookie", "XsAssumeRole=" + new EncryptedCookieSecureDataFormat(keys).Protect(new AuthenticationTicket(user, "AssumeRole")));
            var index = await host.GetTestServer().CreateClient().SendAsync(page);

            var post = new DefaultHttpContext { RequestServices = host.Services, User = user };
            post.Request.Method = "POST";
            post.Request.Scheme = "https";
            post.Request.Headers.Cookie = index.Headers.GetValues("Set-Cookie").Single(cookie => cookie.StartsWith(".AspNetCore.Antiforgery.", StringComparison.Ordinal)).Split(';')[0];
            post.Request.Headers["X-Xsrf-Token"] = Regex.Match(await index.Content.ReadAsStringAsync(), "name=\"xsrf-token\" content=\"([^\"]*)\"").Groups[1].Value;

            Assert.True(await host.Services.GetRequiredService<IAntiforgery>().IsRequestValidAsync(post));
        }

        // Registered as the host's bootstrapper (019) does: the portal's Unity container is the parent of the web host's.
        [Fact]
        public async Task Portal_AnswersTheHealthCheckInsteadOfTheFileServer()
        {
            using var host = await StartPortalAsync(EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData()));

            var result = JsonConvert.DeserializeObject<HealthCheckResult>(await host.GetTestServer().CreateClient().GetStringAsync("/healthcheck"));

            Assert.Equal(HealthStatus.Healthy, result.Status);
        }

        [Fact]
        public async Task Portal_SendsAnUnauthenticatedPageToLoginWithItsQueryInTheReturnUrl()
        {
            using var host = await StartPortalAsync(EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData()));

            var response = await host.GetTestServer().CreateClient().GetAsync("/index.html?lang=fr");

            Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
            var returnUrl = HttpUtility.UrlDecode(QueryHelpers.ParseQuery(response.Headers.Location.Query)["state"]);
            Assert.Equal("?lang=fr", new Uri(returnUrl).Query);
        }

        [Theory]
        [InlineData("default-src 'self'", "default-src 'self'; ")]
        [InlineData(null, " ")]
        public async Task Portal_AddsTheScriptDirectiveToAPolicyWithoutOne(string policy, string expectedStart)
        {
            using var host = await StartPortalAsync(EncryptionManager.CreateFromString(EncryptionManager.GenerateNewKeyData()), policy);

            var index = await host.GetTestServer().CreateClient().GetAsync("/index.html");

            var hash = Convert.ToBase64String(System.Security.Cryptography.SHA256.HashData(Encoding.UTF8.GetBytes(Script)));
            Assert.Equal(expectedStart + "script-src 'self' 'unsafe-inline' 'sha256-" + hash + "';", index.Headers.GetValues("Content-Security-Policy").Single());
        }

        [Fact]
        public async Task Csrf_GivesTheResponseBodyBackWhenALaterStepThrows()
        {
            var body = new MemoryStream();
            var context = new DefaultHttpContext();
            context.Response.Body = body;
            var app = new ApplicationBuilder(new ServiceCollection().BuildServiceProvider());
            app.UseDorriRoCsrf().Run(_ => throw new InvalidOperationException());

            await Assert.ThrowsAsync<InvalidOperationException>(() => app.Build()(context));
            Assert.Same(body, context.Response.Body);
        }

        private static async Task<IHost> StartPortalAsync(IEncryptionManager keys, string policy = FakeSecurityHeadersProvider.Policy)
        {
            var container = new UnityContainer();
            container.RegisterInstance(new OAuthConfigSection { ValraNixProvider = new OAuthProviderConfigElement { RefreshTokenExpireTimeInSeconds = 3600 } });
            container.RegisterInstance(keys);
            container.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions()));
            container.RegisterSingleton<IHttpContextAccessor, HttpContextAccessor>();
            container.RegisterInstance<IHealthCheckProvider>(new DefaultHealthCheckProvider(null, new IHealthCheck[0]));

            var startup = new Startup { CustomConfigSectionName = "portalsTestSite" };
            var host = new HostBuilder()
                .UseOwnUnityServiceProvider(container)
                .ConfigureWebHostDefaults(web => web
                    .UseTestServer(options => options.BaseAddress = new Uri("https://localhost/"))
                    .ConfigureServices(services =>
                    {
                        startup.ConfigureServicesWithUnity(services, container);
                        services.Configure<KeyManagementOptions>(options => options.XmlRepository = new InMemoryXmlRepository());
                        services.AddSingleton<ISecurityHeadersProvider>(new FakeSecurityHeadersProvider(policy));
                    })
                    .Configure(app => startup.Configuration(app, container)))
                .Build();
            await host.StartAsync();
            return host;
        }
    }
}
