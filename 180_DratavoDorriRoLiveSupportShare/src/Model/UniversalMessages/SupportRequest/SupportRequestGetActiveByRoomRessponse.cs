/*
 * Message body that returns a sequence of support request models for the by-room query.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestGetActiveByRoomRessponse : MellerexMessage
{
    public IEnumerable<Model.SupportRequest.SupportRequest> SupportRequests { get; set; }
}
