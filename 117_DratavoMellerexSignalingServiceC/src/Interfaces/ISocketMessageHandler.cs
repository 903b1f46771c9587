/*
 * Declares how raw socket input is handled. Text frames pass an onSetup callback and return a
 * Result holding either the connection or an error string, while binary frames arrive as a buffer
 * slice.
 */
using Dratavo.Mellerex.Share.Model;

namespace Dratavo.Mellerex.SignalingService.Common.Interfaces;

public interface ISocketMessageHandler
{
    IEnumerable<ISignalingConnection> GetConnectionsByParticipantId(Guid ParticipantId);
    /// <summary>
    /// The participant id is produced by an async callback, so the lookup can wait for it.
    /// </summary>
    Task<IEnumerable<ISignalingConnection>> GetConnectionsByParticipantId(Func<Task<Guid>> getParticipantIdFunc);
    Task OnDisconnected(ISignalingConnection connection, bool normalClosure = false);
    Task<Result<ISignalingConnection, string>> OnReceive(ISignalingConnection connection, string message,
        Func<bool, Task<SetupRequest>> onSetup);

    Task OnReceive(ISignalingConnection connection, byte[] message, int offset, int size);
    string GetSupportedSubProtocol();
}
