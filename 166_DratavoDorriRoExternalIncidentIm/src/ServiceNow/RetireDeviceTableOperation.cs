/*
 * Asks a custom ServiceNow endpoint to retire the device with the given id. It does this with a
 * POST that carries no body.
 */
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;
using System;
using System.Net;
using System.Net.Http;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;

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
            Url = $"/api/x_dratavo_dorriro/dorriro_device/retire/{McDeviceId}",
            Headers =
            {
                new RestHeader { Name = "Content-Type", Value = "application/json" },
                new RestHeader { Name = "Accept", Value = "application/json" }
            }
        };
    }

    protected override bool OnResponse(RestResponse restResponse)
    {
        // Only 200 OK counts as success. Any other status, including other 2xx codes, goes to the
        // base class, which then tries to derive ErrorMessage from the reply.
        return restResponse.StatusCode == HttpStatusCode.OK;
    }
}
