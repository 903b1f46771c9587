/*
 * Declares the entry points for raw socket traffic. Text frames arrive through OnReceive with a
 * setup callback and yield a Result of connection or error string. Binary frames arrive as a
 * buffer slice, and disconnects arrive through OnDisconnected.
 */
using Dratavo.DorriRo.LiveSupport.Share.Model.Users;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.DorriRo.LiveSupport.Share.Model;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

public interface ISocketMessageHandler
{
    IEnumerable<ISignalingConnection> GetConnectionsByParticipantId(Guid ParticipantId);
    /// <summary>
    /// Overload that gets the participant id from an awaited function rather than a Guid argument.
    /// </summary>
    Task<IEnumerable<ISignalingConnection>> GetConnectionsByParticipantId(Func<Task<Guid>> getParticipantIdFunc);

    Task OnDisconnected(ISignalingConnection connection, bool normalClosure = false);
    Task<Result<ISignalingConnection, string>> OnReceive(ISignalingConnection connection, string message,
        Func<bool, Task<SetupRequest>> onSetup);

    Task OnReceive(ISignalingConnection connection, byte[] message, int offset, int size);
    string GetSupportedSubProtocol();
}
