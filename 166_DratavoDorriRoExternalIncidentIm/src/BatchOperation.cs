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
                try
                {
                    var body = Convert.FromBase64String(restResponse.Body);
                    var rawBody = System.Text.Encoding.UTF8.GetString(body);
                    var serializedResponse = JsonConvert.DeserializeObject<ErrorResponse>(rawBody);

                    ErrorMessage = serializedResponse?.Error?.Message ?? rawBody;
                }
                catch (Exception)
                {
                    // swallow serialization errors
                }
            }
        }

        protected abstract bool OnResponse(RestResponse response);
    }
}
