/*
 * Issues GET requests against three copilot anomaly endpoints and turns each HTTP reply into a
 * typed result, a streamed file, or an ApiException. Each request method builds a relative query
 * URL in a StringBuilder and calls PrepareRequestAsync twice, first with the builder and then with
 * the final string. It then sends through the shared _httpClient and calls ProcessResponseAsync
 * before branching on the status code. Bodies of 401, 400 and 500 replies are read as XiqError and
 * thrown in ApiException<XiqError>. Success bodies are read as the method's result type, or
 * wrapped in a FileResponse for the report download. Overloads without a token forward
 * CancellationToken.None. The warnings disabled here are restored after the namespace closes, so
 * the suppression covers only this file.
 */
#pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended."
#pragma warning disable 114 // Disable "CS0114 '{derivedDto}.RaisePropertyChanged(String)' hides inherited member 'dtoBase.RaisePropertyChanged(String)'. To make the current member override that implementation, add the override keyword. Otherwise add the new keyword."
#pragma warning disable 472 // Disable "CS0472 The result of the expression is always 'false' since a value of type 'Int32' is never equal to 'null' of type 'Int32?'
#pragma warning disable 1573 // Disable "CS1573 Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Disable "CS1591 Missing XML comment for publicly visible type or member ..."
#pragma warning disable 8073 // Disable "CS8073 The result of the expression is always 'false' since a value of type 'T' is never equal to 'null' of type 'T?'"
#pragma warning disable 3016 // Disable "CS3016 Arrays as attribute arguments is not CLS-compliant"
#pragma warning disable 8603 // Disable "CS8603 Possible null reference return"
#pragma warning disable 8604 // Disable "CS8604 Possible null reference argument for parameter"
#pragma warning disable 8625 // Disable "CS8625 Cannot convert null literal to non-nullable reference type."
#pragma warning disable 8765 // Disable "CS8765 Nullability of type of parameter doesn't match overridden member (possibly because of nullability attributes)."

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWifiCapacityClientListResponse> GetWifiCapacityClientListAsync(long deviceId, int channel, long timestamp, global::System.Threading.CancellationToken cancellationToken)
        {
            // Each query pair is written as name=value followed by a separator. The value first
            // goes through ConvertToString with the invariant culture as format provider, and then
            // through Uri.EscapeDataString, so reserved characters in a value cannot break the
            // query string.
            var urlBuilder_ = new global::System.Text.StringBuilder();
            // The path has no leading slash and no scheme, so it is a relative URI. HttpClient
            // resolves a relative request URI against its BaseAddress, which means the shared
            // client must have one unless a prepare hook makes the URL absolute.
            urlBuilder_.Append("copilot/anomalies/wifi-capacity/client-list?");
            // All three parameters are non-nullable value types, so every pair is always appended
            // and the server always receives deviceId, channel and timestamp.
            urlBuilder_.Append(global::System.Uri.EscapeDataString("deviceId") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(deviceId, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(global::System.Uri.EscapeDataString("channel") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(channel, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(global::System.Uri.EscapeDataString("timestamp") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(timestamp, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            // Every pair ends with an ampersand, so dropping the last character removes exactly
            // that separator. For example, deviceId 5, channel 36 and timestamp 1000 give
            // copilot/anomalies/wifi-capacity/client-list?deviceId=5&channel=36&timestamp=1000.
            urlBuilder_.Length--;
            
            // The client is the instance's shared _httpClient, not a per-call one. disposeClient_
            // is false on every path in this method, so the finally block below never disposes the
            // shared client.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                // The request message is disposed when this block ends, and that happens only
                // after the whole status handling below has run or thrown.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    // Only application/json is advertised. No body or content type is set because
                    // every call here is a GET.
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    // The first hook receives the builder before ToString runs, so anything it
                    // appends or rewrites becomes part of the URL that is actually sent.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts both the relative path built above and an
                    // absolute URL, in case the builder was rewritten with a scheme and host.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    // The second hook runs after RequestUri has been set from the string. Changes
                    // to the builder are no longer picked up at this point, so URL edits belong in
                    // the first hook.
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // ResponseHeadersRead makes SendAsync complete once the headers arrive,
                    // leaving the body to be read by whichever status branch runs. Network
                    // failures and cancellation thrown by SendAsync are not caught, so they reach
                    // the caller as they are.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // The flag starts true so that the finally block disposes the response on
                    // every return and every throw, including exceptions from the hooks and from
                    // parsing.
                    var disposeResponse_ = true;
                    try
                    {
                        // Response headers are copied into a dictionary that is passed to every
                        // exception and result. Each key appears once in HttpHeaders enumeration,
                        // so ToDictionary does not meet duplicates here.
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        // Content headers such as Content-Type and Content-Length live on the
                        // content, not on the response, so they are merged in separately when
                        // content exists.
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            // Indexer assignment overwrites rather than adds. A key present in
                            // both header sets therefore keeps the content header's value instead
                            // of throwing a duplicate-key exception.
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // This hook runs before the status code is read, so it sees every reply,
                        // including error replies. If it throws, none of the branches below run,
                        // but the response is still disposed.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                        
                        // The branches are tested in the order 401, 400, 500, then success, and
                        // every other code falls through to the generic exception at the end.
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
                            // A 401 body is parsed as XiqError instead of the success type,
                            // because the error payload has its own shape.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // If no error object can be read from the body, a plain ApiException
                            // is thrown that carries the raw text, so the status and body are kept
                            // for diagnosis.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            // The typed exception carries both the parsed XiqError and the raw
                            // text, so callers can inspect the server's error fields without
                            // parsing the body again.
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 400)
                        {
                            // A 400 reply follows the same path as 401, differing only in the
                            // message text.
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
                            // A 500 reply is handled like 401 and 400. A server error that
                            // includes an XiqError body is surfaced with that object attached.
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
                            // Only a 200 reply is parsed as the client-list result. Any other 2xx
                            // code, such as 204, falls through to the unexpected-status exception.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqWifiCapacityClientListResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A 200 reply that yields no object is treated as a failure, so this
                            // method never returns null to its caller.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // For unlisted codes the body is read as plain text, or left null when
                            // there is no content, and attached to the exception. For example, a
                            // 404 produces the message "The HTTP status code of the response was
                            // not expected (404)."
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // Disposing here releases the connection held open by ResponseHeadersRead
                        // once the body has been read or an exception is on its way out.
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

        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.FileResponse> GetAnomaliesReportAsync(long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalyType? anomalyType, long? buildingId, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalySeverity? severity, bool? excludeMuted, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalySortField? sortField, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder, string searchKey, string fileType, int? offsetTime)
        {
            // Forwards every filter unchanged with CancellationToken.None, so a call through this
            // overload cannot be cancelled.
            return GetAnomaliesReportAsync(startTime, endTime, anomalyType, buildingId, severity, excludeMuted, sortField, sortOrder, searchKey, fileType, offsetTime, global::System.Threading.CancellationToken.None); 
        }

        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.FileResponse> GetAnomaliesReportAsync(long startTime, long endTime, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalyType? anomalyType, long? buildingId, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalySeverity? severity, bool? excludeMuted, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqAnomalySortField? sortField, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? sortOrder, string searchKey, string fileType, int? offsetTime, global::System.Threading.CancellationToken cancellationToken)
        {
            // Builds the report query. The two time bounds are always present, and each nullable
            // filter is written only when it has a value.
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("copilot/anomalies/report?");
            // startTime and endTime are non-nullable, so at least these two pairs are always
            // appended. This guarantees that the trailing character trimmed later is an ampersand
            // and never the question mark.
            urlBuilder_.Append(global::System.Uri.EscapeDataString("startTime") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(startTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            urlBuilder_.Append(global::System.Uri.EscapeDataString("endTime") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(endTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            // A null filter is left out of the query entirely rather than sent empty. For example,
            // with only buildingId 12 set, the query becomes
            // ?startTime=100&endTime=200&buildingId=12.
            if (anomalyType != null)
            {
                // The enum value is passed to ConvertToString, and whatever text it returns is
                // what the server receives as anomalyType.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("anomalyType") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(anomalyType, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (buildingId != null)
            {
                urlBuilder_.Append(global::System.Uri.EscapeDataString("buildingId") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(buildingId, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (severity != null)
            {
                urlBuilder_.Append(global::System.Uri.EscapeDataString("severity") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(severity, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (excludeMuted != null)
            {
                // The nullable bool is sent only when set, so leaving excludeMuted null means the
                // server's own default applies rather than an explicit false.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("excludeMuted") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(excludeMuted, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (sortField != null)
            {
                // sortField and sortOrder are independent checks. Setting one without the other
                // sends only that one.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("sortField") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(sortField, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (sortOrder != null)
            {
                urlBuilder_.Append(global::System.Uri.EscapeDataString("sortOrder") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(sortOrder, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            // Free text is escaped like every other value. If the converted text is a b&c, it is
            // appended as a%20b%26c, so the embedded ampersand cannot start a new pair.
            if (searchKey != null)
            {
                urlBuilder_.Append(global::System.Uri.EscapeDataString("searchKey") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(searchKey, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (fileType != null)
            {
                // The value of fileType is passed through as text. The reply is streamed back
                // whatever format is requested, since the success branch never parses the body.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("fileType") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(fileType, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            if (offsetTime != null)
            {
                // offsetTime is an int? rather than a long like the time bounds, and it is
                // appended only when supplied.
                urlBuilder_.Append(global::System.Uri.EscapeDataString("offsetTime") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(offsetTime, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            }
            // The last appended pair, whether a time bound or a filter, always ends with an
            // ampersand, so this trim yields a well-formed query in every combination of filters.
            urlBuilder_.Length--;
            
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    // The Accept header is application/json even here, while a success reply is
                    // returned as a raw stream and never parsed as JSON.
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // ResponseHeadersRead matters most in this method, because on success the body
                    // stream is handed to the caller unread and never buffered here.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook is called with the same arguments as in the other methods,
                        // before the status decides whether the body becomes a stream or an
                        // exception.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                        
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
                            // Error replies from the report endpoint use the same XiqError shape
                            // and exception types as the other endpoints.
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
                            // A 500 body is parsed eagerly here, so for error replies the stream
                            // is fully consumed before the response is disposed in the finally
                            // block.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        if (status_ == 200 || status_ == 206)
                        {
                            // Both 200 and 206 are accepted as success. A reply without content
                            // yields Stream.Null instead of null, so the FileResponse always holds
                            // a readable stream.
                            var responseStream_ = response_.Content == null ? global::System.IO.Stream.Null : await response_.Content.ReadAsStreamAsync().ConfigureAwait(false);
                            // The FileResponse receives the status, the merged headers, the body
                            // stream and the response itself, which keeps the connection alive for
                            // as long as the caller reads.
                            var fileResponse_ = new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.FileResponse(status_, headers_, responseStream_, null, response_);
                            // If the response were disposed here, the caller would be left with a
                            // closed stream, since the body was never buffered. Ownership passes
                            // to the caller, who must dispose the returned FileResponse.
                            disposeClient_ = false; disposeResponse_ = false; // response is disposed by FileResponse
                            return fileResponse_;
                        }
                        else
                        {
                            // Unexpected codes, including other 2xx codes such as 204, end in an
                            // ApiException with the body read as text, so no FileResponse is
                            // created for them.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // On the success path this check is false and the response stays open. On
                        // every error path it is still true, so the response is closed here.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                // The shared client is never disposed here, because the flag is false on entry and
                // is set to false again on the success path.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPortEfficiencyStatsResponse> GetPortEfficiencyStatsAsync(string anomalyId)
        {
            // Forwards with CancellationToken.None, so the request cannot be cancelled through
            // this overload.
            return GetPortEfficiencyStatsAsync(anomalyId, global::System.Threading.CancellationToken.None); 
        }

        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPortEfficiencyStatsResponse> GetPortEfficiencyStatsAsync(string anomalyId, global::System.Threading.CancellationToken cancellationToken)
        {
            // The null check runs before any URL is built, so a null anomalyId never produces a
            // request and surfaces as ArgumentNullException rather than ApiException.
            if (anomalyId == null)
                throw new System.ArgumentNullException("anomalyId");
            
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("copilot/anomalies/port-efficiency/stats?");
            // anomalyId is free text and is escaped like the other values. If the converted text
            // contains a slash, the slash is sent as %2F inside the query value instead of
            // changing the path.
            urlBuilder_.Append(global::System.Uri.EscapeDataString("anomalyId") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(anomalyId, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
            // Exactly one pair is appended, so trimming one character removes its ampersand and
            // leaves ?anomalyId=value.
            urlBuilder_.Length--;
            
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);
                    
                    var url_ = urlBuilder_.ToString();
                    // As in the other methods, the URI comes from the builder after the first hook
                    // has run and before the second.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
                    
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);
                    
                    // The send and status handling mirror the client-list method. Only the result
                    // type read on success differs.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }
                        
                        // The hook sees the reply before any branch reads its body, so it still
                        // has the full body available.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                        
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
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
                            // A 200 body is parsed as XiqPortEfficiencyStatsResponse. Other 2xx
                            // codes are not accepted here, unlike the report download.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPortEfficiencyStatsResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                // A missing object on 200 becomes an exception, so the returned
                                // task never completes with null.
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // A reply without content gives a null body text. The exception still
                            // records the status code and headers.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is always disposed here, because this method returns a
                        // parsed object and never hands out a stream.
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

        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPortEfficiencySpeedDuplexStatsResponse> GetPortEfficiencySpeedDuplexStatsAsync(string anomalyId)
        {
            // Forwards to the token-taking overload with CancellationToken.None. Null checking of
            // anomalyId and every reply outcome belong to the method it calls.
            return GetPortEfficiencySpeedDuplexStatsAsync(anomalyId, global::System.Threading.CancellationToken.None); 
        }
    }
}
#pragma warning restore 1591
#pragma warning restore 1573
#pragma warning restore 472
#pragma warning restore 114
#pragma warning restore 108
#pragma warning restore 3016
#pragma warning restore 8603
#pragma warning restore 8604
#pragma warning restore 8625
#pragma warning restore 8765
#pragma warning restore 8073
