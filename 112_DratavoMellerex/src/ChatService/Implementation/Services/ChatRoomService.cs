/*
 * Runs a caller's chat room operations: creating and opening group rooms, inviting users, sending
 * text, file and typing events, paging through message history and closing rooms. Each operation
 * first resolves a room through the room manager. Group rooms are looked up by id for the caller.
 * P2P rooms are fetched or created from the other user's id. Messages are then read or stored
 * through the message service, and events are pushed to the resolved users through the connection
 * manager. CreateRoom, SendMessage, CloseRoom and SendTypingNotification catch and log exceptions
 * and return null or false; the other methods let them propagate.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.ChatService.Entities.Configuration;
using Dratavo.Mellerex.ChatService.Entities.Contracts;
using Dratavo.Mellerex.ChatService.Entities.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.Interfaces;
using Dratavo.Mellerex.ChatService.Implementation.Tracing;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.Share.Metrics;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Chat;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.ChatService.Implementation.Services
{
    public class ChatRoomService: IChatRoomService
    {
        private readonly IRoomManagerService _roomManagerService;
        private readonly IMessageService _messageService;
        private readonly IConnectionManager _connectionManager;
        private readonly ChatConfiguration _configuration;
        private readonly ILogger<ChatRoomService> _logger;
        private readonly IRoomServiceClient _roomServiceClient;

        public ChatRoomService(
            IRoomManagerService roomManagerService,
            IMessageService messageService,
            IConnectionManager connectionManager,
            IOptions<ChatConfiguration> chatConfiguration,
            ILogger<ChatRoomService> logger,
            IRoomServiceClient roomServiceClient)
        {
            _roomManagerService = roomManagerService;
            _messageService = messageService;
            _connectionManager = connectionManager;
            // The options value is read once here; GetRoomMessages uses it for its batch size and
            // direction defaults when a request leaves them unset.
            _configuration = chatConfiguration.Value;
            _logger = logger;
            _roomServiceClient = roomServiceClient;
        }

        /// <summary>
        /// Returns the new room's id, or null when AddGroupRoom returns null or throws; the
        /// exception is logged and not rethrown.
        /// </summary>
        public async Task<Guid?> CreateRoom(CreateRoomRequest request, Guid callerId)
        {
            _logger.LogDebug("CreateRoom({CallerId})", callerId);
            try
            {
                var room = await _roomManagerService.AddGroupRoom(callerId, request.Constraints);
                if (room == null)
                {
                    _logger.LogError("CreateRoom(): AddGroupRoom() failed");
                    return null;
                }
                var roomId = room.Id;
                _logger.LogDebug("CreateRoom(): room created: {RoomId}", roomId);
                return roomId;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "CreateRoom(): AddGroupRoom() thrown exception");
            }
            return null;
        }

        /// <summary>
        /// Returns null when the caller cannot get the group room; there is no exception handling
        /// here. GroupType is always Group and ChatRoomStatus is always Waiting, whatever
        /// room.RoomType holds.
        /// </summary>
        public async Task<ChatRoomContract?> GetRoom(JoinGroupChatRequest request, Guid callerId)
        {
            _logger.LogDebug("GetRoom({RoomId}, {CallerId})", request.RoomId, callerId);

            var roomId = request.RoomId;
            var room = await _roomManagerService.GetGroupRoom(callerId, roomId);
            if (room == null)
            {
                return null;
            }

           
            // This is a deferred projection, so the participant list is enumerated when the
            // contract's consumer reads it, not here.
            var participants = room.Participants
                .Select(p => p.UserId);

            // The room-opened event is recorded before the messages are loaded, so it is logged
            // even if GetMessages throws below.
            TextChatEvents.RoomOpenedEvent(roomId, callerId);
            return new ChatRoomContract
            {
                RoomId = room.Id,
                Name = room.Name,
                RoomType = room.RoomType,
                ChatMessages = await _messageService.GetMessages(room.Id),
                MessageInfo = _messageService.GetRoomMessageCountInfo(callerId, roomId),
                Participants = participants,
                GroupType = GroupType.Group,
                ChatRoomStatus = ChatRoomStatus.Waiting,
                SupportChannel = room.SupportChannel ?? Share.Model.SupportRequest.SupportChannel.Undefined
            };
        }

        /// <summary>
        /// Delegates directly to the room service client; any failure surfaces through the returned
        /// task.
        /// </summary>
        public Task SendUserJoinedChat(Guid roomId, Guid userId)
        {
            return _roomServiceClient.NotifyUserJoinedAsync(roomId, userId);
        }

        /// <summary>
        /// Returns the room id once the new participants are added, or null when the room lookup or
        /// AddParticipants fails.
        /// </summary>
        public async Task<Guid?> AddUsers(InviteUsersMessageRequest request, Guid callerId)
        {
            _logger.LogDebug("AddUsers({RoomId}, {CallerId})", request.RoomId, callerId);

            var roomId = request.RoomId;
            var room = await _roomManagerService.GetGroupRoom(callerId, roomId);
            if (room == null)
            {
                return null;
            }

            // Existing members go into a set so that each requested id is checked with a single
            // lookup.
            var existingParticipants = new HashSet<Guid>();
            foreach (var participant in room.Participants)
            {
                existingParticipants.Add(participant.UserId);
            }

            var usersToJoin = new List<Guid>();
            // Only ids that are already participants are skipped. An id listed twice in
            // request.UserIds is not compared with the rest of the request, so it is passed on
            // twice.
            foreach (var userId in request.UserIds)
            {
                if (existingParticipants.Contains(userId))
                {
                    _logger.LogWarning("AddUsers(): attempted to add user {UserId} which is already a participant of the room {RoomId}", userId, roomId);
                    continue;
                }

                usersToJoin.Add(userId);
            }

            // The caller is appended only on request and only when not already a member. For
            // example, AddCaller true with the caller already in the room adds nothing for the
            // caller.
            if (request.AddCaller && !existingParticipants.Contains(callerId))
            {
                usersToJoin.Add(callerId);
            }

            // AddParticipants is synchronous and is called even when usersToJoin is empty; its
            // false result becomes null.
            if (!_roomManagerService.AddParticipants(room.Id, usersToJoin))
            {
                return null;
            }

            return room.Id;
        }

        /// <summary>
        /// Returns true only after the message is stored and broadcast; any earlier failure or
        /// exception yields false.
        /// </summary>
        public async Task<bool> SendMessage(ChatMessage message, Guid callerId)
        {
            _logger.LogDebug("SendMessage({RoomId}, {CallerId})", message.RoomId, callerId);

            try
            {
                Dratavo.Mellerex.RoomService.Common.Contracts.Room room;

                // For P2P the room comes from Dst rather than from message.RoomId, and the
                // resolved id is written back into the message so that it is stored against the
                // right room.
                if (message.Type == GroupType.P2P)
                {
                    var calleeId = message.Dst;
                    if (!calleeId.HasValue)
                    {
                        _logger.LogError("SendMessage(): calleeId is null");
                        return false;
                    }

                    room = await _roomManagerService.GetOrCreateP2PRoom(callerId, calleeId.Value);
                    if (room == null)
                    {
                        _logger.LogError("SendMessage(): failed to get P2P room for {CallerId} and {CalleeId}", callerId, calleeId);
                        return false;
                    }

                    message.RoomId = room.Id;
                }
                else
                {
                    var roomId = message.RoomId;
                    room = await _roomManagerService.GetGroupRoom(callerId, roomId);
                    if (room == null)
                    {
                        _logger.LogError("SendMessage(): failed to get group room {RoomId}", message.RoomId);
                        return false;
                    }

                    // A group-path request that resolves to a P2P room is rejected, so P2P rooms
                    // can only be written through the Dst path.
                    if (room.IsP2P)
                    {
                        _logger.LogError("SendMessage(): user {CallerId} tries to send group message in P2P room", callerId);
                        return false;
                    }
                }

                // Sender, id, timestamp and payload type are set on the server, replacing whatever
                // the client sent. The timestamp is Unix milliseconds in UTC.
                message.PayloadType = PayloadType.Text;
                message.Src = callerId;
                message.MessageId = Guid.NewGuid();
                message.Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();

                List<Guid> users = new();
                // P2P recipients are both the caller and Dst, so the sender also receives the
                // event, as the caller does in a group room as a participant.
                if (message.Type == GroupType.P2P)
                {
                    users.Add(callerId);
                    users.Add(message.Dst!.Value);
                }
                else
                {
                    users = new List<Guid>();
                    foreach (var participant in room.Participants)
                    {
                        users.Add(participant.UserId);
                    }
                }

                // The message is stored before the broadcast. If the send below throws, the
                // message stays stored but the method returns false.
                await _messageService.Add(message);
                ChatMetrics.IncrementTextMessages();

                var notification = new ChatMessageEvent
                {
                    ChatMessage = message,
                };

                await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE", users, notification);

                TextChatEvents.TextMessageSentEvent(message.RoomId, callerId);

                return true;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to send message for {CallerId}", callerId);
            }
            return false;
        }
        /// <summary>
        /// Resolves the room through the group lookup and always tags the message as Group; it logs
        /// and returns without notifying when the room is not found.
        /// </summary>
        public async Task AddAttachment(Guid roomId, Guid userId, string fileName, long fileSize, string fileHash)
        {
            var room = await _roomManagerService.GetGroupRoom(userId, roomId);
            if (room == null)
            {
                _logger.LogError("AddAttachment(): failed to get room {RoomId}", roomId);
                return;
            }
            // A fresh blob id is both passed to the message service and stored as the message
            // content, which links the chat entry to the stored file.
            Guid blobId = Guid.NewGuid();

            var message = new ChatMessage
            {
                MessageId = Guid.NewGuid(),
                Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds(),
                PayloadType = PayloadType.File,
                Src = userId,
                RoomId = roomId,
                Type = GroupType.Group,
                Content = blobId.ToString(),
                FileName = fileName,
                FileSize = fileSize,
                FileHash = fileHash
            };

            await _messageService.AddAttachment(message, blobId);


            var users = room.Participants.Select(p => p.UserId);

            var notification = new ChatMessageEvent
            {
                ChatMessage = message,
            };

            await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE", users, notification);
            // A file message is counted with the same text-message event as plain text.
            TextChatEvents.TextMessageSentEvent(message.RoomId, userId);
        }

        public async Task<IEnumerable<ChatRoomHistory>> GetUserRoomHistory(Guid callerId)
        {
            _logger.LogDebug("GetUserRoomHistory({CallerId})", callerId);
            return await _roomManagerService.GetUserHistory(callerId);
        }

        /// <summary>
        /// Returns at most one batch of messages next to an anchor message, always ordered oldest
        /// first. Unknown rooms, empty rooms and unknown anchors all give an empty sequence.
        /// </summary>
        public async Task<IEnumerable<ChatMessage>> GetRoomMessages(RoomMessagesHistoryRequest request, Guid callerId)
        {
            _logger.LogDebug("GetRoomMessages({GroupType}, {TargetId}, {CallerId})", request.GroupType, request.TargetId, callerId);

            Dratavo.Mellerex.RoomService.Common.Contracts.Room room;

            if (request.GroupType == GroupType.P2P)
            {
                var calleeId = request.TargetId;
                room = await _roomManagerService.GetOrCreateP2PRoom(callerId, calleeId);
                if (room == null)
                {
                    _logger.LogError("GetRoomMessages(): failed to get P2P room for {CallerId} and {CalleeId}", callerId, calleeId);
                    return Enumerable.Empty<ChatMessage>();
                }

                room.Participants = new List<Dratavo.Mellerex.RoomService.Common.Contracts.RoomParticipant>
                {
                    new() { UserId = callerId },
                    new() { UserId = calleeId }
                };
            }
            else
            {
                var roomId = request.TargetId;
                room = await _roomManagerService.GetGroupRoom(callerId, roomId);
                if (room == null)
                {
                    _logger.LogError("GetRoomMessages(): failed to get room with ID {RoomId}", roomId);
                    return Enumerable.Empty<ChatMessage>();
                }
            }

            // A null or empty message list from the store ends the method early, so the anchor
            // lookup below always has at least one message.
            var messages = (await _messageService.GetMessages(room.Id))?.ToList();
            if (messages == null || !messages.Any())
            {
                return Enumerable.Empty<ChatMessage>();
            }

            // Values in the request take precedence; the configured defaults apply only when they
            // are null.
            var batchSize = request.BatchSize ?? _configuration.MessagesBatchSize;
            var isFetchingPastMessages = request.IsFetchingPastMessages ?? _configuration.IsFetchingPastMessages;

            var fetchFromBeginning = false;

            var messageId = request.MessageId;
            // With no MessageId the newest message becomes the anchor and fetchFromBeginning makes
            // it part of the batch. With a given MessageId the anchor itself is skipped.
            if (!messageId.HasValue)
            {
                fetchFromBeginning = true;
                messageId = messages.OrderBy(msg => msg.Timestamp).LastOrDefault()?.MessageId;
            }

            // Past fetching walks from newest to oldest, so "after the anchor" means older
            // messages. Otherwise it walks forward in time.
            var sortedMessages = isFetchingPastMessages ? messages.OrderByDescending(msg => msg.Timestamp).ToList()
                : messages.OrderBy(msg => msg.Timestamp).ToList();

            // Find the index of the message with the specified MessageId
            var startIndex = sortedMessages.FindIndex(msg => msg.MessageId == messageId);

            // An id not found in this room's messages gives an empty result instead of a guessed
            // position.
            if (startIndex < 0)
            {
                return Enumerable.Empty<ChatMessage>();
            }

            var fromIndex = startIndex;
            if (!fetchFromBeginning)
            {
                fromIndex += 1;
            }

            // The count is clamped to what remains after fromIndex. When the anchor is the last
            // element and is skipped, the count is 0 and the range is empty, so GetRange never
            // runs past the end.
            var count = sortedMessages.Count - fromIndex < batchSize ? sortedMessages.Count - fromIndex : batchSize;
            var result = sortedMessages.GetRange(fromIndex, count);

            // The batch is re-sorted ascending, so past fetching still returns chronological
            // order, e.g. C D E rather than E D C.
            return result.OrderBy(msg => msg.Timestamp);
        }

        /// <summary>
        /// Only the room's owner can close it. An empty id, a missing room, a different owner or an
        /// exception all return false.
        /// </summary>
        public async Task<bool> CloseRoom(Guid roomId, Guid callerId)
        {
            _logger.LogDebug("CloseRoom({RoomId}, {CallerId})", roomId, callerId);

            // Guid.Empty is rejected before any room manager call is made.
            if (roomId == Guid.Empty)
            {
                _logger.LogError("CloseRoom(): Invalid room ID {RoomId}", roomId);
                return false;
            }

            try
            {
                var room = await _roomManagerService.GetGroupRoom(callerId, roomId);
                if (room == null)
                {
                    _logger.LogError("CloseRoom: room {RoomId} not found", roomId);
                    return false;
                }

                if (room.OwnerId != callerId)
                {
                    _logger.LogError("CloseRoom: room {RoomId} can't be closed by user {CallerId}", roomId, callerId);
                    return false;
                }

                // The closed event is recorded only after CloseRoom completes without throwing.
                await _roomManagerService.CloseRoom(roomId);
                TextChatEvents.RoomClosedEvent(roomId, callerId);
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Received error when {CallerId} request to close room {RoomId}", callerId, roomId);
            }
            return false;
        }

        /// <summary>
        /// Forwards the typing notification unchanged to everyone except the caller, then refreshes
        /// the room's activity time.
        /// </summary>
        public async Task<bool> SendTypingNotification(ChatTypingNotification notification, Guid callerId)
        {
            _logger.LogDebug("SendTypingNotification({RoomId}, {CallerId})", notification.RoomId, callerId);

            try
            {
                Dratavo.Mellerex.RoomService.Common.Contracts.Room room;

                if (notification.Type == GroupType.P2P)
                {
                    // For P2P notifications, RoomId holds the other user's id, which is used to
                    // get or create the P2P room.
                    var calleeId = notification.RoomId;
                    room = await _roomManagerService.GetOrCreateP2PRoom(callerId, calleeId);
                    if (room == null)
                    {
                        _logger.LogError("SendTypingNotification(): failed to get P2P room for {CallerId} and {CalleeId}", callerId, calleeId);
                        return false;
                    }

                    // The P2P room's participants are replaced with the callee alone, so only the
                    // other user is notified.
                    room.Participants = new List<Dratavo.Mellerex.RoomService.Common.Contracts.RoomParticipant>
                    {
                        new() { UserId = calleeId }
                    };
                }
                else
                {
                    var roomGuid = notification.RoomId;
                    room = await _roomManagerService.GetGroupRoom(callerId, roomGuid);
                    if (room == null)
                    {
                        _logger.LogError("SendTypingNotification(): failed to get group room {RoomGuid}", roomGuid);
                        return false;
                    }
                }
                // The caller is filtered out so the typist never receives their own typing event.
                var users = new List<Guid>();
                foreach (var participant in room.Participants)
                {
                    var user = participant.UserId;
                    if (user != callerId)
                    {
                        users.Add(user);
                    }
                }
                await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_TYPING", users, notification);
                // The activity time is updated only after the notification send has returned
                // without throwing.
                _roomServiceClient.UpdateActivityTime(room.Id);
                return true;
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Failed to send typing notification for {CallerId}", callerId);
            }
            return false;
        }

    }
}
