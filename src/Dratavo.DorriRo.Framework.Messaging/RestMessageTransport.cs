using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;

using log4net;

using Dratavo.DorriRo.Framework.Core.Configuration;

using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Posts each message to the RestMessageController of every active host, this one included so
    /// that the other services of this process get it too. Each post carries a token of the
    /// default API client and is retried as configured; a host that still fails is logged and
    /// skipped.
    /// </summary>
    public class RestMessageTransport : IMessageTransport, IRestMessenger
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RestMessageTransport));

        private static readonly TimeSpan TokenLifetime = TimeSpan.FromMinutes(5);

        public RestMessageTransport(JwtAudience audience, IServiceClientFactory serviceClientFactory, RestMessageTransportConfig config, IEncryptionManager encryptionManager)
        {
            ServiceClientFactory = serviceClientFactory ?? throw new ArgumentNullException(nameof(serviceClientFactory));
            Config = config ?? throw new ArgumentNullException(nameof(config));
            TokenGenerator = new TokenGenerator(ConfigurationManager.Default, audience, encryptionManager ?? throw new ArgumentNullException(nameof(encryptionManager)));
        }

        public string TransportName => "rest";

        private IServiceClientFactory ServiceClientFactory { get; }

        private IMessageRetryConfig Config { get; }

        private TokenGenerator TokenGenerator { get; }

        public Task SendAsync(IMessage message)
        {
            var hosts = ServiceClientFactory.HostProvider.GetHosts(excludeCurrent: false, excludeInactive: true);
            return Task.WhenAll(hosts.Select(host => SendAsync(message, host)));
        }

        public async Task<ResponseStatus> SendAsync(IMessage message, HostModel host)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            Log.TraceBegin();
            var sender = message as IMessageSender;
            var restMessage = new Message<object>
            {
                Id = message.Id,
                Name = message.Name,
                Sender = sender?.Sender,
                SenderInstance = sender?.SenderInstance ?? Guid.Empty,
                TypedContent = message.Content
            };

            var client = ServiceClientFactory.CreateServiceClient<IRestMessageService>(host);
            client.Connection.ApplyToken(CreateToken());

            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    var status = await client.SendMessage(restMessage).ConfigureAwait(false);
                    Log.TraceEnd();
                    return status;
                }
                catch (Exception e) when (attempt < Config.RetryCount)
                {
                    Log.Warn($"Sending message {message.Name} ({message.Id}) to host {host.HostId} failed, retrying", e);
                    await Task.Delay(Config.RetryIntervalInMilliseconds).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error($"Sending message {message.Name} ({message.Id}) to host {host.HostId} failed", e);
                    Log.TraceEnd();
                    return ResponseStatus.Failed;
                }
            }
        }

        private string CreateToken()
        {
            var identity = new ClaimsIdentity(new GenericIdentity(nameof(RestMessageTransport)), new[] { new Claim("Service", "Messaging") });
            return TokenGenerator.GenerateHelpDeskToken(identity, (int)TokenLifetime.TotalSeconds);
        }
    }
}
