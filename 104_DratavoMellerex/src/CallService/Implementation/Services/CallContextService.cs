/*
 * Manages call records that belong to rooms: it creates calls, getting or creating the room
 * through the room service client, reads them with their participants, updates, deletes and
 * archives them, and reports status changes through an observable. Both creation paths first look
 * for a call in the room that has not ended, and only if none is found do they insert a new call
 * in the Lobby state. Insertion first marks the room's stored calls as Ended, then inserts the new
 * record, increments the call metric and publishes the new status. The read paths map stored
 * records to models and fill in participants through the participant service.
 */
using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.CallService.Implementation.Interfaces;
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.CallService.Implementation.Tracing;
using Dratavo.Mellerex.CallService.Implementation.Utils.Extensions;
using Dratavo.Mellerex.RoomService.Client.Interfaces;
using Dratavo.Mellerex.RoomService.Common.Contracts;
using Dratavo.Mellerex.Share.Metrics;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;

namespace Dratavo.Mellerex.CallService.Implementation.Services;

public class CallContextService : ICallContextService, IDisposable
{
    private readonly ICallDataProvider _callDataProvider;
    private readonly ICallParticipantService _callParticipantService;

    private readonly IRoomServiceClient _roomClient;

    private readonly ILogger<CallContextService> _logger;

    /// <summary>
    /// A single Subject is both the sink for PublishCallStatusChanged and the source exposed as
    /// CallStatusChanged, so every subscriber sees each change in publish order, delivered
    /// synchronously on the publishing thread.
    /// </summary>
    private readonly Subject<CallStatusChange> _callStatusChanged = new();

    public IObservable<CallStatusChange> CallStatusChanged => _callStatusChanged;

    public CallContextService(ICallDataProvider callDataProvider, ICallParticipantService callParticipantService,
        IRoomServiceClient roomClient,
        ILogger<CallContextService> logger)
    {
        _callDataProvider = callDataProvider;
        _callParticipantService = callParticipantService;
        _roomClient = roomClient;
        _logger = logger;
    }

    /// <summary>
    /// Writes userId into the caller's configuration as the owner. A non-empty RoomId means that
    /// room is fetched; otherwise a new room with no participants is created.
    /// </summary>
    public async Task<CallContextModel> CreateAsync(CallConfiguration callConfiguration, Guid userId)
    {
        CallContextServiceLog.LogCreateCallContext(_logger, callConfiguration.CallType, userId);
        callConfiguration.OwnerId = userId;

        var newRoom = new Room
        {
            OwnerId = callConfiguration.OwnerId,
            Participants = []
        };

        Guid roomId;
        Room room;

        if (callConfiguration.RoomId != Guid.Empty)
        {
            CallContextServiceLog.LogGettingExistingRoom(_logger);
            room = await _roomClient.GetAsync(callConfiguration.RoomId);
            roomId = room.Id;
            CallContextServiceLog.LogRetrievedExistingRoom(_logger, room.Id);
        }
        else
        {
            CallContextServiceLog.LogCreatingRoom(_logger);
            room = await _roomClient.CreateAsync(newRoom);
            roomId = room.Id;
            CallContextServiceLog.LogRoomCreated(_logger, roomId);
        }

        CallContextServiceLog.LogCreatingCallByRoomId(_logger, roomId);

        // Only calls that have not ended count as existing; if there are several, the first one
        // returned by the data provider is used.
        var existingCall = (await GetByRoomId(roomId))
            .FirstOrDefault(c => c.CallStatus != CallStatus.Ended);

        if (existingCall is not null)
        {
            // The room owner may rejoin a call that is still in Lobby. Any other case throws, for
            // example a different user, or the owner when the call has moved past Lobby.
            if (room.OwnerId == userId && existingCall.CallStatus == CallStatus.Lobby)
            {
                //owner can join the specified lobby call
                return existingCall;
            }

            throw new CallAlreadyExistsException(roomId, existingCall);
        }

        // The resolved room id is written back, so a caller that passed an empty RoomId can read
        // the new room's id from its configuration.
        callConfiguration.RoomId = roomId;

        var newCall = new CallContextModel
        {
            CallId = Guid.NewGuid(),
            CallStatus = CallStatus.Lobby, // new call created in lobby state
            StartTime = DateTime.UtcNow,
            RoomId = roomId,
            Participants = []
        };
        await CreateCallContextAsync(newCall);
        CallEvents.CallCreatedEvent(newCall.CallId, newCall.RoomId, userId);
        return newCall;
    }

