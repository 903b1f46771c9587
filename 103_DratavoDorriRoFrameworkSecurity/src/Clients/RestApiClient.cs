using System;
using System.Net.Http;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    /// <summary>
    /// The HttpClient a <see cref="RestApiConnection"/> sends through; its BaseAddress is the API's
    /// base URI.
    /// </summary>
    public sealed class RestApiClient : IDisposable
    {
        public RestApiClient(HttpClient httpClient)
        {
            HttpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        }

        public HttpClient HttpClient { get; }

        public void Dispose()
        {
            HttpClient.Dispose();
        }
    }
}
