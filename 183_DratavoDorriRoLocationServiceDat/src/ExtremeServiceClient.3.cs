/*
 * Wraps three read-only HTTP GET queries for wireless connectivity metrics, plus shorter overloads
 * that forward to them without a cancellation token. Each full method builds a relative query
 * string from the required view type and time range and from whichever optional filters are
 * non-null. It lets the PrepareRequestAsync hooks adjust the request, sends it through the shared
 * _httpClient and passes the response to ProcessResponseAsync. The status code then decides the
 * outcome: 200 is read into the method's response type, while 400, 401 and 500 become ApiException
 * with a parsed XiqError, and every other status becomes ApiException with the raw body. The
 * client is shared across calls and never disposed here, while each request and response is
 * disposed when its call ends.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

using System;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;


#pragma warning disable 8625
    internal partial class ExtremeServiceClient : ExtremeApiClientBase, Abstractions.IExtremeServiceClient
    {
        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <summary>Get wireless time to connect metrics for a location</summary>
        /// <param name="viewType">The type of view requested. LOCATION, AREA and BUILDING views are only contained by NETWORK, LOCATION group is not contained by NETWORK.</param>
        /// <param name="startTime">The start time of the time range.</param>
        /// <param name="endTime">The end time of the time range.</param>
        /// <param name="viewId">The ID of the view (optional for NETWORK view type).</param>
        /// <param name="forensicBucket">The forensic bucket classification. If not specified, returns all cases.</param>
        /// <param name="locationId">Optional location ID filter.</param>
        /// <param name="locationType">Optional location type filter.</param>
        /// <returns>Wireless time to connect data retrieved successfully.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Abstractions.XiqWirelessTimeToConnectResponse> GetWirelessTimeToConnectAsync(Abstractions.XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, Abstractions.XiqForensicBucket? forensicBucket, string locationId, string locationType, System.Threading.CancellationToken cancellationToken)
        {
            // The query string is assembled by hand in a fixed order: viewType, startTime and
            // endTime always come first, then viewId, forensicBucket, locationId and locationType
            // follow only when non-null. Each name and value passes through Uri.EscapeDataString,
            // so a filter value containing '&', '=' or spaces cannot split the query into extra
            // pairs.
            var urlBuilder_ = new System.Text.StringBuilder();
            // The path has no leading slash, so when HttpClient combines it with its BaseAddress,
            // a base whose path ends in a slash keeps that path segment. A base without the
            // trailing slash has its last segment replaced by this path.
            urlBuilder_.Append("copilot/connectivity/wireless/time-to-connect?");
            // Passing the invariant culture keeps the text of each value from depending on the
            // current thread's culture settings.
            urlBuilder_.Append(System.Uri.EscapeDataString("viewType") + "=").Append(System.Uri.EscapeDataString(ConvertToString(viewType, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            // startTime and endTime are sent exactly as given. Nothing here checks that startTime
            // is before endTime or that either is positive, so a reversed or zero range still
            // reaches the server.
            urlBuilder_.Append(System.Uri.EscapeDataString("startTime") + "=").Append(System.Uri.EscapeDataString(ConvertToString(startTime, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(System.Uri.EscapeDataString("endTime") + "=").Append(System.Uri.EscapeDataString(ConvertToString(endTime, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            // Only null omits a filter. An empty string still produces a pair such as viewId= with
            // no value, and that pair is sent.
            if (viewId != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("viewId") + "=").Append(System.Uri.EscapeDataString(ConvertToString(viewId, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            // forensicBucket is a nullable enum, so leaving it null drops the parameter entirely
            // instead of sending any bucket value.
            if (forensicBucket != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("forensicBucket") + "=").Append(System.Uri.EscapeDataString(ConvertToString(forensicBucket, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (locationId != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("locationId") + "=").Append(System.Uri.EscapeDataString(ConvertToString(locationId, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (locationType != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("locationType") + "=").Append(System.Uri.EscapeDataString(ConvertToString(locationType, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            // Every appended pair ends in '&', and the three required pairs guarantee at least
            // one, so removing the last character always strips a trailing separator. For example,
            // with only locationId set, the builder ends with the locationId pair plus '&', and
            // this step leaves that pair as the final text.
            urlBuilder_.Length--;

            // The client comes from the _httpClient field, and disposeClient_ stays false
            // throughout. The finally block below therefore never disposes it, and the same
            // instance serves later calls.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                // The request message lives only inside this using block. It is disposed after the
                // response has been handled or an exception has been thrown.
                using (var request_ = new System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new System.Net.Http.HttpMethod("GET");
                    // The Accept header asks for JSON, which is the form both the success body and
                    // the XiqError bodies are read from below.
                    request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    // The builder overload of PrepareRequestAsync runs before ToString, so any
                    // change it makes to urlBuilder_ ends up in the request URI. The string
                    // overload runs only after RequestUri is set.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts the relative path built above, and HttpClient
                    // then resolves it against its BaseAddress. Sending a relative URI from a
                    // client with no BaseAddress fails with InvalidOperationException.
                    request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // ResponseHeadersRead returns as soon as the headers arrive and leaves the
                    // body unread on the connection. That is why the response must be disposed in
                    // the finally block even when a branch throws.
                    var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
	                    var disposeResponse_ = true;
	                    try
	                    {
	                        // Response headers and content headers are merged into one dictionary
	                        // that every exception below carries. A name present in both keeps the
	                        // content-header value, because the indexer assignment overwrites it.
	                        var headers_ = System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
	                        if (response_.Content != null && response_.Content.Headers != null)
	                        {
	                            foreach (var item_ in response_.Content.Headers)
	                                headers_[item_.Key] = item_.Value;
	                        }

	                        // ProcessResponseAsync sees every response before the status is
	                        // examined, including error responses that end in an exception.
	                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
	                        // The checks run in the order 401, 400, 500 and then 200. Any other
	                        // status, such as 204, 404 or 503, falls to the final else and throws
	                        // with the raw body; a 404, for example, yields the message ending in
	                        // (404).
	                        var status_ = (int)response_.StatusCode;
	                        if (status_ == 401)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            // If the error body does not yield an XiqError, a plain
	                            // ApiException is thrown instead of the typed one. It still
	                            // carries the status, raw text and headers, so handlers cannot
	                            // count on a parsed error object being present.
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            // Each of the three error branches always throws. The parsed
	                            // XiqError travels inside the exception together with the raw
	                            // response text.
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 400)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 500)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 200)
	                        {
	                            // The return below is the method's only exit without an exception,
	                            // and it is reached only when the 200 body deserializes to a
	                            // non-null object, so callers never receive null.
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqWirelessTimeToConnectResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            return objectResponse_.Object;
	                        }
	                        else
	                        {
	                            // When there is no content, null becomes the exception's response
	                            // text; otherwise the raw body is kept so the unexpected status
	                            // can be diagnosed.
	                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
	                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
	                        }
		                    }
		                    finally
		                    {
		                        // disposeResponse_ is set to true and never cleared here. Every
		                        // path through the status checks, whether it returns or throws,
		                        // therefore releases the response and its connection.
		                        if (disposeResponse_)
		                            response_.Dispose();
		                    }
	                }
            }
            finally
            {
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>Get wireless quality index metrics for a location</summary>
        /// <param name="viewType">The type of view requested. LOCATION, AREA and BUILDING views are only contained by NETWORK, LOCATION group is not contained by NETWORK.</param>
        /// <param name="startTime">The start time of the time range.</param>
        /// <param name="endTime">The end time of the time range.</param>
        /// <param name="viewId">The ID of the view (optional for NETWORK view type).</param>
        /// <param name="forensicBucket">The forensic bucket classification. If not specified, returns all cases.</param>
        /// <param name="locationId">Optional location ID filter.</param>
        /// <param name="locationType">Optional location type filter.</param>
        /// <returns>Wireless quality index data retrieved successfully.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<Abstractions.XiqWirelessQualityIndexResponse> GetWirelessQualityIndexAsync(Abstractions.XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, Abstractions.XiqForensicBucket? forensicBucket, string locationId, string locationType)
        {
            // Forwards with CancellationToken.None, so the caller cannot cancel this overload. It
            // waits until the response completes or the HttpClient timeout ends it.
            return GetWirelessQualityIndexAsync(viewType, startTime, endTime, viewId, forensicBucket, locationId, locationType, System.Threading.CancellationToken.None);
        }

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <summary>Get wireless quality index metrics for a location</summary>
        /// <param name="viewType">The type of view requested. LOCATION, AREA and BUILDING views are only contained by NETWORK, LOCATION group is not contained by NETWORK.</param>
        /// <param name="startTime">The start time of the time range.</param>
        /// <param name="endTime">The end time of the time range.</param>
        /// <param name="viewId">The ID of the view (optional for NETWORK view type).</param>
        /// <param name="forensicBucket">The forensic bucket classification. If not specified, returns all cases.</param>
        /// <param name="locationId">Optional location ID filter.</param>
        /// <param name="locationType">Optional location type filter.</param>
        /// <returns>Wireless quality index data retrieved successfully.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Abstractions.XiqWirelessQualityIndexResponse> GetWirelessQualityIndexAsync(Abstractions.XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, Abstractions.XiqForensicBucket? forensicBucket, string locationId, string locationType, System.Threading.CancellationToken cancellationToken)
        {
            // Follows the same query building, sending and status handling as the time-to-connect
            // method, differing only in the path and in the type read on status 200. A change to a
            // shared step has to be made in all three full methods.
            var urlBuilder_ = new System.Text.StringBuilder();
            // This path selects the quality index endpoint, while the query parameters and their
            // order match the time-to-connect request.
            urlBuilder_.Append("copilot/connectivity/wireless/quality-index?");
            urlBuilder_.Append(System.Uri.EscapeDataString("viewType") + "=").Append(System.Uri.EscapeDataString(ConvertToString(viewType, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(System.Uri.EscapeDataString("startTime") + "=").Append(System.Uri.EscapeDataString(ConvertToString(startTime, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(System.Uri.EscapeDataString("endTime") + "=").Append(System.Uri.EscapeDataString(ConvertToString(endTime, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            // The parameter notes describe viewId as optional for the NETWORK view type, but the
            // code sends the request either way. Any check of the viewType and viewId combination
            // is left to the server.
            if (viewId != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("viewId") + "=").Append(System.Uri.EscapeDataString(ConvertToString(viewId, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (forensicBucket != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("forensicBucket") + "=").Append(System.Uri.EscapeDataString(ConvertToString(forensicBucket, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (locationId != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("locationId") + "=").Append(System.Uri.EscapeDataString(ConvertToString(locationId, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (locationType != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("locationType") + "=").Append(System.Uri.EscapeDataString(ConvertToString(locationType, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            urlBuilder_.Length--;

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    // Setting RequestUri between the two hooks means the string hook below sees
                    // the final URI and can still inspect or replace it before sending.
                    request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // Exceptions from SendAsync itself, such as network failures, timeouts or
                    // cancellation, propagate unchanged rather than as ApiException, because the
                    // status handling below is never reached.
                    var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
	                    var disposeResponse_ = true;
	                    try
	                    {
	                        // The header dictionary is built before any status check, so every
	                        // exception thrown below carries both kinds of headers, including the
	                        // one for an unexpected status.
	                        var headers_ = System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
	                        if (response_.Content != null && response_.Content.Headers != null)
	                        {
	                            foreach (var item_ in response_.Content.Headers)
	                                headers_[item_.Key] = item_.Value;
	                        }

	                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
	                        var status_ = (int)response_.StatusCode;
	                        if (status_ == 401)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 400)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 500)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 200)
	                        {
	                            // On 200 the body is read as XiqWirelessQualityIndexResponse. A
	                            // body that yields no object throws the same null-response
	                            // ApiException used for the error statuses.
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqWirelessQualityIndexResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            return objectResponse_.Object;
	                        }
	                        else
	                        {
	                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
	                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
	                        }
		                    }
		                    finally
		                    {
		                        if (disposeResponse_)
		                            response_.Dispose();
		                    }
	                }
            }
            finally
            {
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>Get wireless connectivity performance metrics for a location</summary>
        /// <param name="viewType">The type of view requested. LOCATION, AREA and BUILDING views are only contained by NETWORK, LOCATION group is not contained by NETWORK.</param>
        /// <param name="startTime">The start time of the time range.</param>
        /// <param name="endTime">The end time of the time range.</param>
        /// <param name="viewId">The ID of the view (optional for NETWORK view type).</param>
        /// <param name="forensicBucket">The forensic bucket classification. If not specified, returns all cases.</param>
        /// <param name="locationId">Optional location ID filter.</param>
        /// <param name="locationType">Optional location type filter.</param>
        /// <returns>Wireless connectivity performance data retrieved successfully.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<Abstractions.XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceAsync(Abstractions.XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, Abstractions.XiqForensicBucket? forensicBucket, string locationId, string locationType)
        {
            // Forwards with CancellationToken.None, as the quality index overload does.
            return GetWirelessPerformanceAsync(viewType, startTime, endTime, viewId, forensicBucket, locationId, locationType, System.Threading.CancellationToken.None);
        }

        /// <param name="cancellationToken">A cancellation token that can be used by other objects or threads to receive notice of cancellation.</param>
        /// <summary>Get wireless connectivity performance metrics for a location</summary>
        /// <param name="viewType">The type of view requested. LOCATION, AREA and BUILDING views are only contained by NETWORK, LOCATION group is not contained by NETWORK.</param>
        /// <param name="startTime">The start time of the time range.</param>
        /// <param name="endTime">The end time of the time range.</param>
        /// <param name="viewId">The ID of the view (optional for NETWORK view type).</param>
        /// <param name="forensicBucket">The forensic bucket classification. If not specified, returns all cases.</param>
        /// <param name="locationId">Optional location ID filter.</param>
        /// <param name="locationType">Optional location type filter.</param>
        /// <returns>Wireless connectivity performance data retrieved successfully.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Abstractions.XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceAsync(Abstractions.XiqConnectivityExperienceViewType viewType, long startTime, long endTime, string viewId, Abstractions.XiqForensicBucket? forensicBucket, string locationId, string locationType, System.Threading.CancellationToken cancellationToken)
        {
            // Performance metrics use the same request shape as the other two endpoints, differing
            // only in the path and in the type read on status 200.
            var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append("copilot/connectivity/wireless/performance?");
            urlBuilder_.Append(System.Uri.EscapeDataString("viewType") + "=").Append(System.Uri.EscapeDataString(ConvertToString(viewType, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(System.Uri.EscapeDataString("startTime") + "=").Append(System.Uri.EscapeDataString(ConvertToString(startTime, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(System.Uri.EscapeDataString("endTime") + "=").Append(System.Uri.EscapeDataString(ConvertToString(endTime, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            if (viewId != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("viewId") + "=").Append(System.Uri.EscapeDataString(ConvertToString(viewId, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (forensicBucket != null)
            {
                // forensicBucket is percent-encoded like the other values, so whatever text
                // ConvertToString yields for the enum goes into the query encoded.
                urlBuilder_.Append(System.Uri.EscapeDataString("forensicBucket") + "=").Append(System.Uri.EscapeDataString(ConvertToString(forensicBucket, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (locationId != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("locationId") + "=").Append(System.Uri.EscapeDataString(ConvertToString(locationId, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (locationType != null)
            {
                urlBuilder_.Append(System.Uri.EscapeDataString("locationType") + "=").Append(System.Uri.EscapeDataString(ConvertToString(locationType, System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            // Removing the separator before ToString keeps a trailing '&' out of the request URI.
            urlBuilder_.Length--;

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new System.Uri(url_, System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
	                    var disposeResponse_ = true;
	                    try
	                    {
	                        var headers_ = System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
	                        if (response_.Content != null && response_.Content.Headers != null)
	                        {
	                            foreach (var item_ in response_.Content.Headers)
	                                headers_[item_.Key] = item_.Value;
	                        }

	                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
	                        var status_ = (int)response_.StatusCode;
	                        if (status_ == 401)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 400)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 500)
	                        {
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
	                        }

	                        if (status_ == 200)
	                        {
	                            // The success body is read as
	                            // XiqWirelessConnectivityPerformanceResponse. A 200 whose body
	                            // yields no object still throws and carries the raw text.
	                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqWirelessConnectivityPerformanceResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
	                            if (objectResponse_.Object == null)
	                            {
	                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
	                            }
	                            return objectResponse_.Object;
	                        }
	                        else
	                        {
	                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
	                            // Unexpected statuses throw here instead of returning a default. A
	                            // 2xx status other than 200 therefore still reaches the caller as
	                            // an ApiException.
	                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
	                        }
		                    }
		                    finally
		                    {
		                        if (disposeResponse_)
		                            response_.Dispose();
		                    }
	                }
            }
            finally
            {
                // disposeClient_ is false here, so this finally never disposes the client.
                // Disposing it would break later calls that share _httpClient.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>Get wireless time to connect metrics by location</summary>
        /// <param name="locationId">The unique identifier of the location.</param>
        /// <param name="ssid">The SSID of the wireless network. If not specified, returns aggregated data from all SSIDs.</param>
        /// <param name="osType">The operating system type.</param>
        /// <param name="startTime">The start time for the data query range.</param>
        /// <param name="endTime">The end time for the data query range.</param>
        /// <param name="forensicBucket">The forensic bucket classification. If not specified, returns all cases.</param>
        /// <returns>Wireless time to connect data retrieved successfully.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<Abstractions.XiqWirelessTimeToConnectResponse> GetWirelessTimeToConnectByLocationAsync(string locationId, string ssid, string osType, long startTime, long endTime, Abstractions.XiqForensicBucket? forensicBucket)
        {
            // Forwards with CancellationToken.None to the cancellable by-location overload. Its
            // parameter order puts locationId, ssid and osType before the time range, unlike the
            // view-based methods.
            return GetWirelessTimeToConnectByLocationAsync(locationId, ssid, osType, startTime, endTime, forensicBucket, System.Threading.CancellationToken.None);
        }
    }

#pragma warning restore 8625
