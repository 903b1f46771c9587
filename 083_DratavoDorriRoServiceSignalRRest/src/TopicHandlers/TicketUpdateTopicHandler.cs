/*
 * Lets SignalR clients subscribe to per-ticket update topics and pushes ticket updates to them.
 * Subscribing first checks the topic's shape. It then proves the connection's user may read the
 * ticket by fetching it with a help desk token built from that user's identity, and only then adds
 * the connection to a group named by the topic descriptor. Updates arrive through HandleMessage
 * and are broadcast to the group named by the update's own descriptor, so the two descriptor
 * strings must match for an update to reach subscribers.
 */
using System.Globalization;
using Microsoft.AspNetCore.SignalR;
using Dratavo.DorriRo.Framework.Client.Connection.Extensions;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.SignalR;
using Dratavo.DorriRo.Service.Contracts.Ticket;
using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;
using Dratavo.DorriRo.Service.SignalR.RestApi.Extensions;
using Dratavo.DorriRo.Service.SignalR.RestApi.Models;
using Dratavo.DorriRo.Service.SignalR.RestApi.Providers;
using Unity;


namespace Dratavo.DorriRo.Service.SignalR.RestApi.TopicHandlers
{
    /// <summary>
    /// Handles TicketUpdated messages and distributes the information to TicketUpdated topic globally, 
    /// thus updating corresponding UI elements
    /// </summary>
    public class TicketUpdateTopicHandler : BaseTopicHandler
    {
        #region Private Constants

        /// <summary>
        /// Name of the client-side method each broadcast invokes; clients must listen for it to
        /// receive updates.
        /// </summary>
        private const string MethodNameInClient = "onTopicUpdate";
        private const string FailedToAccessTicket = "Failed to access a ticket {0} using User Identity for the UserInfoPublicId {1}";

        #endregion Private Constants


        #region Private Properties

        /// <summary>
        /// Resolves <see cref="ITicketService"/> service
        /// </summary>
        private ITicketService TicketService { get; }

        /// <summary>
        /// Token generator used to generate Help Desk token.
        /// </summary>
        private ITokenGenerator TokenGenerator { get; }

        #endregion Private Properties


        #region Constructor

        /// <summary>
        /// Initializes a new <see cref="TicketUpdateTopicHandler"/>
        /// </summary>
        public TicketUpdateTopicHandler(IClientCredentialsProvider clientCredentialsProvider,
                                        Lazy<IHubContext<LiveDataHub>> hubContext,
                                        ITicketService ticketService,
                                        ITokenGenerator tokenGenerator): base(clientCredentialsProvider, hubContext)
        {
            TicketService = ticketService ?? throw new ArgumentNullException(nameof(ticketService));
            TokenGenerator = tokenGenerator ?? throw new ArgumentNullException(nameof(tokenGenerator));
        }

        #endregion Constructor


        #region Public Methods

        /// <inheritdoc cref="ITopicHandler.SubscribeTopic(string,TopicDescriptor)" />
        public override async Task<bool> SubscribeTopic(string connectionId, TopicDescriptor topicDescriptor)
        {
            var result = false;

            // Permission is checked only for well-formed topics, so an invalid descriptor never
            // triggers a ticket fetch.
            var descriptorValid = IsTopicValid(topicDescriptor);
            if (descriptorValid)
            {
                descriptorValid = await CheckPermissionsOnTicket(connectionId, topicDescriptor);
            }

            if (descriptorValid)
            {
                // The descriptor's string form is the group name, and HandleMessageInternal must
                // build the same string from an update for delivery to reach this connection.
                var groupName = topicDescriptor.ToString();
                await Context.Groups.AddToGroupAsync(connectionId, groupName);
                result = true;
            }

            return result;
        }

