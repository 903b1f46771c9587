/*
 * Represents one sub-request of a batched REST call. A subclass builds the request through
 * ToRestRequest and judges the reply in OnResponse. ProcessResponse stores the status and then
 * asks OnResponse first. Only when OnResponse returns false does it derive ErrorMessage: from the
 * transport error if one is set, otherwise from the Base64 body decoded as UTF-8 JSON.
 */
using log4net;
using Newtonsoft.Json;
using Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models;
using System;
using System.Net;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow;

internal abstract class BatchOperation
{
    private static readonly ILog _logger = LogManager.GetLogger(typeof(BatchOperation));

    public HttpStatusCode HttpStatus { get; private set; }

    public string ErrorMessage { get; private set; }

    public abstract RestRequest ToRestRequest(string requestId);

    protected abstract bool OnResponse(RestResponse response);

    public void ProcessResponse(RestResponse restResponse)
    {
        // HttpStatus is set before OnResponse runs, so subclasses can read HttpStatus there
        // instead of the raw response.
        HttpStatus = restResponse.StatusCode;

        if (OnResponse(restResponse))
        {
            return;
        }

        if (restResponse.ErrorMessage != null)
        {
            ErrorMessage = restResponse.ErrorMessage;

            _logger.ErrorFormat("Error processing batch operation response: {0}", ErrorMessage);

            return;
        }

        // For a null or empty body only a warning is logged, and ErrorMessage keeps whatever value
        // it already had.
        if (restResponse.Body is not {Length: > 0})
        {
            _logger.Warn("Empty response received while processing batch operation");

            return;
        }

        string content = null;
        try
        {
            content = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(restResponse.Body));
            
            // Uses the nested error message from the JSON when there is one, and otherwise the
            // whole decoded text.
            ErrorMessage = JsonConvert.DeserializeObject<ErrorResponse>(content)?.Error?.Message ?? content;
            
            _logger.ErrorFormat("Error processing batch operation content: {0}", ErrorMessage);
        }
        catch (Exception ex)
        {
            // If the Base64 is invalid, content is still null and the raw body is kept; if the
            // JSON is invalid, the decoded text is kept.
            ErrorMessage = content ?? restResponse.Body;

            _logger.ErrorFormat("Exception occure while processing batch operation response: {0}", ex.Message);
        }
        
    }
}
