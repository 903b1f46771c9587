/*
 * Wraps REST calls for radius client objects and radio profiles as async methods. Each method
 * builds a relative path from a numeric id, sends it through the shared _httpClient, and turns the
 * HTTP status into either a result or an ApiException. Every method runs the same steps in the
 * same order: build the request, call PrepareRequestAsync on the URL builder and then on the final
 * string, send with headers-first completion, merge response and content headers, call
 * ProcessResponseAsync, then branch on the status. Statuses 401, 400 and 500 are read as XiqError
 * bodies and thrown, 200 returns the parsed object or completes with no value, and any other
 * status throws with the raw body text. Overloads without a token forward with
 * CancellationToken.None.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <summary>
        /// Retrieves Radius client configuration for a given Radius Server ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusClientObject> GetRadiusClientObjectAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            // The using declaration disposes the request when the method leaves by return or by
            // throw.
            using var request_ = new global::System.Net.Http.HttpRequestMessage();
            request_.Method = new global::System.Net.Http.HttpMethod("GET");
            // JSON is requested because the 200 branch below deserializes the body into
            // XiqRadiusClientObject.
            request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("radius-client-objects/");
            // The id is formatted with the invariant culture so its digits never depend on the
            // thread's locale, then escaped. For id 42 the builder holds
            // "radius-client-objects/42", which is a relative path with no leading slash.
            urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

            // This hook receives the still-mutable builder, so anything it appends or changes
            // becomes part of the string produced two lines below. It must therefore run before
            // ToString.
            await PrepareRequestAsync(_httpClient, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            // RelativeOrAbsolute accepts the relative path, and HttpClient resolves a relative
            // RequestUri against its BaseAddress when sending. Standard Uri combining drops the
            // base's last segment unless the base ends with a slash.
            request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
            // The second hook sees the finished string and a request whose RequestUri is already
            // set. It is the last point at which the request can be altered before it goes out.
            await PrepareRequestAsync(_httpClient, request_, url_, cancellationToken).ConfigureAwait(false);
            // ResponseHeadersRead makes SendAsync return as soon as the headers arrive, leaving
            // the body on the connection. That is why the response must be disposed in the finally
            // block below.
            var response_ = await _httpClient.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            // Nothing in this method sets the flag to false, so the finally block disposes the
            // response on the return path and on every throw.
            var disposeResponse_ = true;
            try
            {
                // Content headers are copied in after the response headers, so a key present in
                // both keeps the content header's value. The merged dictionary is passed to every
                // exception thrown below.
                var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                // ProcessResponseAsync runs before the status is examined, so it sees error
                // responses as well as successful ones.
                await ProcessResponseAsync(_httpClient, response_, cancellationToken).ConfigureAwait(false);
                // The status is compared as its decimal text. A 404 becomes "404" and falls
                // through to the final else, and a 204 is not "200", so it is also thrown as an
                // unexpected status.
                var status_ = ((int)response_.StatusCode).ToString();
                if (status_ == "401")
                {
                    // A 401 body is read as XiqError. If no object comes back, a plain
                    // ApiException carrying only the raw text is thrown instead of the typed one.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    // The generic ApiException carries both the raw text and the parsed XiqError,
                    // so a catch on ApiException<XiqError> can inspect the server's error object.
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "400")
                {
                    // A 400 is handled exactly like 401, differing only in the message "Bad
                    // Request".
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "500")
                {
                    // A 500 also carries an XiqError body, so a server failure surfaces as a typed
                    // exception rather than the generic unexpected-status one.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "200")
                {
                    // On 200 the body is deserialized as XiqRadiusClientObject using the headers
                    // collected above.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadiusClientObject>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    // A null result is thrown rather than returned, so a caller awaiting this
                    // method never receives null.
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    return objectResponse_.Object;
                }
                else
                {
                    // Any other status reads the body as plain text without deserializing it, and
                    // uses null when the response has no Content. The text goes into the exception
                    // so the caller can see what the server sent.
                    var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // The message includes the numeric code, for example "The HTTP status code of
                    // the response was not expected (404).".
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                }
            }
            finally
            {
                // This releases the connection that was left open by ResponseHeadersRead. The
                // request itself is released separately by its using declaration.
                if (disposeResponse_)
                    response_.Dispose();
            }
        }

        /// <summary>
        /// V4 XIQ URL Change - Instead of radius client use client objects.Updates the Radius client configuration for a given Radius Server ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task UpdateRadiusClientObjectAsync(long id, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateRadiusClientObjectRequest body)
        {
            // Forwards to the cancellable overload with CancellationToken.None, so this call
            // cannot be cancelled by the caller.
            return UpdateRadiusClientObjectAsync(id, body, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// V4 XIQ URL Change - Instead of radius client use client objects.Updates the Radius client configuration for a given Radius Server ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task UpdateRadiusClientObjectAsync(long id, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateRadiusClientObjectRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // The null check runs before any request is built, so a null body never causes network
            // traffic.
            if (body == null)
                throw new global::System.ArgumentNullException("body");

            using var request_ = new global::System.Net.Http.HttpRequestMessage();
            // The body is serialized straight to UTF-8 JSON bytes with the class-wide
            // JsonSerializerSettings options.
            var json_ = global::System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
            var content_ = new global::System.Net.Http.ByteArrayContent(json_);
            // ByteArrayContent carries no media type of its own, so Content-Type is set explicitly
            // to JSON.
            content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
            // The content now belongs to the request, and HttpRequestMessage disposes its Content
            // when it is disposed at the end of the method.
            request_.Content = content_;
            // PUT sets no Accept header, unlike the GET methods, because a successful response
            // body is never read here.
            request_.Method = new global::System.Net.Http.HttpMethod("PUT");

            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("radius-client-objects/");
            // This is the same path as the GET: id 42 again gives "radius-client-objects/42", and
            // only the method and body differ.
            urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

            // As in the other methods, this hook must run while the builder can still change the
            // path.
            await PrepareRequestAsync(_httpClient, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
            await PrepareRequestAsync(_httpClient, request_, url_, cancellationToken).ConfigureAwait(false);
            // Headers-first completion again leaves the body unread, and the finally block below
            // releases it.
            var response_ = await _httpClient.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse_ = true;
            try
            {
                // The merged headers are built even when the call succeeds, but only the
                // exceptions below use them.
                var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                // This hook runs before the status check, so it sees a 200 with the same headers
                // the error branches would receive.
                await ProcessResponseAsync(_httpClient, response_, cancellationToken).ConfigureAwait(false);
                // In this method 200 is the only success: its branch is empty, so the body is
                // neither read nor checked and the task simply completes. Every other status
                // throws.
                var status_ = ((int)response_.StatusCode).ToString();
                if (status_ == "401")
                {
                    // A 401 or 400 reads an XiqError from the body, and a missing object
                    // downgrades the typed exception to a plain one.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "400")
                {
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "500")
                {
                    // A 500 is treated like the other documented errors: a typed exception when an
                    // XiqError is parsed, a plain one otherwise.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "200")
                {
                }
                else
                {
                    // For an undocumented status the raw body text, or null when there is no
                    // content, is kept for the exception.
                    var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                }
            }
            finally
            {
                // The response is disposed even when one of the exceptions above is propagating.
                if (disposeResponse_)
                    response_.Dispose();
            }
        }

        /// <summary>
        /// V4 XIQ URL Change - Instead of radius client use client objects. Deletes the Radius client configuration for a given Radius Server ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task DeleteRadiusClientObjectAsync(long id)
        {
            // Convenience overload that forwards with CancellationToken.None.
            return DeleteRadiusClientObjectAsync(id, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// V4 XIQ URL Change - Instead of radius client use client objects. Deletes the Radius client configuration for a given Radius Server ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task DeleteRadiusClientObjectAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            using var request_ = new global::System.Net.Http.HttpRequestMessage();
            // DELETE sends no body and sets no Accept header, because nothing is read from a
            // successful response.
            request_.Method = new global::System.Net.Http.HttpMethod("DELETE");

            var urlBuilder_ = new global::System.Text.StringBuilder();
            urlBuilder_.Append("radius-client-objects/");
            // The path is the same "radius-client-objects/{id}" that the GET and PUT use, so the
            // three calls address the same resource.
            urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

            // The hook order matches the other methods: the builder first, then the finished
            // string.
            await PrepareRequestAsync(_httpClient, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
            await PrepareRequestAsync(_httpClient, request_, url_, cancellationToken).ConfigureAwait(false);
            // The token passed here lets the caller cancel the send and the wait for headers.
            var response_ = await _httpClient.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse_ = true;
            try
            {
                // The headers are gathered before the status is known, so every exception below
                // can carry them.
                var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                // ProcessResponseAsync again sees the response before any branch can throw.
                await ProcessResponseAsync(_httpClient, response_, cancellationToken).ConfigureAwait(false);
                // As with PUT, only "200" completes normally; other 2xx codes such as 204 reach
                // the unexpected-status branch.
                var status_ = ((int)response_.StatusCode).ToString();
                if (status_ == "401")
                {
                    // A 401 is read as XiqError before throwing, so authorization failures carry
                    // the server's error object when one is present.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "400")
                {
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "500")
                {
                    // A 500 follows the same pattern as 401 and 400, using the message "Internal
                    // Server Error".
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "200")
                {
                }
                else
                {
                    // The unread body is collected as text only on this branch, because no model
                    // type is declared for other statuses.
                    var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                }
            }
            finally
            {
                // The response is disposed on every exit path, since the flag is never cleared.
                if (disposeResponse_)
                    response_.Dispose();
            }
        }

        /// <summary>
        /// V4 XIQ URL Change - Radio profiles new URL added. New sample response available in XIQ v4.Retrieves the radio profile for a specific radio profile ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadioProfile> GetRadioProfileAsync(long id)
        {
            // Forwards with CancellationToken.None and returns the cancellable overload's task
            // unchanged.
            return GetRadioProfileAsync(id, global::System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// V4 XIQ URL Change - Radio profiles new URL added. New sample response available in XIQ v4.Retrieves the radio profile for a specific radio profile ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadioProfile> GetRadioProfileAsync(long id, global::System.Threading.CancellationToken cancellationToken)
        {
            using var request_ = new global::System.Net.Http.HttpRequestMessage();
            request_.Method = new global::System.Net.Http.HttpMethod("GET");
            // JSON is requested because a 200 is deserialized into XiqRadioProfile.
            request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
            var urlBuilder_ = new global::System.Text.StringBuilder();
            // Radio profiles use their own path prefix: id 7 yields "radio-profiles/7", relative
            // to the client's base address.
            urlBuilder_.Append("radio-profiles/");
            urlBuilder_.Append(global::System.Uri.EscapeDataString(ConvertToString(id, global::System.Globalization.CultureInfo.InvariantCulture)));

            // The builder-stage hook runs before the URL is fixed into a string.
            await PrepareRequestAsync(_httpClient, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);
            await PrepareRequestAsync(_httpClient, request_, url_, cancellationToken).ConfigureAwait(false);
            // As with the other calls, the body stays on the connection until it is read or the
            // response is disposed.
            var response_ = await _httpClient.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse_ = true;
            try
            {
                // Content headers overwrite response headers that share a key when the two are
                // merged.
                var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                // The response is handed to ProcessResponseAsync before its status decides which
                // branch runs.
                await ProcessResponseAsync(_httpClient, response_, cancellationToken).ConfigureAwait(false);
                // The status text is matched exactly, so only 401, 400, 500 and 200 have dedicated
                // handling.
                var status_ = ((int)response_.StatusCode).ToString();
                if (status_ == "401")
                {
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "400")
                {
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "500")
                {
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", (int)response_.StatusCode, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                if (status_ == "200")
                {
                    // The 200 body is deserialized as XiqRadioProfile.
                    var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadioProfile>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    // An absent profile object is treated as an error rather than returned as
                    // null.
                    if (objectResponse_.Object == null)
                    {
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", (int)response_.StatusCode, objectResponse_.Text, headers_, null);
                    }
                    // Returns the parsed profile; the finally block still disposes the response
                    // after the return value is taken.
                    return objectResponse_.Object;
                }
                else
                {
                    // An unexpected status keeps the raw body, or null without content, for the
                    // exception message.
                    var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").", (int)response_.StatusCode, responseData_, headers_, null);
                }
            }
            finally
            {
                // This disposes the headers-first response on both the return path and the throw
                // paths.
                if (disposeResponse_)
                    response_.Dispose();
            }
        }

        /// <summary>
        /// V4 XIQ URL Change - Radio profiles new URL added. New sample response available in XIQ v4.Updates the radio profile for a specific radio profile ID.
        /// </summary>
        /// <returns>OK</returns>
        /// <exception cref="ApiException">A server side error occurred.</exception>
        public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqRadioProfile> UpdateRadioProfileAsync(long id, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqUpdateRadioProfileRequest body)
        {
            // Forwards to the cancellable overload with CancellationToken.None, so the body check
            // and request logic live only in that overload.
            return UpdateRadioProfileAsync(id, body, global::System.Threading.CancellationToken.None);
        }
    }
}
