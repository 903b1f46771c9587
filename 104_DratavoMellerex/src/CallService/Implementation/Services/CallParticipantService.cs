/*
 * Reads, adds, updates and removes call participants and their media states through two data
 * providers, using ToModel and ToData to convert between records and models.
 * GetParticipantsByCallIdExtAsync can merge the states from GetMediaState into participant models
 * by connection id. A static subject shared by every instance carries join events:
 * NotifyUserJoined publishes a call and connection pair, and AwaitParticipantsJoined completes on
 * the first matching pair. The subject keeps no history, so a waiter must subscribe before the
 * matching notification is published or it misses it.
 */
using Microsoft.Extensions.Logging;
using Dratavo.Mellerex.CallService.Implementation.DataAccess.Abstractions;
using Dratavo.Mellerex.CallService.Implementation.Interfaces;
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.CallService.Implementation.Utils.Extensions;
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.Share.Model.Entities;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Mellerex.CallService.Implementation.Services;

/// <summary>
/// CallParticipantService.
/// </summary>
public class CallParticipantService : ICallParticipantService
{
    /// <summary>
    /// Static, so a join event published through any instance in the process reaches waiters
    /// created through any other instance.
    /// </summary>
    private static readonly Subject<(Guid CallId, Guid conectionId)> ParticipantsJoined 
        = new Subject<(Guid CallId, Guid conectionId)>();

    private readonly ICallParticipantDataProvider callParticipantDataProvider;
    private readonly ICallParticipantMediaStateDataProvider callParticipantMediaStateDataProvider;
    private readonly ILogger<CallParticipantService> logger;

    public CallParticipantService(ICallParticipantDataProvider callParticipantDataProvider,
        ICallParticipantMediaStateDataProvider callParticipantMediaStateDataProvider,
        ILogger<CallParticipantService> logger)
    {
        this.callParticipantDataProvider = callParticipantDataProvider;
        this.callParticipantMediaStateDataProvider = callParticipantMediaStateDataProvider;
        this.logger = logger;
    }

    /// <summary>
    /// GetParticipants.
    /// </summary>
    /// <param name="callId">callId.</param>
    /// <param name="getParticipantMediaState">getParticipantMediaState.</param>
    /// <returns>IEnumerable of CallParticipant.</returns>
    public async Task<IEnumerable<CallParticipant>?> GetParticipantsByCallIdExtAsync(Guid callId, bool getParticipantMediaState = false)
    {
        try
        {
            // Any exception thrown inside this block is logged and turns into a null result
            // instead of propagating.
            var dbparticipants = await this.callParticipantDataProvider.GetCallParticipantsAsync(callId, CancellationToken.None);
            // This projection is deferred, so when no media-state merge follows, ToModel runs only
            // as the caller enumerates the result.
            IEnumerable<CallParticipant> participants = dbparticipants.Select(p => p.ToModel());
            if (!getParticipantMediaState)
            {
                return participants;
            }

            // GetMediaState catches its own failures and returns an empty sequence, so a
            // media-state error leaves participants without states instead of making this method
            // return null.
            var dbMediaStates = await this.GetMediaState(callId);
            var mediaStates = dbMediaStates.ToList();
            // When there are no states, the participants are returned unchanged, still as the
            // deferred projection.
            if (mediaStates.Any())
            {
                participants = participants.Select(p =>
                {
                    // Matches on ConnectionId. If two states share one, the first wins, and a
                    // participant with no match keeps whatever state ToModel gave it.
                    var state = mediaStates.FirstOrDefault(m => m.ConnectionId == p.ConnectionId);
                    if (state != null)
                    {
                        p.SetMediaState(state.MediaState);
                    }

                    return p;
                })
                .ToList();
            }

            return participants;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{MethodName}({CallId}) thrown exception", nameof(GetParticipantsByCallIdExtAsync), callId);
        }

        return null;
    }

