/*
 * Routes each incoming LiveView message to the single processor registered for its type. Before
 * that, it checks the ManageSharedTopicAccess permission for the four shared-topic binding types
 * and answers "Unauthorized" when it is denied. An unknown type throws to the caller. A failure
 * inside a known processor is logged, and request-mode messages with a connection get the
 * exception text back.
 */
using System.Security.Principal;
using LiveView.Xds.Models;
using log4net;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;

namespace LiveView.Xds
{
    internal class LiveViewMessageHandler : ILiveViewMessageHandler
    {
        /// <summary>
        /// Message types that must pass the ManageSharedTopicAccess check before their processor
        /// runs.
        /// </summary>
        private readonly List<string> SharedTopicRequiredMessages = new()
        {
            "GetShTopBndLst", "GetShTopBnd", "DeleteShTopBnd", "SaveShTopBnd"
        };
        private readonly ILog Logger = LogManager.GetLogger(typeof(LiveViewService));
        private readonly IAccessControlService AccessControlService;

        private readonly Dictionary<string, ILiveViewMessageProcessor> MessageProcessors;

        internal LiveViewMessageHandler(IEnumerable<ILiveViewMessageProcessor> processors,
            IAccessControlService accessControlService)
        {
            // Two processors with the same MessageType make ToDictionary throw, so each type must
            // have exactly one processor.
            MessageProcessors = processors.ToDictionary(p => p.MessageType);
            AccessControlService = accessControlService;
        }

        public async Task Process(LiveViewMessage message)
        {
            ArgumentNullException.ThrowIfNull(message, nameof(message));

            // The unknown-type exception is thrown outside the try, so it reaches the caller
            // instead of being logged and answered.
            if (MessageProcessors.TryGetValue(message.Type, out var processor))
                try
                {
                    var shouldCheckSharedTopicAccess = SharedTopicRequiredMessages.Contains(message.Type);

                    if (shouldCheckSharedTopicAccess && !await AccessControlService.IsUserAllowed(message
                            .GetUserClaimIdentity(), "ManageSharedTopicAccess"))
                    {
                        message.SendResponse("Unauthorized");
                        return;
                    }

                    await processor.Process(message);
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormat("LiveView: Error processing message {0} on connection {1}. {2}", message.Type,
                        message.Connection, ex);
                    // Only request-mode messages with a connection get the error text back; other
                    // messages are just logged.
                    if (message.Connection is not null && message.Mode == "req") message.SendResponse(ex.Message);
                }
            else
                throw new InvalidOperationException($"Unknown message type {message.Type}");
        }
    }
}
