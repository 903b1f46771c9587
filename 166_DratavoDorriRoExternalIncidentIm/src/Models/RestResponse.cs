/*
 * One serviced request inside a batch reply, holding its id, status, headers and timing, plus an
 * optional body, error message and redirect URL.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Models
{
    internal record RestResponse
    {
        /// <summary>
        /// No Required setting is given, so the body may be missing or null.
        /// </summary>
        [JsonProperty("body")]
        public string? Body { get; set; }

        [JsonProperty("error_message", Required = Required.DisallowNull)]
        public string? ErrorMessage { get; set; }

        [JsonProperty("execution_time", Required = Required.Always)]
        public long ExecutionTimeMillis { get; set; }

        /// <summary>
        /// A public field rather than a property. Newtonsoft.Json still reads it because it
        /// serializes public fields by default.
        /// </summary>
        [JsonProperty("headers", Required = Required.Always)]
        public required IReadOnlyCollection<RestHeader> Headers;

        [JsonProperty("id", Required = Required.Always)]
        public required string Id { get; set; }

        [JsonProperty("redirect_url", Required = Required.DisallowNull)]
        public string? RedirectUrl { get; set; }

        /// <summary>
        /// Numeric status codes in the JSON map onto HttpStatusCode values.
        /// </summary>
        [JsonProperty("status_code", Required = Required.Always)]
        public required HttpStatusCode StatusCode { get; set; }

        [JsonProperty("status_text", Required = Required.Always)]
        public required string StatusText { get; set; }
    }
}
