/*
 * Forwards check-in results to every live connection of the user. A completed result is sent under
 * "onDeviceCheckinCompleted" and a failed one under "onDeviceCheckinFailed", with the message
 * itself as the payload. The connection ids come from the shared client credentials provider.
 */
using System;
using System.Linq;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Microsoft.AspNetCore.SignalR;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers
{
    public class DeviceCheckinTopicHandler : BaseTopicHandler
    {
        private const string CheckinActionCompletedTransmissionMethod = "onDeviceCheckinCompleted";
        private const string CheckinActionFailedTransmissionMethod = "onDeviceCheckinFailed";

        private static readonly ILog log = LogManager.GetLogger(typeof(DeviceCheckinTopicHandler));

        public DeviceCheckinTopicHandler(IClientCredentialsProvider clientCredentialsProvider, Lazy<IHubContext<LiveDataHub>> hubContext)
            : base(clientCredentialsProvider, hubContext)
        {
        }

        public override bool HandleMessage<T>(T message)
        {
            log.TraceBegin();

            // The message is cast to each type with as, and the || stops at the first handler that
            // returns true. A CheckinActionCompleted returns true from the first call. A
            // CheckinActionFailed gives null there, so the second call runs. Any other type, or
            // null, gets false from both.
            var result = HandleCheckinMessageComplete(message as CheckinActionCompleted) || HandleCheckinMessageFailed(message as CheckinActionFailed);

            log.TraceEnd();

            return result;
        }

        private bool HandleCheckinMessageComplete(CheckinActionCompleted message)
        {
            log.TraceBegin();

            var isHandled = false;
            if (message != null)
            {
                var connections = GetConnections(message.UserInfoPublicId);
                // The message counts as handled once it is non-null, even when the user has no
                // connections and nothing is sent.
                NotifyConnections(connections, message);

                isHandled = true;
            }

            log.TraceEnd();

            return isHandled;
        }

        private bool HandleCheckinMessageFailed(CheckinActionFailed message)
        {
            log.TraceBegin();

            var isHandled = false;
            if (message != null)
            {
                var connections = GetConnections(message.UserInfoPublicId);
                NotifyConnectionsFailed(connections, message);

                isHandled = true;
            }

            log.TraceEnd();

            return isHandled;
        }

        private string[] GetConnections(Guid customerUserPublicId)
        {
            // The ids are materialised once, so the notify loop walks a fixed list.
            return ClientCredentialsProvider.ResolveConnections(customerUserPublicId).ToArray();
        }

        private void NotifyConnections(string[] connectionIds, CheckinActionCompleted checkinActionCompleted)
        {
            if (connectionIds is null)
            {
                throw new ArgumentNullException(nameof(connectionIds));
            }

            foreach (var connectionId in connectionIds)
            {
                // There is one send per connection id, and the client must register a handler
                // named "onDeviceCheckinCompleted" to receive it.
                Context.Clients.Client(connectionId).SendAsync(CheckinActionCompletedTransmissionMethod, checkinActionCompleted);
            }
        }

        private void NotifyConnectionsFailed(string[] connectionIds, CheckinActionFailed checkinActionCompleted)
        {
            if (connectionIds is null)
            {
                throw new ArgumentNullException(nameof(connectionIds));
            }

            foreach (var connectionId in connectionIds)
            {
                // The same loop as NotifyConnections, but with the failure method name.
                Context.Clients.Client(connectionId).SendAsync(CheckinActionFailedTransmissionMethod, checkinActionCompleted);
            }
        }
    }
}