    /// <summary>
    /// Unlike CreateAsync, any call in the room that has not ended is returned to any user instead
    /// of throwing. A given roomId is used as is, without fetching the room. A new room lists the
    /// owner as its first participant.
    /// </summary>
    public async Task<CallContextModel> CreateOrGetAsync(CallConfiguration callConfiguration, Guid userId, Guid? roomId = null)
    {
        CallContextServiceLog.LogCreateCallContextByRoomId(_logger, roomId, callConfiguration.CallType, userId);
        callConfiguration.OwnerId = userId;

        if (!roomId.HasValue)
        {
            var newRoom = new Room
            {
                OwnerId = callConfiguration.OwnerId,
                Participants = [new() { UserId = callConfiguration.OwnerId }]
            };

            CallContextServiceLog.LogCreatingRoom(_logger);
            var room = await _roomClient.CreateAsync(newRoom);
            roomId = room.Id;

            CallContextServiceLog.LogRoomCreated(_logger, roomId.Value);
        }

        var existingCall = (await GetByRoomId(roomId.Value))
            .FirstOrDefault(c => c.CallStatus != CallStatus.Ended);

        if(existingCall is not null)
        {
            return existingCall;
        }

        CallContextServiceLog.LogCreatingCallByRoomId(_logger, roomId);

        var newCall = new CallContextModel
        {
            CallId = Guid.NewGuid(),
            CallStatus = CallStatus.Lobby, // new call created in lobby state
            StartTime = DateTime.UtcNow,
            RoomId = roomId.Value,
            Participants = []
        };
        await CreateCallContextAsync(newCall);
        CallEvents.CallCreatedEvent(newCall.CallId, newCall.RoomId, userId);
        return newCall;
    }

    /// <summary>
    /// Uses only the first record the provider returns for the id, and returns null when there is
    /// none. Participants are loaded whatever the call's status.
    /// </summary>
    public async Task<CallContextModel?> GetAsync(Guid callId, bool getParticipantMediaState = false)
    {
        var callData = (await _callDataProvider.GetByIdAsync(callId)).FirstOrDefault();

        if (callData is null)
            return null;

        var result = callData.ToModel();

        result.Participants = await _callParticipantService.GetParticipantsByCallIdExtAsync(callId, getParticipantMediaState);

        return result;
    }

    public async Task<IEnumerable<CallContextModel>> GetByRoomId(Guid roomId, bool getParticipantMediaState = false)
    {
        var result = await _callDataProvider.GetByRoomIdAsync(roomId);

        // A null result from the provider becomes an empty sequence.
        if (result is null) return [];

        // The participant lookups for all calls run concurrently. Task.WhenAll returns the results
        // in the same order as the source records.
        return await Task.WhenAll(result.Select(async c =>
        {
            var call = c.ToModel();

            // Ended calls get an empty participant list without a lookup.
            if (call.CallStatus == CallStatus.Ended)
            {
                call.Participants = [];
            }
            else
            {
                call.Participants = await _callParticipantService.GetParticipantsByCallIdExtAsync(call.CallId, getParticipantMediaState);
            }

            return call;
        }));
    }

