/*
 * Sends each platform operation as one HTTP request over the shared _httpClient and turns the
 * reply into either a result object or a typed ApiException. Every method follows the same path.
 * It builds a relative path, adding a query string for site listing, then fills in the request and
 * runs the two PrepareRequestAsync hooks. After sending, it merges response and content headers
 * into one dictionary, runs ProcessResponseAsync, and branches on the status code. 401, 400 and
 * 500 carry an XiqError body, 200 carries the success payload (nothing for logout), and any other
 * code raises a plain ApiException with the raw body text. The overloads without a token forward
 * to the full ones with CancellationToken.None.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

using System = global::System;

/// <summary>Client for Extreme Cloud IQ — Xiq.API</summary>
internal partial class ExtremeServiceClient : global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.ExtremeApiClientBase, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.IExtremeServiceClient
{
    /// <summary>
    /// Ends the session with a POST to "logout". It completes normally only on status 200 and
    /// throws ApiException for every other status, so callers see success only as the absence of an
    /// exception. The token is passed to both hooks, to ProcessResponseAsync, to the error-body
    /// reads and to SendAsync.
    /// </summary>
    public virtual async global::System.Threading.Tasks.Task LogoutAsync(global::System.Threading.CancellationToken cancellationToken)
    {
        // The path is built in a StringBuilder rather than a string so the first
        // PrepareRequestAsync call can still change it before it becomes the request URI.
        var urlBuilder_ = new global::System.Text.StringBuilder();
        urlBuilder_.Append("logout");

        // The shared client is borrowed, not owned: disposeClient_ stays false in every method
        // here, so the outer finally block leaves _httpClient open for later calls.
        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                // An empty JSON content is attached, so the POST carries a Content-Type of
                // application/json with a zero-length body. No Accept header is set because a 200
                // body is never read here.
                request_.Content = new global::System.Net.Http.StringContent(string.Empty, global::System.Text.Encoding.UTF8, "application/json");
                request_.Method = new global::System.Net.Http.HttpMethod("POST");

                // The first hook receives the StringBuilder before ToString, so anything it
                // appends or rewrites ends up in the URI. The second hook sees the final string
                // after RequestUri is set. Swapping these steps would lose any path change made by
                // the first hook.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                // RelativeOrAbsolute lets "logout" stay a relative URI. HttpClient then combines
                // it with its BaseAddress, and SendAsync throws InvalidOperationException if the
                // URI is still relative and no BaseAddress is set.
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // ResponseHeadersRead makes SendAsync finish once headers arrive and leaves the
                // body stream open. That is why the response is disposed in the finally block
                // below, on both return and throw paths.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    // Response headers go into a dictionary with the default case-sensitive key
                    // comparer, and then content headers are copied in. If a name appears in both,
                    // the content header's values win. The same dictionary is passed to every
                    // exception so callers can inspect the headers of failed calls.
                    var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // ProcessResponseAsync runs before the status is checked, so it sees every
                    // response, including error ones, before any exception is thrown.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                    var status_ = (int)response_.StatusCode;
                    // Each of 401, 400 and 500 reads the body as XiqError. If that yields null, a
                    // plain ApiException with the raw text is thrown. Otherwise
                    // ApiException<XiqError> also carries the parsed error. Status, text and
                    // headers travel with the exception in both cases.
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
                        // Success returns at once without reading the body. The finally block
                        // still disposes the response.
                        return;
                    }
                    else
                    {
                        // Any status not listed above ends up here, including other 2xx codes such
                        // as 201 or 204, because only 200 counts as success. The body is read as
                        // raw text (null when there is no content), and the code is embedded in
                        // the message, e.g. "The HTTP status code of the response was not expected
                        // (404)."
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // disposeResponse_ is set to true and never cleared, so the response, and with
                    // it the open body stream, is always released here.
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

    /// <summary>Login and create a session</summary>
    /// <remarks>
    /// Authenticate with username / password, returns an access_token and CSRFToken. If a passed refresh token is present in the body (`refreshToken`), it will be invalidated and a new refresh token will be issued.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginResponse> LoginAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginRequest body)
    {
        // Convenience overload: it behaves like the full LoginAsync with CancellationToken.None,
        // so the caller cannot cancel the request or the body read.
        return LoginAsync(body, global::System.Threading.CancellationToken.None);
    }

    /// <summary>Login and create a session</summary>
    /// <remarks>
    /// Authenticate with username / password, returns an access_token and CSRFToken. If a passed refresh token is present in the body (`refreshToken`), it will be invalidated and a new refresh token will be issued.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginResponse> LoginAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginRequest body, global::System.Threading.CancellationToken cancellationToken)
    {
        // A null body is rejected before any request is built, so no network call happens. The
        // exception names the parameter "body".
        if (body == null)
            throw new global::System.ArgumentNullException("body");

        var urlBuilder_ = new global::System.Text.StringBuilder();
        // The relative path "login" goes through the same hook and BaseAddress handling as in
        // LogoutAsync.
        urlBuilder_.Append("login");

        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                // The request object is serialized with the shared serializer options from
                // _settings.Value, so property naming and null handling follow those options, the
                // same ones used for the other request bodies.
                var json_ = global::System.Text.Json.JsonSerializer.Serialize(body, _settings.Value);
                // StringContent encodes the JSON as UTF-8. The next line replaces its Content-Type
                // with a bare "application/json", which drops the charset parameter StringContent
                // would add, while the bytes stay UTF-8.
                var content_ = new global::System.Net.Http.StringContent(json_);
                content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                request_.Content = content_;
                request_.Method = new global::System.Net.Http.HttpMethod("POST");
                // JSON is requested explicitly because both the 200 body and the error bodies are
                // deserialized.
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                // The hook order matches LogoutAsync: builder first, then the final URL string
                // once RequestUri is assigned.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // Headers-only completion again; the body is read later by ReadObjectResponseAsync
                // or ReadAsStringAsync while the response is still undisposed.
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

                    // Runs for every status before dispatch, as in the other methods.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                    var status_ = (int)response_.StatusCode;
                    // The dispatch is the same as in LogoutAsync, but the messages here read
                    // "UNAUTHORIZED" and "Bad request". Code that matches on exception text must
                    // allow for the different casing between methods; matching on the status code
                    // avoids that.
                    if (status_ == 401)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("UNAUTHORIZED", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqError>("Bad request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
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
                        // On 200 the body is read as XiqLoginResponse. If deserialization yields
                        // null, an ApiException is thrown instead, so a returned login result is
                        // never null.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLoginResponse>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // Unlisted statuses surface the raw body text, because no model is assumed
                        // for them.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // The response is released after the login object has been read or an
                    // exception built, so the body stream is never used after disposal.
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            // The shared client is left open here too, since the flag was never set.
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <summary>Location Level: Create Location</summary>
    /// <remarks>
    /// Creates either a campus, building, or floor location within the customer&apos;s network.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation> CreateLocationAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateLocationRequest body)
    {
        // Forwards with CancellationToken.None. Callers that need a timeout or cancel should use
        // the overload that takes a token.
        return CreateLocationAsync(body, global::System.Threading.CancellationToken.None);
    }

    /// <summary>Location Level: Create Location</summary>
    /// <remarks>
    /// Creates either a campus, building, or floor location within the customer&apos;s network.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation> CreateLocationAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateLocationRequest body, global::System.Threading.CancellationToken cancellationToken)
    {
        // The null check comes first, so a missing request throws ArgumentNullException and never
        // reaches the server or the 400 branch.
        if (body == null)
            throw new global::System.ArgumentNullException("body");

        var urlBuilder_ = new global::System.Text.StringBuilder();
        // One endpoint, "locations", serves every level; which kind of location is created depends
        // only on the serialized request body, and the 200 result is an XiqLocation in each case.
        urlBuilder_.Append("locations");

        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                // The body is serialized with the same shared options as the login request.
                var json_ = global::System.Text.Json.JsonSerializer.Serialize(body, _settings.Value);
                var content_ = new global::System.Net.Http.StringContent(json_);
                content_.Headers.ContentType = global::System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
                request_.Content = content_;
                request_.Method = new global::System.Net.Http.HttpMethod("POST");
                // An Accept header for JSON is added because the success and error bodies are both
                // parsed.
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                // The URL builder reaches the first hook before being frozen into RequestUri, as
                // in the other calls.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // Headers-only completion; disposal in the finally block below closes the body.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    // The merged header map is built before the status check so that every
                    // exception path can include it.
                    var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // The response hook sees the reply before any branch throws.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                    var status_ = (int)response_.StatusCode;
                    // The error branches match LoginAsync's shape, with "Unauthorized" and "Bad
                    // Request" spelled as in LogoutAsync.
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
                        // A 200 reply must deserialize to a non-null XiqLocation. Otherwise
                        // ApiException carries the raw text, so a created location is never
                        // returned as null.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocation>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // A 201 or 204 reply also counts as unexpected here, because only 200 is
                        // treated as success.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // Releases the response on both return and throw paths.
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

    /// <summary>Sites: List Locations</summary>
    /// <remarks>
    /// Lists sites filtered by the users. Sites outside of the  locationIds will not be made available to the owner.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqSite> ListSitesAsync(int? page, int? limit, string? name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order)
    {
        // Passes all four optional filters through unchanged. A null argument leaves that
        // parameter out of the query entirely instead of sending an empty value.
        return ListSitesAsync(page, limit, name, order, global::System.Threading.CancellationToken.None);
    }

    /// <summary>Sites: List Locations</summary>
    /// <remarks>
    /// Lists sites filtered by the users. Sites outside of the  locationIds will not be made available to the owner.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqSite> ListSitesAsync(int? page, int? limit, string? name, global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSortOrder? order, global::System.Threading.CancellationToken cancellationToken)
    {
        // Builds the query from scratch on every call. Each non-null filter is appended as
        // "key=value&", with key and value both escaped, and the last character is trimmed at the
        // end.
        var urlBuilder_ = new global::System.Text.StringBuilder();
        // The "?" is always written first. When every filter is null, the trim below removes it,
        // so the path becomes just "locations/site".
        urlBuilder_.Append("locations/site?");
        if (page != null)
        {
            // page is converted with ConvertToString and the invariant culture, then escaped. It
            // is not range-checked here, so zero or negative values are sent as given.
            urlBuilder_.Append(global::System.Uri.EscapeDataString("page") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(page, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
        }
        if (limit != null)
        {
            // limit is handled the same way as page and is also not range-checked in this method.
            urlBuilder_.Append(global::System.Uri.EscapeDataString("limit") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(limit, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
        }
        if (name != null)
        {
            // EscapeDataString percent-encodes the name, so "Main Hall & Annex" becomes
            // "Main%20Hall%20%26%20Annex" and an ampersand inside the name cannot split the query.
            // An empty string is not null, so it still sends "name=".
            urlBuilder_.Append(global::System.Uri.EscapeDataString("name") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(name, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
        }
        if (order != null)
        {
            // The nullable sort order is converted by ConvertToString and escaped like the other
            // values.
            urlBuilder_.Append(global::System.Uri.EscapeDataString("order") + "=").Append(global::System.Uri.EscapeDataString(ConvertToString(order, global::System.Globalization.CultureInfo.InvariantCulture))).Append("&");
        }
        // Drops the final character. With page=2 and limit=50 the builder holds
        // "locations/site?page=2&limit=50&" and becomes "locations/site?page=2&limit=50". With no
        // filters, "locations/site?" becomes "locations/site". Removing this line would send a
        // dangling separator.
        urlBuilder_.Length--;

        var client_ = _httpClient;
        var disposeClient_ = false;
        try
        {
            using (var request_ = new global::System.Net.Http.HttpRequestMessage())
            {
                // A GET with no content; only the Accept header is set, because the 200 and error
                // bodies are parsed as JSON.
                request_.Method = new global::System.Net.Http.HttpMethod("GET");
                request_.Headers.Accept.Add(global::System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

                // The hook sees the builder after the query has been trimmed, so any parameter it
                // appends must add its own separator.
                await PrepareRequestAsync(client_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

                var url_ = urlBuilder_.ToString();
                request_.RequestUri = new global::System.Uri(url_, global::System.UriKind.RelativeOrAbsolute);

                await PrepareRequestAsync(client_, request_, url_, cancellationToken).ConfigureAwait(false);

                // Headers-only completion, as in the other methods.
                var response_ = await client_.SendAsync(request_, global::System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
                var disposeResponse_ = true;
                try
                {
                    // The same header merge is used, so the headers can travel with any exception
                    // thrown below.
                    var headers_ = global::System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                    if (response_.Content != null && response_.Content.Headers != null)
                    {
                        foreach (var item_ in response_.Content.Headers)
                            headers_[item_.Key] = item_.Value;
                    }

                    // The response hook runs before dispatch, so it also sees 401, 400 and 500
                    // replies.
                    await ProcessResponseAsync(client_, response_, cancellationToken).ConfigureAwait(false);
                    var status_ = (int)response_.StatusCode;
                    // The error statuses follow the same XiqError pattern and wording as
                    // CreateLocationAsync.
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
                        // On 200 the body is read as PagedXiqSite. A null result raises
                        // ApiException, so callers always get a page object back and never null.
                        var objectResponse_ = await ReadObjectResponseAsync<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.PagedXiqSite>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        return objectResponse_.Object;
                    }
                    else
                    {
                        // Other statuses keep the raw response text on the exception, since no
                        // model is assumed for them.
                        var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                        throw new global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
                    }
                }
                finally
                {
                    // The response is disposed after the page has been read, closing the body
                    // stream.
                    if (disposeResponse_)
                        response_.Dispose();
                }
            }
        }
        finally
        {
            // The borrowed client is not disposed, as in every method here.
            if (disposeClient_)
                client_.Dispose();
        }
    }

    /// <summary>Site Level: Create Location</summary>
    /// <remarks>
    /// Creates a new site location within the customer&apos;s network.
    /// </remarks>
    /// <exception cref="global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.ApiException">A server side error occurred.</exception>
    public virtual global::System.Threading.Tasks.Task<global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqSite> CreateSiteAsync(global::Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqCreateSiteRequest body)
    {
        // Forwards to the overload that takes a token, passing CancellationToken.None, and returns
        // the created XiqSite. A null body is passed through unchanged.
        return CreateSiteAsync(body, global::System.Threading.CancellationToken.None);
    }
}
