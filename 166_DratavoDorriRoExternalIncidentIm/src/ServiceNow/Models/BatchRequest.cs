using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

/// <summary> Request wrapper for the batch api - wraps one or more rest requests for serialization. </summary>
internal record BatchRequest
{
    /// <summary> A brief description of the batch, can be used for performance monitoring purposes. </summary>
    [JsonProperty("batch_request_id", Required = Required.Always)]
    public required string BatchId { get; set; }

    /// <summary> Rest Request wrappers. </summary>
    [JsonProperty("rest_requests", Required = Required.Always)]
    public required IReadOnlyCollection<RestRequest> RestRequests { get; set; }
}
