/*
 * Stores and reads room chat messages, encrypting message text on write and decrypting it on read,
 * and joins per-participant delivery statuses and file attachment details onto the messages it
 * returns. Writes go through AddMessage, which AddAttachment calls before inserting the attachment
 * row. Each read path converts stored rows with ChatMessageDataToChatMessage and then runs
 * SetAttachmentContent, which re-addresses messages to their room and fills in file details.
 * GetUserHistory combines the room service's room list with each room's latest message and the
 * user's pending counts. Several methods log failures and return null or nothing instead of
 * throwing, while AddMessage rethrows after logging.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.MellerexEncryption;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;

namespace Dratavo.Mellerex.ChatService.Implementation.DataAccess;

public class SqlChatDataProvider : IChatServiceDataProvider
{
    private readonly ILogger<SqlChatDataProvider> _logger;

    private readonly IRoomServiceClient _roomServiceClient;
    
    private readonly IChatEncryptor _chatEncryptor;

    private readonly IChatMessageDataProvider _chatMessageDataProvider;

    private readonly IChatMessageStatusDataProvider _chatMessageStatusDataProvider;

    private readonly IChatAttachmentDataProvider _chatAttachmentDataProvider;
    
    private readonly IChatArchiveDataProvider _chatArchiveDataProvider;
    
    private readonly IMessageAckBatchingExecutor _messageAckBatchingExecutor;

    public SqlChatDataProvider(ILogger<SqlChatDataProvider> logger, IRoomServiceClient roomServiceClient,
        IChatEncryptor chatEncryptor, IChatMessageDataProvider chatMessageDataProvider,
        IMessageAckBatchingExecutor ackBatchingExecutor, IChatMessageStatusDataProvider chatMessageStatusDataProvider,
        IChatAttachmentDataProvider chatAttachmentDataProvider, IChatArchiveDataProvider chatArchiveDataProvider)
    {
        _logger = logger;
        _roomServiceClient = roomServiceClient;
        _chatEncryptor = chatEncryptor;
        _chatMessageDataProvider = chatMessageDataProvider;
        _messageAckBatchingExecutor = ackBatchingExecutor;
        _chatMessageStatusDataProvider = chatMessageStatusDataProvider;
        _chatAttachmentDataProvider = chatAttachmentDataProvider;
        _chatArchiveDataProvider = chatArchiveDataProvider;
    }

    /// <summary>
    /// A private chat message without Dst is logged and skipped, and the method returns normally.
    /// Dst and Type are not written to the row, and only the encrypted Content is stored.
    /// </summary>
    public async Task AddMessage(ChatMessage message)
    {
        ArgumentNullException.ThrowIfNull(message);
        var roomId = message.RoomId;
        var senderId = message.Src;
        if (message.Type == GroupType.PrivateChat && !message.Dst.HasValue)
        {
            _logger.LogError($"{nameof(SqlChatDataProvider)}.{nameof(AddMessage)}(): message.Dst is not set");
            return;
        }

        try
        {
            var chatMessageData = new ChatMessageData
            {
                Id = message.MessageId,
                RoomId = roomId,
                SenderId = senderId,
                PayloadType = (int)message.PayloadType,
                Text = _chatEncryptor.Encrypt(message.Content),
                SendTime = message.Timestamp
            };
            await _chatMessageDataProvider.InsertAsync(chatMessageData);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(SqlChatDataProvider)}.{nameof(AddMessage)}()");
            throw;
        }
    }

    /// <summary>
    /// The message row is inserted before the attachment row. If the attachment insert fails, the
    /// message row stays and the error is only logged. A null FileSize throws from the Value access
    /// before anything is inserted, and that is logged too. SetAttachmentContent finds this
    /// attachment later only if the message Content is the text of attachmentId.
    /// </summary>
    public async Task AddAttachment(ChatMessage message, Guid attachmentId)
    {
        ArgumentNullException.ThrowIfNull(message);
        try
        {
            var attachmentData = new ChatAttachmentData
                { Id = attachmentId, MessageId = message.MessageId, Name = message.FileName, Size = message.FileSize!.Value, Hash = message.FileHash };
            await AddMessage(message);
            await _chatAttachmentDataProvider.InsertAsync(attachmentData);
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(SqlChatDataProvider)}.{nameof(AddAttachment)}()");
        }
    }
    
    /// <summary>
    /// Statuses are filtered to this message and keyed by participant id. Status 1 means received,
    /// 2 means received and read, and 0 means neither. Missing times become 0. Type is always
    /// GroupChat. A decrypt failure or a duplicate participant in ToDictionary returns null, and
    /// callers then drop the message through OfType.
    /// </summary>
    private ChatMessage? ChatMessageDataToChatMessage(ChatMessageData? messageData,
        IEnumerable<ChatMessageStatusData>? messageStatusDatas)
    {
        try
        {
            return messageData == null
                ? null
                : new ChatMessage
                {
                    MessageId = messageData.Id,
                    PayloadType = (PayloadType)messageData.PayloadType,
                    RoomId = messageData.RoomId,
                    Src = messageData.SenderId,
                    Content = _chatEncryptor.Decrypt(messageData.Text),
                    Timestamp = messageData.SendTime,
                    Type = GroupType.GroupChat,
                    MessageStatuses = messageStatusDatas == null
                        ? new Dictionary<string, ChatMessageStatus>()
                        : messageStatusDatas.Where(statusData => statusData.MessageId == messageData.Id).ToDictionary(
                            d => d.ParticipantId.ToString(), statusData => new ChatMessageStatus
                            {
                                Received = statusData.Status is 1 or 2, ReceivedTime = statusData.ReceivedTime ?? 0,
                                Read = statusData.Status is 2, ReadTime = statusData.ReadTime ?? 0
                            })
                };
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"ChatMessageDataToChatMessage(): got exception");
            return null;
        }
    }

    /// <summary>
    /// Every message read back is presented as a group chat whose Dst is its RoomId, whatever kind
    /// of chat it was stored from.
    /// </summary>
    private void SetPrivateChatInfo(ChatMessage msgInfo)
    {
        msgInfo.Type = GroupType.GroupChat;
        msgInfo.Dst = msgInfo.RoomId;
    }

    private async Task SetAttachmentContent(IEnumerable<ChatMessage> messages)
    {
        var attachmentDictionary = new Dictionary<Guid, ChatMessage>();
        foreach (var message in messages)
        {
            SetPrivateChatInfo(message);
            // Only File payloads whose Content parses as a Guid get attachment details. Other
            // messages pass through unchanged.
            if (message.PayloadType == PayloadType.File && Guid.TryParse(message.Content, out var key))
            {
                // Add throws if two messages carry the same attachment Guid. The exception reaches
                // the calling method's catch, or its caller.
                attachmentDictionary.Add(key, message);
            }
        }

        // Skips the attachment query entirely when there are no file messages.
        if (attachmentDictionary.Count > 0)
        {
            var attachments = await _chatAttachmentDataProvider.GetAsync(attachmentDictionary.Keys);
            foreach (var attachment in attachments)
            {
                // Returned attachments that match no message are ignored. Messages without a
                // matching attachment keep their existing file fields.
                if (attachmentDictionary.TryGetValue(attachment.Id, out var message))
                {
                    message.FileName = attachment.Name;
                    message.FileSize = attachment.Size;
                    message.FileHash = attachment.Hash;
                }
            }
        }
    }

    public async Task<IEnumerable<ChatMessage>?> GetMessagesByRoomId(Guid roomId)
    {
        IEnumerable<ChatMessageStatusData>? messageStatusDatas;
        try
        {
            var (messageDatas, messageStatuses) = await _chatMessageDataProvider.GetByRoomAsync(roomId);
            messageStatusDatas = messageStatuses;
            // A null messageDatas throws here and the method returns null. Rows that fail
            // conversion are dropped, not returned as nulls.
            var messages = messageDatas!.Select(m => ChatMessageDataToChatMessage(m, messageStatusDatas)).OfType<ChatMessage>().ToList();
            await SetAttachmentContent(messages);
            return messages;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(SqlChatDataProvider)}.{nameof(GetMessagesByRoomId)}()");
        }

        return null;
    }

    /// <summary>
    /// Passes userId first and then roomId to the status provider. A null status list yields empty
    /// lists rather than null.
    /// </summary>
    public async Task<MessageInfo?> GetCountInfo(Guid userId, Guid roomId)
    {
        try
        {
            var chatMessageStatusDatas =
                (await _chatMessageStatusDataProvider.GetByRoomAndParticipantIdAsync(userId, roomId))?.ToList();
            if(chatMessageStatusDatas is null)
            {
                return new MessageInfo
                {
                    OnHoldMessageIds = new List<Guid>(),
                    UnReadMessageIds = new List<Guid>()
                };
            }
            // Example: statuses 0, 1, 1, 2 give one on-hold id and three unread ids, the two
            // status-1 ids followed by the status-0 id. Status 2 rows are counted in neither list.
            var onHoldMessageId = chatMessageStatusDatas.Where(x => x.Status == 0)
                .Select(x => x.MessageId).ToList();
            var unReceiveMessageId = chatMessageStatusDatas.Where(y => y.Status == 1)
                .Select(x => x.MessageId).ToList();

            var messageInfo = new MessageInfo
            {
                OnHoldMessageIds = onHoldMessageId,
                UnReadMessageIds = unReceiveMessageId.Concat(onHoldMessageId)
            };
            return messageInfo;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(SqlChatDataProvider)}.{nameof(GetCountInfo)}()");
        }

        return null;
    }
    
    public async Task<IEnumerable<ChatMessage>> BatchingAckMessages(Guid userId, IEnumerable<Guid> messageIds,
        MessageAckStatus status)
    {
        // There is no try/catch here, so executor or attachment-lookup exceptions reach the
        // caller.
        var (messageDatas, messsageStatusDatas) = await _messageAckBatchingExecutor.AckMessages(userId, messageIds, status);

        var messages = messageDatas.Select(m => ChatMessageDataToChatMessage(m, messsageStatusDatas)).OfType<ChatMessage>().ToList();
        await SetAttachmentContent(messages);
        return messages;
    }

    public async Task<List<ChatRoomHistory>?> GetUserHistory(Guid userId)
    {
        try
        {
            // Returns null when the room service returns null. Any exception later in the loop
            // discards all rooms built so far and returns null.
            var rooms = (await _roomServiceClient.GetByParticipantAsync(userId))?.ToList();
            if (rooms == null)
            {
                return null;
            }

            var roomHistories = new List<ChatRoomHistory>();
            foreach (var room in rooms)
            {
                // This is lazily evaluated, so participants are read from room when the history's
                // Participants is enumerated.
                var participantIds = room.Participants.Select(p => p.UserId);
                var result = await _chatMessageDataProvider.GetLatestMessage(room.Id);
                var (messageDatas, messageStatuses) = result;
                // A room with no messages gives a null messageData, so DisplayMessage is null for
                // that room.
                var messageData = messageDatas.FirstOrDefault();
                var message = ChatMessageDataToChatMessage(messageData!, messageStatuses);

                // Set the chat message content for image & document
                if (message != null)
                {
                    await SetAttachmentContent(new[] { message });
                }

                var roomHistory = new ChatRoomHistory
                {
                    RoomId = room.Id,
                    Name = room.Name,
                    RoomType = room.RoomType,
                    DisplayMessage = message,
                    MessageInfo = await GetCountInfo(userId, room.Id),
                    Participants = participantIds,
                    ChatRoomStatus = ChatRoomStatus.Normal,
                    UserStatus = UserStatus.Login,
                    SupportChannel = room.SupportChannel ?? Share.Model.SupportRequest.SupportChannel.Unknown,
                };
                roomHistories.Add(roomHistory);
            }

            return roomHistories;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(SqlChatDataProvider)}.{nameof(GetUserHistory)}()");
        }

        return null;
    }
    
    public async Task MoveToArchive(Guid roomId, CancellationToken cancellationToken)
    {
        // Neither catches nor logs, and forwards the cancellation token unchanged.
        await _chatMessageDataProvider.MoveToArchiveAsync(roomId, cancellationToken);
    }
}
