using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Backend.Tests.FrameworkClient;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests.FrameworkMessaging
{
    public class RestMessageTransportTests
    {
        private static readonly JwtAudience Audience = new JwtAudience { ClientId = "dorriro", Issuer = "dorriro" };

        [Fact]
        public async Task Transport_PostsThePublishedMessageToTheMessagesRouteOfEveryActiveHost()
        {
            using var server = new LocalHttpServer(200, "\"Processed\"");
            var hosts = new FakeHostProvider(FakeHostProvider.NewHost(2, status: HostStatus.Stopped));
            var factory = new ServiceClientFactory(new FakeServicesConfigurationManager(server.Port, "system"), hosts);
            var encryptionManager = new FakeEncryptionManager();
            var transport = new RestMessageTransport(Audience, factory, new RestMessageTransportConfig(), encryptionManager);
            var messenger = new Messenger(new MessagingConfig(), null, new[] { transport });
            messenger.Initialize("account");

            await messenger.PublishAsync("McConnection.Updated", 5);

            // The stopped host is left out.
            Assert.Equal(1, server.RequestCount);
            Assert.Equal("POST", server.Method);
            Assert.Equal("/dorriro/system/messages", server.PathAndQuery);
            var body = JObject.Parse(server.Body);
            Assert.Equal("McConnection.Updated", (string)body["Name"]);
            Assert.Equal("account", (string)body["Sender"]);
            Assert.Equal(5, (int)body["TypedContent"]);
            var ticket = new CustomJwtFormat(Audience, encryptionManager).Unprotect(server.Authorization.Substring("Bearer ".Length));
            Assert.True(ticket.Principal.HasClaim("Service", "Messaging"));
        }

        [Fact]
        public async Task SendAsync_RetriesAndReportsAHostThatKeepsFailing()
        {
            using var server = new LocalHttpServer(500, "{}");
            var factory = new ServiceClientFactory(new FakeServicesConfigurationManager(server.Port, "system"), new FakeHostProvider());
            var config = new RestMessageTransportConfig { RetryCount = 1, RetryIntervalInMilliseconds = 1 };
            var transport = new RestMessageTransport(Audience, factory, config, new FakeEncryptionManager());

            var status = await transport.SendAsync(new Message<int> { Name = "Host.Ping", TypedContent = 1 }, factory.HostProvider.CurrentHost);

            Assert.Equal(2, server.RequestCount);
            Assert.Equal(ResponseStatus.Failed, status);
        }

        private sealed class FakeEncryptionManager : IEncryptionManager
        {
            private readonly byte[] _tokenKey = new byte[64];

            public IEncryptionKey GetEncryptionKey(EncryptionKeyName keyName) => throw new NotSupportedException();

            public byte[] GetTokenKey() => _tokenKey;

            public void ReloadKeysFromDb(string connectionString) => throw new NotSupportedException();

            public string GenerateXdsToken(IEnumerable<Claim> claims, int durationSec) => throw new NotSupportedException();

            public string GenerateXdsToken(string claimType, string claimValue, int durationSec) => throw new NotSupportedException();
        }
    }
}
