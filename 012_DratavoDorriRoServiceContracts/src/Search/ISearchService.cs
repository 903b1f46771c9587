using Dratavo.DorriRo.Framework.Client.Connection;

namespace Dratavo.DorriRo.Service.Contracts.Search;

/// <summary>
/// REST client of the search service, created through IServiceClientFactory.
/// </summary>
[ServiceClient("search")]
public interface ISearchService : IBasicConnection
{
}
