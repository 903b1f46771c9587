using System.Reactive.Subjects;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Utils.Extensions;
using Dratavo.DorriRo.LiveSupport.RoomService.Client.Interfaces;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities;
using Dratavo.DorriRo.LiveSupport.Share.Metrics;
using Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Events;
using Room = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts.Room;
using Task = System.Threading.Tasks.Task;
using RoomParticipant = Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts.RoomParticipant;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Tracing;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;

/// <summary>
///     Service for the call context operations.
/// </summary>
public class CallContextService : ICallContextService, IDisposable
{
    private readonly ICallDataProvider _callDataProvider;
    private readonly ICallParticipantService _callParticipantService;
    private readonly IRoomServiceClient _roomClient;
    private readonly ILogger<CallContextService> _logger;
    private readonly IMessagingService _messagingService;
    private readonly Subject<CallStatusChange> _callStatusChanged = new();

    /// <inheritdoc cref="CallContextService"/>
    public CallContextService(
        ICallDataProvider callDataProvider,
        ICallParticipantService callParticipantService,
        IRoomServiceClient roomClient,
        ILogger<CallContextService> logger,
        IMessagingService messagingService)
    {
        _callDataProvider = callDataProvider;
        _callParticipantService = callParticipantService;
        _roomClient = roomClient;
        _logger = logger;
        _messagingService = messagingService;
    }

    #region Properties

    /// <summary>
    ///     An observable object that publishes the room ID, the call ID and the call status. 
    /// </summary>
    public IObservable<CallStatusChange> CallStatusChanged => _callStatusChanged;

    #endregion

    /// <summary>
    ///     Creates a call context.
    /// </summary>
    /// <remarks>
    ///     Throws an exception when there is an active call in the room for that user.
    /// </remarks>
    /// <param name="callConfiguration">The call configuration.</param>
    /// <param name="userId">The user's ID.</param>
    /// <returns>The call context.</returns>
    public async Task<CallContextModel> CreateAsync(CallConfiguration callConfiguration, Guid userId)
    {
        CallContextServiceLog.LogCreateCallContext(_logger, callConfiguration.CallType, userId);

        // The configuration is mutated: OwnerId is overwritten with the caller, and RoomId is set
        // further down once it is known.
        callConfiguration.OwnerId = userId;

        var roomModel = new Room
        {
            OwnerId = callConfiguration.OwnerId,
            Participants = new List<RoomParticipant>()
        };

        Guid roomId;
        Room room;
        // Guid.Empty means no room was given, so a fresh room with no participants is created.
        // Otherwise the room is fetched and its own Id is used from here on.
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
            room = await _roomClient.CreateAsync(roomModel);
            roomId = room.Id;

            CallContextServiceLog.LogRoomCreated(_logger, roomId);
        }

        CallContextServiceLog.LogCreatingCallByRoomId(_logger, roomId);

        var existingCalls = await GetByRoomId(roomId);
        // Only the first unfinished call is considered; Finished calls are ignored, so a room with
        // only finished history gets a new call.
        var existingActiveCall = existingCalls.FirstOrDefault(c => c.CallStatus != CallStatus.Finished);

        // The room owner re-entering a room whose call is still Waiting gets that same call back
        // instead of an error. Any other caller, or a call past Waiting, reaches the throw below.
        if (existingActiveCall != null &&
            room.OwnerId == userId &&
            existingActiveCall.CallStatus == CallStatus.Waiting)
        {
            return existingActiveCall;
        }

        if (existingActiveCall != null)
        {
            throw new CallAlreadyExistsException(roomId, existingActiveCall);
        }

