/*
 * Returns support requests as a collection rather than a single item.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestGetByIdResponse: MellerexMessage
    {
        public IEnumerable<Dratavo.Mellerex.Share.Model.SupportRequest.SupportRequest> Requests { get; set; }
    }
}
