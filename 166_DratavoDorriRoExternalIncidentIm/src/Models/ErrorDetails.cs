/*
 * Message and detail from a ServiceNow error reply. Both keys must appear, though either may be
 * null.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Models
{
    internal record ErrorDetails
    {
        [JsonProperty("message", Required = Required.AllowNull)]
        public string Message { get; set; }

        [JsonProperty("detail", Required = Required.AllowNull)]
        public string Detail { get; set; }
    }
}
