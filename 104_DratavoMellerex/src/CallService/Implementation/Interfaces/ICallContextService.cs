using Dratavo.Mellerex.CallService.Implementation.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.Entities;
using System;

namespace Dratavo.Mellerex.CallService.Implementation.Interfaces;

public interface ICallContextService
{
    IObservable<CallStatusChange> CallStatusChanged { get; }

    Task<IEnumerable<CallContextModel>> GetCallsAsync();

    Task<CallContextModel> CreateAsync(CallConfiguration callConfiguration, Guid userId);

    Task<CallContextModel> CreateOrGetAsync(CallConfiguration callConfiguration, Guid userId, Guid? roomId = null);

    Task RemoveAsync(CallContextModel call);

    Task<CallContextModel> GetAsync(Guid callId, bool getParticipantMediaState = false);

    Task<IEnumerable<CallContextModel>> GetByRoomId(Guid roomId, bool getParticipantMediaState = false);

    Task UpdateCallContextAsync(CallContextModel callContext);

    Task MoveCallToArchiveAsync(CallContextModel callContext);

    Task<IEnumerable<CallContextModel>> GetCallsByConnectionId(Guid connectionId, bool getParticipantMediaState = false);

    /// <summary>
    /// Notifies connected clients about changes in call status. 
    /// </summary>
    /// <param name="roomId"> Identifier of the room where the call changed its status.</param>
    /// <param name="callId"> Identifier of the call where the status was changed.</param>
    /// <param name="callStatus"> Status of the changed call.</param>
    void PublishCallStatusChanged(Guid roomId, Guid callId, CallStatus callStatus);
}
