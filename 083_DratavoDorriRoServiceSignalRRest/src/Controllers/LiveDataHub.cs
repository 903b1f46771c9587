/*
 * Serves a SignalR hub that reports each connection's opening and closing to the client
 * credentials provider, in both cases after the base hub logic has run. Authorized callers can
 * hand in a fresh access token. The provider attaches it to the calling connection, and the hub
 * then announces it to other services as a credentials-renewed message. Topic subscribe and
 * unsubscribe calls are passed to the subscriptions handler keyed by connection id, so each
 * connection of a user keeps its own subscriptions.
 */
using System;
using System.Threading.Tasks;
using log4net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;

namespace Dratavo.DorriRo.Service.SignalR.RestApi.Controllers
{
    public sealed class LiveDataHub : Hub
    {
        private IMessenger Messenger { get; }
        private ISubscriptionsHandler SubscriptionsHandler { get; }
        private IClientCredentialsProvider ClientCredentialsProvider { get; }

        /// <summary>
        /// All three dependencies are required; a null one throws ArgumentNullException when the
        /// hub is constructed.
        /// </summary>
        public LiveDataHub(IClientCredentialsProvider clientCredentialsProvider, IMessenger messenger, ISubscriptionsHandler subscriptionsHandler)
        {
            Messenger = messenger ?? throw new ArgumentNullException(nameof(messenger));
            SubscriptionsHandler = subscriptionsHandler ?? throw new ArgumentNullException(nameof(subscriptionsHandler));
            ClientCredentialsProvider = clientCredentialsProvider ?? throw new ArgumentNullException(nameof(clientCredentialsProvider));
        }

        public override async Task OnConnectedAsync()
        {
            log.TraceBegin();
            await base.OnConnectedAsync();

            // The event is built from the hub context after the base call, so the provider
            // receives the id and user of the connection that has just opened.
            var connectEvent = ClientConnectEvent.FromHubConnectionContext(Context);
            ClientCredentialsProvider.OnClientConnected(connectEvent);

            log.TraceEnd();
        }

        public override async Task OnDisconnectedAsync(Exception exception)
        {
            log.TraceBegin();

            await base.OnDisconnectedAsync(exception);

            var disconnectEvent = ClientDisconnectEvent.FromHubConnectionContext(Context);
            ClientCredentialsProvider.OnClientDisconnected(disconnectEvent);

            log.TraceEnd();
        }

        [Authorize]
        public void AccessToken(string token)
        {
            // The public id is read from the identity the connection is authenticated with, before
            // the token is applied, so the published message names that user rather than anything
            // carried in the new token.
            var userPublicId = Context.User.Identity.GetUserInfoPublicId();
            ClientCredentialsProvider.UpdateAccessToken(Context.User, Context.ConnectionId, token);

            var outgoingMessage = new OperationMessageContent<McConnectionCredentialsRenewed>
                                  {
                                      Operation = ResourceOperation.Modify,
                                      UserId = userPublicId,
                                      NewValue = new McConnectionCredentialsRenewed
                                                 {
                                                     UserPublicId = userPublicId,
                                                     Token = token
                                                 }
                                  };
            // Wait blocks the hub call until publishing finishes. A failing publish therefore
            // reaches this invocation as an AggregateException, after the provider has already
            // stored the token.
            Messenger.PublishAsync("McConnection.Credentials.Renewed", outgoingMessage).Wait();
        }

        [Authorize]
        public void SubscribeTopic(TopicDescriptor topicDescriptor)
        {
            SubscriptionsHandler.SubscribeTopic(Context.ConnectionId, topicDescriptor);
        }

        [Authorize]
        public void UnsubscribeTopic(TopicDescriptor topicDescriptor)
        {
            SubscriptionsHandler.UnsubscribeTopic(Context.ConnectionId, topicDescriptor);
        }

        #region privates

        private static readonly ILog log = LogManager.GetLogger(typeof(LiveDataController));

        #endregion
    }
}
