using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;

/// <summary> Rest request for the batch api. </summary>
internal record RestRequest
{
    /// <summary> Request body, if any. </summary>
    [JsonProperty("body", Required = Required.DisallowNull, NullValueHandling = NullValueHandling.Ignore)]
    public string? Body { get; set; }

    /// <summary> If true, exclude response headers from the response. </summary>
    [JsonProperty("exclude_response_headers", Required = Required.Always)]
    public required bool ExcludeResponseHeaders { get; set; }


    /// <summary> Optional headers, for auth, content type, etc. </summary>
    [JsonProperty("headers", Required = Required.Always)]
    public IList<RestHeader> Headers = [];


    /// <summary> ID value of the request. Can be anything, e.g. what action this was meant to achieve. </summary>
    [JsonProperty("id", Required = Required.Always)]
    public required string Id { get; set; }


    /// <summary> HTTP method as string. </summary>
    [JsonProperty("method", Required = Required.Always)]
    public required string HttpMethod { get; set; }


    /// <summary> Endpoint URL of the request. </summary>
    [JsonProperty("url", Required = Required.Always)]
    public required string Url { get; set; }
}

/// <summary> Header value for HTTP authentication, content selection, etc. </summary>
internal record RestHeader
{
    /// <summary> Header name. </summary>
    [JsonProperty("name", Required = Required.Always)]
    public required string Name { get; set; }

    /// <summary> Header value. </summary>
    [JsonProperty("value", Required = Required.Always)]
    public required string Value { get; set; }
}
