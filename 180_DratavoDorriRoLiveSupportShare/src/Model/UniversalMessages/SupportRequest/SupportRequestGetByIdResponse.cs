/*
 * Message body that returns support requests as a sequence rather than as a single item.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestGetByIdResponse : MellerexMessage
{
    public IEnumerable<Model.SupportRequest.SupportRequest> Requests { get; set; }
}
