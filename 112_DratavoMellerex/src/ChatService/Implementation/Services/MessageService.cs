namespace Dratavo.Mellerex.ChatService.Implementation.Services
{
    using ChatService.Entities.Contracts;
    using ChatService.Entities.Interfaces;
    using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
    using ChatService.Implementation.Interfaces;

    /// <inheritdoc />
    public class MessageService : IMessageService
    {
        private readonly IChatServiceDataProvider chatServiceDataProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageService"/> class.
        /// </summary>
        /// <param name="chatServiceDataProvider">Chat service data source provider implementation instance.</param>
        public MessageService(IChatServiceDataProvider chatServiceDataProvider)
        {
            this.chatServiceDataProvider = chatServiceDataProvider;
        }

        /// <inheritdoc />
        public async Task<ChatMessage> Add(ChatMessage message)
        {
            await this.chatServiceDataProvider.AddMessage(message);
            return message;
        }

        /// <inheritdoc />
        public async Task AddAttachment(ChatMessage message, Guid attachmentId)
        {
            await this.chatServiceDataProvider.AddAttachment(message, attachmentId);
        }

        /// <inheritdoc />
        public MessageInfo GetRoomMessageCountInfo(Guid userId, Guid roomId)
        {
            return this.chatServiceDataProvider.GetCountInfo(userId, roomId).Result;
        }

        /// <inheritdoc />
        public async Task<IList<ChatMessage>> UpdateChatMessagesAcknowledgement(Guid userId, MessageAckRequest messageAckRequest)
        {
            return (await this.UpdateChatMessagesAcknowledgement(
                userId,
                messageAckRequest.MessageIds,
                messageAckRequest.MessageAckStatus)).ToList();
        }

        /// <summary>
        /// Updates the acknowledgment status for the specified chat messages.
        /// </summary>
        /// <param name="userId">Currently authenticated user ID.</param>
        /// <param name="messageIds">The list of chat message unique identifiers.</param>
        /// <param name="status">The status to update for the given messages.</param>
        /// <returns>A <see cref="Task"/> representing the asynchronous operation, with the resulting messages.</returns>
        private async Task<IEnumerable<ChatMessage>> UpdateChatMessagesAcknowledgement(Guid userId, IEnumerable<string> messageIds, MessageAckStatus status)
        {
            var idsArray = messageIds.Select(id => Guid.TryParse(id, out var uniqueId) ? uniqueId : Guid.Empty)
                .Where(id => id != Guid.Empty);

            return await this.chatServiceDataProvider.BatchingAckMessages(userId, idsArray, status);
        }

        /// <inheritdoc />
        public async Task<IEnumerable<ChatMessage>> GetMessages(Guid roomId)
        {
            return await this.chatServiceDataProvider.GetMessagesByRoomId(roomId);
        }
    }
}
