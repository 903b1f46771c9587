/*
 * Hosted background service that listens for room-related internal messages and answers each one
 * over the connection that sent it. On start it registers one subscription per message kind. Each
 * subscription first passes through an authorization step, with create and transfer also gated by
 * IsAllowed("ChatCore"), then runs its handler concurrently with failures routed to
 * ReplyErrorAsync. Handlers check the request fields, load the room through IRoomService, and
 * check ownership, membership, access scopes or room settings before changing anything and
 * replying. Activity updates and transfer cancellations also push events to other users through
 * the connection manager, and StopAsync disposes every subscription at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.AccessControl;
using Dratavo.Mellerex.ParticipantService.Interfaces;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.RoomService.Common.Configurations;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.RoomService.Common.Services;
using Dratavo.Mellerex.RoomService.Implementation.DataAccess;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages;
using Dratavo.Mellerex.Share.Exceptions.UnifiedMessages.Room;
using Dratavo.Mellerex.Share.Extensions;
using Dratavo.Mellerex.Share.Model.Room;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Acknowledge;
using Dratavo.Mellerex.Share.Model.UniversalMessages.InternalMessages;
using Dratavo.Mellerex.Share.Model.UniversalMessages.Room;
using Dratavo.Mellerex.Share.Model.Users;
using Dratavo.Mellerex.Share.Utils.TaskHelper;
using Dratavo.Mellerex.SignalingService.Common.Interfaces;
using Dratavo.Mellerex.SignalingService.Common.Model.Generic;
using Dratavo.Mellerex.SignalingService.Common.Utils;
using UserId = System.Guid;

namespace Dratavo.Mellerex.RoomService.Host.Common.BackgroundServices;

public class RoomMessagesBackgroundService(
    ILogger<RoomMessagesBackgroundService> logger,
    IInternalMessagesService internalMessagesService,
    IRoomService service,
    IParticipantService participantService,
    IConnectionManager connectionManager,
	IRoomSettingsService roomSettingsService)
	: BackgroundService
{
	/// <summary>
	/// Holds every message subscription created in SubscribeAsync, so one Dispose in StopAsync ends
	/// them all together.
	/// </summary>
	protected readonly CompositeDisposable Subscriptions = new();
	private readonly IInternalMessagesService _internalMessagesService = internalMessagesService;
	private readonly IRoomService _service = service;
	private readonly IParticipantService _participantService = participantService;
	private readonly IConnectionManager _connectionManager = connectionManager;
	/// <summary>
	/// Scope label passed to the error log entry so handler failures can be attributed to this
	/// service.
	/// </summary>
	private const string ScopeName = nameof(RoomMessagesBackgroundService);

	/// <summary>
	/// Returns a completed task right after registering the subscriptions; all further work happens
	/// inside the subscription callbacks, not in this method.
	/// </summary>
	protected override Task ExecuteAsync(CancellationToken stoppingToken)
	{
		RoomMessagesBackgroundServiceLog.LogStartListeningForRoomMessages(logger, LogLevel.Information);

		SubscribeAsync();

		return Task.CompletedTask;
	}

	/// <summary>
	/// Disposes the subscriptions before calling the base stop, so no new handler starts once
	/// shutdown begins.
	/// </summary>
	public override Task StopAsync(CancellationToken cancellationToken)
	{
		RoomMessagesBackgroundServiceLog.LogStopListeningForRoomMessages(logger, LogLevel.Information);
		Subscriptions.Dispose();

		return base.StopAsync(cancellationToken);
	}

	/// <summary>
	/// Registers every pipeline synchronously. Each pipeline has the same shape: filter by message
	/// kind, authorize the connection (calling OnUnauthorizedAsync on failure), optionally check
	/// IsAllowed, then run the handler with ReplyErrorAsync as its exception callback.
	/// </summary>
	private void SubscribeAsync()
	{
		Subscriptions.Add(_internalMessagesService
			.On("ROOM_GET_ALL")
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomGetAll, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomGetByIdRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomGetById, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomGetOrCreateRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.IsAllowed("ChatCore")
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomGetOrCreate, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomTransferRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.IsAllowed("ChatCore")
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomTransfer, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomJoinRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomJoin, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomUpdateActivityRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomUpdateActivity, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomAddParticipantsRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomAddParticipants, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomRemoveParticipantRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomRemoveParticipant, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomDeleteRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomDelete, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomLeaveRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomLeave, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomOwnerUpdateRequest>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomOwnerUpdate, ReplyErrorAsync)));

		Subscriptions.Add(_internalMessagesService
			.On<RoomTransferCancelMessage>()
			.Authorize(message => message.Connection, OnUnauthorizedAsync)
			.SubscribeAsyncConcurrent(async request =>
				await request.ExecuteSafeAsync(HandleRoomTransferCancel, ReplyErrorAsync)));
	}

	/// <summary>
	/// Replies with the caller's rooms, excluding any flagged IsP2P, each converted to its contract
	/// form.
	/// </summary>
	private async Task HandleRoomGetAll(ConnectionMessage<ContentLessMessage> request)
	{
		var userId = request.Connection.UserId!.Value;
		var rooms = await _service.GetByParticipantExtendedAsync(userId);
		var response = new RoomGetAllResponse
		{
			Rooms = rooms.Where(r => !r.IsP2P).Select(r => r.ToRoomContract())
		};

		await request.Connection.Reply<ContentLessMessage, RoomGetAllResponse>(request.Message, response);
	}

	private async Task HandleRoomGetById(ConnectionMessage<RoomGetByIdRequest> request)
	{
		// When the request carries no RoomId, the reply is still sent, with Room set to null,
		// rather than an error.
		var room = request?.Message?.Body?.RoomId is { } roomId
			? (await _service.GetAsync(roomId)).ToRoomContract()
			: null;

		await request!.Connection.Reply(request.Message, new RoomGetByIdResponse
		{
			Room = room
		});
	}

	private async Task HandleRoomGetOrCreate(ConnectionMessage<RoomGetOrCreateRequest> request)
	{
		var userId = request.Connection.UserId!.Value;
		var participantId = request.Message.Body.ParticipantId;

		// Searches the caller's rooms for a P2P-type room with exactly two participants that
		// include the requested participant; if none is found, a new pair room is created.
		var existingRoom = (await _service.GetByParticipantAsync(userId))
			.Where(r => !r.IsP2P).FirstOrDefault(r =>
				r.RoomType == RoomType.P2P && r.Participants.Count == 2 && r.Participants.Any(p => p.UserId == participantId));

		var room = existingRoom ?? await CreateRoomParticipantPair(request);
		// A null room means CreateRoomParticipantPair has already sent a forbidden or bad-request
		// reply, so nothing more is sent here.
		if (room != null)
		{
			var response = room.ToRoomContract();
			await request.Connection.Reply(request.Message, new RoomGetOrCreateResponse()
			{
				Room = response
			});
		}

	}

	/// <summary>
	/// Creates a two-person P2P room owned by the caller. Each failed check replies to the
	/// requester itself and returns null: a missing "ChatAdhoc" access, an unknown participant, or
	/// a participant that is not of User type.
	/// </summary>
	private async Task<Room> CreateRoomParticipantPair(ConnectionMessage<RoomGetOrCreateRequest> request)
	{
		var connection = request.Connection;
		var access = await connection.CheckAccess("ChatAdhoc");
		if (!access.HasAccess)
		{
			await connection.ReplyForbidden(request.Message,
				new UnauthorizedMessage
				{
					HasPermission = access.HasPermission,
					IsFeatureEnabled = access.IsFeatureEnabled
				});
			return null;
		}

		var participantId = request.Message.Body.ParticipantId;
		var participant =
			await _participantService.FindByIdAsync(participantId);

		if (participant == null)
		{
			await connection.ReplyBadRequest(request.Message,
				new ExceptionMessage("Participant does not exist", ErrorCode.BadRequest));
			return null;
		}

		if (participant.Type != ParticipantType.User)
		{
			await connection.ReplyBadRequest(request.Message,
				new ExceptionMessage("Standard room only allowed for User", ErrorCode.BadRequest));
			return null;
		}

		var userId = connection.UserId!.Value;
		// The caller is both owner and first participant; the list is sized for exactly the two
		// members.
		var room = await _service.CreateAsync(new Room()
		{
			OwnerId = userId,
			RoomType = RoomType.P2P,
			Participants = new List<RoomParticipant>(2)
						{
							new RoomParticipant { UserId = userId },
							new RoomParticipant { UserId = participantId }
						}
		});
		return room;
	}

	private async Task HandleRoomTransfer(ConnectionMessage<RoomTransferRequest> request)
	{
		// Only the room owner may transfer. A missing room gets not-found, and a non-owner gets
		// unauthorized.
		var room = await _service.GetAsync(request.Message.Body.RoomId);

		if (room is null)
		{
			await request.Connection.ReplyNotFound(request.Message);
			return;
		}

		if (room.OwnerId != request.Connection.UserId)
		{
			await request.Connection.ReplyUnauthorized(request.Message);
			return;
		}

		// Overwrites any client-supplied RoomType with the stored one before handing the request
		// to TransferRoom.
		request.Message.Body.RoomType = room.RoomType;
		var response = await _service.TransferRoom(room, request.Message);
		await request.Connection.Reply(request.Message, response);
	}

	private async Task HandleRoomJoin(ConnectionMessage<RoomJoinRequest> request)
	{
		var roomId = request.Message?.Body?.RoomId;
		if (roomId is null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}
		// Joins using the message source endpoint, then acknowledges on the original message with
		// an empty body.
		await _service.JoinAsync(roomId.Value, request.Message.Src);

		await request.Connection.Reply(request.Message.OriginalMessage, null);
	}

	private async Task HandleRoomUpdateActivity(ConnectionMessage<RoomUpdateActivityRequest> request)
	{
		var roomId = request.Message?.Body?.RoomId;
		if (!roomId.HasValue)
		{
			await request.Connection.ReplyBadRequest(request.Message,
				new ExceptionMessage("roomId is required", ErrorCode.BadRequest));
			return;
		}
		await _service.UpdateActivityTime(roomId.Value);

		// Replies to the requester before fetching participants and broadcasting, so the
		// acknowledgement does not wait on the peer fan-out.
		await request.Connection.Reply(request.Message, new ContentLessMessage());

		var participants = await _service.GetRoomParticipants(roomId.Value);
		// Tells the room's participants about the activity while excluding the requester's own
		// connection.
		await SendPeerAcknowledgeMessage(participants, request.Message.Src, roomId.Value, request.Connection.ConnectionId);
	}

	private async Task HandleRoomOwnerUpdate(ConnectionMessage<RoomOwnerUpdateRequest> request)
	{
		var connection = request.Connection;
		var message = request.Message.Body;
		var room = await _service.GetAsync(message.RoomId);

		if (room == null)
		{
			await connection.ReplyNotFound(request.Message);
			return;
		}

		// Ownership here is checked against the message source's UserId, not the connection's
		// UserId as in the other handlers.
		if (room.OwnerId != request.Message.Src.UserId)
		{
			await connection.ReplyUnauthorized(request.Message);
			return;
		}

		// Check new owner
		if (!room.Participants.Any(p => p.UserId == message.UserId))
		{
			await connection.ReplyBadRequest(request.Message,
				new ExceptionMessage("User is not part of room", ErrorCode.BadRequest));
			return;
		}

		// The new owner must already be a participant; this call runs only after that check
		// passes.
		await _service.UpdateRoomOwner(room.Id, message.UserId);

		//Respond to requester
		await connection.Reply<ContentLessMessage>(request.Message.OriginalMessage, null);
	}

	private async Task HandleRoomAddParticipants(ConnectionMessage<RoomAddParticipantsRequest> request)
	{
		var roomId = request?.Message?.Body?.RoomId;
		var participants = request?.Message?.Body?.Participants;

		if (roomId is null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		var room = await _service.GetAsync(roomId.Value);
		if (room is null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		var requesterId = request.Connection.UserId;
		// Adding is allowed for the owner or for any current participant; everyone else gets
		// forbidden.
		if (room.OwnerId != requesterId && (room.Participants is null || !room.Participants.Any(p => p.UserId == requesterId)))
		{
			await request.Connection.ReplyForbidden(request.Message);
			return;
		}

		// Support rooms need the "SupportRequest" scope and all other room types need "ChatAdhoc".
		var scope = room.RoomType == RoomType.SupportRoom ? "SupportRequest" : "ChatAdhoc";

		var access = await request.Connection.CheckAccess(scope);
		if (!access.HasAccess)
		{
			await request.Connection.ReplyForbidden(request.Message, new UnauthorizedMessage
			{
				HasPermission = access.HasPermission,
				IsFeatureEnabled = access.IsFeatureEnabled
			});
			return;
		}

		var roomSetting = await roomSettingsService.GetSettings();
		// Rejects with 403 if the room is already at the limit or would exceed it. Example with
		// limit 10: 8 current plus 3 requested is 11, which is rejected; 10 current is rejected
		// even with no participants requested; 8 plus 2 is accepted.
		if (room.Participants.Count >= roomSetting.ParticipantLimitPerRoom
			|| room.Participants.Count + (participants?.Count() ?? 0) > roomSetting.ParticipantLimitPerRoom)
		{
			await request.Connection.ReplyError(request.Message, 403, new RoomParticipantLimitExceeded
			{
				RoomId = room.Id,
				CurrentParticipantCount = room.Participants.Count,
				ParticipantLimitPerRoom = roomSetting.ParticipantLimitPerRoom
			});
			return;
		}

		// Converts the request's participant entries into room participants; the false argument is
		// passed through to AddParticipantsAsync as given.
		var roomParticipants = RoomDataConverter.ToParticipants(participants);
		await _service.AddParticipantsAsync(roomId.Value, roomParticipants, false);
		await request.Connection.Reply(request.Message.OriginalMessage, null);
	}

	private async Task HandleRoomRemoveParticipant(ConnectionMessage<RoomRemoveParticipantRequest> request)
	{
		var roomId = request?.Message?.Body?.RoomId;
		var participantId = request?.Message?.Body?.ParticipantId;
		// Read before the null checks, so a connection without a UserId fails here and the error
		// callback handles it.
		var initiatorId = request.Connection.UserId!.Value;

		if (roomId is null || participantId is null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		var room = await _service.GetAsync(roomId.Value);
		if (room == null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		// Only the owner may remove someone, and the target must currently be in the room,
		// otherwise 400.
		if (room.OwnerId != initiatorId)
		{
			await request.Connection.ReplyForbidden(request.Message);
			return;
		}

		if (room.Participants.All(p => p.UserId != participantId))
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		// Passes the owner as initiator so the service knows who performed the removal.
		await _service.RemoveParticipantsAsync(roomId.Value, new List<Guid>(1) { participantId.Value }, initiatorId);
		await request.Connection.Reply(request.Message.OriginalMessage, null);
	}

	private async Task HandleRoomDelete(ConnectionMessage<RoomDeleteRequest> request)
	{
		var roomId = request?.Message?.Body?.RoomId;
		var requesterId = request?.Connection.UserId;

		if (roomId is null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		var room = await _service.GetAsync(roomId.Value);
		if (room is null)
		{
			await request.Connection.ReplyError(request.Message, 400);
			return;
		}

		if (room.OwnerId != requesterId)
		{
			await request.Connection.ReplyForbidden(request.Message);
			return;
		}

		// Deletes with force set, passing the requester as the acting user; only the owner reaches
		// this point.
		await _service.RemoveAsync(roomId.Value, force: true, requesterId);
		await request.Connection.Reply(request.Message.OriginalMessage, null);
	}

	private async Task HandleRoomLeave(ConnectionMessage<RoomLeaveRequest> request)
	{
		var roomId = request.Message.Body.RoomId;
		var userId = request.Connection.UserId!.Value;

		var room = await _service.GetAsync(roomId);
		// Answers 404 both when the room does not exist and when the caller is not one of its
		// participants.
		if (room?.Participants is null || !room.Participants.Any(p => p.UserId == userId))
		{
			await request.Connection.ReplyError(request.Message, 404);
			return;
		}

		// The leaving user is both the one removed and the initiator.
		await _service.RemoveParticipantsAsync(room.Id, new List<Guid>(1) { userId }, userId);
		await request.Connection.Reply(request.Message.OriginalMessage, null);
	}

	private async Task HandleRoomTransferCancel(ConnectionMessage<RoomTransferCancelMessage> evt)
	{
		// Forwards the cancel message unchanged to the destination user's connections; the sender
		// gets no reply.
		await _connectionManager.SendEventToPeerAsyncByUserId<RoomTransferCancelMessage>(evt.Message, evt.Message.Dst.UserId!.Value);
	}

	/// <summary>
	/// Logs the failure and then maps it to a reply: UnauthorizedAccessException becomes an
	/// unauthorized reply, and any other exception becomes a 500.
	/// </summary>
	private async Task ReplyErrorAsync<T>(ConnectionMessage<T> request, Exception exception)
		where T : RequestBody
	{
		RoomMessagesBackgroundServiceLog.LogErrorOnHandler(logger, ScopeName, exception);

		if (exception is UnauthorizedAccessException)
		{
			await request.Connection.ReplyUnauthorized(request.Message);
		}
		else
		{
			await request.Connection.ReplyError(request.Message, 500);
		}
	}

	/// <summary>
	/// Wraps an authorization failure in a new UnauthorizedAccessException so it follows the same
	/// log-and-reply path as handler exceptions.
	/// </summary>
	private async Task OnUnauthorizedAsync<T>(ConnectionMessage<T> message)
		where T : RequestBody
	{
		await ReplyErrorAsync(message, new UnauthorizedAccessException());
	}

	/// <summary>
	/// Sends a Room-type PEER_ACK carrying the room id as a string to every given user, skipping
	/// the excluded connection.
	/// </summary>
	private async Task SendPeerAcknowledgeMessage(IEnumerable<UserId> userIds, MessageEndPoint src, Guid roomId,
		Guid excludeConnectionId)
	{
		var message = new PeerAcknowledgeMessage()
		{
			MessageType = PeerAcknowledgeMessageType.Room,
			ResourceId = roomId.ToString(),
		};
		await _connectionManager.SendEventToPeersAsyncByUserId("PEER_ACK", userIds, src, message, excludeConnectionId);
	}
}
