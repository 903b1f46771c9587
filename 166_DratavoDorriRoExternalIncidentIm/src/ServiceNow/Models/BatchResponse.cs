using System.Net;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

/// <summary> Warps one or more rest responses for serialization. </summary>
internal record BatchResponse
{
    /// <summary> The batch_id from the request. </summary>
    [JsonProperty("batch_request_id", Required = Required.Always)]
    public required string BatchId { get; set; }

    /// <summary> The rest responses. </summary>
    [JsonProperty("serviced_requests", Required = Required.Always)]
    public required RestResponse[] RestResponses { get; set; }

    /// <summary> The id values of any rest requests that were not serviced because the time limit was reached. </summary>
    [JsonProperty("unserviced_requests", Required = Required.DisallowNull)]
    public IReadOnlyCollection<string>? UnservicedRequests { get; set; }
}

/// <summary> A response object for one API request. </summary>
internal record RestResponse
{
    /// <summary> The body of the response, if any. </summary>
    [JsonProperty("body")]
    public string? Body { get; set; }

    /// <summary> An error message, if any. </summary>
    [JsonProperty("error_message", Required = Required.DisallowNull)]
    public string? ErrorMessage { get; set; }

    /// <summary>
    ///     The amount of time in milliseconds it took to process the request. If this is 0, the request was rejected before
    ///     processing began due to the request time limit being reached (or possibly request id uniqueness failure). Such
    ///     requests can be determined in aggregate by searching for the id = -1 in the response.
    /// </summary>
    [JsonProperty("execution_time", Required = Required.Always)]
    public long ExecutionTimeMillis { get; set; }

    /// <summary> HTTP reponse headers if any. Can be used for authentication (e.g. cookies), caching, or other purposes. </summary>
    [JsonProperty("headers", Required = Required.Always)]
    public required IReadOnlyCollection<RestHeader> Headers;

    /// <summary> The userContext from the associated request. This value may help to associate the response with the request. </summary>
    [JsonProperty("id", Required = Required.Always)]
    public required string Id { get; set; }

    /// <summary> Redirect URL if any. </summary>
    [JsonProperty("redirect_url", Required = Required.DisallowNull)]
    public string? RedirectUrl { get; set; }

    /// <summary> Outbound HTTP status code. 201 is what you are looking for. </summary>
    [JsonProperty("status_code", Required = Required.Always)]
    public required HttpStatusCode StatusCode { get; set; }

    /// <summary> HTTP status message. </summary>
    [JsonProperty("status_text", Required = Required.Always)]
    public required string StatusText { get; set; }
}

/// <summary> Model for responses that return 5XX errors. </summary>
internal record ErrorDetails
{
    /// <summary> The exception message. </summary>
    [JsonProperty("message", Required = Required.AllowNull)]
    public string? Message { get; set; }

    /// <summary> A detailed description of the exception. </summary>
    [JsonProperty("detail", Required = Required.AllowNull)]
    public string? Detail { get; set; }
}
