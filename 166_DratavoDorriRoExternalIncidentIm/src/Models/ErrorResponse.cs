/*
 * Top-level ServiceNow error body. The error and status keys must be present, each possibly null.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Models
{
    internal record ErrorResponse
    {
        [JsonProperty("error", Required = Required.AllowNull)]
        public ErrorDetails Error { get; set; }

        [JsonProperty("status", Required = Required.AllowNull)]
        public string Status { get; set; }
    }
}
