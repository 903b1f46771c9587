/*
 * Stores and reads chat messages for rooms. Text content and event payloads are encrypted before
 * storage and decrypted on read. Writes go through AddMessage, which picks one of three insert
 * helpers by message subtype. Every read path passes stored rows through
 * ChatMessageDataToChatMessage, which rebuilds the message and its per-participant statuses, and
 * then through AddAttachmentMessageInfo, which sets the destination and fills file details with
 * one batched lookup. GetUserHistory combines rooms from the room service with each room's latest
 * message and status counts.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.ChatService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using Dratavo.DorriRo.LiveSupport.Encryption;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;
using Dratavo.DorriRo.LiveSupport.Share.Utils.Json;
using System.Data.Common;

namespace Dratavo.DorriRo.LiveSupport.ChatService.Implementation.DataAccess
{
	public class SqlChatDataProvider : IChatServiceDataProvider
	{
		readonly ILogger<SqlChatDataProvider> _logger;
		readonly IRoomServiceClient _roomServiceClient;
		readonly IChatMessageDataProvider _chatMessageDataProvider;
		readonly IChatMessageStatusDataProvider _chatMessageStatusDataProvider;
		readonly IChatAttachmentDataProvider _chatAttachmentDataProvider;
		readonly IChatArchiveDataProvider _chatArchiveDataProvider;
		/// <summary>
		/// The same encryptor handles text content and serialized event payloads, so both are read
		/// back through it; attachment rows carry no text.
		/// </summary>
		readonly IChatEncryptor _chatEncryptor;
		readonly IMessageAckBatchingExecutor _ackBatchingExecutor;

		public SqlChatDataProvider(
			ILogger<SqlChatDataProvider> logger,
			IRoomServiceClient roomServiceClient,
			IChatEncryptor chatEncryptor,
			IChatMessageDataProvider chatMessageDataProvider,
			IMessageAckBatchingExecutor ackBatchingExecutor,
			IChatMessageStatusDataProvider chatMessageStatusDataProvider,
			IChatAttachmentDataProvider chatAttachmentDataProvider,
			IChatArchiveDataProvider chatArchiveDataProvider)
		{
			_logger = logger;
			_roomServiceClient = roomServiceClient;
			_chatEncryptor = chatEncryptor;
			_chatMessageDataProvider = chatMessageDataProvider;
			_ackBatchingExecutor = ackBatchingExecutor;
			_chatMessageStatusDataProvider = chatMessageStatusDataProvider;
			_chatAttachmentDataProvider = chatAttachmentDataProvider;
			_chatArchiveDataProvider = chatArchiveDataProvider;
		}

		/// <summary>
		/// Failures are logged and rethrown, so callers know the message was not stored.
		/// Subtypes other than text, attachment and event match no case and are skipped
		/// without a log entry.
		/// </summary>
		public async Task AddMessage(ChatMessage message)
		{
			// A null message throws before the try block, so it is not logged here.
			ArgumentNullException.ThrowIfNull(message);
			try
			{
				switch (message)
				{
					case TextChatMessage textMessage:
						await InsertTextMessageAsync(textMessage);
						break;
					case AttachmentChatMessage attachmentMessage:
						await InsertAttachmentMessageAsync(attachmentMessage);
						break;
					case EventChatMessage eventMessage:
						await InsertEventMessageAsync(eventMessage);
						break;
				}
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "SqlChatDataProvider.AddMessage()");
				throw;
			}
		}

		/// <summary>
		/// The Text column holds ciphertext, and ChatMessageDataToChatMessage decrypts it with the
		/// same encryptor.
		/// </summary>
		async Task InsertTextMessageAsync(TextChatMessage message)
		{
			var data = new ChatMessageData
			{
				Id = message.MessageId,
				RoomId = message.RoomId,
				SenderId = message.Src,
                PayloadType = (short)PayloadType.Text,
				Text = _chatEncryptor.Encrypt(message.Content),
				SendTime = message.Timestamp
			};
			await _chatMessageDataProvider.InsertAsync(data, CancellationToken.None);
		}

		async Task InsertAttachmentMessageAsync(AttachmentChatMessage message)
		{
			var infoData = new ChatAttachmentData
			{
				MessageId = message.MessageId,
				Name = message.FileName,
				Size = message.FileSize,
				Hash = message.FileHash
			};

			var data = new ChatMessageData
			{
				Id = message.MessageId,
				RoomId = message.RoomId,
				SenderId = message.Src,
                PayloadType = (short)PayloadType.Attachment,
				SendTime = message.Timestamp
			};
			// The attachment row shares the message's MessageId and is written after the message
			// row; a failure in either insert reaches AddMessage, which logs it and rethrows.
			await _chatMessageDataProvider.InsertAsync(data, CancellationToken.None);
			await _chatAttachmentDataProvider.InsertAsync(infoData, CancellationToken.None);
		}

		async Task InsertEventMessageAsync(EventChatMessage message)
		{
			// Event fields are packed into one payload, serialized to JSON and encrypted into the
			// Text column; reading reverses this by decrypting and then deserializing.
			var payload = new RoomEventPayload
			{
				EventType = message.EventType,
				TargetId = message.TargetId,
				Duration = message.Duration,
				ResourceId = message.ResourceId
			};
			var payloadJson = JsonHelper.Serialize(payload);
			var data = new ChatMessageData
			{
				Id = message.MessageId,
				RoomId = message.RoomId,
				SenderId = message.Src,
                PayloadType = (short)PayloadType.Event,
				Text = _chatEncryptor.Encrypt(payloadJson),
				SendTime = message.Timestamp
			};
			await _chatMessageDataProvider.InsertAsync(data, CancellationToken.None);
		}

		/// <summary>
		/// Returns null for a null row, for an unknown payload type, or when any step throws
		/// (decryption, deserialization, building the statuses). Callers drop these nulls with
		/// OfType. Attachment messages come back without file details, which
		/// AddAttachmentMessageInfo fills in later.
		/// </summary>
		ChatMessage? ChatMessageDataToChatMessage(
			ChatMessageData? messageData,
			IEnumerable<ChatMessageStatusData>? messageStatusDatas)
		{
			ChatMessage? message = null;
			if (messageData == null)
			{
				return message;
			}

			try
			{
				// PayloadType is stored as a short and cast back to the enum; a value outside the
				// three handled cases goes to the default branch.
				switch ((PayloadType)messageData.PayloadType)
				{
					case PayloadType.Text:
						message = new TextChatMessage
						{
							Content = _chatEncryptor.Decrypt(messageData.Text)
						};
						break;
					case PayloadType.Attachment:
						message = new AttachmentChatMessage();
						break;
					case PayloadType.Event:
						var payload = JsonHelper.Deserialize<RoomEventPayload>(_chatEncryptor.Decrypt(messageData.Text));
						message = new EventChatMessage
						{
							EventType = payload.EventType,
							TargetId = payload.TargetId,
							Duration = payload.Duration,
							ResourceId = payload.ResourceId
						};
						break;
					default:
						_logger.LogError("Unhandled chat message payload type: {Type}", messageData.PayloadType);
						return null;
				}
				// Common fields are set once after the switch, whichever subtype was built.
				message.MessageId = messageData.Id;
				message.RoomId = messageData.RoomId;
				message.Src = messageData.SenderId;
				message.Timestamp = messageData.SendTime;
				// The status list may cover many messages, so it is filtered to this message's id
				// and keyed by participant id as a string. A duplicate participant for the same
				// message makes ToDictionary throw, and the catch then returns null for the
				// message. Read sets both Received and Read to true, Received sets only Received,
				// and OnHold sets neither. Missing times become 0.
				message.MessageStatuses = messageStatusDatas is null
											? new Dictionary<string, ChatMessageStatus>()
											: messageStatusDatas.Where(statusData => statusData.MessageId == messageData.Id)
																	.ToDictionary(d => d.ParticipantId.ToString(),
                                                                                  statusData => new ChatMessageStatus
                                                                                  {
                                                                                     Received = (statusData.Status == (short)MessageStatus.Received ||
                                                                                                 statusData.Status == (short)MessageStatus.Read),
                                                                                     ReceivedTime = statusData.ReceivedTime ?? 0,
                                                                                     Read = statusData.Status == (short)MessageStatus.Read,
                                                                                     ReadTime = statusData.ReadTime ?? 0
                                                                                 });
				return message;

			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "ChatMessageDataToChatMessage(): got exception");
				return null;
			}
		}

		void AddChatMessageDestinationInfo(ChatMessage message)
			=> message.Dst = message.RoomId;

		/// <summary>
		/// Sets Dst on every message and collects the attachment messages by MessageId, so that a
		/// single GetAsync call covers them all. Dictionary.Add throws if two messages share an id.
		/// Rows for unknown ids are ignored, and an attachment message with no row keeps its
		/// default file fields.
		/// </summary>
		async Task AddAttachmentMessageInfo(IEnumerable<ChatMessage> messages)
		{
			var attachmentsMessages = new Dictionary<Guid, AttachmentChatMessage>();
			foreach (var message in messages)
			{
				AddChatMessageDestinationInfo(message);

				if (message is AttachmentChatMessage attachmentMessage)
				{
					attachmentsMessages.Add(message.MessageId, attachmentMessage);
				}
			}

			// With no attachment messages, the lookup is skipped entirely.
			if (attachmentsMessages.Count > 0)
			{
				var attachmentsInfoData = await _chatAttachmentDataProvider
					.GetAsync(attachmentsMessages.Keys, CancellationToken.None);

				foreach (var attachmentInfoData in attachmentsInfoData)
				{
                    if (attachmentsMessages.TryGetValue(attachmentInfoData.MessageId, out var message))
					{
						message.FileName = attachmentInfoData.Name;
						message.FileSize = attachmentInfoData.Size;
						message.FileHash = attachmentInfoData.Hash;
					}
				}
			}
		}

		public async Task<IEnumerable<ChatMessage>?> GetMessagesByRoomId(Guid roomId)
		{
			try
			{
				var (messageDatas, messageStatusDatas) =
					await _chatMessageDataProvider.GetByRoomAsync(roomId, CancellationToken.None);

				// Every message row is converted against the same room-wide status list; rows that
				// fail to convert are dropped.
				var messages = messageDatas.Select(m => ChatMessageDataToChatMessage(m, messageStatusDatas))
										   .OfType<ChatMessage>().ToList();

				await AddAttachmentMessageInfo(messages);

				return messages;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "SqlChatDataProvider.GetMessagesByRoomId()");
				// A failure yields null, which callers can tell apart from an empty room, which
				// yields an empty list.
				return null;
			}
		}

		/// <summary>
		/// Groups the user's status rows in the room by state. For example, with A on hold, B
		/// received and C read, OnHoldMessageIds is [A] and UnReadMessageIds is [B, A]; read
		/// messages appear in neither list.
		/// </summary>
		public async Task<MessageInfo?> GetCountInfo(Guid userId, Guid roomId)
		{
			try
			{
				// The arguments go in the order userId then roomId, as this method receives them.
				var enumerable = await _chatMessageStatusDataProvider.GetByRoomAndParticipantIdAsync(userId, roomId, CancellationToken.None);
				var messageStatuses = enumerable?.ToList();
				// A null result from the provider produces empty lists rather than null.
				if (messageStatuses is null)
				{
					return new MessageInfo
					{
						OnHoldMessageIds = new List<Guid>(),
						UnReadMessageIds = new List<Guid>()
					};
				}
				var statusSent = messageStatuses
					.Where(x => x.Status == (short)MessageStatus.OnHold)
					.Select(x => x.MessageId)
					.ToList();
				var statusReceived = messageStatuses
					.Where(y => y.Status == (short)MessageStatus.Received)
					.Select(x => x.MessageId)
					.ToList();
				// Unread lists the received ids first and then the on-hold ids.
				return new MessageInfo
					{
						OnHoldMessageIds = statusSent,
						UnReadMessageIds = statusReceived.Concat(statusSent)
					};
			}
			catch (Exception exception)
			{
				_logger.LogError(exception, "SqlChatDataProvider.GetCountInfo()");
				return null;
			}
		}

		/// <summary>
		/// Unlike the other public methods, this one has no catch, so failures from the executor
		/// reach the caller. A row that fails to convert is left out.
		/// </summary>
		public async Task<IEnumerable<ChatMessage>> BatchingAckMessages(Guid userId, IEnumerable<Guid> messageIds, MessageAckStatus status)
		{
			// The executor returns the acknowledged message rows together with the status rows
			// that the conversion needs.
			var (ackedMessagesByMessageId, messsageStatusDatas) = await _ackBatchingExecutor.AckMessages(userId, messageIds, status);

			var messages = ackedMessagesByMessageId.Select(m => ChatMessageDataToChatMessage(m, messsageStatusDatas))
				.OfType<ChatMessage>().ToList();

			await AddAttachmentMessageInfo(messages);

			return messages;
		}

		/// <summary>
		/// Returns null when the room service gives null. Rooms are handled one at a time, each
		/// with a latest-message query, an optional attachment query and a status query. There is
		/// no catch here, but a failure in GetCountInfo only leaves that room's MessageInfo null.
		/// </summary>
		public async Task<List<ChatRoomHistory>?> GetUserHistory(Guid userId)
		{
			var rooms = await _roomServiceClient.GetByParticipantAsync(userId);
			var roomsList = rooms?.ToList();
			if (roomsList == null)
				return null;
			var result = new List<ChatRoomHistory>();
			foreach (var room in roomsList)
			{
				var participants = room.Participants.Select(p => p.UserId);
				var (messageDatas, messageStatusDatas) = await _chatMessageDataProvider.GetLatestMessage(room.Id, CancellationToken.None);
				// Only the first returned row is used; a room with no messages gets a null
				// DisplayMessage.
				var messageData = messageDatas.FirstOrDefault();
				var displayMessage = ChatMessageDataToChatMessage(messageData, messageStatusDatas);
				if (displayMessage != null)
				{
					await AddAttachmentMessageInfo(new[] { displayMessage });
				}

				// ChatRoomStatus and UserStatus are fixed values, and SupportChannel falls back to
				// InBand when the room has none set.
				var chatRoomHistory = new ChatRoomHistory
				{
					RoomId = room.Id,
					Name = room.Name,
					RoomType = room.RoomType,
					DisplayMessage = displayMessage,
					MessageInfo = await GetCountInfo(userId, room.Id),
					Participants = participants,
					ChatRoomStatus = ChatRoomStatus.Normal,
					UserStatus = UserStatus.Joined,
					SupportChannel = room.SupportChannel ?? SupportChannel.InBand
				};
				result.Add(chatRoomHistory);
			}
			return result;
		}

		/// <summary>
		/// This is the only method here that passes the caller's cancellation token on to storage.
		/// </summary>
		public async Task MoveToArchive(Guid roomId, CancellationToken cancellationToken) =>
			await _chatMessageDataProvider.MoveToArchiveAsync(roomId, cancellationToken);
	}
}
