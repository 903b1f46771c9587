/*
 * Declares how users are added to and removed from a call, by endpoint or by user id, and how a
 * pending invitation in a room is withdrawn. AddUser defaults to a silent invite with no
 * connection id or message.
 */
using Dratavo.Mellerex.CallService.Implementation.Model;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System.Threading.Tasks;
using System;
using Dratavo.Mellerex.Share.Model.Configuration;

namespace Dratavo.Mellerex.CallService.Implementation.Interfaces;

public interface ICallParticipantManager
{
    Task AddUser(CallContextModel call, CallMode callMode, Guid userId, Guid? connectionId = null,
        bool silentInvite = true, string invitationMessage = null);

    Task RemoveParticipant(CallContextModel call, MessageEndPoint participant, bool isOnCallLeave = false);

    Task RemoveParticipantByUserId(CallContextModel call, Guid userId);
    
    Task CancelCallInvitation(Guid roomId, Guid userId);
}
