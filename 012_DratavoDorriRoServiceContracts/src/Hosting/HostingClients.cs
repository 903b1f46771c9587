using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts;

/// <summary>
/// REST client of the system service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("system")]
public interface IUsageStatisticsService : IBasicConnection
{
}

/// <summary>
/// Gives the cloud API key: answered locally when an override key is set, else by the
/// <see cref="ICloudApiKeyService"/> REST client.
/// </summary>
public interface IAzureApiKeyService
{
}

/// <summary>
/// REST client of the system service's cloud API key.
/// </summary>
[ServiceClient("system")]
public interface ICloudApiKeyService : IAzureApiKeyService, IBasicConnection
{
}
