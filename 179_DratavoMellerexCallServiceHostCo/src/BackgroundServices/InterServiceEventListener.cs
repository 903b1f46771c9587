/*
 * Handles room and call events published through MediatR and keeps the call state for a room in
 * line with them. A participant who joins a room is added to the room's active call. Removed
 * participants have their call invitations cancelled and are removed from the call, and a removed
 * room ends its call. A call-participant-joined event signals the participant service, which
 * completes the join wait begun while adding the user. For remote events, only the invitation
 * cancellation runs.
 */
namespace Dratavo.Mellerex.CallService.Host.Common.BackgroundServices;

using MediatR;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.CallService.Implementation.Interfaces;
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.Profiles;
using Dratavo.Mellerex.Share.PubSub.Contract.Events;
using Dratavo.Mellerex.Share.Utils.TaskHelper;

public class InterServiceEventListener :
    INotificationHandler<RoomParticipantJoinedEvent>,
    INotificationHandler<RoomParticipantsRemovedEvent>,
    INotificationHandler<RoomRemovedEvent>,
    INotificationHandler<CallParticipantJoinedEvent>
{
    private readonly ILogger<InterServiceEventListener> _logger;
    private readonly ICallContextService _callService;
    private readonly ICallParticipantManager _callParticipantManager;
    private readonly ICallParticipantService _callParticipantService;
    private readonly ICallContextManager _callContextManager;
    private readonly IProfileService<CallProfile> _profileService;

    public InterServiceEventListener(
        ILogger<InterServiceEventListener> logger,
        ICallContextService callService,
        ICallContextManager callContextManager,
        ICallParticipantManager callParticipantManager,
        ICallParticipantService callParticipantService,
        IProfileService<CallProfile> profileService)
    {
        _logger = logger;
        _callService = callService;
        _callContextManager = callContextManager;
        _callParticipantManager = callParticipantManager;
        _callParticipantService = callParticipantService;
        _profileService = profileService;
    }

    public async Task Handle(RoomParticipantJoinedEvent @event, CancellationToken cancellationToken)
    {
        var roomId = @event.RoomId;
        var userId = @event.UserId;
        _logger.LogDebug("Handling RoomParticipantJoinedEvent for room={RoomId}", roomId);

        // Builds the configuration before looking up the call, so the profile is loaded even when
        // no active call is found.
        var configuration = await GetCallConfigurationAsync(@event.RoomId, @event.Configurations?.CallProfileId);

        var call = await GetActiveCallAsync(@event.RoomId);

        if (call == null)
        {
            _logger.LogError("Unable to join user {UserId} to call on room {RoomId}", userId, roomId);
            return;
        }

        // The wait is set up before AddUser runs and uses the same call id and connection id that
        // the CallParticipantJoinedEvent handler later passes to NotifyUserJoined.
        var participantJoinedTask = @event.ConnectionId is not null
            ? _callParticipantService.AwaitParticipantsJoined(call.CallId, @event.ConnectionId.Value)
            : Task.CompletedTask;

        await _callParticipantManager.AddUser(call, configuration.CallMode, userId, @event.ConnectionId, shouldCallNotifyJoin: true);

        // Without a connection id the task is already complete, so this returns at once; otherwise
        // the wait is bounded at 30 seconds.
        await participantJoinedTask.WithTimeout(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Cancels invitations one user at a time, and the first failure stops the loop for the
    /// remaining users. Errors are logged here because the caller does not await this task.
    /// </summary>
    private async Task CancelCallInvitationsAsync(RoomParticipantsRemovedEvent @event)
    {
        try
        {
            foreach (var userId in @event.Participants)
            {
                await _callParticipantManager.CancelCallInvitation(@event.RoomId, userId);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error while cancelling invitations on room {RoomId}", @event.RoomId);
        }
    }

    public async Task Handle(RoomParticipantsRemovedEvent @event, CancellationToken cancellationToken)
    {
        // Started without awaiting, and before the remote check, so invitations are cancelled for
        // both local and remote events.
        _ = CancelCallInvitationsAsync(@event);

        // A null IsRemoteEvent counts as local, so only an explicit true skips participant
        // removal.
        if (@event.IsRemoteEvent == true)
        {
            return;
        }

        var roomId = @event.RoomId;
        _logger.LogDebug("Handling HandleRoomParticipantRemoved for room={RoomId}", roomId);

        var call = await GetActiveCallAsync(roomId);

        if (call == null)
        {
            _logger.LogDebug("Call for the room={RoomId} was not found", roomId);
            return;
        }

        foreach (var userId in @event.Participants)
        {
            await _callParticipantManager.RemoveParticipantByUserId(call, userId);
        }
    }

    public async Task Handle(RoomRemovedEvent @event, CancellationToken cancellationToken)
    {
        // As with participant removal, only an explicit true flag skips ending the call.
        if (@event.IsRemoteEvent == true)
        {
            return;
        }

        var roomId = @event.RoomId;
        _logger.LogDebug("Handling RoomRemovedEvent for room={RoomId}", roomId);

        var call = await GetActiveCallAsync(roomId);

        if (call == null)
        {
            _logger.LogDebug("Call for the room={RoomId} was not found", roomId);
            return;
        }

        await _callContextManager.EndCall(call);
    }

    /// <summary>
    /// Falls back to the default profile when no id is given or when the lookup for the id returns
    /// null.
    /// </summary>
    private async Task<CallProfile> GetCallProfileAsync(Guid? callProfileId)
        => callProfileId.HasValue
            ? await _profileService.GetByIdAsync(callProfileId.Value) ?? _profileService.GetDefault()
            : _profileService.GetDefault();

    /// <summary>
    /// Returns the first non-terminated call, in the order GetByRoomId gives, or null when every
    /// call is terminated or none exist.
    /// </summary>
    private async Task<CallContextModel?> GetActiveCallAsync(Guid roomId)
        => (await _callService.GetByRoomId(roomId))
            .FirstOrDefault(c => c.CallStatus != CallStatus.Terminated);

    /// <summary>
    /// Only the profile depends on the event; the mode is always Automatic and the context lifetime
    /// always follows the room.
    /// </summary>
    private async Task<CallConfiguration> GetCallConfigurationAsync(Guid roomId, Guid? callProfileId)
        => new()
        {
            RoomId = roomId,
            Profile = await GetCallProfileAsync(callProfileId),
            RoomContextLifetime = RoomContextLifetime.FollowRoom,
            CallMode = CallMode.Automatic,
        };

    public Task Handle(CallParticipantJoinedEvent notification, CancellationToken cancellationToken)
    {
        // Synchronous, so the handler completes as soon as the notification has been passed on.
        _callParticipantService.NotifyUserJoined(notification.CallId, notification.ConnectionId);
        return Task.CompletedTask;
    }
}
