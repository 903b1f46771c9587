// Stand-in for the TorreRel identity provider's SDK (TorreRel.Resources), which no registry serves:
// a plain REST client of the authorization server. The resource path is this stand-in's own.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using TorreRel.Resources.Contracts.V1;
using TorreRel.Resources.Model.ApplicationExtensionsMapping;

namespace TorreRel.Resources.Implementation
{
    internal class AuthorizationServerResourceManager : IAuthorizationServerResourceManager
    {
        private const string ApplicationExtensionsMappingPath = "v1/applicationextensionsmapping";

        private static readonly HttpClient HttpClient = new HttpClient();

        private readonly Uri _baseUri;
        private readonly Func<string> _accessTokenRefreshHandler;
        private string _accessToken;

        public AuthorizationServerResourceManager(string accessToken, Uri baseUri, Func<string> accessTokenRefreshHandler)
        {
            _accessToken = accessToken;
            _baseUri = new Uri(baseUri.AbsoluteUri.TrimEnd('/') + "/");
            _accessTokenRefreshHandler = accessTokenRefreshHandler;
        }

        public async Task UpdateApplicationExtensionMapping(ApplicationExtensionsMappingRequest request)
        {
            var response = await SendAsync(request);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                _accessToken = _accessTokenRefreshHandler();
                response = await SendAsync(request);
            }

            response.EnsureSuccessStatusCode();
        }

        private Task<HttpResponseMessage> SendAsync(ApplicationExtensionsMappingRequest request)
        {
            var message = new HttpRequestMessage(HttpMethod.Put, new Uri(_baseUri, ApplicationExtensionsMappingPath))
            {
                Content = JsonContent.Create(request)
            };
            message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
            return HttpClient.SendAsync(message);
        }
    }
}
