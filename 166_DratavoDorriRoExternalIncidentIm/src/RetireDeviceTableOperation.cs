/*
 * Asks the dorriro_device retire endpoint to retire one device by its id, as a batched POST with
 * no body.
 */
using System.Net;
using System.Net.Http;

using Dratavo.DorriRo.ExternalIncident.Implementation.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    internal class RetireDeviceTableOperation : BatchOperation
    {
        public string McDeviceId { get; }

        public RetireDeviceTableOperation(string mcDeviceId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(mcDeviceId);

            McDeviceId = mcDeviceId;
        }

        public override RestRequest ToRestRequest(string requestId)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(requestId);

            return new RestRequest
            {
                Id = requestId,
                ExcludeResponseHeaders = true,
                HttpMethod = HttpMethod.Post.Method,
                Url = "/api/x_dratavo_dorriro/dorriro_device/retire/" + McDeviceId,
                Headers =
                {
                    new RestHeader { Name = "Content-Type", Value = "application/json"},
                    new RestHeader { Name = "Accept", Value = "application/json" },
                }
            };
        }

        protected override bool OnResponse(RestResponse restResponse)
        {
            // Only 200 OK counts as handled; any other status, 201 included, leaves the base class
            // to set ErrorMessage.
            return restResponse.StatusCode == HttpStatusCode.OK;
        }
    }
}
