/*
 * Declares participant bookkeeping for a call: listing participants, optionally with media state,
 * adding, removing by id, updating one, and reading or saving media state. NotifyUserJoined is
 * synchronous while AwaitParticipantsJoined returns a task, and both are keyed by call id and
 * connection id.
 */
using Dratavo.Mellerex.CallService.Implementation.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.UniversalMessages;

namespace Dratavo.Mellerex.CallService.Implementation.Interfaces;

public interface ICallParticipantService
{
    Task<IEnumerable<CallParticipant>> GetParticipantsByCallIdExtAsync(Guid callId, bool getParticipantMediaState = false);

    Task AddParticipantAsync(Guid callId, CallParticipant callParticipant);

    Task RemoveParticipantsAsync(Guid callId, IEnumerable<Guid> participantsToRemove);

    Task UpdateParticipantAsync(Guid callId, CallParticipant peer);

    Task<IEnumerable<CallParticipantMediaStateModel>> GetMediaState(Guid callId);

    Task UpdateMediaState(Guid callId, CallParticipant sourceParticipant);

    void NotifyUserJoined(Guid callId, Guid connectionId);
    Task AwaitParticipantsJoined(Guid callId, Guid connectionId);
}
