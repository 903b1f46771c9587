/*
 * Sends HTTP requests for radio profile MAC OUI records (get, update and delete by numeric id) and
 * for channel selection settings (get, plus an update overload that forwards with
 * CancellationToken.None). Each full method builds a relative path from a fixed prefix and the
 * escaped id, passes it to PrepareRequestAsync twice, sends it through the shared _httpClient
 * field, and merges the response and content headers into one dictionary. ProcessResponseAsync
 * then sees the response before the status code decides the outcome. A 401, 400 or 500 throws
 * ApiException<XiqError> carrying the parsed error body; a 200 returns the parsed payload, or
 * nothing for delete; any other code throws ApiException with the raw body text. Update bodies are
 * serialized with the shared JsonSerializerSettings.
 */
#pragma warning disable 108 // Disable "CS0108 '{derivedDto}.ToJson()' hides inherited member '{dtoBase}.ToJson()'. Use the new keyword if hiding was intended." when a DTO is inherited from another DTO.
#pragma warning disable 114 // Disable "CS0114 '{derivedDto}.RaisePropertyChanged(String)' hides inherited member 'dtoBase.RaisePropertyChanged(String)'. To make the current member override that implementation, add the override keyword. Otherwise add the new keyword." when a DTO is inherited from another DTO.
#pragma warning disable 472 // Disable "CS0472 The result of the expression is always 'false' since a value of type 'Int32' is never equal to 'null' of type 'Int32?'
#pragma warning disable 612  // Disable "CS0612 '...' is obsolete"
#pragma warning disable 649 // Disable "CS0169 The field '...' is never used" 
#pragma warning disable 1573 // Disable "CS1573: Parameter '...' has no matching param tag in the XML comment for ...
#pragma warning disable 1591 // Disable "CS1591 Missing XML comment for publicly visible type or member ..."

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    internal partial class ExtremeServiceClient : ExtremeApiClientBase, Abstractions.IExtremeServiceClient
    {
        /// <summary>
        /// Get the Radio Profile MAC OUI associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <returns>The Radio Profile MAC OUI was found.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Abstractions.XiqRpMacOuiProfile> GetRpMacOuiProfileAsync(long id, System.Threading.CancellationToken cancellationToken)
        {
            // Set to true right after SendAsync returns, just before the inner try whose finally
            // disposes the response. Despite its name it controls the response; the request itself
            // is released by the using block.
            bool disposeRequest = false;
            System.Net.Http.HttpResponseMessage response = null;
            // The _httpClient field is copied into a local, and every step of this method uses
            // that one instance.
            var httpClient = _httpClient;
            // Stays false for the whole method, so the outer finally leaves the shared client open
            // for later calls.
            var disposeHttpClient = false;
            try
            {
                // The using block disposes the request when control leaves it by return or by
                // exception. This runs after the inner finally has already disposed the response.
                using (var request = new System.Net.Http.HttpRequestMessage())
                {
                    request.Method = new System.Net.Http.HttpMethod("GET");
                    // Asks for JSON, which matches the typed reads done through
                    // ReadObjectResponseAsync on both the success and error paths.
                    request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder = new System.Text.StringBuilder();
                    // The path is relative. For example, id 42 gives "radio-profiles/mac-ouis/42".
                    urlBuilder.Append("radio-profiles/mac-ouis/");
                    // The id is formatted with the invariant culture, so the thread culture cannot
                    // change its text. EscapeDataString would percent-encode any character outside
                    // the unreserved set. A negative id such as -7 stays "-7" because '-' is
                    // unreserved.
                    urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));
                    // This first PrepareRequestAsync call gets the mutable StringBuilder before
                    // the URI is fixed, so anything it appends to or replaces in the builder
                    // becomes part of the final address.
                    await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

                    var url = urlBuilder.ToString();
                    // RelativeOrAbsolute lets the relative string become a Uri without throwing.
                    // HttpClient resolves a relative RequestUri against its BaseAddress when it
                    // sends the request.
                    request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

                    // The second PrepareRequestAsync call sees the finished request with
                    // RequestUri already set. Any work it does acts on the request object rather
                    // than on the URL text.
                    await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

                    // ResponseHeadersRead makes SendAsync complete once the headers arrive and
                    // leaves the body unread until ReadObjectResponseAsync or ReadAsStringAsync
                    // consumes it. The response must therefore stay undisposed until those reads
                    // finish, which is why disposal waits for the inner finally.
                    response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    disposeRequest = true;
                    try
                    {
                        // Collects every header so it can be passed to ReadObjectResponseAsync and
                        // attached to any ApiException thrown below.
                        var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item in response.Headers)
                            headers[item.Key] = item.Value;
                        // The guard skips the content loop when there is no content, leaving only
                        // the response headers in the dictionary.
                        if (response.Content != null && response.Content.Headers != null)
                        {
                            // Indexer assignment overwrites existing entries. If a header name
                            // appears in both collections, only the content header's values remain
                            // under that key.
                            foreach (var item in response.Content.Headers)
                                headers[item.Key] = item.Value;
                        }

                        // Runs before the status is inspected, so it sees every response,
                        // including error replies, before any parsing or exception.
                        await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);
                        // Casting the StatusCode enum to int lets plain numbers be compared. The
                        // checks run in the order 401, 400, 500, 200, and any other code falls
                        // through to the final else.
                        var status = (int)response.StatusCode;
                        if (status == 401)
                        {
                            // For a 401 the body is read as an XiqError. ReadObjectResponseAsync
                            // returns both the typed Object and the raw Text.
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            // If no XiqError object comes back, a plain ApiException carrying the
                            // raw text is thrown instead of the typed one.
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            // The typed exception keeps the parsed XiqError together with the
                            // status, raw text and headers. Callers can catch
                            // ApiException<XiqError> to inspect the server's error details.
                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        // A 400 follows the same read-then-throw pattern as a 401 and differs only
                        // in its message.
                        if (status == 400)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        // Only the exact code 500 is matched here. Another 5xx, such as 503, falls
                        // through to the untyped exception in the else branch.
                        if (status == 500)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 200)
                        {
                            // On the success path the body is read as the profile type instead of
                            // XiqError.
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqRpMacOuiProfile>(response, headers, cancellationToken).ConfigureAwait(false);
                            // A 200 whose read yields no object is treated as an error rather than
                            // returned as null. A task from this method therefore either completes
                            // with a non-null result or faults.
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            // Returning leaves the inner try, so the inner finally disposes the
                            // response and the using block then disposes the request.
                            return objectResponse.Object;
                        }
                        else
                        {
                            // Fallback for any other status, such as 201, 204 or 404. The body is
                            // read as plain text when content exists, otherwise null, and the
                            // exception message includes the number, for example "(404)".
                            var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including exceptions. It releases
                        // the response after its body has been consumed or abandoned.
                        if (disposeRequest)
                            response.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient)
                    httpClient.Dispose();
            }
        }

        /// <summary>
        /// Update the Radio Profile MAC OUI associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <param name="body"></param>
        /// <returns>The Radio Profile MAC OUI was updated.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<Abstractions.XiqRpMacOuiProfile> UpdateRpMacOuiProfileAsync(long id, Abstractions.XiqUpdateRpMacOuiProfileRequest body)
        {
            // Forwards to the cancellable overload with CancellationToken.None, so the call ends
            // only by completing or faulting, never by cancellation.
            return UpdateRpMacOuiProfileAsync(id, body, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Update the Radio Profile MAC OUI associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <param name="body"></param>
        /// <returns>The Radio Profile MAC OUI was updated.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Abstractions.XiqRpMacOuiProfile> UpdateRpMacOuiProfileAsync(long id, Abstractions.XiqUpdateRpMacOuiProfileRequest body, System.Threading.CancellationToken cancellationToken)
        {
            // The body is checked before any serialization or network work. A null body throws
            // ArgumentNullException and no request is sent.
            if (body == null)
                throw new System.ArgumentNullException("body");

            // The whole body is serialized up front to UTF-8 JSON bytes using the shared
            // JsonSerializerSettings options. A serialization failure surfaces here, before the
            // request object exists.
            var content_ = new System.Net.Http.ByteArrayContent(System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings));
            // Content-Type is set on the content's own headers, because HttpRequestMessage keeps
            // content headers separate from request headers.
            content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");

            bool disposeRequest = false;
            System.Net.Http.HttpResponseMessage response = null;
            var httpClient = _httpClient;
            var disposeHttpClient = false;
            try
            {
                using (var request = new System.Net.Http.HttpRequestMessage())
                {
                    // The request takes the serialized content. Disposing the request at the end
                    // of the using block also disposes this content.
                    request.Content = content_;
                    // PUT uses the same path shape as the get. For example, id 42 is sent to
                    // "radio-profiles/mac-ouis/42" with the JSON body.
                    request.Method = new System.Net.Http.HttpMethod("PUT");
                    request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder = new System.Text.StringBuilder();
                    urlBuilder.Append("radio-profiles/mac-ouis/");
                    urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));
                    // As in the get, the builder is offered to PrepareRequestAsync before the URI
                    // is fixed, and the finished request is offered again afterwards.
                    await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

                    var url = urlBuilder.ToString();
                    request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

                    // The serialized bytes travel in the request body. The call still completes
                    // once the response headers arrive.
                    response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    disposeRequest = true;
                    try
                    {
                        var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item in response.Headers)
                            headers[item.Key] = item.Value;
                        if (response.Content != null && response.Content.Headers != null)
                        {
                            foreach (var item in response.Content.Headers)
                                headers[item.Key] = item.Value;
                        }

                        await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);
                        var status = (int)response.StatusCode;
                        // Error mapping matches GetRpMacOuiProfileAsync: a 401, 400 or 500 throws
                        // ApiException<XiqError>, or the plain ApiException when no error object
                        // is read.
                        if (status == 401)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 400)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 500)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 200)
                        {
                            // The 200 reply body is parsed as XiqRpMacOuiProfile and returned, so
                            // the caller gets the server's copy rather than the request object it
                            // sent.
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqRpMacOuiProfile>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            return objectResponse.Object;
                        }
                        else
                        {
                            // Any code outside the four handled ones throws with the raw body
                            // text, for example a 204 ends here as "(204)".
                            var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                        }
                    }
                    finally
                    {
                        // Releases the response on every exit path, after any body read has
                        // finished.
                        if (disposeRequest)
                            response.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient)
                    httpClient.Dispose();
            }
        }

        /// <summary>
        /// Delete the Radio Profile MAC OUI associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <returns>The Radio Profile MAC OUI was deleted.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task DeleteRpMacOuiProfileAsync(long id)
        {
            // Forwards with CancellationToken.None, so the delete cannot be cancelled through this
            // overload.
            return DeleteRpMacOuiProfileAsync(id, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Delete the Radio Profile MAC OUI associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <returns>The Radio Profile MAC OUI was deleted.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task DeleteRpMacOuiProfileAsync(long id, System.Threading.CancellationToken cancellationToken)
        {
            // Delete builds no content, so there is no serialization step and no
            // ArgumentNullException check.
            bool disposeRequest = false;
            System.Net.Http.HttpResponseMessage response = null;
            var httpClient = _httpClient;
            var disposeHttpClient = false;
            try
            {
                using (var request = new System.Net.Http.HttpRequestMessage())
                {
                    // No Accept header is added for DELETE, yet error replies are still read as
                    // XiqError below.
                    request.Method = new System.Net.Http.HttpMethod("DELETE");

                    var urlBuilder = new System.Text.StringBuilder();
                    urlBuilder.Append("radio-profiles/mac-ouis/");
                    // Same path shape as get and update. For example, id 42 targets
                    // "radio-profiles/mac-ouis/42".
                    urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));
                    await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

                    var url = urlBuilder.ToString();
                    request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

                    // The request carries only the method and URI. The call returns once the
                    // response headers have been received.
                    response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    disposeRequest = true;
                    try
                    {
                        var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item in response.Headers)
                            headers[item.Key] = item.Value;
                        if (response.Content != null && response.Content.Headers != null)
                        {
                            foreach (var item in response.Content.Headers)
                                headers[item.Key] = item.Value;
                        }

                        await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);
                        var status = (int)response.StatusCode;
                        // The same three typed error codes are mapped here as in the other
                        // methods.
                        if (status == 401)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 400)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 500)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        // Only a 200 counts as success. Its body, if any, is never read, and the
                        // inner finally disposes the response.
                        if (status == 200)
                        {
                            return;
                        }
                        else
                        {
                            // Any other status, including 204, reaches this branch, so it throws
                            // with the numeric code and the raw text.
                            var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                        }
                    }
                    finally
                    {
                        // Disposal also happens on the successful return, since that return leaves
                        // the inner try.
                        if (disposeRequest)
                            response.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient)
                    httpClient.Dispose();
            }
        }

        /// <summary>
        /// Get the Radio Profile channel selection settings associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <returns>The Radio Profile MAC OUI was found.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<Abstractions.XiqRpChannelSelection> GetRpChannelSelectionAsync(long id)
        {
            // Forwards with CancellationToken.None to the cancellable overload below.
            return GetRpChannelSelectionAsync(id, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Get the Radio Profile channel selection settings associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <returns>The Radio Profile MAC OUI was found.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<Abstractions.XiqRpChannelSelection> GetRpChannelSelectionAsync(long id, System.Threading.CancellationToken cancellationToken)
        {
            // Follows the same send-and-map flow as the MAC OUI get, but with a different path
            // prefix and result type.
            bool disposeRequest = false;
            System.Net.Http.HttpResponseMessage response = null;
            var httpClient = _httpClient;
            var disposeHttpClient = false;
            try
            {
                using (var request = new System.Net.Http.HttpRequestMessage())
                {
                    request.Method = new System.Net.Http.HttpMethod("GET");
                    request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                    var urlBuilder = new System.Text.StringBuilder();
                    // Channel selection uses its own prefix. For example, id 42 gives
                    // "radio-profiles/channel-selection/42".
                    urlBuilder.Append("radio-profiles/channel-selection/");
                    urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));
                    // The builder is offered to PrepareRequestAsync before the URI is fixed, as in
                    // the other methods.
                    await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

                    var url = urlBuilder.ToString();
                    request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

                    // Completes once the headers arrive. The body stays open for the typed read
                    // below.
                    response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    disposeRequest = true;
                    try
                    {
                        var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item in response.Headers)
                            headers[item.Key] = item.Value;
                        if (response.Content != null && response.Content.Headers != null)
                        {
                            foreach (var item in response.Content.Headers)
                                headers[item.Key] = item.Value;
                        }

                        await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);
                        var status = (int)response.StatusCode;
                        // Error codes 401, 400 and 500 map to ApiException<XiqError>, with the
                        // untyped exception as the fallback when no error object is read.
                        if (status == 401)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 400)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 500)
                        {
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                        }

                        if (status == 200)
                        {
                            // On a 200 the body is read as XiqRpChannelSelection. A missing object
                            // throws rather than returning null.
                            var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqRpChannelSelection>(response, headers, cancellationToken).ConfigureAwait(false);
                            if (objectResponse.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                            }

                            return objectResponse.Object;
                        }
                        else
                        {
                            // An unhandled code such as 404 throws with the raw body text, or null
                            // when there is no content.
                            var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                        }
                    }
                    finally
                    {
                        // Disposes the response on both the return and the exception paths.
                        if (disposeRequest)
                            response.Dispose();
                    }
                }
            }
            finally
            {
                if (disposeHttpClient)
                    httpClient.Dispose();
            }
        }

        /// <summary>
        /// Update the Radio Profile channel selection settings associated with a specific ID.
        /// </summary>
        /// <param name="id">The ID of the Radio Profile MAC OUI.</param>
        /// <param name="body"></param>
        /// <returns>The Radio Profile MAC OUI was updated.</returns>
        /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<Abstractions.XiqRpChannelSelection> UpdateRpChannelSelectionAsync(long id, Abstractions.XiqUpdateRpChannelSelectionRequest body)
        {
            // Forwards to the cancellable update overload with CancellationToken.None, passing the
            // body unchanged so that overload performs any null check or serialization.
            return UpdateRpChannelSelectionAsync(id, body, System.Threading.CancellationToken.None);
        }
    }
}

#pragma warning restore  612
#pragma warning restore 1573
#pragma warning restore 1591
