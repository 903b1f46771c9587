/*
 * Implements the inter-server message handler as a no-op. Both delivery methods and
 * HandleServerRequest complete at once with a result whose StatusCode is 501, and
 * HandleServerEvent returns an already completed task. No id or message is read or sent.
 */
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using System;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LiveSupport.Integration.Common
{
    public class DummyInterMellerexMessageHandler : IInterMellerexMessageHandler
    {
        public Task<InterMellerexSendRes> DeliverByParticipantId(Guid userId, string message)
        {
            return Task.FromResult(new InterMellerexSendRes
            {
                StatusCode = 501
            });
        }

        public Task<InterMellerexSendRes> DeliverByConnectionId(Guid cid, string message)
        {
            return Task.FromResult(new InterMellerexSendRes
            {
                StatusCode = 501
            });
        }

        public Task HandleServerEvent(string message)
        {
            return Task.CompletedTask;
        }

        public Task<InterMellerexSendRes> HandleServerRequest(string message)
        {
            return Task.FromResult(new InterMellerexSendRes
            {
                StatusCode = 501
            });
        }
    }
}
