using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    /// <summary>
    /// HTTP connection to one REST API. Calls name an end point of <see cref="RestApiConfig"/>;
    /// endpointParameters fill the end point's {0}, {1}... as given, without escaping, and
    /// parameters become the query string.
    /// </summary>
    public interface IRestApiConnection
    {
        IRestApiConfig RestApiConfig { get; }

        RestApiClient ApiClient { get; }

        /// <summary>
        /// Headers sent with every request.
        /// </summary>
        IDictionary<string, IEnumerable<string>> DefaultHeadersDictionary { get; }

        CookieContainer Cookies { get; }

        string Token { get; }

        bool HasToken { get; }

        /// <summary>
        /// Sends the token in the Authorization header of every later request.
        /// </summary>
        void ApplyToken(string token, string scheme = "Bearer");

        Uri BuildRequestUri(string endpointName, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        Task<HttpResponseMessage> HttpGetAsync(string endpointName, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        Task<HttpResponseMessage> HttpPostAsync(string endpointName, HttpContent content = null, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        Task<HttpResponseMessage> HttpPostJsonAsync<T>(string endpointName, T content, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        Task<HttpResponseMessage> HttpPutAsync(string endpointName, HttpContent content = null, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        Task<HttpResponseMessage> HttpPutJsonAsync<T>(string endpointName, T content, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        Task<HttpResponseMessage> HttpDeleteAsync(string endpointName, HttpContent content = null, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters);

        /// <summary>
        /// Sends a request built by the caller, with the default headers and the token; a relative
        /// request URI is resolved under the base URI.
        /// </summary>
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken);
    }
}