    /// <summary>
    /// Returns null when the provider does. Participants are not loaded, and the Select is lazy, so
    /// mapping happens only when the result is enumerated.
    /// </summary>
    public async Task<IEnumerable<CallContextModel>?> GetCallsAsync()
    {
        var result = await _callDataProvider.GetAllAsync();

        return result?.Select(c => c.ToModel());
    }

    /// <summary>
    /// Ended is published only after the delete succeeds. Failures are logged and swallowed, so the
    /// caller cannot tell that the call was not removed.
    /// </summary>
    public async Task RemoveAsync(CallContextModel call)
    {
        try
        {
            await _callDataProvider.DeleteAsync(call.CallId);
            PublishCallStatusChanged(call.RoomId, call.CallId, CallStatus.Ended);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(RemoveAsync), call.CallId, e);
        }
    }

    /// <summary>
    /// A null context is ignored. Save failures are logged and swallowed.
    /// </summary>
    public async Task UpdateCallContextAsync(CallContextModel callContext)
    {
        if (callContext is null)
            return;

        try
        {
            var callData = callContext.ToData();
            await _callDataProvider.UpdateAsync(callData);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(UpdateCallContextAsync), callContext.CallId, e);
        }
    }

    /// <summary>
    /// Unlike RemoveAsync, failures are rethrown after logging. The ended event and the Ended
    /// status are published only after the archive move succeeds.
    /// </summary>
    public async Task MoveCallToArchiveAsync(CallContextModel call)
    {
        try
        {
            await _callDataProvider.MoveToArchiveAsync(call.CallId);
            CallEvents.CallEndedEvent(call.CallId);
            PublishCallStatusChanged(call.RoomId, call.CallId, CallStatus.Ended);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(MoveCallToArchiveAsync), call.CallId, e);
            throw;
        }
    }

    public async Task<IEnumerable<CallContextModel>> GetCallsByConnectionId(Guid connectionId, bool getParticipantMediaState = false)
    {
        // Built like GetByRoomId: ended calls get no participants, and the others are loaded
        // concurrently.
        return await Task.WhenAll((await _callDataProvider.GetCallsByConnectionId(connectionId))
            .Select(async c =>
            {
                var call = c.ToModel();

                if (call.CallStatus == CallStatus.Ended)
                {
                    call.Participants = [];
                }
                else
                {
                    call.Participants = await _callParticipantService.GetParticipantsByCallIdExtAsync(call.CallId, getParticipantMediaState);
                }

                return call;
            })
        );
    }

    /// <summary>
    /// Before inserting, every call already stored for the room is marked Ended, so an earlier call
    /// no longer counts as active. If that step fails, the error is logged and the insert still
    /// goes ahead.
    /// </summary>
    private async Task CreateCallContextAsync(CallContextModel callContext)
    {
        try
        {
            await _callDataProvider.SetStatusByRoomIdAsync(callContext.RoomId, CallStatus.Ended);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, "CreateCallContextAsync", e);
        }
        // An insert failure is rethrown, so the metric and status event happen only for calls that
        // were actually stored.
        try
        {
            var callData = callContext.ToData();
            await _callDataProvider.InsertAsync(callData);
            ChatMetrics.IncrementCalls();
            PublishCallStatusChanged(callContext.RoomId, callContext.CallId, callContext.CallStatus);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, "CreateCallContextAsync", e);
            throw;
        }
    }

    /// <summary>
    /// Public, so other components can also push changes to the same subscribers.
    /// </summary>
    public void PublishCallStatusChanged(Guid roomId, Guid callId, CallStatus callStatus)
    {
        _callStatusChanged.OnNext(new CallStatusChange() { RoomId = roomId, CallId = callId, CallStatus = callStatus });
    }

    /// <summary>
    /// Disposes the subject. After this, publishing through it throws ObjectDisposedException.
    /// Errors during disposal are logged, not rethrown.
    /// </summary>
    public void Dispose()
    {
        try
        {
            _callStatusChanged.Dispose();
            GC.SuppressFinalize(this);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error disposing");
        }
    }
}
