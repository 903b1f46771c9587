/*
 * Returns the support request that resulted from a submission, using the fully qualified type
 * name.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.SupportRequest
{
    public class SupportRequestSubmitResponse: MellerexMessage
    {
        public Dratavo.Mellerex.Share.Model.SupportRequest.SupportRequest Request { get; set; }
    }
}
