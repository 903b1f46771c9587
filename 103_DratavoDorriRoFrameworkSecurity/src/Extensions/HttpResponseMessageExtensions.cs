/*
 * Writes one log4net event per HTTP response, describing the outgoing request through event
 * properties rather than message text. Fields the response cannot supply, such as IP addresses and
 * user, are set to the "<NA>" placeholder. Header and body details are added only when trace or
 * verbose logging is enabled.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using log4net;
using log4net.Core;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.Security.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        private const string NotAvailable = "<NA>";

        private static readonly ILog Logger = LogManager.GetLogger(typeof(HttpResponseMessageExtensions));

        public static void LogResponse(this HttpResponseMessage response)
        {
            LogResponse(response, null);
        }

        public static void LogResponse(this HttpResponseMessage response, DateTime? utcStarted)
        {
            // Nothing is built or logged for a null response or when Info is off. The overload
            // without a start time logs Duration as the placeholder.
            if (response != null && Logger.IsInfoEnabled)
            {
                var httpRequest = response.RequestMessage;

                var logEvent = new LoggingEvent(typeof(HttpClientExtensions),
                    Logger.Logger.Repository,
                    Logger.Logger.Name,
                    Logger.GetLogLevel(),
                    "Internal Request",
                    null);

                if (httpRequest != null)
                {
                    // With no RequestID header, FirstOrDefault returns a default pair whose Value
                    // is null. Only the header's first value is recorded.
                    var id = httpRequest.Headers.FirstOrDefault(header => header.Key == "RequestID");

                    if (!id.Value.IsNullOrEmpty())
                    {
                        logEvent.Properties["OutgoingRequestID"] = id.Value.FirstOrDefault();
                    }
                }

                logEvent.Properties["Direction"] = "Outgoing";
                logEvent.Properties["ResponseStatus"] = (int)response.StatusCode;
                logEvent.Properties["HttpMethod"] = httpRequest != null ? httpRequest.Method.ToString() : NotAvailable;
                logEvent.Properties["HttpProtocol"] = httpRequest != null ? $"HTTP/{httpRequest.Version}" : NotAvailable;
                // Elapsed time since utcStarted in invariant constant format; for example, 1.5
                // seconds gives "00:00:01.5000000".
                logEvent.Properties["Duration"] = utcStarted.HasValue ? (DateTime.UtcNow - utcStarted.Value).ToString("c", CultureInfo.InvariantCulture) : NotAvailable;
                logEvent.Properties["RemoteIP"] = NotAvailable;
                logEvent.Properties["LocalIP"] = NotAvailable;
                logEvent.Properties["HttpUser"] = NotAvailable;

                string url = httpRequest != null ? httpRequest.RequestUri.ToString() : NotAvailable;
                // mcInstallationId and mcRegistrationCode values are masked by reparsing the query
                // and rebuilding path plus query. For example, "?mcInstallationId=abc&x=1" becomes
                // "?mcInstallationId=hidden&x=1". The second check parses the already-masked url,
                // so both are replaced, and any fragment is dropped by the rebuild.
                if (httpRequest != null && httpRequest.RequestUri.Query.Contains("mcInstallationId="))
                {
                    var tmpUri = new Uri(url);
                    var querystring = System.Web.HttpUtility.ParseQueryString(tmpUri.Query);
                    querystring.Set("mcInstallationId", "hidden");
                    url = $"{tmpUri.GetLeftPart(UriPartial.Path)}?{querystring}";
                }
                if (httpRequest != null && httpRequest.RequestUri.Query.Contains("mcRegistrationCode="))
                {
                    var tmpUri = new Uri(url);
                    var querystring = System.Web.HttpUtility.ParseQueryString(tmpUri.Query);
                    querystring.Set("mcRegistrationCode", "hidden");
                    url = $"{tmpUri.GetLeftPart(UriPartial.Path)}?{querystring}";
                }
                logEvent.Properties["Url"] = url;

                if (Logger.IsTraceEnabled())
                {
                    logEvent.Properties["ResponseHeader"] = response.Headers.ToString();
                    logEvent.Properties["RequestHeader"] = httpRequest != null ? httpRequest.Headers.ToString() : NotAvailable;
                }

                if (Logger.IsVerboseEnabled())
                {
                    // The response body is read by blocking on ReadAsStringAsync; the request body
                    // is never captured.
                    logEvent.Properties["ResponseBody"] = response.Content != null ? response.Content.ReadAsStringAsync().Result : NotAvailable;
                    logEvent.Properties["RequestBody"] = NotAvailable;
                }

                Logger.Logger.Log(logEvent);
            }
        }
    }
}
