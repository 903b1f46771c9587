/*
 * Contract each registered server implements to receive what the client sends: deliveries by
 * participant or connection id, broadcast events, and requests answered with a status.
 */
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.InterServerMessaging
{
    public interface IInterMellerexMessageHandler
    {
        Task<InterMellerexSendRes> DeliverByParticipantId(Guid pid, string message);

        Task<InterMellerexSendRes> DeliverByConnectionId(Guid cid, string message);

        Task HandleServerEvent(string message);

        Task<InterMellerexSendRes> HandleServerRequest(string message);
    }
}
