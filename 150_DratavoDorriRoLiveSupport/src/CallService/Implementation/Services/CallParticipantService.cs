/*
 * Reads and writes call participants and their media states through two data providers, converting
 * between data and model types. A participant read can merge in media states matched by connection
 * id. Joins are signalled through one static Rx subject: NotifyUserJoined publishes a (call,
 * connection) pair, and AwaitParticipantsJoined completes on the first matching pair. A Subject
 * does not replay, so the waiter must subscribe before the notification is published.
 */
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.DataAccess.Extensions;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Utils.Extensions;
using Dratavo.DorriRo.LiveSupport.DataAccess.Ado;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Services;

public class CallParticipantService(
    ICallParticipantDataProvider callParticipantDataProvider,
    ICallParticipantMediaStateDataProvider callParticipantMediaStateDataProvider,
    ILogger<CallParticipantService> logger) : ICallParticipantService
{
    /// <summary>
    /// Static, so every instance and every caller shares one stream of join events.
    /// </summary>
    private static readonly Subject<(Guid callId, Guid connectionId)> UserJoined = new();

    private readonly ICallParticipantDataProvider _callParticipantDataProvider = callParticipantDataProvider;
    private readonly ICallParticipantMediaStateDataProvider _callParticipantMediaStateDataProvider = callParticipantMediaStateDataProvider;
    private readonly ILogger<CallParticipantService> _logger = logger;

    /// <summary>
    /// On any caught failure this logs and returns null, so callers must tell null apart from an
    /// empty list.
    /// </summary>
    public async Task<IEnumerable<CallParticipant>?> GetParticipantsByCallIdExtAsync(Guid callId, bool getParticipantMediaState = false)
    {
        try
        {
            var participantsDataExt = await _callParticipantDataProvider.GetCallParticipantsAsync(callId);
            var participants = participantsDataExt.Select(p => p.ToModel());
            if (!getParticipantMediaState)
            {
                return participants;
            }

            // GetMediaState returns an empty sequence on failure, so participants then come back
            // without media states instead of failing.
            var mediaStateData = await GetMediaState(callId);
            var mediaStates = mediaStateData.ToList();
            if (mediaStates.Count > 0)
            {
                // Each participant takes the first state with its connection id. ToList runs this
                // once, so SetMediaState is applied once and not again on every later enumeration.
                participants = participants.Select(p =>
                {
                    var state = mediaStates.FirstOrDefault(m => m.ConnectionId == p.ConnectionId);
                    if (state != null)
                    {
                        p.SetMediaState(state.MediaState);
                    }

                    return p;
                }).ToList();
            }

            return participants;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "{MethodName}({CallId}) thrown exception", nameof(GetParticipantsByCallIdExtAsync), callId);
        }

        return null;
    }

    public async Task AddParticipantAsync(Guid callId, CallParticipant callParticipant)
    {
        // A null participant is ignored without logging or error.
        if (callParticipant is null)
        {
            return;
        }

        var data = new CallParticipantData
        {
            CallId = callId,
            ConnectionId = callParticipant.ConnectionId
        };
        try
        {
            await _callParticipantDataProvider.InsertAsync(data);
        }
        catch (Exception ex)
        {
            // Unlike the read methods, a failed insert is logged and then rethrown to the caller.
            _logger.LogError(ex, "{MethodName}: InsertAsync({ConnectionId}) thrown exception", nameof(AddParticipantAsync), callParticipant.ConnectionId);
            throw;
        }
    }

    public async Task RemoveParticipantsAsync(Guid callId, IEnumerable<Guid> participantsToRemove)
    {
        // There is no try here, so provider exceptions reach the caller unlogged.
        await _callParticipantDataProvider.DeleteAsync(callId, participantsToRemove);
    }

    public async Task UpdateParticipantAsync(Guid callId, CallParticipant participant)
    {
        await _callParticipantDataProvider.UpdateAsync(participant.ToData(callId), CallParticipantDataColumns.None);
    }

    public async Task UpdateMediaState(Guid callId, CallParticipant participant)
    {
        var data = new CallParticipantMediaStateModel
        {
            CallId = callId,
            ConnectionId = participant.ConnectionId,
            MediaState = participant.MediaState
        };
        await _callParticipantMediaStateDataProvider.UpsertAsync(data.ToData());
    }

    public async Task<IEnumerable<CallParticipantMediaStateModel>> GetMediaState(Guid callId)
    {
        try
        {
            var mediaStateData = await _callParticipantMediaStateDataProvider.GetMediaStates(callId);

            return mediaStateData.Select(p => p.ToModel());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "GetMediaState failed");
            // Failure yields an empty sequence, which callers cannot tell apart from a call with
            // no media states.
            return [];
        }
    }

    public void NotifyUserJoined(Guid callId, Guid connectionId)
    {
        // OnNext runs the filter of each current waiter at once. If no waiter is subscribed, the
        // event is lost.
        UserJoined.OnNext((callId, connectionId));
    }

    public async Task AwaitParticipantsJoined(Guid callId, Guid connectionId)
    {
        // Take(1) ends the stream at the first pair matching both ids, and ToTask completes with
        // it. Without a match, the returned task never completes, because no timeout is applied.
        await UserJoined
            .Where(evt => evt.connectionId == connectionId && evt.callId == callId)
            .Take(1)
            .ToTask();
    }
}
