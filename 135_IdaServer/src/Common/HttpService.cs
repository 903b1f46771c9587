/*
 * Sends POST requests to a host given as a base URL plus port, forcing HTTPS and replacing the
 * URL's path with the endpoint name. HttpPostJsonAsync serializes any object with Newtonsoft.Json
 * into a UTF-8 application/json body and hands it to HttpPostAsync, which adds Accept-Language
 * from the current UI culture and an optional bearer token.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

using Newtonsoft.Json;

namespace Ida.Server.Common;

/// <summary>
/// Http service class.
/// </summary>
internal sealed class HttpService : IHttpService
{
    private const string AssistHostScheme = "https";

    /// <inheritdoc />
    public async Task<HttpResponseMessage> HttpPostAsync(string baseUrl, int port, HttpContent content,
        string endpointName, string token)
    {
        var endpoint = new UriBuilder(baseUrl)
        {
            Path = endpointName,
            Port = Convert.ToInt32(port),
            Scheme = AssistHostScheme
        };

        using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, endpoint.Uri);
        httpRequestMessage.Content = content;
        // Accept-Language mirrors the calling thread's UI culture. The invariant culture has an
        // empty name, so no language is added for it.
        var language = Thread.CurrentThread
            .CurrentUICulture.Name;
        httpRequestMessage.Headers.AcceptLanguage.Clear();
        if (!string.IsNullOrEmpty(language))
        {
            httpRequestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(language));
        }

        // A new client is created and disposed per call; ResponseContentRead buffers the whole
        // body before returning, so the caller can still read the response after the client is
        // gone.
        using var httpClient = new HttpClient();
        // A null, empty or whitespace token sends the request without an Authorization header.
        if (!string.IsNullOrWhiteSpace(token))
        {
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        return await httpClient.SendAsync(httpRequestMessage,
            HttpCompletionOption.ResponseContentRead);
    }

    /// <inheritdoc />
    public async Task<HttpResponseMessage> HttpPostJsonAsync(string baseUrl, int port, object content,
        string endpointName, string token)
    {
        var stringContent = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");

        return await HttpPostAsync(baseUrl, port, stringContent, endpointName, token);
    }
}
