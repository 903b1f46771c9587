/*
 * Relays message acknowledgements. The message service updates the stored chat messages for the
 * caller and returns the ones it changed. Each changed message is then pushed as a
 * CHAT_MESSAGE_ACK event through the connection manager to the caller and to the message's sender,
 * when one is set. Event-type messages are still updated in the store but are not announced.
 */
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services
{
    public class MessageAckService : IMessageAckService
    {
        private readonly IMessageService _messageService;
        private readonly ILogger<MessageAckService> _logger;
        private readonly IConnectionManager _connectionManager;

        public MessageAckService(
            IConnectionManager connectionManager,
            IMessageService messageService,
            ILogger<MessageAckService> logger)
        {
            _connectionManager = connectionManager;
            _messageService = messageService;
            _logger = logger;
        }

        /// <summary>
        /// Returns true when the store reported at least one updated message, whether or not the
        /// notifications that follow succeed.
        /// </summary>
        public async Task<bool> HandleMessageAcknowledgement(MessageAckRequest request, Guid callerId)
        {
            _logger.LogDebug("HandleMessageAcknowledgement: callerId = {CallerId}, status {MessageAckStatus}",
                callerId, request.MessageAckStatus);

            IList<ChatMessage>? chatMessages =
                await _messageService.UpdateChatMessagesAcknowledgement(callerId, request);

            // This is computed before any send, so publish failures, which are only logged, never
            // change the result.
            bool hasAnyUpdates = chatMessages is not null && chatMessages.Any();
            if (chatMessages != null)
            {
                // The sends run concurrently and are all awaited before this method returns;
                // exceptions from each send are caught by the inner try.
                await Task.WhenAll(chatMessages.Select(async msg =>
                {
                    try
                    {
                        // The caller is always a target: an ack from user A on a message sent by B
                        // goes to both A and B, while a message with no Src goes to A alone.
                        List<Guid> targets = new List<Guid>() { callerId };
                        if (msg.Src is not null)
                            targets.Add(msg.Src.Value);

                        ChatMessageAckEvent outgoingMessage = new ChatMessageAckEvent
                        {
                            ChatMessage = msg
                        };

                        if (msg is EventChatMessage)
                        {
                            // should not ACK the event message.
                            return;
                        }

                        await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE_ACK", targets, outgoingMessage);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, "Exception caught during publishing message");
                    }
                }));
            }

            return hasAnyUpdates;
        }
    }
}
