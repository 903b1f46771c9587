/*
 * Builds an authenticated HTTP client for an Aruba data provider: a named HttpClient gets the
 * provider URL as its base address and a Bearer header from an OAuth2 refresh-token exchange. When
 * a client is first created, a token cached under the provider id and credential modification
 * ticks is reused if present; otherwise the token endpoint is called. The returned ArubaClient
 * receives a callback that re-runs the exchange without the cache, reloading the provider from the
 * repository first. A rotated refresh token is written back to the stored provider before the
 * token is cached, and failures during the exchange are logged and rethrown as
 * ArubaBusinessLogicException.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using EasyCaching.Core;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Exceptions;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Requests;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;

internal class ArubaClientFactory(
    IHttpClientFactory clientFactory,
    IEasyCachingProviderFactory cacheFactory,
    IDataProviderRepository dataProviderRepository,
    ILogger<ArubaClientFactory> logger
) : IArubaClientFactory
{
    /// <summary>
    /// The path is relative, so it resolves against the BaseAddress set in CreateHttpClient; under
    /// standard Uri resolution a base URL with a path but no trailing slash drops its last segment.
    /// </summary>
    internal const string RefreshTokenUrl = "oauth2/token";
    private readonly IHttpClientFactory _clientFactory = clientFactory;
    private readonly IEasyCachingProvider _cache = cacheFactory.GetDefaultCacheProvider();
    private readonly ILogger<ArubaClientFactory> _logger = logger;
    private readonly IDataProviderRepository _dataProviderRepository = dataProviderRepository;

    private const string AuthenticationTokenType = "Bearer";
    private const string ArubaHttpClientName = "ArubaHttpClient";
    /// <summary>
    /// Subtracted from the token lifetime so the cache entry lapses before the server-side token
    /// does, e.g. ExpiresIn 3600 gives a 3590-second cache entry.
    /// </summary>
    private const int BufferTimeInSeconds = 10;
    /// <summary>
    /// Matched against SocketException.ErrorCode when an HttpRequestException carries no status
    /// code.
    /// </summary>
    private const int HostNotFoundErrorCode = 11001;
    private const int ConnectionTimeoutErrorCode = 10060;

    public async Task<IArubaClient> CreateClient(DataProvider dataProvider, CancellationToken cancellationToken)
    {
        ValidateDataProvider(dataProvider);
        var httpClient = CreateHttpClient(dataProvider);
        // The first authentication uses the cache, so clients created for the same provider and
        // credentials share one token until the entry expires.
        await SetToken(httpClient, dataProvider, true, cancellationToken);

        // The callback captures the provider passed here and always forces a fresh exchange;
        // SetToken reloads the provider by id on that path, so a refresh token stored by an
        // earlier refresh is picked up.
        return new ArubaClient(httpClient,
            (client, token) => SetToken(client, dataProvider, false, token),
            _logger);
    }

    private static void ValidateDataProvider(DataProvider dataProvider)
        => ArgumentNullException.ThrowIfNull(dataProvider, nameof(dataProvider));

    private async Task SetToken(HttpClient httpClient,
        DataProvider dataProvider,
        bool useCache,
        CancellationToken cancellationToken)
    {
        if (useCache)
        {
            // A null cache result and a cache value without a value both fall through to a network
            // exchange.
            var cachedToken = await _cache.GetAsync<ArubaToken>(GetCacheKey(dataProvider), cancellationToken);
            if (cachedToken?.HasValue ?? false)
            {
                httpClient.DefaultRequestHeaders.Authorization =
                    new AuthenticationHeaderValue(AuthenticationTokenType, cachedToken.Value.AccessToken);
                return;
            }
        }
        else
        {
            // Reassigning the parameter is local to this call, so each refresh reloads the
            // provider by id rather than relying on the captured instance.
            dataProvider = await RefreshDataProvider(dataProvider, cancellationToken);
        }

        var token = await TryFetchToken(httpClient, dataProvider, cancellationToken);

        httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue(AuthenticationTokenType, token.AccessToken);

        // The repository is written only when the server returned a different refresh token.
        if (dataProvider.GetArubaRefreshToken() != token.RefreshToken)
        {
            dataProvider = await UpdateRefreshTokenCredential(dataProvider, token, cancellationToken);
        }

        // The key is computed from the possibly reloaded provider, so it reflects whatever
        // credential dates the repository now holds.
        await _cache.SetAsync(GetCacheKey(dataProvider),
            token,
            TimeSpan.FromSeconds(token.ExpiresIn - BufferTimeInSeconds),
            cancellationToken);
    }

    private async Task<DataProvider> UpdateRefreshTokenCredential(DataProvider dataProvider, ArubaToken newToken, CancellationToken cancellationToken)
    {
        // The refresh token goes in Secret with an empty Key, matching GetArubaRefreshToken, which
        // reads only Secret.
        dataProvider.Credentials[CredentialType.Token] = new DataProviderCredential(CredentialType.Token, string.Empty, newToken.RefreshToken);
        await _dataProviderRepository.Update(dataProvider, cancellationToken);
        // Re-reads the provider after the update so the caller continues with the stored version.
        return await RefreshDataProvider(dataProvider, cancellationToken);
    }

    /// <summary>
    /// Throws InvalidOperationException if the provider can no longer be found by id.
    /// </summary>
    private async Task<DataProvider> RefreshDataProvider(DataProvider dataProvider,
        CancellationToken cancellationToken)
        => await _dataProviderRepository.GetById(dataProvider.Id, cancellationToken)
           ?? throw new InvalidOperationException("Can't retrieve updated data provider");

    private async Task<ArubaToken> TryFetchToken(HttpClient httpClient,
        DataProvider dataProvider,
        CancellationToken cancellationToken)
    {
        // The User credential's Key and Secret are sent as the OAuth client id and secret.
        var credentials = dataProvider.GetArubaCredentials();
        return await RefreshTokenAsync(httpClient,
            new TokenRequest
            {
                ClientId = credentials.Key,
                ClientSecret = credentials.Secret,
                RefreshToken = dataProvider.GetArubaRefreshToken()
            }, cancellationToken);
    }

    private async Task<ArubaToken> RefreshTokenAsync(HttpClient httpClient, TokenRequest request,
        CancellationToken cancellationToken)
    {
        var jsonRequest = JsonSerializer.Serialize(request);

        // The content is not disposed separately; disposing the HttpRequestMessage disposes its
        // Content.
        var content = new StringContent(jsonRequest, Encoding.UTF8, "application/json");
        try
        {
            using var httpRequest = new HttpRequestMessage();
            httpRequest.Content = content;
            httpRequest.Method = HttpMethod.Post;
            httpRequest.RequestUri = new Uri(RefreshTokenUrl, UriKind.Relative);

            using var response = await httpClient.SendAsync(httpRequest, cancellationToken);
            // A non-success status throws HttpRequestException with StatusCode set, which the
            // first switch below maps.
            response.EnsureSuccessStatusCode();
            var responseContent = await response.Content.ReadAsStringAsync(cancellationToken);

            return JsonSerializer.Deserialize<ArubaToken>(responseContent);
        }
        catch (HttpRequestException ex)
        {
            // Maps status codes as follows: 400 means a bad refresh token, 404 means bad REST API
            // credentials, and 401 means unauthorized.
            switch (ex.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    _logger.LogError(ex, "Aruba unable to refresh token, refresh token incorrect");
                    throw ArubaBusinessLogicException.InvalidAuthenticationCredentials(ex);
                case HttpStatusCode.NotFound:
                    _logger.LogError(ex, "Aruba unable to refresh token, Rest API Credentials are incorrect");
                    throw ArubaBusinessLogicException.InvalidRestApiCredentials(ex);
                case HttpStatusCode.Unauthorized:
                    _logger.LogError(ex, "Aruba unable to refresh token");
                    throw ArubaBusinessLogicException.Unauthorized(ex);
            }

            // A connection failure has no status code, so the inner socket error picks between an
            // invalid host and a timeout.
            switch (ex.InnerException)
            {
                case (SocketException { ErrorCode: HostNotFoundErrorCode }):
                    _logger.LogError(ex.InnerException, "Aruba unable to refresh token, Invalid host");
                    throw ArubaBusinessLogicException.InvalidRestApiCredentials(ex.InnerException);
                case (SocketException { ErrorCode: ConnectionTimeoutErrorCode }):
                    _logger.LogError(ex.InnerException, "Aruba unable to refresh token due to timeout");
                    throw ArubaBusinessLogicException.Timeout(ex.InnerException);
            }

            // Any other status code or socket error is reported as invalid REST API credentials.
            _logger.LogError(ex, "Aruba unable to refresh token");
            throw ArubaBusinessLogicException.InvalidRestApiCredentials(ex);
        }
        catch (JsonException ex)
        {
            // A body that cannot be parsed as a token, such as an HTML page, is treated as a sign
            // of wrong API credentials.
            _logger.LogError(ex, "Aruba unable to refresh token, Rest API Credentials are incorrect");
            throw ArubaBusinessLogicException.InvalidRestApiCredentials(ex);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Aruba unable to refresh token");
            throw ArubaBusinessLogicException.Unauthorized(ex);
        }
    }

    private HttpClient CreateHttpClient(DataProvider dataProvider)
    {
        // Throws if Url is null, relative or malformed.
        var uri = new Uri(dataProvider.Url);
        var client = _clientFactory.CreateClient(ArubaHttpClientName);
        client.BaseAddress = uri;
        return client;
    }

    /// <summary>
    /// The key is "{Id}_{Ticks}", so changing the User credential's ModifiedDate makes older cached
    /// tokens unreachable; for example, Id 7 with ticks 500 gives "7_500".
    /// </summary>
    internal static string GetCacheKey(DataProvider dataProvider)
    {
        var credentials = dataProvider.GetArubaCredentials();
        return $"{dataProvider.Id}_{credentials.ModifiedDate.Ticks}";
    }
}
