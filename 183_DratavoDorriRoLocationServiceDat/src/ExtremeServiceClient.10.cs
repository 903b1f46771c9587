/*
 * Calls an HTTP API for external RADIUS servers, RADIUS proxies and RADIUS client objects. Each
 * call becomes one request on the shared _httpClient and ends in either a typed result or an
 * exception. Every method that takes a CancellationToken follows the same path: build a relative
 * URL from a fixed segment plus the escaped id, call PrepareRequestAsync twice (first with the
 * builder, then with the finished string), send with ResponseHeadersRead, copy the headers, call
 * ProcessResponseAsync, then branch on the status code. Only status 200 counts as success. A 400,
 * 401 or 500 becomes ApiException<XiqError> when an error object is produced, and any other status
 * becomes a plain ApiException carrying the raw body. The overloads without a token forward
 * CancellationToken.None, so callers cannot cancel those calls.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task DeleteExternalRadiusServerAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            // Sends DELETE radius-servers/external/{id} and completes without a value on 200. The
            // token reaches both PrepareRequestAsync calls, SendAsync and every body read. No new
            // HttpClient is created; the instance's shared _httpClient is used.
            var client_ = _httpClient;
            // disposeClient_ is never set to true in this method, so the outer finally block never
            // disposes _httpClient, and later calls on this instance can keep using it.
            var disposeClient_ = false;
            try
            {
                // The using block disposes the request message once the response has been handled
                // or an exception has left the block.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("DELETE");

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    // There is no leading slash, so the path stays relative; for id 42 the builder
                    // holds radius-servers/external/42 after the next line runs.
                    urlBuilder_.Append("radius-servers/external/");
                    // The id is rendered with the invariant culture, so the text does not vary
                    // with the thread's culture, and it is then escaped so that reserved
                    // characters cannot change the path structure.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

                    // This first PrepareRequestAsync call receives the builder before ToString is
                    // called, so any change it makes to urlBuilder_ ends up in the request URI set
                    // below.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);


                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts the relative path built above; when sending,
                    // HttpClient resolves a relative request URI against its BaseAddress.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    // The second PrepareRequestAsync call sees the finished URL string and a
                    // request whose RequestUri is already set, immediately before sending.
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // With ResponseHeadersRead, SendAsync returns once the headers arrive and
                    // leaves the body unread on the connection. That is why the response must be
                    // disposed in the finally block below, even when a branch throws.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // disposeResponse_ stays true on every path here, so the response is always
                    // disposed.
                    var disposeResponse_ = true;
                    try
                    {


                        // The dictionary uses the default case-sensitive string comparer. It is
                        // passed into every ApiException thrown below, so callers can inspect the
                        // headers when a call fails.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        // Content headers are copied after response headers, so if a name appears
                        // in both sets, the content header's value overwrites the earlier entry.
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        // ProcessResponseAsync runs after the headers are collected and before the
                        // status code is read, while the body is still unread.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        // The status is checked in the order 401, 400, 500, then 200. Anything
                        // else, for example 404 or 204, falls through to the final else and
                        // throws.
                        var status_ = (int)response_.StatusCode;
                        if (status_ == 401)
                        {
                            // A 401 body is read as XiqError. objectResponse_.Text holds the raw
                            // body, so it can be attached to whichever exception is thrown next.
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // When no XiqError object is produced, a plain ApiException is thrown
                            // instead of the typed one; it still carries the status, the raw text
                            // and the headers.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            // The typed exception exposes the parsed XiqError, so callers can read
                            // the server's error details from it; the inner exception argument is
                            // null.
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // A 400 uses the same read-then-throw pattern as 401; only the message
                        // text differs.
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // A 500 also follows the 401 pattern, so a server error always surfaces as
                        // an exception and never as a normal return.
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // Only exactly 200 counts as success for this DELETE. The body is not
                        // read, and the finally block still disposes the response.
                        if (status_ == 200)
                        {
                            return;
                        }
                        else
                        {
                            // For an unexpected status, the whole body is read as a string, or
                            // left null when there is no content, and the status number is put
                            // into the message. For example, a 404 gives "The HTTP status code of
                            // the response was not expected (404)."
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // This runs after the return and after every throw above, so the
                        // connection held open by ResponseHeadersRead is always released.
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

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusProxy> GetRadiusProxyAsync(long id)
        {
            // This overload forwards CancellationToken.None, so the caller has no way to cancel
            // the request or the response read.
            return GetRadiusProxyAsync(id, global::System.Threading.CancellationToken.None);
        }

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusProxy> GetRadiusProxyAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            // Sends GET radius-proxies/{id} and returns the parsed XiqRadiusProxy on 200. Every
            // other outcome throws, so a returned value is never null.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    // Only the methods that read a success body, this GET and the PUT below, set
                    // an Accept header; the two DELETE methods send none.
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    // For id 7 the path becomes radius-proxies/7, the same resource path that the
                    // PUT and DELETE proxy methods build.
                    urlBuilder_.Append("radius-proxies/");
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

                    // As in the DELETE method, this builder-stage PrepareRequestAsync call has to
                    // come before ToString for its edits to reach the URI.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);


                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // Only the headers have been received at this point. The body is read later by
                    // ReadObjectResponseAsync or ReadAsStringAsync, both inside the try block, so
                    // disposal still happens afterwards.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {


                        // The headers are collected before ProcessResponseAsync and before any
                        // branch, so each exception thrown below can carry the full header set.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        // The status order matches the DELETE methods: 401, 400 and 500 throw
                        // (typed when an XiqError is produced), 200 returns, and anything else
                        // throws.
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
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // On 200 the body is read as XiqRadiusProxy rather than XiqError; this is
                        // the only branch in this method that returns a value.
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusProxy>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // If no XiqRadiusProxy object is produced from a 200 body, the call
                            // throws a plain ApiException with status 200 and the raw text, so
                            // callers never receive null.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // Any status not listed, for example 201 or 404, is reported with the
                            // raw body text and that status number in the message.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The awaited object read finishes before the return leaves the try block,
                        // so the response is disposed only after the proxy has been read.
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

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusProxy> UpdateRadiusProxyAsync(long id, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateRadiusProxyRequest body)
        {
            // This overload forwards CancellationToken.None. The null check on body is in the
            // overload it calls, so a null body still fails with ArgumentNullException.
            return UpdateRadiusProxyAsync(id, body, global::System.Threading.CancellationToken.None);
        }

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusProxy> UpdateRadiusProxyAsync(long id, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateRadiusProxyRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // Because the method is async, this ArgumentNullException is stored on the returned
            // task and surfaces when the task is awaited. That happens before any request is built
            // or sent.
            if (body == null)
                throw new global::System.ArgumentNullException("body");

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // The body is serialized with System.Text.Json directly to UTF-8 bytes using
                    // JsonSerializerSettings. A serialization failure throws here, before the URL
                    // is built or anything is sent.
                    var json_ = global::System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
                    // ByteArrayContent wraps the serialized bytes as they are; the Content-Type
                    // header set next is what labels them as JSON for the server.
                    var content_ = new global::System.Net.Http.ByteArrayContent(json_);
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    // The content is attached before Method and the URL are set. The order of
                    // these assignments does not matter, as long as all of them happen before
                    // SendAsync.
                    request_.Content = content_;
                    // PUT targets the same radius-proxies/{id} path as the GET above, and a 200
                    // reply is parsed as XiqRadiusProxy in the same way as the GET.
                    request_.Method = new global::System.Net.Http.HttpMethod("PUT");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("radius-proxies/");
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

                    // Both PrepareRequestAsync calls see the request with its JSON content already
                    // attached, so they can inspect or change it before sending.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);


                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // The request content is already fully built in memory; only the response body
                    // is still pending when this call returns.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {


                        // Headers are gathered the same way as in the GET, with content headers
                        // overwriting response headers that have the same name.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        // Error handling matches the GET and DELETE methods: a 401, 400 or 500
                        // carries a parsed XiqError when one is produced, and otherwise a plain
                        // ApiException with the raw text.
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
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // Success again requires exactly 200. A server that replies 201 or 204 to
                        // this PUT falls to the final else, and the call throws.
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusProxy>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // As with the GET, a 200 reply without a parsed proxy throws rather
                            // than returning null.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            return objectResponse_.Object;
                        }
                        else
                        {
                            // The raw text lets callers see what the server sent for a status that
                            // this method does not map to a specific case.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is released on the success return and on every throw, after
                        // any body read has completed.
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

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task DeleteRadiusProxyAsync(long id)
        {
            // This overload forwards CancellationToken.None to the overload that takes a token.
            return DeleteRadiusProxyAsync(id, global::System.Threading.CancellationToken.None);
        }

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task DeleteRadiusProxyAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            // Follows the same flow as DeleteExternalRadiusServerAsync, but against
            // radius-proxies/{id}, the path the GET and PUT above also use; success is 200, and
            // the body is ignored.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // No Accept header and no content are set, because nothing is read from a 200
                    // reply.
                    request_.Method = new global::System.Net.Http.HttpMethod("DELETE");

                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("radius-proxies/");
                    // For id 42 the finished path is radius-proxies/42.
                    urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

                    // The builder-stage call must come before ToString below for any edit it makes
                    // to reach the request URI.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);


                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // Only the headers are awaited here; the body stays on the connection until it
                    // is read or the response is disposed.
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

                        // ProcessResponseAsync again runs before the status branches, with the
                        // headers already copied into headers_.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        // The same status order applies as in the other methods: 401, 400, 500,
                        // then 200, then everything else.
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
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // Returns without reading the body; disposal in the finally block discards
                        // whatever the server sent.
                        if (status_ == 200)
                        {
                            return;
                        }
                        else
                        {
                            // A status outside the four listed cases, for example 404, throws with
                            // the raw body and that number in the message.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // Runs on the success return and on every throw, so the response is never
                        // left open.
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

        /// <returns>OK</returns>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusClientObject> GetRadiusClientObjectAsync(long id)
        {
            // Passes CancellationToken.None to the GetRadiusClientObjectAsync overload that takes
            // a token, which performs the request and produces the XiqRadiusClientObject.
            return GetRadiusClientObjectAsync(id, global::System.Threading.CancellationToken.None);
        }
    }
}
