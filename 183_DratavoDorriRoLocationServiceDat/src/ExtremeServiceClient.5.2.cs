/*
 * Wraps endpoints of a remote location API as typed async calls that create a location, a site or
 * a floor, or list sites and floors page by page. Each full method validates its input, builds an
 * HttpRequestMessage that accepts JSON (with a serialized JSON body for creates), and assembles a
 * relative URL. It then passes the request through both PrepareRequestAsync hooks, sends it on the
 * shared _httpClient, collects the headers and calls ProcessResponseAsync before mapping the
 * status code. A 200 is deserialized into the return type, while 400, 401 and 500 are read as
 * XiqError and thrown, and any other status throws with the raw body. The overloads without a
 * CancellationToken forward to the full ones with CancellationToken.None.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;
    internal partial class ExtremeServiceClient : ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
    {
        /// <summary>Create Location</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation> CreateLocationAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateLocationRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // Rejects a null body before any request is built or sent, so a null argument surfaces
            // as ArgumentNullException rather than as a serialization failure or an HTTP error.
            if (body is null)
                throw new global::System.ArgumentNullException(nameof(body));

            // Takes the class's shared _httpClient instead of creating one per call, so every
            // method here sends on the same client instance.
            var client_ = _httpClient;
            // Stays false on every path in this method, so the outer finally never disposes the
            // shared client and later calls can keep using it.
            var disposeClient_ = false;
            try
            {
                // The using disposes the request message, and with it the ByteArrayContent
                // attached below, once the response has been handled or an exception leaves the
                // block.
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // Serializes the whole body up front into a UTF-8 byte array with the class's
                    // JsonSerializerSettings, so the payload is fully in memory and its length is
                    // known before sending.
                    var json_ = global::System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
                    var content_ = new global::System.Net.Http.ByteArrayContent(json_);
                    // Content-Type is set on the content's own headers; HttpClient keeps content
                    // headers separate from request headers, so it would not be accepted on
                    // request_.Headers.
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    request_.Method = new global::System.Net.Http.HttpMethod("POST");
                    // Asks for JSON because every branch below except the final fallback
                    // deserializes the response body.
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("locations");

                    // This first hook receives the StringBuilder while the URL is still mutable,
                    // so any change it makes to the path or query is carried into the Uri built
                    // just below.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    // RelativeOrAbsolute accepts either form, so a hook that rewrote the builder
                    // into a full absolute URL still yields a valid Uri here.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    // This second hook sees the final URL string and a request whose RequestUri is
                    // already set; editing a builder at this point would no longer change what is
                    // sent.
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // ResponseHeadersRead lets SendAsync complete as soon as the headers arrive
                    // and leaves the body unread on the connection. This is why the response is
                    // disposed in the finally below even when a branch throws.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    // Always true in this method, so the finally releases the response on every
                    // exit path, whether the method returns or throws.
                    var disposeResponse_ = true;
                    try
                    {
                        // Copies the headers into a plain dictionary so they can be attached to
                        // any ApiException and stay available after the response itself has been
                        // disposed.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        // Content headers are merged after the response headers, so a name present
                        // in both ends up with the content header's values. The null checks cover
                        // a response that carries no content.
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        // Runs before any status inspection, so whatever it does to the response,
                        // including throwing, happens for success and error codes alike.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        // Casting to int lets codes without a named HttpStatusCode member still be
                        // compared and reported; for example, 422 reaches the final else and
                        // appears as "(422)" in the message.
                        var status_ = (int)response_.StatusCode;
                        // For 401, and likewise 400 and 500 below, the body is read as XiqError
                        // and always thrown, never returned. If no XiqError object comes back, a
                        // plain ApiException with the raw text is thrown instead, which a catch
                        // for ApiException<XiqError> alone will not see.
                        if (status_ == 401)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // A rejected request body surfaces here as ApiException<XiqError>, with
                        // the server's XiqError as its payload and the raw text alongside.
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // Server failures follow the same XiqError path; the only difference from
                        // the two branches above is the "Internal Server Error" message.
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // Only exactly 200 counts as success. A 201 or 204 falls to the else
                        // branch and throws, even though it is a 2xx code.
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A 200 whose body deserializes to null is turned into an exception,
                            // so callers never receive a null XiqLocation from a successful call.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            return objectResponse_.Object;
                        }
                        else
                        {
                            // The fallback reads the body as plain text with no deserialization.
                            // For example, a 404 throws "The HTTP status code of the response was
                            // not expected (404)." with that text attached; a response without
                            // Content attaches null.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // Runs on every exit from the inner try, including the return of the
                        // deserialized object and every throw above.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                // Never true here because disposeClient_ is only ever false, which leaves the
                // shared client open.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>List Paged Sites</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqSite> ListSitesAsync(int? page, int? limit, string name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order)
        {
            // A convenience overload that forwards all four filters unchanged with
            // CancellationToken.None, so a call made through it cannot be cancelled.
            return ListSitesAsync(page, limit, name, order, System.Threading.CancellationToken.None);
        }

        /// <summary>List Paged Sites</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqSite> ListSitesAsync(int? page, int? limit, string name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken)
        {
            // Follows the same client and disposal pattern as CreateLocationAsync, but there is no
            // argument check because all four filters are optional and may be null.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // A GET with no content, so the request carries only the Accept header and the
                    // query string built below.
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    urlBuilder_.Append("locations/site");
                    // The '?' is written unconditionally; the Length-- below removes it again when
                    // no filter is added.
                    urlBuilder_.Append('?');
                    // Each non-null filter appends "key=value&", and null filters are left out
                    // entirely rather than sent empty. Values pass through ConvertToString with
                    // InvariantCulture and then EscapeDataString, so a space in a value becomes
                    // "%20" and an "&" or "=" becomes a percent-escape instead of splitting the
                    // query.
                    if (page != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("page")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(page, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (limit != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("limit")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(limit, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // A null name adds nothing to the query, whereas an empty string is still sent
                    // as "name=" because only null is tested.
                    if (name != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("name")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(name, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // order is a nullable XiqSortOrder, and its text form in the query is whatever
                    // ConvertToString produces for that value.
                    if (order != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("order")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(order, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Drops the final character, which is either the trailing '&' or the lone '?'.
                    // With page=2 and limit=50, "locations/site?page=2&limit=50&" becomes
                    // "locations/site?page=2&limit=50"; with all four null, "locations/site?"
                    // becomes "locations/site".
                    urlBuilder_.Length--;

                    // The builder reaching this hook has no trailing separator, so a hook that
                    // appends extra parameters must add its own '&', or '?' when no filter was
                    // set.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    // Freezes the query built above into the request; later changes to urlBuilder_
                    // no longer affect what is sent.
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // Headers-only completion again, so the body is consumed only inside the
                    // status branches and the response must be released in the finally below.
                    var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                    var disposeResponse_ = true;
                    try
                    {
                        // Snapshot of the headers for any ApiException thrown below, built the
                        // same way as in CreateLocationAsync.
                        var headers_ = new global::System.Collections.Generic.Dictionary<string, global::System.Collections.Generic.IEnumerable<string>>();
                        foreach (var item_ in response_.Headers)
                            headers_[item_.Key] = item_.Value;
                        // Content headers are written last, so they win over a response header of
                        // the same name.
                        if (response_.Content != null && response_.Content.Headers != null)
                        {
                            foreach (var item_ in response_.Content.Headers)
                                headers_[item_.Key] = item_.Value;
                        }

                        // The hook runs before the status switch, so it sees error responses as
                        // well as successful pages.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        // The status is compared as a raw int, so codes without a named
                        // HttpStatusCode member are handled too.
                        var status_ = (int)response_.StatusCode;
                        // A 401 is thrown as ApiException<XiqError> when the body parses, or as
                        // plain ApiException when it does not.
                        if (status_ == 401)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // A 400 takes the same path, for example when the server rejects a filter
                        // value.
                        if (status_ == 400)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // A 500 is mapped the same way; none of these three error branches ever
                        // returns a value.
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        // Success means exactly 200; the page object is deserialized as
                        // PagedXiqSite and must not be null.
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqSite>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A null page from a 200 is reported as an error, so callers can
                            // always use the returned object without a null check.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            return objectResponse_.Object;
                        }
                        else
                        {
                            // Any other status, such as 403 or 404, throws with the raw body text
                            // and the collected headers.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // Releases the connection held open by ResponseHeadersRead on every exit
                        // path.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                // Never runs a dispose because disposeClient_ stays false.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>Create Site</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSite> CreateSiteAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateSiteRequest body)
        {
            // Forwards the body with CancellationToken.None; a null body is still rejected by the
            // full overload before anything is sent.
            return CreateSiteAsync(body, System.Threading.CancellationToken.None);
        }

        /// <summary>Create Site</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSite> CreateSiteAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateSiteRequest body, global::System.Threading.CancellationToken cancellationToken)
        {
            // The guard runs before serialization, so nothing reaches the network for a null
            // request.
            if (body is null)
                throw new global::System.ArgumentNullException(nameof(body));

            // The same shared client as the other calls; it is never disposed here.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    // The whole XiqCreateSiteRequest is serialized to UTF-8 bytes with the class's
                    // JsonSerializerSettings before sending.
                    var json_ = global::System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
                    var content_ = new global::System.Net.Http.ByteArrayContent(json_);
                    // The JSON media type goes on the content headers, not the request headers.
                    content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                    request_.Content = content_;
                    // POST to the same "locations/site" path that ListSitesAsync reads with GET,
                    // so only the HTTP method tells the two operations apart.
                    request_.Method = new global::System.Net.Http.HttpMethod("POST");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    // No query string is added, so unlike the list methods there is no '?' to trim
                    // afterwards.
                    urlBuilder_.Append("locations/site");

                    // The builder is still mutable for this hook, and its changes are included in
                    // the Uri built next.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    // This hook sees the final URL after RequestUri has been assigned.
                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // The call completes at headers, and the body is read only in the branches
                    // below.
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

                        // Runs before the status checks, for success and error responses alike.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        var status_ = (int)response_.StatusCode;
                        // 401, 400 and 500 carry an XiqError body and always end in an exception.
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
                        // Only 200 yields an XiqSite; a 201 reply to this create would reach the
                        // else branch and throw.
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSite>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A null site from a 200 is treated as a failure rather than returned.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            return objectResponse_.Object;
                        }
                        else
                        {
                            // Reads the raw text for an unexpected status so it can be attached to
                            // the exception for diagnosis.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is released whether the site is returned or an exception is
                        // thrown.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                // Never true, so the shared client stays open for later calls.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>List Paged Floors</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqFloor> ListFloorsAsync(int? page, int? limit, string name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order)
        {
            // Forwards the floor filters with CancellationToken.None.
            return ListFloorsAsync(page, limit, name, order, System.Threading.CancellationToken.None);
        }

        /// <summary>List Paged Floors</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual async System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqFloor> ListFloorsAsync(int? page, int? limit, string name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken)
        {
            // The same request lifecycle as ListSitesAsync, differing only in the path and the
            // page type returned.
            var client_ = _httpClient;
            var disposeClient_ = false;
            try
            {
                using (var request_ = new global::System.Net.Http.HttpRequestMessage())
                {
                    request_.Method = new global::System.Net.Http.HttpMethod("GET");
                    request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));
                    var urlBuilder_ = new global::System.Text.StringBuilder();
                    // Floors are listed under "locations/floor" and take the same four optional
                    // filters as sites.
                    urlBuilder_.Append("locations/floor");
                    // The '?' is added eagerly here and trimmed below when no filter is set.
                    urlBuilder_.Append('?');
                    // Each supplied filter adds "key=value&" with an invariant-culture,
                    // percent-escaped value; null filters are skipped.
                    if (page != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("page")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(page, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (limit != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("limit")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(limit, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (name != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("name")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(name, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    if (order != null)
                    {
                        urlBuilder_.Append(global::System.Uri.EscapeDataString("order")).Append('=').Append(global::System.Uri.EscapeDataString(ConvertToString(order, global::System.Globalization.CultureInfo.InvariantCulture))).Append('&');
                    }
                    // Strips the trailing '&' or the unused '?'; for example, a call with only
                    // limit=10 sends "locations/floor?limit=10".
                    urlBuilder_.Length--;

                    // A hook that appends parameters here must supply its own separator, because
                    // the builder has already been trimmed.
                    await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                    var url_ = urlBuilder_.ToString();
                    request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                    await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                    // The body is left unread until a status branch consumes it.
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

                        // The hook sees every response before its status is mapped.
                        await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);

                        var status_ = (int)response_.StatusCode;
                        // Error statuses 401, 400 and 500 deserialize XiqError and throw, falling
                        // back to a plain ApiException when the error body is empty or null.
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
                        // Exactly 200 returns a PagedXiqFloor; any other 2xx code throws from the
                        // else branch.
                        if (status_ == 200)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqFloor>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            // A 200 with a null page is converted into an ApiException that
                            // carries the raw text.
                            if (objectResponse_.Object == null)
                            {
                                throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }

                            return objectResponse_.Object;
                        }
                        else
                        {
                            // Unexpected statuses attach the raw body text, or null when the
                            // response has no content.
                            var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                        }
                    }
                    finally
                    {
                        // The response is disposed on every path out of the inner try.
                        if (disposeResponse_)
                            response_.Dispose();
                    }
                }
            }
            finally
            {
                // Never true here, which keeps the shared client open after the call.
                if (disposeClient_)
                    client_.Dispose();
            }
        }

        /// <summary>Create Floor</summary>
        /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
        public virtual System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqFloor> CreateFloorAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateFloorRequest body)
        {
            // Forwards to the CreateFloorAsync overload that takes a CancellationToken, passing
            // CancellationToken.None, so this form of the call cannot be cancelled by the caller.
            return CreateFloorAsync(body, System.Threading.CancellationToken.None);
        }
    }
}
