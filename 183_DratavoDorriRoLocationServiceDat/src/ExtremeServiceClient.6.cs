/*
 * Sends single-resource requests to a remote HTTP API: it fetches, deletes or patches a VLAN
 * profile by numeric id, and fetches a user by id. Each method takes the same path. It builds a
 * relative URL from a fixed segment and the escaped id, and passes the request to
 * PrepareRequestAsync twice, first with the URL builder and then with the final string. It sends
 * on the shared _httpClient field, copies all response headers into one dictionary, and calls
 * ProcessResponseAsync. It then maps the status code to a result or an ApiException. Overloads
 * without a token forward to the full overloads with CancellationToken.None.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

internal partial class ExtremeServiceClient : ExtremeApiClientBase, Abstractions.IExtremeServiceClient
{
    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async Task<Abstractions.XiqVlanProfile> GetVlanProfileAsync(long id, CancellationToken cancellationToken)
    {
        // The shared client is read once into a local, so every later step of this call uses the
        // same instance.
        var httpClient_ = this._httpClient;
        // Nothing in this method sets this flag to true, so the closing finally never disposes the
        // shared client and it stays usable for later calls.
        var disposeClient_ = false;
        try
        {
            // The using declaration disposes the request, and any content attached to it, when the
            // try block exits, whether it returns or throws.
            using var request_ = new HttpRequestMessage();
            request_.Method = new HttpMethod("GET");
            // Asking only for application/json matches the JSON parsing that
            // ReadObjectResponseAsync does on both success and error bodies.
            request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            // The URL stays relative, for example "vlan-profiles/42" for id 42, so HttpClient
            // resolves it against the client's BaseAddress when sending.
            var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append("vlan-profiles/");
            // Formatting with the invariant culture keeps negative ids as a plain ASCII "-5" on
            // every thread culture, and escaping guarantees the segment cannot add path
            // separators.
            urlBuilder_.Append(Uri.EscapeDataString(id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            // The first hook gets the StringBuilder while the URL can still be changed, before it
            // is frozen into a string.
            await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            // RelativeOrAbsolute accepts the relative path here, and it would also accept an
            // absolute URL if the builder was rewritten to one by the hook above.
            request_.RequestUri = new Uri(url_, UriKind.RelativeOrAbsolute);

            // The second hook runs after RequestUri is set, so it sees the request exactly as it
            // will be sent.
            await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

            // ResponseHeadersRead makes SendAsync return as soon as headers arrive, and the body
            // is streamed later, which is why the response must stay undisposed until every read
            // below has finished.
            var response_ = await httpClient_.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            // This flag is never cleared, so the finally below disposes the response on every
            // path, including after a successful return, because the object has already been fully
            // read by then.
            var disposeResponse_ = true;
            try
            {
                // Response headers go in first, and content headers such as Content-Type are
                // merged over them, so one dictionary holding both is attached to every exception.
                var headers_ = Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                // The null checks keep the merge step from failing on a response that carries no
                // content object.
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                // The hook runs before the status is inspected, so it sees every response,
                // including the failures that are turned into exceptions below.
                await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                var status_ = (int)response_.StatusCode;
                // The checks run in the order 401, 400, 500, 200, and each error code is read as
                // an XiqError body and thrown as a typed ApiException whose message names the
                // status.
                if (status_ == 401)
                {
                    var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    // An error body that parses to null cannot produce a typed exception, so a
                    // plain ApiException carrying the raw text is thrown instead.
                    if (objectResponse_.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                {
                    // The 400 branch reads and throws exactly as the 401 branch does, differing
                    // only in the "Bad Request" message.
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    {
                        // A 500 response still has its body parsed as XiqError, so the server's
                        // error detail reaches the caller as objectResponse_.Object.
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        {
                            if (status_ == 200)
                            {
                                // On success the body is parsed as XiqVlanProfile, and a null
                                // result, for example from a JSON null body, is rejected rather
                                // than returned.
                                var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqVlanProfile>(response_, headers_, cancellationToken).ConfigureAwait(false);
                                if (objectResponse_.Object == null)
                                {
                                    throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                                }

                                // The returned object is already fully read, so disposing the
                                // response in the finally afterward does not affect it.
                                return objectResponse_.Object;
                            }
                        }
                    }
                }

                // Any status not handled above, for example 404 or 204, ends here with the message
                // "...not expected (404)." and the raw body text, which is null when there is no
                // content.
                var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
            }
            finally
            {
                // Disposing the response here frees the connection, and this also happens when
                // reading or parsing throws.
                if (disposeResponse_)
                    response_.Dispose();
            }
        }
        finally
        {
            if (disposeClient_)
                httpClient_.Dispose();
        }
    }

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task DeleteVlanProfileAsync(long id) => DeleteVlanProfileAsync(id, System.Threading.CancellationToken.None);

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async System.Threading.Tasks.Task DeleteVlanProfileAsync(long id, CancellationToken cancellationToken)
    {
        var httpClient_ = this._httpClient;
        var disposeClient_ = false;
        try
        {
            using var request_ = new HttpRequestMessage();
            // A DELETE carries no body and no Accept header, so the server's content type is not
            // requested.
            request_.Method = new HttpMethod("DELETE");

            var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append("vlan-profiles/");
            urlBuilder_.Append(Uri.EscapeDataString(id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new Uri(url_, UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

            var response_ = await httpClient_.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse_ = true;
            try
            {
                var headers_ = Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                var status_ = (int)response_.StatusCode;
                // Error bodies are still parsed as XiqError for DELETE, so a failed delete raises
                // the same typed exceptions as the GET.
                if (status_ == 401)
                {
                    var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                {
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    {
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        {
                            // Only 200 counts as success, and any body it carries is left unread,
                            // so a 204 No Content reply falls through to the unexpected-status
                            // exception.
                            if (status_ == 200)
                            {
                                return;
                            }
                        }
                    }
                }

                // Reaching this line means the status matched none of 200, 400, 401 or 500 for
                // this delete.
                var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
            }
            finally
            {
                if (disposeResponse_)
                    response_.Dispose();
            }
        }
        finally
        {
            if (disposeClient_)
                httpClient_.Dispose();
        }
    }

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<Abstractions.XiqVlanProfile> UpdateVlanProfileAsync(long id, Abstractions.XiqUpdateVlanProfileRequest body)
    {
        // The call is forwarded without await, so the caller receives the task of the full
        // overload directly.
        return UpdateVlanProfileAsync(id, body, System.Threading.CancellationToken.None);
    }

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async Task<Abstractions.XiqVlanProfile> UpdateVlanProfileAsync(long id, Abstractions.XiqUpdateVlanProfileRequest body, CancellationToken cancellationToken)
    {
        // The null body is rejected before any request is built, so nothing is sent over the
        // network for a null update.
        if (body == null)
            throw new ArgumentNullException(nameof(body));

        var httpClient_ = this._httpClient;
        var disposeClient_ = false;
        try
        {
            using var request_ = new HttpRequestMessage();
            // The body is serialized with the class's shared JsonSerializerSettings, so property
            // naming matches what ReadObjectResponseAsync expects on the way back.
            var json_ = JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
            var content_ = new System.Net.Http.ByteArrayContent(json_);
            // Setting Content-Type explicitly tells the server the byte content is JSON, since
            // ByteArrayContent sets no type of its own.
            content_.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
            request_.Content = content_;
            // PATCH sends only the fields present in the update request and keeps the same URL
            // shape as GET and DELETE, for example "vlan-profiles/42".
            request_.Method = new HttpMethod("PATCH");
            request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            var urlBuilder_ = new System.Text.StringBuilder();
            urlBuilder_.Append("vlan-profiles/");
            urlBuilder_.Append(Uri.EscapeDataString(id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new Uri(url_, UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

            var response_ = await httpClient_.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse_ = true;
            try
            {
                var headers_ = Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                var status_ = (int)response_.StatusCode;
                // Status mapping for the update matches GET, including the 401, 400, 500, 200
                // order and the null-body checks.
                if (status_ == 401)
                {
                    var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                {
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    {
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        {
                            if (status_ == 200)
                            {
                                // A successful update returns the profile parsed from the response
                                // body, not the request body that was sent.
                                var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqVlanProfile>(response_, headers_, cancellationToken).ConfigureAwait(false);
                                if (objectResponse_.Object == null)
                                {
                                    throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                                }

                                return objectResponse_.Object;
                            }
                        }
                    }
                }

                // A status outside the four handled codes leaves the update's outcome unknown to
                // the caller, who gets only the code, headers and raw text.
                var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
            }
            finally
            {
                if (disposeResponse_)
                    response_.Dispose();
            }
        }
        finally
        {
            if (disposeClient_)
                httpClient_.Dispose();
        }
    }

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task<Abstractions.XiqUser> GetUserAsync(long id) => GetUserAsync(id, System.Threading.CancellationToken.None);

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual async System.Threading.Tasks.Task<Abstractions.XiqUser> GetUserAsync(long id, CancellationToken cancellationToken)
    {
        var httpClient_ = this._httpClient;
        var disposeClient_ = false;
        try
        {
            using var request_ = new HttpRequestMessage();
            request_.Method = new HttpMethod("GET");
            request_.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            var urlBuilder_ = new System.Text.StringBuilder();
            // The users endpoint uses the same id formatting as VLAN profiles, so id 7 becomes
            // "users/7".
            urlBuilder_.Append("users/");
            urlBuilder_.Append(Uri.EscapeDataString(id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

            await PrepareRequestAsync(httpClient_, request_, urlBuilder_, cancellationToken).ConfigureAwait(false);

            var url_ = urlBuilder_.ToString();
            request_.RequestUri = new Uri(url_, UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(httpClient_, request_, url_, cancellationToken).ConfigureAwait(false);

            var response_ = await httpClient_.SendAsync(request_, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse_ = true;
            try
            {
                var headers_ = Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
                if (response_.Content != null && response_.Content.Headers != null)
                {
                    foreach (var item_ in response_.Content.Headers)
                        headers_[item_.Key] = item_.Value;
                }

                await ProcessResponseAsync(httpClient_, response_, cancellationToken).ConfigureAwait(false);
                var status_ = (int)response_.StatusCode;
                // Error handling is the same as for VLAN profiles, and each failure surfaces as an
                // ApiException that carries the status code.
                if (status_ == 401)
                {
                    var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                    if (objectResponse_.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                }
                else
                {
                    if (status_ == 400)
                    {
                        var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                        if (objectResponse_.Object == null)
                        {
                            throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                        }
                        throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                    }
                    else
                    {
                        if (status_ == 500)
                        {
                            var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqError>(response_, headers_, cancellationToken).ConfigureAwait(false);
                            if (objectResponse_.Object == null)
                            {
                                throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                            }
                            throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status_, objectResponse_.Text, headers_, objectResponse_.Object, null);
                        }
                        else
                        {
                            if (status_ == 200)
                            {
                                // The success body is parsed as XiqUser and must not be null.
                                var objectResponse_ = await ReadObjectResponseAsync<Abstractions.XiqUser>(response_, headers_, cancellationToken).ConfigureAwait(false);
                                if (objectResponse_.Object == null)
                                {
                                    throw new Abstractions.ApiException("Response was null which was not expected.", status_, objectResponse_.Text, headers_, null);
                                }

                                return objectResponse_.Object;
                            }
                        }
                    }
                }

                // Unexpected statuses for user lookups, such as 404 for a missing id, are reported
                // with their raw body here.
                var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status_ + ").", status_, responseData_, headers_, null);
            }
            finally
            {
                if (disposeResponse_)
                    response_.Dispose();
            }
        }
        finally
        {
            // As in the other methods, the flag stays false, so the shared HttpClient is never
            // disposed here.
            if (disposeClient_)
                httpClient_.Dispose();
        }
    }

    /// <exception cref="Abstractions.ApiException">A server side error occurred.</exception>
    public virtual System.Threading.Tasks.Task DeleteUserAsync(long id) => DeleteUserAsync(id, System.Threading.CancellationToken.None);
}
