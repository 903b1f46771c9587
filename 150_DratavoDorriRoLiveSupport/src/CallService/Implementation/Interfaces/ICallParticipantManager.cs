using Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages;


namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Interfaces;


/// <summary>
/// Interface for managing all the participants (users) in a given call.
/// </summary>
public interface ICallParticipantManager
{
    /// <summary>
    /// Add a user to a call that currently has the given callId.
    /// </summary>
    /// <param name="call">Call ID to join.</param>
    /// <param name="callMode">Call Mode - how will the participants talk to each other.</param>
    /// <param name="userId">User ID to add into the call.</param>
    /// <param name="connectionId">
    /// A reference to an existing SignalR connection which is to be used for the current call.<br/>
    /// If none is given, one will be used automatically.
    /// </param>
    /// <param name="silentInvite">Is some of the participants joined the call "silently" or they need to be explicitly invited.></param>
    /// <param name="invitationMessage">A message which will be incorporated into an invitation</param>
    /// <returns></returns>
    Task AddUser(CallContextModel call, CallMode callMode, Guid userId, Guid? connectionId = null, bool silentInvite = true, string? invitationMessage = null);

    /// <summary>
    /// Remove a user from a call that currently has the given callId.
    /// </summary>
    /// <param name="call">Call to remove participant from.</param>
    /// <param name="participant">Participant to remove.</param>
    /// <param name="isOnCallLeave">
    /// When this function is called while a participant notifies he is leaving the call,
    /// this parameter should be "true".
    /// This causes to not expect to receive a response from the participant and
    /// also not send him any closure request.
    /// </param>
    /// <returns></returns>
    Task RemoveParticipant(CallContextModel call, MessageEndPoint participant, bool isOnCallLeave = false);

    /// <summary>
    /// Remove a user from a call that currently has the given callId.
    /// </summary>
    /// <param name="call">Call to remove participant from.</param>
    /// <param name="userId">User ID to remove.</param>
    /// <returns></returns>
    Task RemoveParticipantByUserId(CallContextModel call, Guid userId);

    /// <summary>
    /// Cancel the call invitation of a user in the given room.
    /// </summary>
    Task CancelCallInvitation(Guid roomId, Guid userId);
}
