/*
 * Request carrying one support request object for the auto assign handler.
 */
using Dratavo.Mellerex.Share.Model.Configuration;
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Requests;

public class SupportRequestAutoAssignRequest : BaseRequest
{
    public SupportRequest SupportRequest { get; set; }
}
