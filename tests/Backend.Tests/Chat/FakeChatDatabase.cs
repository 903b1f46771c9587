using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

namespace Backend.Tests.Chat;

/// <summary>
/// ChatMessage, ChatMessageStatus, ChatAttachment and ChatMessageArchive tables in memory, in place
/// of the Chat* procedures and the batched acknowledgement.
/// </summary>
public class FakeChatDatabase : IChatMessageDataProvider, IChatArchiveDataProvider, IChatAttachmentDataProvider, IMessageAckBatchingExecutor
{
    public List<ChatMessageData> Messages { get; } = new();
    public List<ChatMessageData> Archive { get; } = new();
    public List<ChatMessageStatusData> Statuses { get; } = new();
    public List<ChatAttachmentData> Attachments { get; } = new();
    public List<(Guid UserId, List<Guid> MessageIds, MessageAckStatus Status)> Acks { get; } = new();
    public bool RefuseMessages { get; set; }

    public Task<int> InsertAsync(ChatMessageData value, CancellationToken cancellationToken)
    {
        if (RefuseMessages) throw new InvalidOperationException("ChatMessage insert failed");
        Messages.Add(value);
        return Task.FromResult(1);
    }

    Task<int> IChatArchiveDataProvider.InsertAsync(ChatMessageData value, CancellationToken cancellationToken)
    {
        Archive.Add(value);
        return Task.FromResult(1);
    }

    public Task<ChatMessageWithStatusData> GetByRoomAsync(Guid roomId, CancellationToken cancellationToken) =>
        Task.FromResult(new ChatMessageWithStatusData(Messages.Where(m => m.RoomId == roomId).ToList(), Statuses.ToList()));

    public Task MoveToArchiveAsync(Guid roomId, CancellationToken cancellationToken)
    {
        Archive.AddRange(Messages.Where(m => m.RoomId == roomId));
        Messages.RemoveAll(m => m.RoomId == roomId);
        return Task.CompletedTask;
    }

    /// <summary>Archived rows in send order; attachment rows carry their file as the procedure joins it.</summary>
    public async Task GetMessagesAsync(Func<ChatMessageDataWithAttachment, Task> action, Guid roomId, CancellationToken cancellationToken)
    {
        foreach (var row in Archive.Where(m => m.RoomId == roomId).OrderBy(m => m.SendTime))
        {
            await action(new ChatMessageDataWithAttachment
            {
                Id = row.Id, RoomId = row.RoomId, SenderId = row.SenderId, PayloadType = row.PayloadType, Text = row.Text, SendTime = row.SendTime,
                Attachment = row.PayloadType == 1 ? Attachments.Single(a => a.MessageId == row.Id).ToModel() : null
            });
        }
    }

    public Task InsertAsync(ChatAttachmentData data, CancellationToken cancellationToken)
    {
        Attachments.Add(data);
        return Task.CompletedTask;
    }

    public Task<IEnumerable<ChatAttachmentData>> GetAsync(IEnumerable<Guid> ids, CancellationToken cancellationToken) =>
        Task.FromResult<IEnumerable<ChatAttachmentData>>(Attachments.Where(a => ids.Contains(a.MessageId)).ToList());

    /// <summary>Sets the user's status on each message and answers with the messages and that user's statuses.</summary>
    public Task<ChatMessageWithStatusData> AckMessages(Guid userId, IEnumerable<Guid> messageIds, MessageAckStatus status)
    {
        var ids = messageIds.ToList();
        Acks.Add((userId, ids, status));
        Statuses.RemoveAll(s => s.ParticipantId == userId && ids.Contains(s.MessageId));
        Statuses.AddRange(ids.Select(id => new ChatMessageStatusData { MessageId = id, ParticipantId = userId, Status = (int)status, ReceivedTime = 1, ReadTime = 2 }));
        return Task.FromResult(new ChatMessageWithStatusData(Messages.Where(m => ids.Contains(m.Id)).ToList(), Statuses.Where(s => s.ParticipantId == userId).ToList()));
    }

    public Task<ChatMessageWithStatusData> GetLatestMessage(Guid roomId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<RoomArchiveDataExtended> GetRoomExtendedAsync(Guid externalUserId, Guid roomId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<ChatMessageDataWithAttachment>> GetAttachmentsAsync(Guid roomId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<(ChatArchiveRoom RoomDetails, IEnumerable<ChatMessageDataWithAttachment> ChatMessages)> GetRoomAndMessagesAsync(Guid userId, Guid roomId, bool getRoomDetails, bool getChatMessages, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<IEnumerable<ChatArchiveRoom>> GetAllAsync(Guid userId, int? skip, int? take, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<(IList<RoomParticipantArchiveData> Participants, ChatMessageDataWithAttachment Message)> GetRoomParticipantsAndLastMessageAsync(Guid roomId, CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<HashSet<string>> GetAllHashAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
    public Task<(ChatAttachmentDataExt Attachment, int ErrorCode)> ValidateDownloadRequest(Guid messageId, Guid userId, CancellationToken cancellationToken) => throw new NotSupportedException();
}
