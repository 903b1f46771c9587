/*
 * Sends HTTP GET requests for wireless quality-index, performance and event data scoped to a
 * location, and maps each response to a typed result or an ApiException. Each method turns its
 * typed arguments into a percent-escaped query string, sends the request over the shared
 * _httpClient, and branches on the status code. The methods that take a CancellationToken do the
 * work, and the overloads without one forward to them with CancellationToken.None. Every request
 * goes through PrepareRequestAsync twice, first with the StringBuilder and then with the finished
 * URL string, and then through ProcessResponseAsync once the headers arrive. Body parsing is left
 * to ReadObjectResponseAsync, which returns both the parsed object and the raw text kept for
 * exceptions.
 */
#pragma warning disable

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <summary>
        /// Fetches the wireless quality index for one location over the window from startTime to
        /// endTime, optionally narrowed by ssid, osType and forensicBucket. The only path that
        /// returns is a 200 whose body parses to a non-null object, and every other outcome throws.
        /// Callers therefore get either a result or an exception, never null.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWirelessQualityIndexByLocationResponse> GetWirelessQualityIndexByLocationAsync(string locationId, string? ssid, string? osType, long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket, global::System.Threading.CancellationToken cancellationToken)
        {
            // locationId is the only reference argument that must be non-null. It is checked
            // before any request object is built, so a null fails at once without network traffic.
            if (locationId == null)
                throw new global::System.ArgumentNullException("locationId");

            // The client is borrowed from the field, not owned. disposeClient_ stays false, so the
            // outer finally never disposes the shared HttpClient and it stays usable for later
            // calls.
            var client_ = _httpClient;
            var disposeClient_ = false;

            try
            {
                // The using declaration disposes the request message when the method exits,
                // whether it returns or throws.
                using var request_ = new global::System.Net.Http.HttpRequestMessage();
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                // Adds an Accept header for application/json to every request this method sends.
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                urlBuilder_.Append("copilot/connectivity/wireless/locations/quality-index");
                // The '?' is written unconditionally because the required locationId, startTime
                // and endTime pairs always follow it.
                urlBuilder_.Append('?');
                // Every name and value goes through ConvertToString with the invariant culture and
                // then Uri.EscapeDataString. This percent-encodes reserved characters and keeps
                // numbers free of locale formatting, so locationId "a b&c" becomes
                // locationId=a%20b%26c. Each pair ends with '&', and the trimming step removes the
                // last one.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("locationId")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(locationId, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                // Optional filters are appended only when non-null, so a null ssid leaves the key
                // out of the query entirely instead of sending an empty value.
                if (ssid != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("ssid")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(ssid, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // osType follows the same rule: it is omitted when null and escaped when present.
                if (osType != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("osType")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(osType, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // startTime and endTime are non-nullable longs, so both are always sent; no check
                // on their order is made here. Invariant-culture conversion keeps a value such as
                // 1700000000000 free of group separators.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("startTime")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(startTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(global::System.Uri.EscapeDataString("endTime")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(endTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                // forensicBucket is a nullable value that is written only when it has a value. It
                // goes through the same ConvertToString step as the other values, so its text in
                // the URL depends on that conversion.
                if (forensicBucket != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("forensicBucket")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(forensicBucket, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Drops the final character, which is always the '&' after the last pair because
                // the required pairs guarantee at least one. Worked example: locationId "L1",
                // startTime 100, endTime 200 and no optional filters give
                // copilot/connectivity/wireless/locations/quality-index?locationId=L1&startTime=100&endTime=200
                // after the trim.
                urlBuilder_.Length--;

                // This hook receives the StringBuilder before it becomes a string, so any change
                // made to the builder here ends up in the final URL. The request has no RequestUri
                // yet at this point.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                // From here on the URL is fixed, and later changes to urlBuilder_ would not reach
                // the request.
                var url_ = urlBuilder_.ToString();
                // RelativeOrAbsolute accepts both the relative path built above and a full
                // absolute URL, in case the builder was rewritten into one.
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                // The second hook runs after RequestUri is set and sees the final URL string
                // together with the fully formed request.
                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // ResponseHeadersRead makes SendAsync complete as soon as the headers arrive,
                // leaving the body to be read later by ReadObjectResponseAsync or
                // ReadAsStringAsync. The response must therefore stay undisposed until those reads
                // finish, which the try/finally below ensures. A cancelled token makes this await
                // throw instead of returning.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                // disposeResponse_ is never set to false here, so the response is always disposed
                // in the finally, including after a successful return.
                var disposeResponse_ = true;
                try
                {
                    // Merges the response headers and then the content headers into one dictionary
                    // passed to the readers and to every exception. Content headers are written
                    // second, so a key present in both keeps the content-header values.
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    // Content and its headers are null-checked before iterating, so a response
                    // without content still yields a dictionary of the plain headers.
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // ProcessResponseAsync runs before the status code is inspected, so it sees
                    // every response, error ones included, before any branch throws or returns.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    // Only 200, 400, 401 and 500 get dedicated handling, so a 204 or 404, for
                    // example, falls through to the final else.
                    var status_ = (int)response_.StatusCode;
                    if (status_ == 401)
                    {
                        // For 401 the body is parsed as XiqError. The thrown exception carries the
                        // status, the raw body text, the merged headers and the parsed error
                        // object.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // If the error body parses to null, the untyped ApiException is thrown
                        // instead of the typed one, still keeping the raw text for diagnosis.
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        // 400 is handled exactly like 401 except for the message "Bad Request", so
                        // callers must look at the status code on the exception to tell them
                        // apart.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        // 500 follows the same pattern with the message "Internal Server Error",
                        // and the server's XiqError is kept on the typed exception.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 200)
                    {
                        // A 200 is the only status treated as success, and its body is parsed as
                        // the quality-index response type.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWirelessQualityIndexByLocationResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // A 200 whose body parses to null is raised as an error instead of being
                        // returned, which keeps the method's non-null result guarantee.
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // For any other status the body is read as a raw string rather than
                        // parsed, so unrecognised error formats still reach the caller; with no
                        // Content the text is null. For example, a 404 yields the message "The
                        // HTTP status code of the response was not expected (404)."
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // Disposal happens only after the body was read or the exception was built
                    // with its text, because every read is awaited inside the try.
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
            finally
            {
                // Never true in this method, so the shared HttpClient outlives every call.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>
        /// Convenience overload that forwards every argument unchanged and supplies
        /// CancellationToken.None, so a call made through it cannot be cancelled by the caller.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceByLocationAsync(string locationId, string? ssid, string? osType, long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket)
        {
            return GetWirelessPerformanceByLocationAsync(locationId, ssid, osType, startTime, endTime, forensicBucket, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Same flow as the quality-index call but against the performance path, returning a
        /// connectivity performance response. The query parameters, their order, the two hook calls
        /// and the status handling are identical, so a change to one method's handling has to be
        /// repeated here to keep them consistent.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWirelessConnectivityPerformanceResponse> GetWirelessPerformanceByLocationAsync(string locationId, string? ssid, string? osType, long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket, global::System.Threading.CancellationToken cancellationToken)
        {
            // Checked before the request is built, so a null locationId never reaches the network.
            if (locationId == null)
                throw new global::System.ArgumentNullException("locationId");

            // Uses the same shared client as the other calls; it is never disposed here.
            var client_ = _httpClient;
            var disposeClient_ = false;

            try
            {
                using var request_ = new global::System.Net.Http.HttpRequestMessage();
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                // Only this path differs from the quality-index request; the query string uses the
                // same parameters in the same order.
                urlBuilder_.Append("copilot/connectivity/wireless/locations/performance");
                urlBuilder_.Append('?');
                urlBuilder_.Append(global::System.Uri.EscapeDataString("locationId")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(locationId, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                // ssid and osType are omitted when null and escaped when present.
                if (ssid != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("ssid")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(ssid, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (osType != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("osType")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(osType, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // The time window is always sent, with both longs converted using the invariant
                // culture.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("startTime")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(startTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(global::System.Uri.EscapeDataString("endTime")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(endTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                if (forensicBucket != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("forensicBucket")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(forensicBucket, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Trims the trailing '&', and the required locationId, startTime and endTime
                // always leave one to remove.
                urlBuilder_.Length--;

                // The builder-based hook runs before the URL string is fixed, as in the
                // quality-index method.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // Returns after the headers arrive; the body is read later inside the try below.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    // The merged header dictionary is shared by the success reader and every
                    // exception thrown below.
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // Runs for every response before the status branches.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = (int)response_.StatusCode;
                    if (status_ == 401)
                    {
                        // 401 bodies are parsed as XiqError and raised as a typed ApiException.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        // 400 uses the same handling with the message "Bad Request".
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        // 500 uses the same handling with the message "Internal Server Error".
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 200)
                    {
                        // The success body is parsed as
                        // XiqWirelessConnectivityPerformanceResponse, and a null result is raised
                        // instead of returned.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWirelessConnectivityPerformanceResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // Unlisted statuses keep the raw body text on the exception, and the
                        // message includes the numeric code.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // The response is disposed whether the method returned or threw.
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
            finally
            {
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>
        /// Forwards every argument to the cancellable overload with CancellationToken.None.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqCopilotWirelessEvent> GetWirelessEventsByLocationAsync(int? page, int? limit, long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCopilotEventsWirelessSortField? sortField, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCopilotWirelessEventsScoreType scoreType, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket, string? searchKey, string locationId, long? timestamp, string? ssid, string? osType)
        {
            return GetWirelessEventsByLocationAsync(page, limit, startTime, endTime, sortField, sortOrder, scoreType, forensicBucket, searchKey, locationId, timestamp, ssid, osType, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Fetches one page of wireless events for a location. startTime, endTime, scoreType and
        /// locationId are always sent, while page, limit, sortField, sortOrder, forensicBucket,
        /// searchKey, timestamp, ssid and osType are added only when non-null. Pairs are written in
        /// parameter declaration order, so locationId lands mid-query even though it is the only
        /// argument that is null-checked.
        /// </summary>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqCopilotWirelessEvent> GetWirelessEventsByLocationAsync(int? page, int? limit, long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCopilotEventsWirelessSortField? sortField, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCopilotWirelessEventsScoreType scoreType, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqForensicBucket? forensicBucket, string? searchKey, string locationId, long? timestamp, string? ssid, string? osType, global::System.Threading.CancellationToken cancellationToken)
        {
            // locationId is validated first even though it is appended late; the other string
            // arguments may be null and are then left out.
            if (locationId == null)
                throw new global::System.ArgumentNullException("locationId");

            var client_ = _httpClient;
            var disposeClient_ = false;

            try
            {
                using var request_ = new global::System.Net.Http.HttpRequestMessage();
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                urlBuilder_.Append("copilot/connectivity/wireless/locations/events");
                // The '?' comes before the optional page and limit. If both are null the first
                // pair written is startTime, so the query never starts with '&'.
                urlBuilder_.Append('?');
                if (page != null)
                {
                    // page and limit are nullable ints converted with the invariant culture, so
                    // page 2 and limit 50 produce page=2&limit=50&.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("page")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(page, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (limit != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("limit")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(limit, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                urlBuilder_.Append(global::System.Uri.EscapeDataString("startTime")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(startTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                urlBuilder_.Append(global::System.Uri.EscapeDataString("endTime")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(endTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                // sortField and sortOrder are nullable and skipped when absent.
                if (sortField != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("sortField")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(sortField, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (sortOrder != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("sortOrder")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(sortOrder, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // scoreType is non-nullable, so unlike sortField and sortOrder it always appears
                // in the query.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("scoreType")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(scoreType, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                if (forensicBucket != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("forensicBucket")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(forensicBucket, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // searchKey is escaped like every other value, so spaces or '&' inside it cannot
                // split the query.
                if (searchKey != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("searchKey")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(searchKey, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // locationId is written between searchKey and timestamp, following parameter
                // order.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("locationId")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(locationId, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                if (timestamp != null)
                {
                    // timestamp is a nullable long sent only when provided, separate from the
                    // required startTime and endTime window.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("timestamp")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(timestamp, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (ssid != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("ssid")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(ssid, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (osType != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("osType")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(osType, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Removes the '&' after whichever pair came last, which is locationId or a later
                // optional pair. With page 1, limit 20 and no other optional filters, the query
                // reads ?page=1&limit=20&startTime=…&endTime=…&scoreType=…&locationId=… once
                // trimmed.
                urlBuilder_.Length--;

                // The builder hook can still alter the events query before it is turned into a
                // string.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // Returns once the headers arrive, and the body stays open until it is read below.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach (var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // Sees the response before any status branch throws or returns.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = (int)response_.StatusCode;
                    if (status_ == 401)
                    {
                        // Error statuses 401, 400 and 500 parse the body as XiqError, as in the
                        // other two methods.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 200)
                    {
                        // The success body is a paged collection of wireless events, and a null
                        // parse result is raised as an ApiException.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqCopilotWirelessEvent>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // Any other status keeps the raw body and status code on an untyped
                        // ApiException.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // The response is disposed after all reads are complete.
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
            finally
            {
                // Never true here, so the shared client is left open.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>
        /// Forwards to the overload that takes a CancellationToken, passing CancellationToken.None.
        /// viewType is a required enum, while page, limit, sortField and sortOrder stay nullable.
        /// </summary>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqConnectivityExperienceData> GetWirelessConnectivityExperienceAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqConnectivityExperienceViewType viewType, int? page, int? limit, long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortField? sortField, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder)
        {
            return GetWirelessConnectivityExperienceAsync(viewType, page, limit, startTime, endTime, sortField, sortOrder, global::System.Threading.CancellationToken.None);
        }
    }
}

#pragma warning restore
