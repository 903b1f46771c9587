using System.Text.Json.Serialization;
using MediatR;

namespace Dratavo.DorriRo.LiveSupport.Share.PubSub.Contract.Requests;

/// <summary>
/// Base of request. All requests are derived from this class
/// </summary>
[JsonDerivedType(typeof(ConnectionCheckRequest), "ConnectionCheckRequest")]
[JsonDerivedType(typeof(SupportRequestAutoAssignRequest), "SupportRequestAutoAssignRequest")]
public class BaseRequest : IRequest<bool>
{
    /// <summary>
    /// Nullable, so an absent flag stays null and is not read as false. It marks a request that
    /// arrived from another server.
    /// </summary>
    public bool? IsRemoteRequest { get; set; }
}
