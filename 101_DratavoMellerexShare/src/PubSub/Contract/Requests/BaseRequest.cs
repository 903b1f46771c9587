/*
 * Base for requests answered by a single MediatR handler returning bool; the registered subtypes
 * get a JSON type discriminator so peers can rebuild them.
 */
using System.Text.Json.Serialization;
using MediatR;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Requests;

[JsonDerivedType(typeof(ConnectionCheckRequest), nameof(ConnectionCheckRequest))]
[JsonDerivedType(typeof(SupportRequestAutoAssignRequest), nameof(SupportRequestAutoAssignRequest))]
public class BaseRequest : IRequest<bool>
{
    /// <summary>
    /// Gets or sets a value representing whether the event is received from another Mellerex server.
    /// Should set to null if the publisher do not set it.
    /// </summary>
    public bool? IsRemoteRequest { get; set; }
}
