#pragma warning disable CS0618

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    internal partial class ExtremeServiceClient : ExtremeApiClientBase, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <param name="limit">Maximum number of results to return. (optional, 10-100)</param>
        /// <return>OK</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqUser> ListUsersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken)
        {
            // Uses the HttpClient held by the class field rather than creating one, so timeouts,
            // handlers and the base address come from whoever set up that field.
            var client_ = _httpClient;
            // disposeClient_ stays false on every path in this method, so the finally block at the
            // end leaves the shared client open for later calls; setting it true would dispose the
            // field's client after this one request.
            var disposeClient_ = false;
            try
            {
                // The request message lives only inside this using block, so it is disposed once
                // the response has been handled or an exception leaves the block.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                // Asks for JSON because each branch below decodes the body through
                // ReadObjectResponseAsync, except the unexpected-status branch, which reads raw
                // text.
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                // The path is relative with no leading slash, so HttpClient resolves it against
                // its BaseAddress. A base whose path ends in a slash keeps its last segment, while
                // one without the slash has that segment replaced by "users".
                urlBuilder_.Append("users");
                // The '?' is added unconditionally and each parameter ends with '&', so the
                // builder always has exactly one surplus character to strip afterwards.
                urlBuilder_.Append('?');
                // A null argument omits the parameter entirely rather than sending an empty value.
                if (page != null)
                {
                    // Both name and value pass through Uri.EscapeDataString, and the value is
                    // converted with the invariant culture so the thread culture cannot change its
                    // text; page=3 appends "page=3&".
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("page")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(page, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (limit != null)
                {
                    // The limit is sent as given, with no 10-100 range check on this side, so
                    // limit=5 still becomes "limit=5&".
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("limit")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(limit, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Drops the last character. With page=2 and limit=20, "users?page=2&limit=20&"
                // becomes "users?page=2&limit=20", and with both null "users?" becomes "users".
                urlBuilder_.Length--;

                // The first hook receives the StringBuilder itself before it is turned into a
                // string, so anything it appends or changes there ends up in the request URI.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                // RelativeOrAbsolute lets the Uri constructor accept either form of the built
                // string. A relative one needs the client to have a BaseAddress, otherwise
                // SendAsync throws InvalidOperationException.
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                // The second hook runs after RequestUri is set and gets the final string, so
                // changes to the builder would no longer reach the request here; it can still act
                // on request_ directly.
                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // With ResponseHeadersRead, SendAsync completes as soon as the headers arrive and
                // leaves the body unread until it is consumed or the response is disposed. The
                // token covers the send and is also passed to ReadObjectResponseAsync below.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                // Because the body is streamed, the response has to be disposed to free the
                // connection; this flag is true on every path, so the finally block always does
                // that.
                var disposeResponse_ = true;
                try
                {
                    // Merges message headers and content headers into one map so the decoder and
                    // any exception see both sets. Keys are assigned through the indexer, so a
                    // name present in both keeps the content header's values.
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach(var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    // Guards against a response without content before its headers are enumerated.
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach(var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // ProcessResponseAsync sees the response before the status code is inspected,
                    // so it runs for errors and successes alike.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    // The enum is cast to int so that codes without a named HttpStatusCode member
                    // still compare and appear in messages as plain numbers.
                    var status_ = (int)response_.StatusCode;
                    // Error codes are checked first; 401, 400 and 500 are handled the same way and
                    // differ only in the message text of the thrown exception.
                    if (status_ == 401)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        // If the error body decodes to null there is no XiqError to attach, so the
                        // plain ApiException is thrown with the raw text instead of the typed one.
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        // Even when the error body decodes, this branch throws. The parsed
                        // XiqError travels on ApiException<XiqError> together with the status, raw
                        // text and merged headers, so callers can catch the generic type to read
                        // it.
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        // A 500 is treated like the client errors: its body is expected to be an
                        // XiqError, not free-form text.
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 200)
                    {
                        // Only 200 counts as success for this GET, and its body is decoded as
                        // PagedXiqUser.
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqUser>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        // The decoded object is returned while still inside the try, so the
                        // finally disposes the response only after decoding has finished.
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // Any other code, such as 404 or 503, lands here. The body is read as raw
                        // text without decoding, or left null when there is no content, and the
                        // message reads e.g. "The HTTP status code of the response was not
                        // expected (404)."
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // Runs whether decoding returned or threw, so no path leaves the streamed
                    // response open.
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

        /// <summary>
        /// Creates a user
        /// </summary>
        /// <return>User created</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUser> CreateUserAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateUserRequest body)
        {
            // Forwards with CancellationToken.None, so a caller of this overload cannot cancel the
            // request.
            return CreateUserAsync(body, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Creates a user
        /// </summary>
        /// <return>User created</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUser> CreateUserAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateUserRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // Faults the returned task with ArgumentNullException before any request is built or
            // sent.
            if (body == null)
                throw new global::System.ArgumentNullException("body");

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                // The body is serialized eagerly to a UTF-8 byte array by System.Text.Json, using
                // JsonSerializerSettings as the options. Serialization errors therefore surface
                // here before anything is sent, and the whole payload is held in memory.
                var json_ = global::System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
                // ByteArrayContent knows the length of its bytes, so the request can carry a
                // Content-Length rather than being sent chunked.
                var content_ = new global::System.Net.Http.ByteArrayContent(json_);
                // Content-Type is set on the content headers, not the request headers, because
                // HttpClient keeps entity headers such as Content-Type on HttpContent.
                content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                request_.Content = content_;
                // Sends a POST to "users" with no query string, so unlike the list methods there
                // is no trailing character to trim.
                request_.Method = new global::System.Net.Http.HttpMethod("POST");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                urlBuilder_.Append("users");

                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // The serialized body goes out with this send; as in the list methods, only the
                // headers are awaited here and the reply body is read in the status branches.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach(var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach(var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = (int)response_.StatusCode;
                    // The error branches match the list methods exactly, so a caller sees the same
                    // ApiException shapes for reads and writes.
                    if (status_ == 401)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 201)
                    {
                        // Creation counts as successful only on 201. A 200 reply would not reach
                        // this branch and would be reported by the fallback as an unexpected
                        // status.
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUser>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        // The returned XiqUser is decoded from the 201 reply body; it is not the
                        // request object that was passed in.
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // The raw text is read without the cancellation token, unlike the decoding
                        // branches, which receive it.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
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

        /// <summary>
        /// Paginates external users
        /// </summary>
        /// <param name="limit">Maximum number of results to return. (optional, 10-100)</param>
        /// <return>OK</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqExternalUser> ListExternalUsersAsync(int? page, int? limit)
        {
            // Forwards with CancellationToken.None, so this call cannot be cancelled.
            return ListExternalUsersAsync(page, limit, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Paginates external users
        /// </summary>
        /// <param name="limit">Maximum number of results to return. (optional, 10-100)</param>
        /// <return>OK</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqExternalUser> ListExternalUsersAsync(int? page, int? limit, global::System.Threading.CancellationToken cancellationToken)
        {
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                // Builds the query the same way as ListUsersAsync but on the "users/external"
                // path, so page=1 with limit=null gives "users/external?page=1".
                urlBuilder_.Append("users/external");
                urlBuilder_.Append('?');
                if (page != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("page")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(page, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                if (limit != null)
                {
                    urlBuilder_.Append(global::System.Uri.EscapeDataString("limit")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(limit, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                }
                // Trims the trailing '&' or, when both arguments are null, the lone '?', leaving
                // just "users/external".
                urlBuilder_.Length--;

                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach(var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach(var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    // The status handling below mirrors ListUsersAsync; only the success type
                    // differs.
                    var status_ = (int)response_.StatusCode;
                    if (status_ == 401)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 200)
                    {
                        // A 200 reply is decoded as PagedXiqExternalUser; a body that decodes to
                        // null is reported as an ApiException rather than returned.
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqExternalUser>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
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

        /// <summary>
        /// Grants a user on a tenant as a guest administrator for a specified duration
        /// </summary>
        /// <return>Guest administrator access successfully granted</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqExternalUser> GrantExternalUserAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqGrantExternalUserRequest body)
        {
            // Forwards with CancellationToken.None; the body must still be non-null or the call
            // faults.
            return GrantExternalUserAsync(body, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Grants a user on a tenant as a guest administrator for a specified duration
        /// </summary>
        /// <return>Guest administrator access successfully granted</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqExternalUser> GrantExternalUserAsync(Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqGrantExternalUserRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // A null body is rejected before serialization, so JsonSerializer never receives null
            // here.
            if (body == null)
                throw new global::System.ArgumentNullException("body");

            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                // Serialized the same way as in CreateUserAsync, with JsonSerializerSettings as
                // the options and the full payload buffered as bytes.
                var json_ = global::System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
                var content_ = new global::System.Net.Http.ByteArrayContent(json_);
                content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                request_.Content = content_;
                request_.Method = new global::System.Net.Http.HttpMethod("POST");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                var urlBuilder_ = new global::System.Text.StringBuilder();
                // Posts to the same path that ListExternalUsersAsync reads from; only the HTTP
                // method tells granting apart from listing.
                urlBuilder_.Append("users/external");

                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                    foreach(var item_ in response_.Headers)
                        headers_[item_.Key] = item_.Value;
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach(var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                    var status_ = (int)response_.StatusCode;
                    if (status_ == 401)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 500)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 200)
                    {
                        // Unlike CreateUserAsync, this POST treats 200 as success, so a 201 reply
                        // here falls through to the unexpected-status exception.
                        var objectResponse_ = await ReadObjectResponseAsync<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqExternalUser>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        // Returns the XiqExternalUser decoded from the server's reply.
                        return objectResponse_.Object;
                    }
                    else
                    {
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        // 201, 204 or any other unlisted code ends here, with the raw body text
                        // attached to the exception.
                        throw new Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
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

        /// <summary>
        /// Paginates user groups
        /// </summary>
        /// <param name="limit">Maximum number of results to return. (optional, 10-100)</param>
        /// <return>OK</return>
        /// <exception cref="Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqUserGroup> ListUserGroupsAsync(int? page, int? limit, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPasswordDbLocation? password_db_location, Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqPasswordType? password_type)
        {
            // Forwards all four filters unchanged, including null enum values, to the overload
            // that takes a token, and passes CancellationToken.None so the call cannot be
            // cancelled.
            return ListUserGroupsAsync(page, limit, password_db_location, password_type, global::System.Threading.CancellationToken.None);
        }
    }
}
