using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;

/// <summary>
/// A service for managing participants of a call.
/// </summary>
public interface ICallParticipantService
{
    /// <summary>
    /// Get the participants of a call.
    /// This function does NOT return the participants from the database, but rather from the signalR ConnectionMappingService.
    /// </summary>
    /// <param name="callId">Call to get participants of.</param>
    /// <param name="getParticipantMediaState"> when set to True it will query CallParticipantMediaState for each participant</param>
    /// <returns></returns>
    Task<IEnumerable<CallParticipant>> GetParticipantsByCallIdExtAsync(Guid callId, bool getParticipantMediaState = false);

    /// <summary>
    /// Add a participant to a call
    /// </summary>
    /// <param name="callId">Call to add participant to.</param>
    /// <param name="callParticipant">Participant to add.</param>
    /// <returns></returns>
    Task AddParticipantAsync(Guid callId, CallParticipant callParticipant);

    /// <summary>
    /// Remove participants from a call.
    /// </summary>
    /// <param name="callId">Call to remove participants from.</param>
    /// <param name="participantsToRemove">List of participant IDs to remove.</param>
    /// <returns></returns>
    Task RemoveParticipantsAsync(Guid callId, IEnumerable<Guid> participantsToRemove);

    /// <summary>
    /// Update a participant's information.
    /// </summary>
    /// <param name="callId">Call of the participant to update.</param>
    /// <param name="peer">Participant to update.</param>
    /// <returns></returns>
    Task UpdateParticipantAsync(Guid callId, CallParticipant peer);

    /// <summary>
    /// Get media state of current participants of a call
    /// </summary>
    /// <param name="callId">Call of the participants.</param>
    /// <returns>CallParticipantMediaStateModel</returns>
    public Task<IEnumerable<CallParticipantMediaStateModel>> GetMediaState(Guid callId);

    /// <summary>
    /// Update media state of a participant in a call.
    /// </summary>
    /// <param name="callId">Call of the participant to update.</param>
    /// <param name="sourceParticipant">Participant to update.</param>
    Task UpdateMediaState(Guid callId, CallParticipant sourceParticipant);

    /// <summary>
    /// Mark a user as joined a call.
    /// </summary>
    void NotifyUserJoined(Guid callId, Guid connectionId);

    /// <summary>
    /// Await for all the participants in a call to join the call.
    /// </summary>
    /// <param name="callId">Call to await participants for.</param>
    /// <param name="connectionId">Connection to await participants for.</param>
    Task AwaitParticipantsJoined(Guid callId, Guid connectionId);
}
