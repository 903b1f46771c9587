using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

using log4net;

using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Security.Extensions;

namespace Dratavo.DorriRo.Framework.Client.Connection
{
    /// <summary>
    /// Sends requests to one service over one HttpClient shared by all connections.
    /// </summary>
    public class RestConnection : IConnection
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RestConnection));

        private static readonly HttpClient HttpClient = new HttpClient();

        public RestConnection(Uri baseAddress)
        {
            BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress));
        }

        public Uri BaseAddress { get; }

        public string Token { get; private set; }

        public bool HasToken => !string.IsNullOrEmpty(Token);

        public void ApplyToken(string token)
        {
            Token = token;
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
                request.RequestUri = new Uri(BaseAddress, request.RequestUri);
            }

            if (HasToken)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
            }

            var started = DateTime.UtcNow;
            var response = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.LogResponse(started);
            Log.TraceEnd();
            return response;
        }
    }
}
