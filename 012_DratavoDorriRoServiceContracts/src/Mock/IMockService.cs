using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Mock;

/// <summary>
/// REST client of the mock service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("mock")]
public interface IMockService : IBasicConnection
{
}
