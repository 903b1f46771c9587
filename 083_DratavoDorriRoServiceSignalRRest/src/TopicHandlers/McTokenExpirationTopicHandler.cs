/*
 * Asks a user's connection to re-authenticate when its credentials are expiring, sending
 * "onReauthenticateRequest" with the expiry time. Only the last connection id that the credentials
 * provider returns for the user is notified.
 */
using System;
using System.Linq;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Microsoft.AspNetCore.SignalR;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers
{
    public class McTokenExpirationTopicHandler : BaseTopicHandler
    {
        private const string ReauthenticationRequestMethod = "onReauthenticateRequest";

        private static readonly ILog log = LogManager.GetLogger(typeof(McTokenExpirationTopicHandler));

        public McTokenExpirationTopicHandler(IClientCredentialsProvider clientCredentialsProvider, Lazy<IHubContext<LiveDataHub>> hubContext)
            : base(clientCredentialsProvider, hubContext)
        {
        }

        public override bool HandleMessage<T>(T message)
        {
            log.TraceBegin();

            // Any message that is not a McConnectionCredentialsExpiring casts to null and is
            // reported as unhandled.
            var result = HandleMcExpiredMessage(message as McConnectionCredentialsExpiring);

            log.TraceEnd();

            return result;
        }

        private void NotifyConnection(string connectionId, DateTime? expireTime)
        {
            // When the message has no expiry time, the current UTC time is sent instead. For
            // example, a null CurrentTokenExpirationUtc becomes "now".
            Context.Clients.Client(connectionId).SendAsync(ReauthenticationRequestMethod, expireTime ?? DateTime.UtcNow);
        }

        private bool HandleMcExpiredMessage(McConnectionCredentialsExpiring message)
        {
            log.TraceBegin();
            var isHandled = false;
            if (message != null)
            {
                // LastOrDefault picks the final id. With no connections it gives null, which the
                // check below treats like an empty id, and the method returns false.
                var connection = ClientCredentialsProvider.ResolveConnections(message.UserPublicId).LastOrDefault();
                if (!string.IsNullOrEmpty(connection))
                {
                    NotifyConnection(connection, message.CurrentTokenExpirationUtc);
                    isHandled = true;
                }
            }

            log.TraceEnd();

            return isHandled;
        }
    }
}
