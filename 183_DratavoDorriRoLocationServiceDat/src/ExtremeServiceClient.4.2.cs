/*
 * Calls a remote JSON HTTP API to read, replace and delete IoT profiles by numeric id, and to read
 * and set an HIQ context. Each async method builds a relative URL and calls PrepareRequestAsync
 * twice: once with the StringBuilder and once with the final string. It then sends on the shared
 * _httpClient, collects the response headers, calls ProcessResponseAsync and maps the status code
 * to a parsed result or an exception. Codes 401, 400 and 500 become ApiException<XiqError>, and
 * any other code besides 200 becomes a plain ApiException. Overloads without a token forward with
 * CancellationToken.None, and request bodies are serialized with the shared
 * JsonSerializerSettings.
 */
#nullable enable
using System.Text.Json.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client
{
    using System = global::System;

    internal partial class ExtremeServiceClient : ExtremeApiClientBase, Abstractions.IExtremeServiceClient
    {
    /// <summary>
    /// Gets a specific IoT profile.
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual async System.Threading.Tasks.Task<Abstractions.XiqIotProfile> GetIotProfileAsync(long id, System.Threading.CancellationToken cancellationToken)
    {
        // The client is taken from the shared _httpClient field. disposeHttpClient is set to false
        // and not changed here, so the closing finally block leaves that client open for later
        // calls.
        var httpClient = _httpClient;
        var disposeHttpClient = false;
        try
        {
            // `using var` disposes the request message when the enclosing try block ends, which is
            // after the response has been fully handled.
            using var request = new System.Net.Http.HttpRequestMessage();
            request.Method = new System.Net.Http.HttpMethod("GET");
            // Asking for application/json matches the JSON parsing that ReadObjectResponseAsync
            // performs for every status this method expects.
            request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            var urlBuilder = new System.Text.StringBuilder();
            urlBuilder.Append("iot-profiles/");
            // The id is turned into text with the invariant culture, so the result does not depend
            // on the machine's regional settings. It is then escaped as a single path segment, so
            // if it yields "42" the path becomes "iot-profiles/42".
            urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));


            // The first hook receives the StringBuilder before it is turned into a string, so
            // anything it appends or changes becomes part of the URI built next.
            await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

            var url = urlBuilder.ToString();
            // RelativeOrAbsolute lets text such as "iot-profiles/42" become a relative Uri, which
            // HttpClient resolves against its BaseAddress when sending. Absolute text is kept as
            // it is.
            request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

            // The second hook runs after RequestUri is set, so it sees the final request target
            // alongside the URL string.
            await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

            // ResponseHeadersRead makes SendAsync complete once the headers arrive, leaving the
            // body unread in the stream. The body is consumed later by ReadObjectResponseAsync or
            // ReadAsStringAsync, so the response must stay undisposed until a status branch
            // finishes.
            var response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            // disposeResponse is set to true and never changed, so the finally block disposes the
            // response on every path, both the return and each throw.
            var disposeResponse = true;
            try
            {
                // Message headers and content headers are merged into one dictionary that goes
                // into every exception. Content headers are written second, so a key present in
                // both ends up with the content value.
                var headers = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IEnumerable<string>>();
                foreach (var item in response.Headers)
                    headers[item.Key] = item.Value;
                // Content or its headers may be null, and this check skips the merge in that case
                // rather than failing.
                if (response.Content != null && response.Content.Headers != null)
                {
                    foreach (var item in response.Content.Headers)
                        headers[item.Key] = item.Value;
                }

                // ProcessResponseAsync runs after the headers are gathered but before the status
                // is examined, so it sees error responses as well as successful ones.
                await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);

                // The status is checked in the order 401, 400, 500, 200, and any other code falls
                // to the final branch.
                var status = (int)response.StatusCode;
                if (status == 401)
                {
                    // On 401 the body is parsed as XiqError. If no object results, a plain
                    // ApiException carrying the raw text is thrown instead, so the typed exception
                    // always holds a non-null error object.
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 400)
                {
                    // A 400 follows the same pattern, with the message "Bad Request".
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 500)
                {
                    // Server errors are surfaced as exceptions too, so this method never returns a
                    // value for a 500.
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 200)
                {
                    // On 200 the body is parsed as XiqIotProfile, and a null result throws.
                    // Callers therefore get either a non-null profile or an exception.
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqIotProfile>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    return objectResponse.Object;
                }
                else
                {
                    // Any other code, such as 404 or 204, reads the body as plain text, or null
                    // when there is no content. The message embeds the code, for example "The HTTP
                    // status code of the response was not expected (404)."
                    var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                }
            }
            finally
            {
                if (disposeResponse)
                    response.Dispose();
            }
        }
        finally
        {
            // Because disposeHttpClient is false in this method, this branch does not run and the
            // shared client outlives the call.
            if (disposeHttpClient)
                httpClient.Dispose();
        }
    }


    /// <summary>
    /// Update an IoT profile.
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual System.Threading.Tasks.Task<Abstractions.XiqIotProfile> UpdateIotProfileAsync(long id, Abstractions.XiqIotProfileRequest body)
    {
        // Forwards with CancellationToken.None, so the request made through this overload cannot
        // be cancelled by the caller.
        return UpdateIotProfileAsync(id, body, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Update an IoT profile.
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual async System.Threading.Tasks.Task<Abstractions.XiqIotProfile> UpdateIotProfileAsync(long id, Abstractions.XiqIotProfileRequest body, System.Threading.CancellationToken cancellationToken)
    {
        // A null body is rejected before any request is built or sent, with an
        // ArgumentNullException naming "body".
        if (body == null)
            throw new System.ArgumentNullException("body");

        var httpClient = _httpClient;
        var disposeHttpClient = false;
        try
        {
            using var request = new System.Net.Http.HttpRequestMessage();
            // The body is serialized straight to UTF-8 bytes using the shared
            // JsonSerializerSettings, so those options shape every body this client sends.
            var json = System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(body, JsonSerializerSettings);
            // ByteArrayContent wraps a buffer of known size, so the request carries a fixed
            // content length rather than a streamed body.
            var content = new System.Net.Http.ByteArrayContent(json);
            // Content-Type belongs to the content headers, not the request headers, so it is set
            // on the content object before that object is attached.
            content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("application/json");
            request.Content = content;
            // PUT targets the same "iot-profiles/{id}" path used by GetIotProfileAsync, so the
            // profile at that id is updated.
            request.Method = new System.Net.Http.HttpMethod("PUT");
            request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            var urlBuilder = new System.Text.StringBuilder();
            urlBuilder.Append("iot-profiles/");
            urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));


            // As in the read method, changes the hook makes to the builder are included in the
            // URI.
            await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

            var url = urlBuilder.ToString();
            request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

            // Headers-only completion means the profile in the reply is read only in the 200
            // branch, while the response is still open.
            var response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse = true;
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

                // The hook runs before the status branches, so it also sees failed updates.
                await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);

                var status = (int)response.StatusCode;
                if (status == 401)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 400)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 500)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 200)
                {
                    // The returned profile is the one the server sends back on 200, not the
                    // request body that was submitted.
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqIotProfile>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    return objectResponse.Object;
                }
                else
                {
                    var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // An unlisted status, for example 409, throws with the raw reply text and the
                    // code in the message.
                    throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                }
            }
            finally
            {
                if (disposeResponse)
                    response.Dispose();
            }
        }
        finally
        {
            if (disposeHttpClient)
                httpClient.Dispose();
        }
    }


    /// <summary>
    /// Delete an IoT profile.
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual System.Threading.Tasks.Task DeleteIotProfileAsync(long id)
    {
        // Forwards with CancellationToken.None to the cancellable overload below.
        return DeleteIotProfileAsync(id, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Delete an IoT profile.
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual async System.Threading.Tasks.Task DeleteIotProfileAsync(long id, System.Threading.CancellationToken cancellationToken)
    {
        var httpClient = _httpClient;
        var disposeHttpClient = false;
        try
        {
            using var request = new System.Net.Http.HttpRequestMessage();
            // No Accept header is added and no body is set, because success is judged by the
            // status code alone.
            request.Method = new System.Net.Http.HttpMethod("DELETE");

            var urlBuilder = new System.Text.StringBuilder();
            urlBuilder.Append("iot-profiles/");
            urlBuilder.Append(System.Uri.EscapeDataString(ConvertToString(id, System.Globalization.CultureInfo.InvariantCulture)));


            await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

            var url = urlBuilder.ToString();
            request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

            // The response is disposed in the finally block whatever the status, so an unread body
            // on success is released too.
            var response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse = true;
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

                // The hook runs before status mapping, matching the other methods.
                await ProcessResponseAsync(httpClient, response, cancellationToken).ConfigureAwait(false);

                var status = (int)response.StatusCode;
                if (status == 401)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 400)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 500)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status != 200)
                {
                    // A 200 passes every branch without reading the body, so the task simply
                    // completes. Any other unhandled code, such as 204, throws here with the body
                    // text.
                    var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                }
            }
            finally
            {
                if (disposeResponse)
                    response.Dispose();
            }
        }
        finally
        {
            // The shared client is left open here as well, because the flag stays false.
            if (disposeHttpClient)
                httpClient.Dispose();
        }
    }


    /// <summary>
    /// Get extremeLocation&apos;s High Intensity Quantization context, the version of the optional extremeLocationHIQ profile(s).
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual System.Threading.Tasks.Task<Abstractions.XiqHiqContext> GetHiqContextAsync()
    {
        // Forwards with CancellationToken.None, so the caller cannot cancel this read.
        return GetHiqContextAsync(System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Get extremeLocation&apos;s High Intensity Quantization context, the version of the optional extremeLocationHIQ profile(s).
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual async System.Threading.Tasks.Task<Abstractions.XiqHiqContext> GetHiqContextAsync(System.Threading.CancellationToken cancellationToken)
    {
        var httpClient = _httpClient;
        var disposeHttpClient = false;
        try
        {
            using var request = new System.Net.Http.HttpRequestMessage();
            request.Method = new System.Net.Http.HttpMethod("GET");
            request.Headers.Accept.Add(System.Net.Http.Headers.MediaTypeWithQualityHeaderValue.Parse("application/json"));

            var urlBuilder = new System.Text.StringBuilder();
            // The path is fixed and has no id segment, so nothing needs formatting or escaping
            // before the hooks run.
            urlBuilder.Append("hiq/context");

            await PrepareRequestAsync(httpClient, request, urlBuilder, cancellationToken).ConfigureAwait(false);

            var url = urlBuilder.ToString();
            request.RequestUri = new System.Uri(url, System.UriKind.RelativeOrAbsolute);

            await PrepareRequestAsync(httpClient, request, url, cancellationToken).ConfigureAwait(false);

            // As in the other methods, the body stays in the stream until the 200 branch parses
            // it.
            var response = await httpClient.SendAsync(request, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            var disposeResponse = true;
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
                if (status == 401)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Unauthorized", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 400)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Bad Request", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 500)
                {
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqError>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    throw new Abstractions.ApiException<Abstractions.XiqError>("Internal Server Error", status, objectResponse.Text, headers, objectResponse.Object, null);
                }
                else
                if (status == 200)
                {
                    // On 200 the body is parsed as XiqHiqContext, and a null result throws rather
                    // than being returned.
                    var objectResponse = await ReadObjectResponseAsync<Abstractions.XiqHiqContext>(response, headers, cancellationToken).ConfigureAwait(false);
                    if (objectResponse.Object == null)
                    {
                        throw new Abstractions.ApiException("Response was null which was not expected.", status, objectResponse.Text, headers, null);
                    }
                    return objectResponse.Object;
                }
                else
                {
                    var responseData = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // A code outside 200, 400, 401 and 500 throws with the reply text and the code
                    // shown in the message.
                    throw new Abstractions.ApiException("The HTTP status code of the response was not expected (" + status + ").", status, responseData, headers, null);
                }
            }
            finally
            {
                if (disposeResponse)
                    response.Dispose();
            }
        }
        finally
        {
            if (disposeHttpClient)
                httpClient.Dispose();
        }
    }


    /// <summary>
    /// Set extremeLocation&apos;s High Intensity Quantization context. This is the version of the optional extremeLocationHIQ profile(s) that will be installed with extremeLocation devices.
    /// </summary>
    /// <returns>Unauthorized</returns>
    /// <returns>Bad Request</returns>
    /// <returns>Internal Server Error</returns>
    /// <returns>OK</returns>
    public virtual System.Threading.Tasks.Task SetHiqContextAsync(Abstractions.XiqHiqContext body)
    {
        // Passes the body unchanged and uses CancellationToken.None, so the request cannot be
        // cancelled through this overload.
        return SetHiqContextAsync(body, System.Threading.CancellationToken.None);
    }
    }
}
#pragma warning restore  1591
