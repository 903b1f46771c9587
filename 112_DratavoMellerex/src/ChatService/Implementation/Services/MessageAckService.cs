/*
 * Applies a caller's acknowledgement status to chat messages and tells the affected users about
 * it. The message service updates the requested messages and returns them. Then a CHAT_MESSAGE_ACK
 * event is pushed for each returned message, to that message's sender (Src) and to the caller. The
 * sends run concurrently, and each one catches and logs its own exception, so one failed send
 * neither stops the others nor changes the result. The method returns true only when at least one
 * message came back from the update.
 */
namespace Dratavo.Mellerex.ChatService.Implementation.Services
{
    using Share.Model.UniversalMessages.Chat;
    using ChatService.Entities.Contracts;
    using ChatService.Entities.Interfaces;
    using SignalingService.Common.Interfaces;
    using Microsoft.Extensions.Logging;
    using Parallel = System.Threading.Tasks.Parallel;

    /// <inheritdoc />
    public class MessageAckService : IMessageAckService
    {
        private readonly IMessageService messageService;

        private readonly ILogger<MessageAckService> logger;

        private readonly IConnectionManager connectionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageAckService"/> class.
        /// </summary>
        /// <param name="connectionManager">Signaling server connection manager.</param>
        /// <param name="messageService">Chat message service instance.</param>
        /// <param name="logger">Logger instance.</param>
        public MessageAckService(
            IConnectionManager connectionManager,
            IMessageService messageService,
            ILogger<MessageAckService> logger)
        {
            this.connectionManager = connectionManager;
            this.messageService = messageService;
            this.logger = logger;
        }

        /// <inheritdoc />
        public async Task<bool> HandleMessageAcknowledgement(MessageAckRequest request, Guid callerId)
        {
            this.logger.LogDebug(
                "HandleMessageAcknowledgement: callerId = {CallerId}, status {MessageAckStatus}",
                callerId,
                request.MessageAckStatus);

            var messages = await this.messageService.UpdateChatMessagesAcknowledgement(callerId, request);
            // An empty list yields false, the same as null, though the loop below still runs over
            // zero items and sends nothing.
            var isUpdated = messages != null && messages.Any();

            if (messages != null)
            {
                // Task.WhenAll waits for every send. Because each lambda catches its own
                // exceptions, a failed send does not make WhenAll throw.
                await Task.WhenAll(messages.Select(async msg =>
                {
                    try
                    {
                        // Recipients are the message author and the acknowledging caller. If the
                        // caller wrote the message, the same ID appears twice in this list.
                        var connectionIds = new List<Guid>
                            { msg.Src, callerId };

                        var @event = new ChatMessageAckEvent()
                            { ChatMessage = msg };

                        await this.connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE_ACK", connectionIds, @event);
                    }
                    catch (Exception ex)
                    {
                        this.logger.LogError(ex, "Exception caught during publishing message");
                    }
                }));
            }

            return isUpdated;
        }
    }
}