        callConfiguration.RoomId = roomId;
        var newCall = new CallContextModel
        {
            CallId = Guid.NewGuid(),
            CallStatus = CallStatus.Waiting,
            StartTime = DateTime.UtcNow,
            RoomId = roomId,
            Participants = Array.Empty<CallParticipant>()
        };
        await CreateCallContextAsync(newCall);
        CallEvents.CallCreatedEvent(newCall.CallId, newCall.RoomId, userId);
        return newCall;
    }

    /// <summary>
    ///     Creates a call context or returns if it exists.
    /// </summary>
    /// <param name="callConfiguration">The call configuration.</param>
    /// <param name="userId">The user's ID.</param>
    /// <param name="roomId">The room's ID.</param>
    /// <returns>The call context.</returns>
    public async Task<CallContextModel> CreateOrGetAsync(CallConfiguration callConfiguration, Guid userId,
        Guid? roomId = default)
    {
        CallContextServiceLog.LogCreateCallContextByRoomId(_logger, roomId, callConfiguration.CallType, userId);

        callConfiguration.OwnerId = userId;

        // Unlike CreateAsync, a room created here starts with the caller as its single
        // participant.
        if (!roomId.HasValue)
        {
            var roomModel = new Room
            {
                OwnerId = callConfiguration.OwnerId,
                Participants = new List<RoomParticipant>(capacity: 1)
                {
                    new() { UserId = callConfiguration.OwnerId }
                }
            };
            CallContextServiceLog.LogCreatingRoom(_logger);
            var room = await _roomClient.CreateAsync(roomModel);
            roomId = room.Id;
            CallContextServiceLog.LogRoomCreated(_logger, roomId.Value);
        }

        // Any unfinished call is returned regardless of its status or who asks; this method never
        // throws for an existing call.
        var existingCall = (await GetByRoomId(roomId.Value)).FirstOrDefault(c => c.CallStatus != CallStatus.Finished);
        if (existingCall != null)
        {
            return existingCall;
        }

        CallContextServiceLog.LogCreatingCallByRoomId(_logger, roomId);
        var newCall = new CallContextModel
        {
            CallId = Guid.NewGuid(),
            CallStatus = CallStatus.Waiting,
            StartTime = DateTime.UtcNow,
            RoomId = roomId.Value,
            Participants = Array.Empty<CallParticipant>()
        };
        await CreateCallContextAsync(newCall);
        CallEvents.CallCreatedEvent(newCall.CallId, newCall.RoomId, userId);
        return newCall;
    }

    /// <summary>
    ///     Retrieves a call context by its ID. 
    /// </summary>
    /// <param name="callId">The call ID.</param>
    /// <param name="getParticipantMediaState">Include participant connection media state in call context</param>
    /// <returns> The call context, or null. </returns>
    public async Task<CallContextModel?> GetAsync(Guid callId, bool getParticipantMediaState = false)
    {
        var call = (await _callDataProvider.GetByIdAsync(callId)).FirstOrDefault();
        if (call == null)
        {
            return null;
        }

        var result = call.ToModel();
        result.Participants = await _callParticipantService.GetParticipantsByCallIdExtAsync(callId, getParticipantMediaState);
        return result;
    }

    /// <summary>
    ///     Retrieves a call context(s) by the room ID.
    /// </summary>
    /// <param name="roomId">The room ID.</param>
    /// <param name="getParticipantMediaState">Include participant connection media state in call context</param>
    /// <returns> The call contexts, or an empty list. </returns>
    public async Task<IEnumerable<CallContextModel>> GetByRoomId(Guid roomId, bool getParticipantMediaState = false)
    {
        var callData = await _callDataProvider.GetByRoomIdAsync(roomId);
        // A null result from the data provider becomes an empty sequence, so callers can enumerate
        // without a null check.
        if (callData == null)
        {
            return Array.Empty<CallContextModel>();
        }

        // Participant lookups for all calls run concurrently. Finished calls get an empty
        // participant array without a lookup.
        return await Task.WhenAll(callData.Select(async c =>
        {
            var callModel = c.ToModel();
            callModel.Participants = callModel.CallStatus == CallStatus.Finished
                ? Array.Empty<CallParticipant>()
                : await _callParticipantService.GetParticipantsByCallIdExtAsync(callModel.CallId, getParticipantMediaState);
            return callModel;
        }));
    }

    /// <summary>
    ///     Returns a list of calls. 
    /// </summary>
    /// <returns> The list of calls, or null. </returns>
    public async Task<IEnumerable<CallContextModel>?> GetCallsAsync()
    {
        // Unlike GetByRoomId, participants are not loaded here, and a null result from the
        // provider is passed on as null.
        return (await _callDataProvider.GetAllAsync())?
            .Select(c => c.ToModel());
    }

    /// <summary>
    ///     Removes a call context.
    /// </summary>
    /// <param name="call"> The call context model that will be removed. </param>
    /// <returns> A task that represents the asynchronous remove operation. </returns>
    public async Task RemoveAsync(CallContextModel call)
    {
        try
        {
            // The Finished status is announced only if the delete succeeds. Errors are logged, not
            // rethrown, so callers cannot tell that it failed.
            await _callDataProvider.DeleteAsync(call.CallId);

            PublishCallStatusChanged(call.RoomId, call.CallId, CallStatus.Finished);
        }
        catch (Exception ex)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(RemoveAsync), call.CallId, ex);
        }
    }

    /// <summary>
    ///     Updates a call context.
    /// </summary>
    /// <param name="callContext">The call model that will be updated.</param>
    /// <returns> A task that represents the asynchronous update operation; true if the update succeeded. </returns>
    public async Task<bool> UpdateCallContextAsync(CallContextModel? callContext)
    {
        // A null input yields false, the same as a failed update.
        if (callContext == null)
        {
            return false;
        }

        try
        {
            var callData = callContext.ToData();

            return await _callDataProvider.UpdateAsync(callData);
        }
        catch (Exception ex)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(UpdateCallContextAsync), callContext.CallId, ex);
            return false;
        }
    }

    /// <summary>
    ///     Moves the call data to the archive.
    /// </summary>
    /// <param name="call">The call model that will be updated.</param>
    /// <param name="requesterId">The ID of the user requesting the operation (optional).</param>
    /// <returns> A task that represents the asynchronous update operation. </returns>
    public async Task MoveCallToArchiveAsync(CallContextModel call, Guid? requesterId = default)
    {
        // A failed archive reaches the caller, and the call-ended metric event fires only once the
        // call is archived.
        await _callDataProvider.MoveToArchiveAsync(call.CallId);
        CallEvents.CallEndedEvent(call.CallId);
        try
        {
            // Calls already Finished are archived without any missed or ended event, which
            // prevents publishing twice.
            if (call.CallStatus != CallStatus.Finished)
            {
                if (call.CallStatus == CallStatus.Waiting)
                {
                    // A Waiting call that was never established counts as missed. The requester is
                    // the first participant's user, falling back to requesterId when there are no
                    // participants or endpoint.
                    if (!call.EstablishedTime.HasValue)
                    {
                        await _messagingService.PublishToLocalServerAsync(new CallMissedEvent
                        {
                            RoomId = call.RoomId,
                            RequesterId = call.Participants?.FirstOrDefault()?.EndPoint?.UserId ?? requesterId
                        });
                    }
                }

                // Any unfinished call with an established time reports its duration, counted in
                // whole seconds from establishment to now. For example, established at 10:00:00
                // and archived at 10:02:30.9 gives 150; the fraction is dropped by the cast.
                if (call.EstablishedTime.HasValue)
                {
                    var duration = (long)(DateTime.UtcNow - call.EstablishedTime.Value).TotalSeconds;
                    await _messagingService.PublishToLocalServerAsync(new CallEndedEvent
                    {
                        RoomId = call.RoomId,
                        RequesterId = requesterId,
                        DurationSec = duration
                    });
                }
            }

            // The Finished status is announced only when archiving and publishing succeed; any
            // publishing failure is logged and swallowed.
            PublishCallStatusChanged(call.RoomId, call.CallId, CallStatus.Finished);
        }
        catch (Exception ex)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(MoveCallToArchiveAsync), call.CallId, ex);
        }
    }

    /// <summary>
    ///     Get a list of calls linked by a connection ID.
    /// </summary>
    /// <param name="connectionId">The connection ID.</param>
    /// <param name="getParticipantMediaState">Include participant connection media state in call context</param>
    /// <returns> The calls linked to the connection. </returns>
    public async Task<IEnumerable<CallContextModel>> GetCallsByConnectionId(Guid connectionId, bool getParticipantMediaState = false)
    {
        // Same shape as GetByRoomId, but the provider result is used without a null check.
        return await Task.WhenAll((await _callDataProvider.GetCallsByConnectionId(connectionId))
            .Select(async c =>
            {
                var callModel = c.ToModel();
                callModel.Participants = callModel.CallStatus == CallStatus.Finished
                    ? Array.Empty<CallParticipant>()
                    : await _callParticipantService.GetParticipantsByCallIdExtAsync(callModel.CallId, getParticipantMediaState);
                return callModel;
            }));
    }

    /// <summary>
    ///     Publishes a change of the call status. 
    /// </summary>
    /// <param name="roomId">The room's ID.</param>
    /// <param name="callId">The call ID.</param>
    /// <param name="callStatus">The status of the call.</param>
    public void PublishCallStatusChanged(Guid roomId, Guid callId, CallStatus callStatus)
    {
        // Subscribers run synchronously on the caller's thread inside OnNext. After Dispose,
        // OnNext throws ObjectDisposedException.
        _callStatusChanged.OnNext(new CallStatusChange
        {
            RoomId = roomId,
            CallId = callId,
            CallStatus = callStatus
        });
    }

    #region Private methods

    /// <summary>
    /// Before inserting, marks every call in the room as Finished, so a room holds at most one
    /// unfinished call. A failure of the first step is logged and swallowed; a failed insert is
    /// logged and passed on, so callers never return a model that was not stored.
    /// </summary>
    private async Task CreateCallContextAsync(CallContextModel callContext)
    {
        try
        {
            // A failure here does not stop the insert; the room may then briefly hold two
            // unfinished calls.
            await _callDataProvider.SetStatusByRoomIdAsync(callContext.RoomId, (int)CallStatus.Finished);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(CreateCallContextAsync), e);
        }

        try
        {
            var callData = callContext.ToData();

            await _callDataProvider.InsertAsync(callData);

            ChatMetrics.IncrementCalls();
            // The status is announced only after the insert succeeds, so subscribers never see a
            // call that failed to store.
            PublishCallStatusChanged(callContext.RoomId, callContext.CallId, callContext.CallStatus);
        }
        catch (Exception e)
        {
            CallContextServiceLog.LogErrorOnMethod(_logger, nameof(CreateCallContextAsync), e);
            throw;
        }
    }

    #endregion

    /// <summary>
    ///     Dispose service object
    /// </summary>
    public void Dispose()
    {
        try
        {
            // Disposing the subject releases its subscribers without sending them OnCompleted.
            _callStatusChanged.Dispose();

            GC.SuppressFinalize(this);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error disposing");
        }
    }
}
