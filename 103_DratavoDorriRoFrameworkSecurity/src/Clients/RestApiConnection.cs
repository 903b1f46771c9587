using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using log4net;
using Newtonsoft.Json;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    /// <inheritdoc cref="IRestApiConnection" />
    public class RestApiConnection : IRestApiConnection, IDisposable
    {
        /// <summary>
        /// A parameter whose name starts with this is a ready-made query string: its value is
        /// appended as it stands and its name is not sent.
        /// </summary>
        private const string RawParameterPrefix = "_raw";

        private static readonly ILog Log = LogManager.GetLogger(typeof(RestApiConnection));

        private string _tokenScheme;

        public RestApiConnection(IRestApiConfig restApiConfig)
        {
            RestApiConfig = restApiConfig ?? throw new ArgumentNullException(nameof(restApiConfig));
            var handler = new HttpClientHandler { CookieContainer = Cookies, UseCookies = true };
            if (restApiConfig.IsUntrustedCertificate)
            {
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }

            // Relative end point paths are resolved under the base URI, so it must end with a slash.
            ApiClient = new RestApiClient(new HttpClient(handler) { BaseAddress = new Uri(restApiConfig.BaseUri.TrimEnd('/') + "/") });
        }

        public IRestApiConfig RestApiConfig { get; }

        public RestApiClient ApiClient { get; }

        public IDictionary<string, IEnumerable<string>> DefaultHeadersDictionary { get; } = new Dictionary<string, IEnumerable<string>>();

        public CookieContainer Cookies { get; } = new CookieContainer();

        public string Token { get; private set; }

        public bool HasToken => !string.IsNullOrEmpty(Token);

        public void ApplyToken(string token, string scheme = "Bearer")
        {
            Token = token;
            _tokenScheme = scheme;
        }

        public Uri BuildRequestUri(string endpointName, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            var endPoint = RestApiConfig.ApiEndPoints?.FirstOrDefault(e => e.Name == endpointName)
                ?? throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "End point '{0}' is not configured for {1}", endpointName, RestApiConfig.Name), nameof(endpointName));

            var path = endpointParameters == null || endpointParameters.Length == 0
                ? endPoint.Path
                : string.Format(CultureInfo.InvariantCulture, endPoint.Path, (object[])endpointParameters);

            var query = parameters?.Select(p => p.Key.StartsWith(RawParameterPrefix, StringComparison.Ordinal)
                ? Convert.ToString(p.Value, CultureInfo.InvariantCulture)
                : p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)).ToList();
            if (query != null && query.Count > 0)
            {
                path += "?" + string.Join("&", query);
            }

            return new Uri(ApiClient.HttpClient.BaseAddress, path);
        }

        public Task<HttpResponseMessage> HttpGetAsync(string endpointName, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            return SendAsync(HttpMethod.Get, endpointName, null, parameters, endpointParameters);
        }

        public Task<HttpResponseMessage> HttpPostAsync(string endpointName, HttpContent content = null, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            return SendAsync(HttpMethod.Post, endpointName, content, parameters, endpointParameters);
        }

        public Task<HttpResponseMessage> HttpPostJsonAsync<T>(string endpointName, T content, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            return SendAsync(HttpMethod.Post, endpointName, ToJsonContent(content), parameters, endpointParameters);
        }

        public Task<HttpResponseMessage> HttpPutAsync(string endpointName, HttpContent content = null, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            return SendAsync(HttpMethod.Put, endpointName, content, parameters, endpointParameters);
        }

        public Task<HttpResponseMessage> HttpPutJsonAsync<T>(string endpointName, T content, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            return SendAsync(HttpMethod.Put, endpointName, ToJsonContent(content), parameters, endpointParameters);
        }

        public Task<HttpResponseMessage> HttpDeleteAsync(string endpointName, HttpContent content = null, IEnumerable<KeyValuePair<string, object>> parameters = null, params string[] endpointParameters)
        {
            return SendAsync(HttpMethod.Delete, endpointName, content, parameters, endpointParameters);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            Log.TraceBegin();
            if (!request.RequestUri.IsAbsoluteUri)
            {
                request.RequestUri = new Uri(ApiClient.HttpClient.BaseAddress, request.RequestUri);
            }

            foreach (var header in DefaultHeadersDictionary)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (HasToken)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue(_tokenScheme, Token);
            }

            var started = DateTime.UtcNow;
            var response = await ApiClient.HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.LogResponse(started);
            Log.TraceEnd();
            return response;
        }

        public void Dispose()
        {
            ApiClient.Dispose();
        }

        private static StringContent ToJsonContent<T>(T content)
        {
            return new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string endpointName, HttpContent content, IEnumerable<KeyValuePair<string, object>> parameters, string[] endpointParameters)
        {
            return SendAsync(new HttpRequestMessage(method, BuildRequestUri(endpointName, parameters, endpointParameters)) { Content = content }, CancellationToken.None);
        }
    }
}
