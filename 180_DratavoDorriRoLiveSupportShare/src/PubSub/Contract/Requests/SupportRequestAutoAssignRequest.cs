using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;

/// <summary>
/// Support request that passed by routing service for auto-assignment
/// </summary>
public class SupportRequestAutoAssignRequest: BaseRequest
{
    /// <summary>
    /// The support request object
    /// </summary>
    public SupportRequest SupportRequest { get; set; }
}
