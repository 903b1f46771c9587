/*
 * Wraps the chat data providers for message storage, acknowledgement and attachment housekeeping.
 * UpdateChatMessagesAcknowledgement passes through HandleMessageAck, which turns the request's
 * string ids into GUIDs before making a single batched provider call. CleanupAttachmentFiles
 * compares the files in the attachment folder with the hash sums the attachment provider knows,
 * and deletes orphaned files once they are more than an hour old.
 */
using System.Text.RegularExpressions;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services
{
    public class MessageService : IMessageService
    {
        private readonly ILogger<MessageService> _logger;
        private readonly IChatServiceDataProvider _chatServiceDataProvider;
        private readonly IChatAttachmentDataProvider chatAttachmentDataProvider;

        public MessageService(ILogger<MessageService> logger, IChatServiceDataProvider chatServiceDataProvider, IChatAttachmentDataProvider chatAttachmentDataProvider)
        {
            _logger = logger;
            _chatServiceDataProvider = chatServiceDataProvider;
            this.chatAttachmentDataProvider = chatAttachmentDataProvider;
        }
        public async Task Add(ChatMessage message)
        {
            await _chatServiceDataProvider.AddMessage(message);
        }
        public MessageInfo? GetRoomMessageCountInfo(Guid userId, Guid roomId)
        {
            // Blocks the calling thread until the provider's task completes.
            return _chatServiceDataProvider.GetCountInfo(userId, roomId).Result;
        }
        public async Task<IList<ChatMessage>> UpdateChatMessagesAcknowledgement(Guid userId, MessageAckRequest messageAckRequest)
        {
            return (await HandleMessageAck(userId, messageAckRequest.MessageIds, messageAckRequest.MessageAckStatus)).ToList();
        }

        private async Task<IEnumerable<ChatMessage>> HandleMessageAck(Guid userId, IEnumerable<string> messageIds, MessageAckStatus status)
        {
            // Unparseable ids become Guid.Empty and are then filtered out, so ["abc", a valid
            // GUID] yields one id; an id that parses to the empty GUID is dropped as well.
            IEnumerable<Guid> messageIdsGuid = messageIds.Select(id => Guid.TryParse(id, out Guid msg) ? msg : Guid.Empty).Where(id => id != Guid.Empty);
            return await _chatServiceDataProvider.BatchingAckMessages(userId, messageIdsGuid, status);
        }

        public async Task<IEnumerable<ChatMessage>> GetMessages(Guid roomId)
        {
            return await _chatServiceDataProvider.GetMessagesByRoomId(roomId);
        }

        public async Task CleanupAttachmentFiles(string attachmentsFolder, CancellationToken cancellationToken)
        {
            HashSet<string> hashSums = await chatAttachmentDataProvider.GetAllHashAsync(cancellationToken);

            // Only names of exactly 64 hex characters count as attachment files, so other files in
            // the folder are never deleted; the two-second timeout bounds each match.
            Regex sha256RegEx = new Regex("^[a-fA-F0-9]{64}$", RegexOptions.None, TimeSpan.FromSeconds(2));
            IEnumerable<string> filesToRemove = Directory.GetFiles(attachmentsFolder)
                .Select(Path.GetFileName)
                .Where(s => sha256RegEx.IsMatch(s))
                .Where(s => hashSums.Contains(s, StringComparer.OrdinalIgnoreCase) == false);

            // Captured once so that every file is aged against the same instant; the folder
            // listing and filters run lazily as the loop enumerates filesToRemove.
            DateTime now = DateTime.Now;
            int deleteCount = 0;

            foreach (string file in filesToRemove)
            {
                string fileName = Path.Combine(attachmentsFolder, file);

                try
                {
                    TimeSpan elapsed = (now - File.GetLastWriteTime(fileName));
                    // The file must be strictly over one hour past its last write: one written 90
                    // minutes ago (1.5) is deleted, while one written exactly 60 minutes ago (1.0)
                    // is kept.
                    if (elapsed.TotalHours > 1)
                    {
                        File.Delete(fileName);
                        deleteCount++;
                    }
                }
                catch (Exception exception)
                {
                    // A failure on one file is logged, and the loop moves on to the remaining
                    // files.
                    _logger.LogError(exception, "Failed to remove expired attachment file '{FileName}'", fileName);
                }
            }

            _logger.LogInformation("Deleted attachment files: {Count}", deleteCount);
        }
    }
}