        /// <inheritdoc cref="ITopicHandler.UnsubscribeTopic(string,TopicDescriptor)" />
        public override async Task<bool> UnsubscribeTopic(string connectionId, TopicDescriptor topicDescriptor)
        {
            var result = false;
            // Unsubscribing checks only the descriptor's shape, not ticket permissions.
            var descriptorValid = IsTopicValid(topicDescriptor);
            if (descriptorValid)
            {
                var groupName = topicDescriptor.ToString();
                await Context.Groups.RemoveFromGroupAsync(connectionId, groupName);
                result = true;
            }

            return result;
        }

        /// <inheritdoc cref="ITopicHandler.HandleMessage{T}"/>
        /// <remarks>
        /// Expected message: <see cref="TopicTicketUpdateModel"/>
        /// </remarks>
        public override bool HandleMessage<T>(T message)
        {
            Log.TraceBegin();
            // Any message that is not a TopicTicketUpdateModel becomes null here and yields false.
            var result = HandleMessageInternal(message as TopicTicketUpdateModel);

            Log.TraceEnd();
            return result;
        }

        #endregion Public Methods

        private static bool IsTopicValid(TopicDescriptor topicDescriptor)
        {
            // All parts must hold. For example, name "topicTicketUpdated", EntityId "42" and
            // Context {"Group": "7"} pass, while a missing or empty Group or EntityId fails.
            return topicDescriptor != null &&
                   topicDescriptor.TopicName == "topicTicketUpdated" &&
                   !string.IsNullOrEmpty(topicDescriptor.EntityId) &&
                   topicDescriptor.Context?.ContainsKey("Group") == true &&
                    !string.IsNullOrEmpty(topicDescriptor.Context["Group"]);
        }

        private async Task<bool> CheckPermissionsOnTicket(string connectionId, TopicDescriptor topic)
        {
            var result = false;

            // A connection the credentials provider doesn't know gives a null identity, and
            // subscription is denied.
            var identity = ClientCredentialsProvider.GetUserIdentity(connectionId);

            if (identity is not null)
            {
                //generate help desk token
                var helpDeskToken = TokenGenerator.GenerateHelpDeskToken(identity);

                //applying token
                TicketService.Connection.ApplyToken(helpDeskToken);

                //test ticket access
                try
                {
                    // The fetched ticket is discarded; only whether the call throws matters. This
                    // relies on the token applied just above to the shared TicketService
                    // connection, so that step must come first.
                    await TicketService.GetTicket(topic.EntityId);
                    result = true;
                }
                catch (RestRequestException e)
                {
                    // Only RestRequestException is treated as denied access and logged as a
                    // warning; other exceptions leave this method.
                    var message = string.Format(CultureInfo.InvariantCulture, FailedToAccessTicket,
                        topic.EntityId,
                        identity.GetUserInfoPublicId());
                    Log.Warn(message, e);
                }
            }

            return result;
        }

        /// <summary>
        /// Handles an incoming <see cref="TopicTicketUpdateModel"/> and distributes this message
        /// to the clients subscribed to the corresponding ticket topic
        /// </summary>
        /// <param name="message">Message</param>
        /// <returns>True if the message was delivered, False otherwise</returns>
        /// <remarks>Permission checks are done during subscription.</remarks>
        private bool HandleMessageInternal(TopicTicketUpdateModel message)
        {
            Log.TraceBegin();
            var result = false;
            if (message != null)
            {
                // The group name is rebuilt from the update, so it must equal the string the
                // subscriber's descriptor produced.
                var groupName = message.ToTopicDescriptor().ToString();
                // Clients receive the topic name with the whole update model as Data.
                var ticketData = new TopicUpdateModel
                {
                    TopicName = "topicTicketUpdated",
                    Data = message
                };

                // SendAsync is not awaited, so true below means the broadcast was started, not
                // that any client received it.
                Context.Clients.Group(groupName).SendAsync(MethodNameInClient, ticketData);

                result = true;
            }

            Log.TraceEnd();
            return result;
        }

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(TicketUpdateTopicHandler));
    }
}
