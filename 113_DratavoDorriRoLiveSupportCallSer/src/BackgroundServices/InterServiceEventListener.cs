/*
 * Keeps calls in step with room events that arrive as MediatR notifications. Each room handler
 * uses FindCallIdForRoom to find the room's unfinished call, then adds a participant, removes
 * participants, or ends the call. The join handler can wait on the call participant service for a
 * call id and connection id pair, and the CallParticipantJoinedEvent handler reports such a pair
 * to that service. Room events flagged as remote are not applied to the call, though invitation
 * cancelling still starts for removed participants.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Model.Profiles;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Dratavo.DorriRo.LiveSupport.Share.Utils.TaskHelper;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

namespace Dratavo.DorriRo.LiveSupport.CallService.Host.Common.BackgroundServices;

public class InterServiceEventListener : INotificationHandler<RoomParticipantJoinedEvent>,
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

    public InterServiceEventListener(ILogger<InterServiceEventListener> logger, ICallContextService callService,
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

    /// <summary>
    /// Logs an error and stops if the room has no unfinished call. Returns without adding the user
    /// if the call is already InProgress.
    /// </summary>
    public async Task Handle(RoomParticipantJoinedEvent @event, CancellationToken cancellationToken)
    {
        var roomId = @event.RoomId;
        var userId = @event.UserId;

        _logger.LogDebug("Handling RoomParticipantJoinedEvent for room={RoomId}", roomId);

        var configuration = await GetCallConfigurationForRoom(@event.RoomId, @event.Configurations?.CallProfileId);
        var call = await FindCallIdForRoom(@event.RoomId);

        if (call is null)
        {
            _logger.LogError("Unable to join user {UserId} to call on room {RoomId}", userId, roomId);
            return;
        }

        if (call.CallStatus == CallStatus.InProgress)
        {
            return;
        }

        // The wait is created before AddUser runs. When there is no connection id, a completed
        // task is used, so the await below returns at once.
        var waitTask = @event.ConnectionId is not null
            ? _callParticipantService
                .AwaitParticipantsJoined(call.CallId, @event.ConnectionId.Value) : Task.CompletedTask;


        await _callParticipantManager.AddUser(call, configuration.CallMode, userId, @event.ConnectionId);

        // Limits the wait for the participant join to 30 seconds.
        await waitTask.WithTimeout(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Cancels the invitations one participant at a time, in event order. An exception ends the
    /// loop, so later participants are skipped, and the error is only logged here because the
    /// caller never awaits this task.
    /// </summary>
    private async Task CancelCallInvitations(RoomParticipantsRemovedEvent @event)
    {
        try
        {
            foreach (var participantId in @event.Participants)
            {
                await _callParticipantManager.CancelCallInvitation(@event.RoomId, participantId);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error while cancelling invitations on room {RoomId}", @event.RoomId);
        }
    }

    public async Task Handle(RoomParticipantsRemovedEvent @event, CancellationToken cancellationToken)
    {
        // Started without being awaited, and ahead of the remote check, so it also runs for remote
        // events. The removal below can run while it is still going.
        _ = CancelCallInvitations(@event);

        if (@event.IsRemoteEvent == true)
        {
            return;
        }

        var roomId = @event.RoomId;

        _logger.LogDebug("Handling HandleRoomParticipantRemoved for room={RoomId}", roomId);

        var call = await FindCallIdForRoom(roomId);

        if (call is null)
        {
            _logger.LogDebug("Call for the room={RoomId} was not found", roomId);
            return;
        }

        // Each removal is awaited before the next one starts. A failure stops the loop and
        // propagates to the caller.
        foreach (var participantId in @event.Participants)
        {
            await _callParticipantManager.RemoveParticipantByUserId(call, participantId);
        }
    }

    /// <summary>
    /// Ends the room's unfinished call and passes the requester id along. Remote events and rooms
    /// with no such call leave the call as it is.
    /// </summary>
    public async Task Handle(RoomRemovedEvent @event, CancellationToken cancellationToken)
    {
        if (@event.IsRemoteEvent == true)
        {
            return;
        }

        var roomId = @event.RoomId;

        _logger.LogDebug("Handling RoomRemovedEvent for room={RoomId}", roomId);

        var call = await FindCallIdForRoom(roomId);

        if (call is null)
        {
            _logger.LogDebug("Call for the room={RoomId} was not found", roomId);
            return;
        }

        await _callContextManager.EndCall(call, @event.RequesterId);
    }

    /// <summary>
    /// A null id gives the default profile. An id that the profile service cannot resolve also
    /// falls back to the default.
    /// </summary>
    private async Task<CallProfile> GetCallProfile(Guid? callProfileId)
    {
        if (callProfileId == null)
        {
            return _profileService.GetDefault();
        }

        return await _profileService.GetByIdAsync(callProfileId.Value) ?? _profileService.GetDefault();
    }

    /// <summary>
    /// Returns the full call model, not just an id. It picks the first call for the room whose
    /// status is not Finished, or null if every call is Finished or there are none.
    /// </summary>
    private async Task<CallContextModel?> FindCallIdForRoom(Guid roomId)
    {
        var calls = await _callService.GetByRoomId(roomId, false);
        return calls.FirstOrDefault(c => c.CallStatus != CallStatus.Finished);
    }

    /// <summary>
    /// Only RoomId and Profile depend on the input. RoomContextLifetime and CallMode are fixed, so
    /// AddUser always receives OneToMany.
    /// </summary>
    private async Task<CallConfiguration> GetCallConfigurationForRoom(Guid roomId, Guid? callProfileId)
    {
        return new CallConfiguration
        {
            RoomId = roomId,
            Profile = await GetCallProfile(callProfileId),
            RoomContextLifetime = RoomContextLifetime.UntilCallEnds,
            CallMode = CallMode.OneToMany
        };
    }

    /// <summary>
    /// Passes the same call id and connection id pair that the join handler gives to
    /// AwaitParticipantsJoined. It calls the service synchronously and returns a completed task.
    /// </summary>
    public Task Handle(CallParticipantJoinedEvent notification, CancellationToken cancellationToken)
    {
        _callParticipantService.NotifyUserJoined(notification.CallId, notification.ConnectionId);
        return Task.CompletedTask;
    }
}
