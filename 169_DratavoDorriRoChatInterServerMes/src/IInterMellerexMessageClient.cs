/*
 * Contract for sending messages to other servers: direct delivery by participant or connection id,
 * broadcast server events, and server requests that can be limited to one server type.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public interface IInterMellerexMessageClient
    {
        Task<InterMellerexSendRes> SendByParticipantId(string serverId, Guid pid, string message);

        Task<InterMellerexSendRes> SendByConnectionId(string serverId, Guid cid, string message);

        Task<bool> SendServerEvent(string message);

        Task<bool> SendServerRequest(string message, SignalingServerType? serverType = null);
    }
}
