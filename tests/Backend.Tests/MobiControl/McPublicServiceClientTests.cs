using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

using Microsoft.Extensions.Caching.Memory;

using Backend.Tests.FrameworkClient;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security;
using Xunit;

namespace Backend.Tests.MobiControl
{
    /// <summary>
    /// The device-management server's REST API is a local listener; the clients are made by the
    /// service factory from a stored connection, as the client provider does.
    /// </summary>
    public class McPublicServiceClientTests
    {
        private static IMcPublicService CreateClient(LocalHttpServer server, ILicenseDataProvider licenseDataProvider = null)
        {
            var connection = new McConnectionModel { Id = 1, ConnectionName = "mc", AccessUrl = $"http://127.0.0.1:{server.Port}/MobiControl" };
            var factory = new McServiceFactory(licenseDataProvider, new MemoryCache(new MemoryCacheOptions()), new FakeMobiControlInfoService());
            return factory.CreateMcPublicService(connection.ToRestApiConfig(null), connection.Id, skipLicenseCheck: licenseDataProvider == null);
        }

        public static TheoryData<MobiControlTokenRequest, string> TokenRequests => new TheoryData<MobiControlTokenRequest, string>
        {
            { new MobiControlAuthorizationCodeTokenRequest("id", "secret", "code1"), "grant_type=authorization_code&code=code1" },
            { new MobiControlPasswordTokenRequest("id", "secret", "user", "pw"), "grant_type=password&username=user&password=pw" },
            { new MobiControlTokenRefreshRequest("id", "secret", "r1"), "grant_type=refresh_token&refresh_token=r1" },
            { new MobiControlTokenExchangeRequest("id", "secret", "s1", "res", "aud", "sc"), "grant_type=dratavo_dorriro_token_exchange&resource=res&audience=aud&subject_token=s1&subject_token_type=urn%3Aietf%3Aparams%3Aoauth%3Atoken-type%3Aaccess_token&scope=sc" },
            { new MobiControlServiceAccountTokenRequest("id", "secret", "DorriRoServicePrincipal"), "grant_type=client_credentials&scope=DorriRoServicePrincipal&audience=dratavo_idp" },
            { new SignedUriExchangeTokenRequest("id", "secret", "u1"), "grant_type=urn%3Adratavo%3Aparams%3Aoauth%3Agrant-type%3Asigned-uri-exchange&subject_token=u1&subject_token_type=urn%3Adratavo%3Atoken-type%3Asigned-uri" }
        };

        [Theory]
        [MemberData(nameof(TokenRequests))]
        public async Task RequestToken_PostsTheGrantWithTheClientCredentialsAndReadsTheToken(MobiControlTokenRequest request, string expectedForm)
        {
            using var server = new LocalHttpServer(200, "{\"access_token\":\"t1\",\"token_type\":\"bearer\",\"expires_in\":3600}");

            var token = await CreateClient(server).RequestToken(request);

            Assert.Equal("POST /MobiControl/api/token", server.Method + " " + server.PathAndQuery);
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("id:secret")), server.Authorization);
            Assert.Equal(expectedForm, server.Body);
            Assert.Equal(("t1", 3600), (token.Token, token.ExpiresInSeconds));
        }

        [Fact]
        public async Task GetDevices_QueriesThePlatformsPageWithTheBearerTokenAndReadsTheDevices()
        {
            using var server = new LocalHttpServer(200, "[{\"DeviceId\":\"d1\",\"DeviceName\":\"Phone\"}]");
            var client = CreateClient(server);
            client.Connection.ApplyToken("abc");

            var devices = await client.GetDevices(new[] { McDevicePlatform.Android, McDevicePlatform.iOS }, "DeviceName", 5, 10);

            Assert.Equal("/MobiControl/api/devices?filter=Platform:Android,Platform:iOS&order=DeviceName&skip=5&take=10", server.PathAndQuery);
            Assert.Equal("Bearer abc", server.Authorization);
            Assert.Equal("d1:Phone", devices.Select(d => d.DeviceId + ":" + d.DeviceName).Single());
        }

        [Fact]
        public async Task GetDeviceGroups_QueriesTheChildGroupsOfThePath()
        {
            using var server = new LocalHttpServer(200, "[{\"Name\":\"Sales\",\"Path\":\"\\\\\\\\Company\\\\Sales\"}]");

            var groups = await CreateClient(server).GetDeviceGroupsAsync("\\\\Company");

            Assert.Equal("/MobiControl/api/devicegroups?parentPath=%5C%5CCompany", server.PathAndQuery);
            Assert.Equal("Sales:\\\\Company\\Sales", groups.Select(g => g.Name + ":" + g.Path).Single());
        }

        [Fact]
        public async Task ACallTheServerRejects_ThrowsWithItsStatusAndBody()
        {
            using var server = new LocalHttpServer(401, "{\"message\":\"expired\"}");

            var error = await Assert.ThrowsAsync<RestRequestException>(() => CreateClient(server).GetDevice("d1"));

            Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
            Assert.Equal("{\"message\":\"expired\"}", error.ResponseContent);
        }

        [Fact]
        public async Task ACallWithoutAVerifiedLicence_IsRefusedBeforeAnythingIsSent()
        {
            using var server = new LocalHttpServer(200, "[]");
            var dataProvider = new FakeMcConnectionsDataProvider();
            dataProvider.Licenses[0] = CachedLicenseDataProviderTests.ActiveLicenseWithForeignSignature();

            var client = CreateClient(server, CachedLicenseDataProviderTests.CreateProvider(dataProvider));

            await Assert.ThrowsAsync<PublicSecurityException>(() => client.GetDevices(new[] { McDevicePlatform.Android }, null, 0, 0));
            Assert.Equal(0, server.RequestCount);
        }
    }
}
