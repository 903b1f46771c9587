/*
 * Returns support requests as a collection; the type is fully qualified because the enclosing
 * namespace shares its name.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestGetActiveByRoomRessponse : MellerexMessage
    {
        public IEnumerable<Dratavo.Mellerex.Share.Model.SupportRequest.SupportRequest> SupportRequests { get; set; }
    }
}
