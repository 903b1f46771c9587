/*
 * Runs one REST call inside a batch: a subclass builds the request with ToRestRequest, and the
 * caller later passes the matching response to ProcessResponse. ProcessResponse records the
 * status, lets the subclass claim the response through OnResponse, and otherwise derives
 * ErrorMessage from the response.
 */
using System;
using System.Net;

using Newtonsoft.Json;

using Dratavo.DorriRo.ExternalIncident.Implementation.Models;

namespace Dratavo.DorriRo.ExternalIncident.Implementation
{
    internal abstract class BatchOperation
    {
        public HttpStatusCode HttpStatus { get; private set; }

        public string ErrorMessage { get; private set; }

        public abstract RestRequest ToRestRequest(string requestId);

        public void ProcessResponse(RestResponse restResponse)
        {
            // Set before OnResponse because subclasses may read HttpStatus there.
            HttpStatus = restResponse.StatusCode;

            if (OnResponse(restResponse))
            {
                return;
            }

            if (restResponse.ErrorMessage != null)
            {
                ErrorMessage = restResponse.ErrorMessage;
            }
            else if (restResponse.Body is { Length: > 0 })
            {
                // Bodies are Base64-encoded UTF-8. The message is error.message from the JSON,
                // else the decoded text. After a decode or parse failure it is the decoded text,
                // or the raw Base64 string if decoding failed.
                string rawBody = null;
                try
                {
                    var body = Convert.FromBase64String(restResponse.Body);
                    rawBody = System.Text.Encoding.UTF8.GetString(body);
                    var serializedResponse = JsonConvert.DeserializeObject<ErrorResponse>(rawBody);

                    ErrorMessage = serializedResponse?.Error?.Message ?? rawBody;
                }
                catch (Exception)
                {
                    // on serialization errors, keep the raw body as the message
                    ErrorMessage = rawBody ?? restResponse.Body;
                }
            }
        }

        protected abstract bool OnResponse(RestResponse response);
    }
}