    /// <summary>
    /// AddParticipant.
    /// </summary>
    /// <param name="callId">callId.</param>
    /// <param name="callParticipant">participant.</param>
    /// <returns>Task.</returns>
    public async Task AddParticipantAsync(Guid callId, CallParticipant callParticipant)
    {
        // A null participant is ignored without logging or error.
        if(callParticipant is null)
        {
            return;
        }

        // Only the call id and connection id are stored; no other participant fields are written
        // here.
        var data = new CallParticipantData()
        {
            CallId = callId,
            ConnectionId = callParticipant.ConnectionId
        };

        try
        {
            await this.callParticipantDataProvider.InsertAsync(data, CancellationToken.None);
        }
        catch(Exception ex)
        {
            logger.LogError(ex, "{MethodName}: InsertAsync({ConnectionId}) thrown exception", nameof(AddParticipantAsync), callParticipant.ConnectionId);
            // Rethrows after logging, unlike the read methods, so callers still see insert
            // failures.
            throw;
        }
    }

    /// <summary>
    /// Remove participants.
    /// </summary>
    /// <param name="callId">callId.</param>
    /// <param name="participantsToRemove">participants to remove.</param>
    /// <returns>Task.</returns>
    public async Task RemoveParticipantsAsync(Guid callId, IEnumerable<Guid> participantsToRemove)
    {
        // There is no try block, so provider exceptions reach the caller without being logged.
        await this.callParticipantDataProvider.DeleteAsync(callId, participantsToRemove, CancellationToken.None);
    }

    /// <summary>
    /// Update participant.
    /// </summary>
    /// <param name="callId">callId.</param>
    /// <param name="participant">participant.</param>
    /// <returns>Task.</returns>
    public async Task UpdateParticipantAsync(Guid callId, CallParticipant participant)
    {
        await this.callParticipantDataProvider.UpdateAsync(participant.ToData(callId), CallParticipantDataColumns.None, CancellationToken.None);
    }

    /// <summary>
    /// Update Media state.
    /// </summary>
    /// <param name="callId">callId.</param>
    /// <param name="participant">participant.</param>
    /// <returns>Task.</returns>
    public async Task UpdateMediaState(Guid callId, CallParticipant participant)
    {
        // Media state is keyed by call id and connection id and written through the provider's
        // UpsertAsync; exceptions propagate.
        var mediaStatus = new CallParticipantMediaStateModel
        {
            CallId = callId,
            ConnectionId = participant.ConnectionId,
            MediaState = participant.MediaState
        };

        await this.callParticipantMediaStateDataProvider.UpsertAsync(mediaStatus.ToData(), CancellationToken.None);
    }

    /// <summary>
    /// GetMediaState.
    /// </summary>
    /// <param name="callId">callId.</param>
    /// <returns>IEnumerable of CallParticipantMediaStateModel.</returns>
    public async Task<IEnumerable<CallParticipantMediaStateModel>> GetMediaState(Guid callId)
    {
        try
        {
            var mediaState = await this.callParticipantMediaStateDataProvider
                .GetMediaStates(callId, CancellationToken.None);

            return mediaState.Select(p => p.ToModel());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetMediaState failed");
            return Array.Empty<CallParticipantMediaStateModel>();
        }
    }

    /// <inheritdoc/>
    public void NotifyUserJoined(Guid callId, Guid connectionId)
    {
        ParticipantsJoined.OnNext((callId, connectionId));
    }

    /// <summary>
    /// Has no timeout or cancellation, so the task stays pending until NotifyUserJoined publishes
    /// this exact call and connection pair.
    /// </summary>
    public async Task AwaitParticipantsJoined(Guid callId, Guid connectionId)
    {
        // Take(1) completes the sequence after the first match so that ToTask finishes with it;
        // events that don't match are skipped.
        await ParticipantsJoined
            .Where(evt => evt.conectionId == connectionId && evt.CallId == callId)
            .Take(1)
            .ToTask();
    }
}
