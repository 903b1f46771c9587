using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.History;

/// <summary>
/// REST client of the history service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("history")]
public interface IHistoryService : IBasicConnection
{
}
