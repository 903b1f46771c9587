/*
 * Handles chat room operations for a caller: it creates and looks up rooms through the room
 * manager, stores messages through the message service, and pushes them to connected peers by user
 * id. Most methods follow the same path: fetch the room for the caller and treat null as failure,
 * build and stamp a message, store it, broadcast it to the room's participant ids, then record a
 * TextChatEvents trace. SendInLineSessionEvent falls back to the chat archive when the live room
 * is not found. GetRoomMessages pages through a room's history from an anchor message. Several
 * methods log and swallow exceptions, returning null or false instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Configuration;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Contracts;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Tracing;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Metrics;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Services
{
	public class ChatRoomService : IChatRoomService
	{
		private readonly IRoomManagerService _roomManagerService;
		private readonly IMessageService _messageService;
		private readonly IConnectionManager _connectionManager;
		private readonly ChatConfiguration _chatConfiguration;
		private readonly ILogger<ChatRoomService> _logger;
		private readonly IRoomServiceClient _roomServiceClient;
		private readonly IChatArchiveService _chatArchiveService;
		private readonly IParticipantAnonymizationService _participantAnonymizationService;

		public ChatRoomService(
			IRoomManagerService roomManagerService,
			IMessageService messageService,
			IConnectionManager connectionManager,
			IOptions<ChatConfiguration> chatConfiguration,
			ILogger<ChatRoomService> logger,
			IRoomServiceClient roomServiceClient,
			IChatArchiveService chatArchiveService,
			IParticipantAnonymizationService participantAnonymizationService)
		{
			_roomManagerService = roomManagerService;
			_messageService = messageService;
			_connectionManager = connectionManager;
			// The options value is read once here, so GetRoomMessages' default batch size and
			// paging direction come from this snapshot.
			_chatConfiguration = chatConfiguration.Value;
			_logger = logger;
			_roomServiceClient = roomServiceClient;
			_chatArchiveService = chatArchiveService;
			_participantAnonymizationService = participantAnonymizationService;
		}

		/// <summary>
		/// Returns the new room's id, or null when AddRoom returns null or throws; both failure
		/// paths are logged.
		/// </summary>
		public async Task<Guid?> CreateRoom(CreateRoomRequest request, Guid callerId)
		{
			_logger.LogDebug("CreateRoom({CallerId})", callerId);
			try
			{
				Room? newRoom = await _roomManagerService.AddRoom(callerId, request.Constraints);
				if (newRoom == null)
				{
					_logger.LogError("CreateRoom(): AddRoom() failed");
					return null;
				}
				Guid roomId = newRoom.Id;
				_logger.LogDebug("CreateRoom(): room created: {RoomId}", roomId);
				return roomId;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "CreateRoom(): AddRoom() thrown exception");
			}
			return null;
		}

		/// <summary>
		/// Returns null when the room manager finds no room for this caller. There is no try/catch,
		/// so exceptions from the message service reach the caller.
		/// </summary>
		public async Task<ChatRoomContract?> GetRoom(JoinGroupChatRequest request, Guid callerId)
		{
			_logger.LogDebug("GetRoom({RoomId}, {CallerId})", request.RoomId, callerId);
			var roomGuid = request.RoomId;
			var roomContract =
				await _roomManagerService.GetRoom(callerId, roomGuid, false);
			if (roomContract == null)
			{
				return null;
			}

			// Select is deferred, so the participant ids are enumerated only when the returned
			// Participants sequence is read.
			var participantsIds = roomContract.Participants.Select(p => p.UserId);

			// The room-opened event is recorded before the messages are loaded, so it is logged
			// even if loading them then throws.
			TextChatEvents.RoomOpenedEvent(roomGuid, callerId);

			return new ChatRoomContract
			{
				RoomId = roomContract.Id,
				Name = roomContract.Name,
				RoomType = roomContract.RoomType,
				ChatMessages = await _messageService.GetMessages(roomContract.Id),
				MessageInfo = _messageService.GetRoomMessageCountInfo(callerId, roomGuid),
				Participants = participantsIds,
				ChatRoomStatus = ChatRoomStatus.OPENED,
				SupportChannel = roomContract.SupportChannel ?? Share.Model.SupportRequest.SupportChannel.InApp
			};
		}

		public Task SendUserJoinedChat(Guid roomId, Guid userId) => _roomServiceClient.NotifyUserJoinedAsync(roomId, userId);

		public async Task<Guid?> AddUsers(InviteUsersMessageRequest request, Guid callerId)
		{
			_logger.LogDebug("AddUsers({RoomId}, {CallerId})", request.RoomId, callerId);
			var roomId = request.RoomId;
			Room? room = await _roomManagerService.GetRoom(callerId, roomId, false);
			if (room == null)
			{
				return null;
			}
			// Example: participants {A, B}, request {B, C}, AddCaller true with caller D gives
			// users [C, D], and B is only logged. Repeats inside request.UserIds are not removed,
			// so {C, C} passes C twice.
			var participants = new HashSet<Guid>();
			foreach (RoomParticipant p in room.Participants)
			{
				participants.Add(p.UserId);
			}
			var users = new List<Guid>();
			foreach (Guid userId in request.UserIds)
			{
				if (participants.Contains(userId))
				{
					_logger.LogWarning("AddUsers(): attempted to add user {UserId} which is already a participant of the room {RoomId}", userId, roomId);
				}
				else
				{
					users.Add(userId);
				}
			}
			if (request.AddCaller && !participants.Contains(callerId))
			{
				users.Add(callerId);
			}
			// AddParticipants is called even when the filtered list is empty; its false result
			// becomes a null return.
			if (!_roomManagerService.AddParticipants(room.Id, users, callerId))
			{
				return null;
			}
			return room.Id;
		}

		public async Task<bool> SendMessage(TextChatMessage message, Guid callerId)
		{
			_logger.LogDebug("SendMessage({RoomId}, {CallerId})", message.RoomId, callerId);
			try
			{
				Guid roomId = message.RoomId;
				Room? room = await _roomManagerService.GetRoom(callerId, roomId, false);
				if (room == null)
				{
					_logger.LogError("SendMessage(): failed to get room {RoomId}", message.RoomId);
					return false;
				}
				// Source, id and timestamp are assigned by the server, overwriting any values on
				// the incoming message object itself.
				message.Src = callerId;
				message.MessageId = Guid.NewGuid();
				message.Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds();
				// The message is stored before it is broadcast, so if the broadcast throws, the
				// method returns false while the message stays stored.
				await _messageService.Add(message);

				ChatMetrics.IncrementTextMessages();

				var messageEvent = new ChatMessageEvent { ChatMessage = message };

				// The sender is included in the recipient list, so they receive their own message
				// back.
				var participants = room.Participants.Select(p => p.UserId).ToList();

				await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE", participants, messageEvent);

				TextChatEvents.TextMessageSentEvent(message.RoomId, callerId);
				return true;
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Failed to send message for {CallerId}", callerId);
			}

			return false;
		}

		public async Task SendInLineSessionEvent(Guid roomId, Guid? callerId, RoomEventPayload payload)
		{
			_logger.LogDebug("SendEvent({RoomId}, {CallerId}, {Payload})", roomId, callerId, payload.EventType);
			try
			{
				// Live rooms are tried first; only when none is found does the archive lookup run.
				var roomContract = await _roomManagerService.GetRoom(callerId, roomId, true);
				ChatArchiveRoom? archivedRoom = null;
				if (roomContract == null)
				{
					// With no caller id, the anonymized participant stands in for the caller in the
					// archive lookup and as the message source below.
					callerId ??= (await _participantAnonymizationService.GetOrCreateAnonymizedParticipant()).Id;
					archivedRoom = (await _chatArchiveService.GetRoom(callerId.Value, roomId, true, false))?.Room;
					if (archivedRoom == null)
					{
						_logger.LogError("SendEvent(): failed to get room {RoomId}", roomId);
						return;
					}
				}

				JsonHelper.Serialize(payload);
				var message = new EventChatMessage
				{
					RoomId = roomId,
					Src = callerId ?? (await _participantAnonymizationService.GetOrCreateAnonymizedParticipant()).Id,
					MessageId = Guid.NewGuid(),
					Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds(),
					EventType = payload.EventType,
					TargetId = payload.TargetId,
					Duration = payload.Duration,
					ResourceId = payload.ResourceId,
				};
				List<Guid> participants;
				// The event is stored where the room was found: live rooms go to the message
				// service, archived rooms to the archive service.
				if (roomContract != null)
				{
					await _messageService.Add(message);
					participants = roomContract.Participants.Select(p => p.UserId).ToList();
				}
				else
				{
					await _chatArchiveService.AddEventChatMessage(message);
					// archivedRoom is non-null here because the method returns earlier when both
					// lookups fail; archived participants are already plain ids.
					participants = archivedRoom!.Participants.ToList();
				}
				var messageEvent = new ChatMessageEvent { ChatMessage = message };

				await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE", participants, messageEvent);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to send event for {CallerId}", callerId);
			}
		}

		/// <summary>
		/// Unlike SendMessage, there is no try/catch, so failures from storing or broadcasting
		/// propagate, and no text metrics counter is incremented.
		/// </summary>
		public async Task AddAttachment(Guid roomId, Guid userId, string fileName, long fileSize, string fileHash)
		{
			var roomContract = await _roomManagerService.GetRoom(userId, roomId, false);
			if (roomContract == null)
			{
				_logger.LogError("AddAttachment(): failed to get room {RoomId}", roomId);
				return;
			}

			var message = new AttachmentChatMessage
			{
				MessageId = Guid.NewGuid(),
				Timestamp = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeMilliseconds(),
				Src = userId,
				RoomId = roomId,
				FileName = fileName,
				FileSize = fileSize,
				FileHash = fileHash,
			};

			await _messageService.Add(message);

			var participants = roomContract.Participants.Select(p => p.UserId);

			var messageEvent = new ChatMessageEvent { ChatMessage = message };

			await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_MESSAGE", participants, messageEvent);

			// An attachment is traced with the same sent-message event as a text message.
			TextChatEvents.TextMessageSentEvent(message.RoomId, userId);
		}

		public async Task<IEnumerable<ChatRoomHistory>> GetUserRoomHistory(Guid callerId)
		{
			_logger.LogDebug("GetUserRoomHistory({CallerId})", callerId);
			return await _roomManagerService.GetUserHistory(callerId);
		}

		/// <summary>
		/// Pages through a room's messages from an anchor message. With timestamps m1..m5, batch 2
		/// and past fetching: no MessageId anchors on m5, descending list [m5..m1], index 0 kept,
		/// giving [m4, m5]; the next call with m4 gets index 1, start 2, giving [m2, m3].
		/// </summary>
		public async Task<IEnumerable<ChatMessage>> GetRoomMessages(RoomMessagesHistoryRequest request, Guid callerId)
		{
			_logger.LogDebug("GetRoomMessages({TargetId}, {CallerId})", request.TargetId, callerId);
			var roomId = request.TargetId;
			var room = await _roomManagerService.GetRoom(callerId, roomId, false);
			if (room == null)
			{
				_logger.LogError("GetRoomMessages(): failed to get room with ID {RoomId}", roomId);
				return Enumerable.Empty<ChatMessage>();
			}

			var messages = (await _messageService.GetMessages(room.Id))?.ToList();
			if (messages == null || !messages.Any())
			{
				return Enumerable.Empty<ChatMessage>();
			}

			// Request values override the configured batch size and direction only when they are
			// supplied.
			var size = request.BatchSize ?? _chatConfiguration.MessagesBatchSize;
			var pastMessages = request.IsFetchingPastMessages ?? _chatConfiguration.IsFetchingPastMessages;

			var isInitFetch = false;
			var messageId = request.MessageId;
			if (messageId == null)
			{
				// it means the message history is fetching from the end
				isInitFetch = true;
				// With no anchor the latest message is used, so a forward fetch (pastMessages
				// false) returns only that last message.
				messageId = messages.OrderBy(msg => msg.Timestamp).LastOrDefault()?.MessageId;
			}

			var orderedMessageList = pastMessages
				? messages.OrderByDescending(msg => msg.Timestamp).ToList()
				: messages.OrderBy(msg => msg.Timestamp).ToList();
			var messageIndex = orderedMessageList.FindIndex(msg => msg.MessageId == messageId);
			// An anchor id not in the room's messages yields an empty result rather than an error.
			if (messageIndex < 0)
			{
				return Enumerable.Empty<ChatMessage>();
			}

			var startIndex = messageIndex;
			// On later pages the anchor itself was already returned, so paging starts just after
			// it.
			if (!isInitFetch)
			{
				++startIndex;
			}

			// Clamps to the messages left; when the anchor is the final entry, startIndex equals
			// Count and an empty range is returned.
			var length = orderedMessageList.Count - startIndex < size
				? orderedMessageList.Count - startIndex
				: size;
			// The page is always returned oldest first, whichever direction it was taken in.
			return orderedMessageList.GetRange(startIndex, length).OrderBy(msg => msg.Timestamp);
		}

		public async Task<bool> CloseRoom(Guid roomId, Guid callerId)
		{
			_logger.LogDebug("CloseRoom({RoomId}, {CallerId})", roomId, callerId);
			// An empty room id is rejected before any room lookup.
			if (roomId == Guid.Empty)
			{
				_logger.LogError("CloseRoom(): Invalid room ID {RoomId}", roomId);
				return false;
			}

			try
			{
				var room = await _roomManagerService.GetRoom(callerId, roomId, false);
				if (room == null)
				{
					_logger.LogError("CloseRoom: room {RoomId} not found", roomId);
					return false;
				}

				// Only the room's owner may close it; other participants get false.
				if (room.OwnerId != callerId)
				{
					_logger.LogError("CloseRoom: room {RoomId} can't be closed by user {CallerId}", roomId, callerId);
					return false;
				}

				await _roomManagerService.CloseRoom(roomId);
				TextChatEvents.RoomClosedEvent(roomId, callerId);

				return true;
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Received error when {CallerId} request to close room {RoomId}", callerId, roomId);
			}

			return false;
		}

		public async Task<bool> SendTypingNotification(ChatTypingNotification notification, Guid callerId)
		{
			_logger.LogDebug("SendTypingNotification({RoomId}, {CallerId})", notification.RoomId, callerId);
			try
			{
				var roomGuid = notification.RoomId;
				var room = await _roomManagerService.GetRoom(callerId, roomGuid, false);
				if (room == null)
				{
					_logger.LogError("SendTypingNotification(): failed to get room {RoomGuid}", roomGuid);
					return false;
				}

				// The caller is left out, so the typist does not get their own typing event.
				var participants = new List<Guid>();
				foreach (var participant in room.Participants)
				{
					var participantGuid = participant.UserId;
					if (participantGuid != callerId)
					{
						participants.Add(participantGuid);
					}
				}

				await _connectionManager.SendEventToPeersAsyncByUserId("CHAT_TYPING", participants,
					notification);

				// The room's activity time is updated only after the notification has been sent.
				_roomServiceClient.UpdateActivityTime(room.Id);

				return true;
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to send typing notification for {CallerId}", callerId);
			}

			return false;
		}
	}
}
