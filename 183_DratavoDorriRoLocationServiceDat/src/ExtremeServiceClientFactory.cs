namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

using System.Net.Http.Headers;
using Abstractions;
using Exceptions;
using Framework.Contracts.DataProviders;
using Microsoft.Extensions.Logging;

/// <summary>
///     Creates Extreme service clients for a data provider: logs in with the provider's user
///     credential and sends the returned access token as a bearer token on every later call.
/// </summary>
internal sealed class ExtremeServiceClientFactory(
    IHttpClientFactory clientFactory,
    ILogger<ExtremeServiceClient> logger) : IExtremeServiceClientFactory
{
    private const string AuthenticationTokenType = "Bearer";
    private const string ExtremeHttpClientName = "ExtremeHttpClient";

    public async Task<IExtremeServiceClient> CreateClient(DataProvider dataProvider, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(dataProvider);
        if (!dataProvider.Credentials.TryGetValue(CredentialType.User, out var credentials))
        {
            throw ExtremeBusinessLogicException.ExtremeUnableToAuthenticate();
        }

        var httpClient = clientFactory.CreateClient(ExtremeHttpClientName);
        httpClient.BaseAddress = new Uri(dataProvider.Url);
        var client = new ExtremeServiceClient(httpClient, logger);

        var login = await client.LoginAsync(new XiqLoginRequest { Username = credentials.Key, Password = credentials.Secret }, cancellationToken);
        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(AuthenticationTokenType, login.Access_token);

        return client;
    }

    public async Task<bool> TestClientConnection(DataProvider dataProvider, CancellationToken cancellationToken)
    {
        try
        {
            await CreateClient(dataProvider, cancellationToken);
            return true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Extreme connection test failed for data provider {DataProviderId}", dataProvider?.Id);
            return false;
        }
    }
}
