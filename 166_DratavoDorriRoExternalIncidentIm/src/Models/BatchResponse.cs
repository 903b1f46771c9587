/*
 * Shape of a ServiceNow batch API reply, read with Newtonsoft.Json. A missing or null batch id or
 * serviced list makes deserialization throw.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.Models
{
    internal record BatchResponse
    {
        [JsonProperty("batch_request_id", Required = Required.Always)]
        public required string BatchId { get; set; }

        [JsonProperty("serviced_requests", Required = Required.Always)]
        public required RestResponse[] RestResponses { get; set; }

        /// <summary>
        /// This key may be absent, leaving null, but an explicit JSON null is rejected.
        /// </summary>
        [JsonProperty("unserviced_requests", Required = Required.DisallowNull)]
        public IReadOnlyCollection<string>? UnservicedRequests { get; set; }
    }
}
